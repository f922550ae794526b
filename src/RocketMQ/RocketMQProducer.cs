/*
 * Publishes messages to Aliyun RocketMQ through the HTTP SDK. Each configured entry is looked up
 * by name, turned into an `MQProducer` for its instance and topic, and cached for the life of this
 * singleton. The three `PublishMessage` overloads build a `TopicMessage` from a plain or
 * JSON-serialized body, optionally set a delayed delivery time, and all end in the overload that
 * sends the message and logs the returned id.
 */
using Aliyun.MQ;
using Aliyun.MQ.Model;
using Aliyun.MQ.Util;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Concurrent;
using Newtonsoft.Json;
namespace QuasaRio.Aliyun.RocketMQ
{
    /// <summary>
    /// RocketMq的相关操作
    /// 可用只有异步的
    /// 文档地址https://help.aliyun.com/zh/apsaramq-for-rocketmq/cloud-message-queue-rocketmq-5-x-series/developer-reference/overview-of-sdk-for-http-of-cloud-message-queue-rocketmq-4-0
    /// </summary>
    public class RocketMQProducer : IRocketMQProducer
    {
        /// <summary>
        /// Read once in the constructor. `IOptions` values are not reloaded, so later configuration
        /// changes are not seen here.
        /// </summary>
        private List<RocketMQOptions>? RocketMQOptions;
        private readonly ILogger<RocketMQProducer> logger;
        /// <summary>
        /// Producers are cached by name, so each configuration keeps one client for the life of
        /// this singleton, also when several threads publish at once.
        /// </summary>
        private ConcurrentDictionary<string, MQProducer> Producer = new ConcurrentDictionary<string, MQProducer>();

        public RocketMQProducer(ILogger<RocketMQProducer> _logger, IOptions<AliyunOptions> _options)
        {
            RocketMQOptions = _options.Value.RocketMQOptions;
            logger = _logger;
        }

        private MQProducer GetProducer(string name)
        {
            // Fast path for names already cached. Two threads missing at once may both build a
            // client; the `GetOrAdd` below settles which one is kept.
            if (Producer.ContainsKey(name)) return Producer[name];

            // Matching is exact and case-sensitive on `RocketMQName`.
            RocketMQOptions? options = RocketMQOptions.FirstOrDefault(p => p.RocketMQName == name);
            if (options != null)
            {
                // An `MQClient` is created from the entry's key pair and endpoint, and its
                // producer is bound to one instance and one topic, so each name publishes to a
                // single topic.
                MQProducer producer = new MQClient(options.AccessKeyId, options.SecretAccessKey, options.Endpoint)
                      .GetProducer(options.InstanceId, options.TopicName);
                // `GetOrAdd` returns whichever producer was stored first, so every caller for a
                // name ends up using the same instance even after a race.
                return Producer.GetOrAdd(name, producer);
            }
            // Reached only when no configured entry carries this name.
            throw new Exception("RocketMQOptions配置信息不存在");
        }


        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="TopicMessage">消件消息</param>
        /// <param name="RocketMQName">消息名称</param>
        /// <returns></returns>
        public TopicMessage PublishMessage(TopicMessage TopicMessage, string RocketMQName = "")
        {
            // The returned message carries the id assigned on send, which is logged at information
            // level and passed back to the caller.
            TopicMessage sentMessage = GetProducer(RocketMQName).PublishMessage(TopicMessage);
            logger.LogInformation("队列消息发送结果：Id=" + sentMessage.Id);
            return sentMessage;
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="MessageTag">消息标签</param>
        /// <param name="MessageBody">消息内容</param>
        /// <param name="RocketMQName">消息名称</param>
        /// <param name="DeliverTime">延迟时间</param>
        /// <returns></returns>
        public string PublishMessage(string MessageTag, string MessageBody, string RocketMQName = "", int DeliverTime = 0)
        {
            var topicMessage = new TopicMessage(MessageBody, MessageTag);
            if (DeliverTime > 0)
            {
                // `DeliverTime` is in seconds, while the timestamp is scaled by 1000 as
                // milliseconds; a value of 30 gives now plus 30000. Zero or a negative value
                // leaves the message for immediate delivery.
                topicMessage.StartDeliverTime = AliyunSDKUtils.GetNowTimeStamp() + DeliverTime * 1000;
            }
            // Only the id of the sent message is returned, as a string.
            return PublishMessage(topicMessage, RocketMQName).Id.ToString();
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="MessageTag">消息标签</param>
        /// <param name="MessageBody">消息内容</param>
        /// <param name="RocketMQName">消息名称</param>
        /// <param name="DeliverTime">延迟时间</param>
        /// <returns></returns>
        public string PublishMessage<T>(string MessageTag, T MessageBody, string RocketMQName = "", int DeliverTime = 0) where T : new()
        {
            // The body is serialized with default Json.NET settings before the same tag, delay and
            // send steps as the string overload.
            var topicMessage = new TopicMessage(JsonConvert.SerializeObject(MessageBody), MessageTag);
            if (DeliverTime > 0)
            {
                topicMessage.StartDeliverTime = AliyunSDKUtils.GetNowTimeStamp() + DeliverTime * 1000;
            }
            return PublishMessage(topicMessage, RocketMQName).Id.ToString();
        }







    }
}
