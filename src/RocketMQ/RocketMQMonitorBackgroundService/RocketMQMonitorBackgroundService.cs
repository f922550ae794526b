/*
 * Polls Aliyun MQ topics in a hosted service and passes each batch to a scoped IRocketMQMonitor.
 * ExecuteAsync creates one client and consumer per configured entry, starts a loop for each on the
 * thread pool, and returns at once. Each loop consumes a batch, lets the monitor pick the receipt
 * handles of the messages it handled, and acknowledges only those. The loops run until the
 * stopping token is cancelled.
 */
using Aliyun.MQ;
using Aliyun.MQ.Model;
using Aliyun.MQ.Model.Exp; // 引用阿里云MQ的异常类
using Microsoft.Extensions.DependencyInjection; // 引用依赖注入相关的功能
using Microsoft.Extensions.Hosting; // 引用Hosting相关的功能
using Microsoft.Extensions.Logging; // 引用日志记录相关的功能
using Microsoft.Extensions.Options; // 引用配置选项相关的功能
using System; // 引用系统相关的功能
using System.Collections.Generic; // 引用集合相关的功能
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRio.Aliyun.RocketMQ.RocketMQMonitorBackgroundService
{
    // 定义RocketMQ监控后台服务类
    public class RocketMQMonitorBackgroundService : BackgroundService
    {
        private readonly RocketMQMonitorBackgroundServiceOptions rocketMQMonitorBackgroundServiceOptions; // 注入RocketMQ监控后台服务的配置选项
        private readonly IServiceProvider serviceProvider; // 注入服务提供者
        private readonly ILogger<RocketMQMonitorBackgroundService> logger; // 注入日志记录器

        // 构造函数，注入配置选项、日志记录器和服务提供者
        public RocketMQMonitorBackgroundService(IOptions<RocketMQMonitorBackgroundServiceOptions> options, ILogger<RocketMQMonitorBackgroundService> _logger, IServiceProvider _serviceProvider)
        {
            rocketMQMonitorBackgroundServiceOptions = options.Value; // 获取配置选项的值
            logger = _logger; // 获取注入的日志记录器
            serviceProvider = _serviceProvider; // 获取注入的服务提供者
        }

        // 执行异步操作的方法
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // 遍历监控选项列表
            foreach (var item in rocketMQMonitorBackgroundServiceOptions.MonitorOptions)
            {
                MQClient mQClient = new MQClient(item.AccessKeyId, item.SecretAccessKey, item.Endpoint); // 创建MQClient对象
                MQConsumer consumer = mQClient.GetConsumer(item.InstanceId, item.TopicName, item.GroupId, item.MessageTag); // 获取消息消费者
                // The task is neither awaited nor stored. The loop ends only through
                // stoppingToken, which is checked between polls, so a poll in progress finishes
                // its wait first.
                Task.Run(() =>
                {
                    // 在独立线程中接收消息
                    MessageReceiveThread(serviceProvider, item, consumer, stoppingToken);
                });
            }
            return Task.CompletedTask; // 返回完成状态的任务
        }

        // 消息接收线程方法
        private void MessageReceiveThread(IServiceProvider service, RocketMQMonitorOptions rocketMQMonitorOptions, MQConsumer consumer, CancellationToken stoppingToken)
        {
            // 循环直到取消
            while (!stoppingToken.IsCancellationRequested)
            {
                // Each round starts with no batch, and the batch stays null when the consume call
                // throws, which skips the handling block. Every exception in a round is caught and
                // logged, so a failed poll, handler or ack doesn't end the loop.
                List<Message> messages = null;
                // The count and wait settings are cast to uint, so a negative value wraps; e.g. -1
                // becomes 4294967295.
                try
                {
                    // 接收消息
                    messages = consumer.ConsumeMessage((uint)rocketMQMonitorOptions.ReceiveMessageNumber, (uint) rocketMQMonitorOptions.ReceiveMessageTime).ToList();
                }
                catch (Exception ex)
                {
                    // 捕获消息接收异常，并记录日志
                    if (ex is not MessageNotExistException) // 如果不是"消息不存在异常"则记录错误日志
                    {
                        logger.LogError(ex, "消息队列接收消息异常");
                    }
                }

                if (messages is not null && messages.Count > 0)
                {
                    List<string> receiptHandles = new List<string>(); // 存储消息处理结果的列表

                    try
                    {
                        // 创建服务作用域，调用服务实现类中接收消息的方法
                        using (IServiceScope scope = service.CreateScope()) 
                        {
                            // GetService returns null when no IRocketMQMonitor is registered; the
                            // resulting exception is caught below, and nothing is acked. A null
                            // list from the handler is treated as no handles.
                            receiptHandles = scope.ServiceProvider.GetService<IRocketMQMonitor>().ReceiveMessage(rocketMQMonitorOptions, messages) ?? new List<string>();
                        }
                    }
                    catch (Exception ex)
                    {
                        // 捕获消息处理异常，并记录日志
                        receiptHandles = new List<string>();
                        logger.LogError(ex, "消息队列接收业务处理异常");
                    }

                    // Only the returned handles are acknowledged, and an empty list skips the ack
                    // call entirely.
                    if (receiptHandles.Count > 0)
                    {
                        try
                        {
                            // 如果有消息需要确认，则进行消息确认
                            consumer.AckMessage(receiptHandles);
                        }
                        catch (Exception ex)
                        {
                            // 捕获消息确认异常，并记录日志
                            logger.LogError(ex, "消息队列接收消费处理异常");
                        }
                    }
                }
            }
        }
    }

    // RocketMQ监控后台服务的配置选项类
    public class RocketMQMonitorBackgroundServiceOptions
    {
        /// <summary>
        /// Each entry gets its own client, consumer and polling loop.
        /// </summary>
        public List<RocketMQMonitorOptions> MonitorOptions { get; set; } // 监控选项列表
    }
}
