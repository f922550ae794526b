/*
 * Consumes RabbitMQ queues inside a hosted service and hands each message to a scoped
 * IRabbitMQMonitor. The constructor opens one connection. ExecuteAsync then opens one channel per
 * configured monitor entry, declares and binds its queue, stores the entry under the channel
 * number and starts a manual-ack consumer. The receive handler finds its entry again through the
 * channel number of the consumer that raised the event, calls the monitor in a fresh DI scope, and
 * acks or requeues by the result. StopAsync closes the channels and then the connection.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QuasaRio.Aliyun.RabbitMQ.RabbitMQMonitorBackgroundService
{
    public class RabbitMQMonitorBackgroundService : BackgroundService
    {
        private RabbitMQMonitorBackgroundServiceOptions rabbitMQMonitorBackgroundServiceOptions;
        private ILogger<RabbitMQMonitorBackgroundService> logger;
        IServiceProvider serviceProvider;
        IConnection connection;
        /// <summary>
        /// Channels by channel number, kept so StopAsync can close them; only ExecuteAsync adds to
        /// it.
        /// </summary>
        Dictionary<int, IModel> channels;
        /// <summary>
        /// Monitor entry per channel number; the receive handler reads it to pass the right queue
        /// settings to the monitor and into its logs.
        /// </summary>
        ConcurrentDictionary<int, RabbitMQMonitorOptions> monitorOptions;
        /// <summary>
        /// The connection is opened here, not in ExecuteAsync, so an unreachable broker or bad
        /// credentials make CreateConnection throw when the service is constructed.
        /// </summary>
        public RabbitMQMonitorBackgroundService(IOptions<RabbitMQMonitorBackgroundServiceOptions> options, ILogger<RabbitMQMonitorBackgroundService> _logger, IServiceProvider _serviceProvider)
        {
            this.logger = _logger;
            this.serviceProvider = _serviceProvider;
            this.rabbitMQMonitorBackgroundServiceOptions = options.Value;
            var factory = new ConnectionFactory();

            factory.UserName = rabbitMQMonitorBackgroundServiceOptions.RabbitMQOptions.UserName;
            factory.Password = rabbitMQMonitorBackgroundServiceOptions.RabbitMQOptions.Password;
            factory.VirtualHost = rabbitMQMonitorBackgroundServiceOptions.RabbitMQOptions.VirtualHost;
            factory.HostName = rabbitMQMonitorBackgroundServiceOptions.RabbitMQOptions.HostName;
            // Port goes through RabbitMQOptions.Port, so an unset or non-positive value becomes
            // the client's default port.
            factory.Port = rabbitMQMonitorBackgroundServiceOptions.RabbitMQOptions.Port;
            connection = factory.CreateConnection();
            channels = new Dictionary<int, IModel>();
            monitorOptions = new ConcurrentDictionary<int, RabbitMQMonitorOptions>();
        }
        /// <summary>
        /// Each call opens a new channel on the shared connection. Declaring with the same durable,
        /// non-exclusive, non-auto-delete settings is idempotent, while a queue that already exists
        /// with different settings makes the broker refuse the declare and the call throw.
        /// </summary>
        private IModel CreateConsumerChannel(string exchange,string _queueName)
        {
            IModel channel = connection.CreateModel();
            channel.QueueDeclare(queue: _queueName,
                                 durable: true,
                                 exclusive: false,
                                 autoDelete: false,
                                 arguments: null);
            return channel;
        }
        /// <summary>
        /// Does all setup synchronously and returns a completed task; messages are then delivered
        /// on the client's dispatch thread, not in this method. A null MonitorOptions list makes
        /// the foreach throw, and an empty one starts no consumers.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            foreach (var item in rabbitMQMonitorBackgroundServiceOptions.MonitorOptions)
            {
                var curChannel = CreateConsumerChannel(item.ExchangeName,item.QueueName);
                //定义队列并绑定交换机--如果在其它项目已经实现绑定，则不需要该操作
                curChannel.QueueBind(
                 queue: item.QueueName,
                 exchange: item.ExchangeName,
                 routingKey: item.RoutingKey
                 );
                // The handler below is an async void lambda, so the code raising Received regains
                // control at the first await that doesn't finish at once; the ack or reject runs
                // later on the same channel.
                EventingBasicConsumer consumer = new EventingBasicConsumer(curChannel);
                // Messages arrive with autoAck off, so only a true result from the handler acks
                // them; false, null or an exception rejects the message back into the queue.
                consumer.Received += async (sender, e) =>
                {
                    // The sender is the consumer itself, and its Model's ChannelNumber is the key
                    // under which this queue's entry was stored.
                    var receivedConsumer = (EventingBasicConsumer)sender;
                    var body = e.Body;
                    var messageBody = Encoding.UTF8.GetString(body.ToArray());
                    var vhost = rabbitMQMonitorBackgroundServiceOptions.RabbitMQOptions.VirtualHost;
                    logger.LogInformation("消息队列收到消息:["+e.DeliveryTag.ToString()+"]:[VirtualHost="+ vhost + "][MonitorOption="+ JsonConvert.SerializeObject(monitorOptions[receivedConsumer.Model.ChannelNumber])+"]:" + messageBody);
                    try
                    {
                        using (var scope = serviceProvider.CreateScope())
                        { //在有依赖的情况下，等于线程启动的当前时间创建新的容器的实例（CreateScope)
                            logger.LogInformation("消息队列业务处理初始化服务对象:[" + e.DeliveryTag.ToString() + "]:[开始]");
                            var rabbitMQMonitor = scope.ServiceProvider.GetService<IRabbitMQMonitor>();
                            logger.LogInformation("消息队列业务处理初始化服务对象:[" + e.DeliveryTag.ToString() + "]:[结束]");

                            logger.LogInformation("消息队列业务处理:[" + e.DeliveryTag.ToString() + "]:[开始]");
                            // If no IRabbitMQMonitor is registered, the null-conditional call
                            // yields a null task, and awaiting it throws; the catch below logs
                            // that and requeues the message.
                            var handled = await rabbitMQMonitor?.ReceiveMessage(this.rabbitMQMonitorBackgroundServiceOptions.RabbitMQOptions, monitorOptions[receivedConsumer.Model.ChannelNumber], new RabbitMessage
                            {
                                DeliveryTag = e.DeliveryTag,
                                MessageBody = messageBody
                            });
                            logger.LogInformation("消息队列业务处理:[" + e.DeliveryTag.ToString() + "]:[结束]");
                            if (handled == true)
                            {
                                // multiple: false acknowledges only this delivery tag, not earlier
                                // unacked deliveries on the channel.
                                receivedConsumer.Model.BasicAck(e.DeliveryTag, false);
                            }
                            else
                            {
                                receivedConsumer.Model.BasicReject(e.DeliveryTag, true);
                            }
                            //处理完成后确认消息
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "消息队列接收业务处理异常:[" + e.DeliveryTag.ToString() + "]:[VirtualHost=" + vhost + "][MonitorOption=" + JsonConvert.SerializeObject(monitorOptions[receivedConsumer.Model.ChannelNumber]) + "]:"+messageBody);
                        // A closed channel has already given its unacked messages back to the queue.
                        if (receivedConsumer.Model.IsOpen)
                        {
                            receivedConsumer.Model.BasicReject(e.DeliveryTag, true);
                        }
                    }
                };
                // Both maps are filled before BasicConsume so the entry is already present when
                // the first delivery looks it up; Dictionary.Add throws if the channel number is
                // already a key.
                channels.Add(curChannel.ChannelNumber, curChannel);
                monitorOptions.TryAdd(curChannel.ChannelNumber, item);
                curChannel.BasicConsume(queue: item.QueueName, autoAck: false, consumer: consumer);
            }
            logger.LogInformation("消息队列已启动消息监听:"+ JsonConvert.SerializeObject(this.rabbitMQMonitorBackgroundServiceOptions));

            return Task.CompletedTask;
        }
        /// <summary>
        /// Closes every open channel before the connection, then defers to the base class, which
        /// signals the stopping token and waits for ExecuteAsync; that task has already completed,
        /// so the wait ends at once.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            if (channels != null && channels.Count > 0)
            {
                foreach (var pair in channels)
                {
                    if (pair.Value.IsOpen)
                    {
                        pair.Value.Close();
                    }
                }
            }
            if (connection != null && connection.IsOpen)
            {
                connection.Close();
            }
            return base.StopAsync(cancellationToken);
        }
    }
}
