/*
 * Carries one delivery to IRabbitMQMonitor: its delivery tag and its body decoded as UTF-8.
 */
namespace QuasaRio.Aliyun.RabbitMQ
{
    public class RabbitMessage
    {
        //消息接收标识
        public ulong DeliveryTag { get; set; }
        //消息内容
        public string MessageBody { get; set; }
    }
}
