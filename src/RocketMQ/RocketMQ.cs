/*
 * Wraps an Aliyun MQ client configured from the first RocketMQ entry in AliyunOptions. The client
 * is built once in the constructor, consumers are handed out on request, and a single producer is
 * created on the first publish and reused. The two convenience overloads build a TopicMessage with
 * the integer tag as text and an optional delayed start. They then go through the TopicMessage
 * overload, which sends synchronously, logs the returned id and wraps the result in a completed
 * task.
 */
using System.Threading;
using System.Threading.Tasks;
using Aliyun.MQ;
using Aliyun.MQ.Model;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using QuasaRio.Aliyun.Logs;
namespace QuasaRio.Aliyun.RocketMQ
{
    public class RocketMQ : IRocketMQ
    {
        private MQClient Client;
        public CancellationTokenSource MQThread;
        public MQProducer Producer;

        private ILogs Logs;
        private RocketMQOptions RocketMQOptions;

        public RocketMQ(ILogs logs, IOptions<AliyunOptions> options)
        {
            // First throws if no RocketMQ options are configured; any later entries are ignored.
            RocketMQOptions = options.Value.RocketMQOptions.First();

            Client = new MQClient(RocketMQOptions.AccessKeyId, RocketMQOptions.SecretAccessKey, RocketMQOptions.Endpoint);
            Logs = logs;
        }

        /// <summary>
        /// 通过TAG 获取消费者
        /// </summary>
        /// <param name="messageTag"></param>
        /// <returns></returns>
        public Task<global::Aliyun.MQ.MQConsumer> GetConsumer(string messageTag = null)
        {
            // The consumer is created synchronously and bound to the configured instance, topic
            // and group, filtered by the given tag.
            return Task.FromResult(Client.GetConsumer(RocketMQOptions.InstanceId, RocketMQOptions.TopicName, RocketMQOptions.GroupId, messageTag));
        }

        /// <summary>
        /// 发送 队列消息
        /// </summary>
        /// <param name="topicMessage"></param>
        /// <returns></returns>
        public Task<TopicMessage> PublishMessage(TopicMessage topicMessage)
        {
            // Producer is created lazily, so only publishing needs a producer and later calls
            // reuse it.
            if (Producer == null)
            {
                Producer = Client.GetProducer(RocketMQOptions.InstanceId, RocketMQOptions.TopicName);
            }
            var topicMessageFull = Producer.PublishMessage(topicMessage);
            Logs.Info($"队列消息发送结果：Id={topicMessageFull.Id}");
            return Task.FromResult(topicMessageFull);
        }

        /// <summary>
        /// 发送 队列消息
        /// </summary>
        /// <param name="MessageTag"></param>
        /// <param name="MessageBody"></param>
        /// <param name="DeliverTime"></param>
        /// <returns></returns>
        public Task<string> PublishMessage(int MessageTag, string MessageBody, int DeliverTime = 0)
        {
            TopicMessage topicMessage = new TopicMessage(MessageBody, MessageTag.ToString());
            // A DeliverTime of 30 sets the start to 30000 ms after the current timestamp; zero or
            // a negative value sends at once.
            if (DeliverTime > 0)
            {
                // 延迟 DeliverTime 秒后投递消息
                topicMessage.StartDeliverTime = global::Aliyun.MQ.Util.AliyunSDKUtils.GetNowTimeStamp() + (DeliverTime * 1000);
            }

            // The inner task is already completed, so Result does not wait; the message id is
            // returned as text.
            return Task.FromResult(PublishMessage(topicMessage).Result.Id.ToString());
        }
        /// <summary>
        ///  发送 队列消息
        /// </summary>
        /// <typeparam name="T">消息主体</typeparam>
        /// <param name="MessageTag"></param>
        /// <param name="MessageBody"></param>
        /// <param name="DeliverTime"></param>
        /// <returns></returns>
        public Task<string> PublishMessage<T>(int MessageTag, T MessageBody, int DeliverTime = 0) where T : new()
        {
            // The body is serialized to JSON, and the tag is the integer's decimal text, so tag 5
            // becomes "5".
            TopicMessage topicMessage = new TopicMessage(JsonConvert.SerializeObject(MessageBody), MessageTag.ToString());
            if (DeliverTime > 0)
            {
                // 延迟 DeliverTime 秒后投递消息
                topicMessage.StartDeliverTime = global::Aliyun.MQ.Util.AliyunSDKUtils.GetNowTimeStamp() + (DeliverTime * 1000);
            }

            return Task.FromResult(PublishMessage(topicMessage).Result.Id.ToString());
        }

    }
}
