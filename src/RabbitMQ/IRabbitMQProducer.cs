using RabbitMQ.Client;

namespace QuasaRio.Aliyun.RabbitMQ
{
    /// <summary>
    /// RabbitMQ消息发送
    /// </summary>
    public interface IRabbitMQProducer
    {
        /// <summary>
        /// 发送消息，返回消息属性中的MessageId
        /// </summary>
        /// <param name="messageBody">消息内容</param>
        /// <param name="exchangeName">交换机名</param>
        /// <param name="routingKey">路由名</param>
        /// <param name="basicProperties">设置消息属性</param>
        /// <returns></returns>
        string PublishMessage(byte[] messageBody, string exchangeName, string routingKey, Action<IBasicProperties>? basicProperties);

        /// <summary>
        /// 发送UTF-8文本消息，返回消息属性中的MessageId
        /// </summary>
        /// <param name="messageBody">消息内容</param>
        /// <param name="exchangeName">交换机名</param>
        /// <param name="routingKey">路由名</param>
        /// <param name="basicProperties">设置消息属性</param>
        /// <returns></returns>
        string PublishMessage(string messageBody, string exchangeName, string routingKey, Action<IBasicProperties> basicProperties = null);
    }
}
