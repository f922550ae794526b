/*
 * Background service that pulls queue messages for the life of the host. On start it gets one
 * consumer from IRocketMQ and hands a loop to the thread pool. The loop repeatedly runs a receive
 * pass on that consumer, checks the stopping token after each pass and sleeps SpaceTime
 * milliseconds between passes.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using QuasaRio.Aliyun;
using QuasaRio.Aliyun.Logs;
using QuasaRio.Aliyun.RocketMQ;

namespace QuasaRio.Aliyun.RocketMQ
{
    public partial class RocketMQReceiveService : BackgroundService
    {
        private int spaceTime = 0;
        private IRocketMQ rocketMQ;
        private ILogs logs;
        private IRocketMQConsumer rocketMQConsumer;
        private int receiveMessageNumber = 1;
        private int receiveMessageTime = 3;
        private RocketMQReceiveOptions mqoptions = new RocketMQReceiveOptions();

        public RocketMQReceiveService(IRocketMQ _rocketMQ, ILogs _logs, IRocketMQConsumer _rocketMQConsumer, IOptions<RocketMQReceiveOptions> options)
        {
            mqoptions = options.Value;
            spaceTime = mqoptions.SpaceTime;
            receiveMessageNumber = mqoptions.ReceiveMessageNumber;
            rocketMQConsumer = _rocketMQConsumer;
            rocketMQ = _rocketMQ;
            logs = _logs;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {

            // The consumer is fetched once, with no tag, before the loop starts.
            var consumer = rocketMQ.GetConsumer().Result;
            // Running the loop on a pool thread lets ExecuteAsync return at once, so host startup
            // is not held up.
            ThreadPool.QueueUserWorkItem(p =>
            {
                MessageReceive(consumer, stoppingToken);
            });

            return Task.CompletedTask;
        }

        private void MessageReceive(global::Aliyun.MQ.MQConsumer consumer, CancellationToken token)
        {


            logs.Info($"RocketMQReceive消息队列接收已启动,监听消息类型：{consumer.MessageTag}");

            while (true)
            {
                // Cancellation is checked only after this pass returns, so a stop request waits
                // for the current pass to finish.
                MessageReceive(consumer);
                if (token.IsCancellationRequested)
                {
                    logs.Info("RocketMQReceive消息队列接收已退出");
                    return;
                }
                if (spaceTime > 0)
                    Thread.Sleep(spaceTime);
            }



        }
    }
}
