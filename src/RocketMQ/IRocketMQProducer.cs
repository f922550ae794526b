using Aliyun.MQ.Model;

namespace QuasaRio.Aliyun.RocketMQ
{
    /// <summary>
    /// RocketMq消息发送; RocketMQName picks the entry of AliyunOptions.RocketMQOptions to send with.
    /// </summary>
    public interface IRocketMQProducer
    {
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="TopicMessage">消件消息</param>
        /// <param name="RocketMQName">消息名称</param>
        /// <returns></returns>
        TopicMessage PublishMessage(TopicMessage TopicMessage, string RocketMQName = "");

        /// <summary>
        /// 发送消息，返回消息Id
        /// </summary>
        /// <param name="MessageTag">消息标签</param>
        /// <param name="MessageBody">消息内容</param>
        /// <param name="RocketMQName">消息名称</param>
        /// <param name="DeliverTime">延迟时间（秒）</param>
        /// <returns></returns>
        string PublishMessage(string MessageTag, string MessageBody, string RocketMQName = "", int DeliverTime = 0);

        /// <summary>
        /// 发送JSON序列化的消息，返回消息Id
        /// </summary>
        /// <param name="MessageTag">消息标签</param>
        /// <param name="MessageBody">消息内容</param>
        /// <param name="RocketMQName">消息名称</param>
        /// <param name="DeliverTime">延迟时间（秒）</param>
        /// <returns></returns>
        string PublishMessage<T>(string MessageTag, T MessageBody, string RocketMQName = "", int DeliverTime = 0) where T : new();
    }
}
