/*
 * One queue to consume, with the exchange and routing key that ExecuteAsync binds it by.
 */
namespace QuasaRio.Aliyun.RabbitMQ.RabbitMQMonitorBackgroundService
{
    public class RabbitMQMonitorOptions
    {
        //队列名称
        public string QueueName { get; set; }
        //交换机名
        public string ExchangeName { get; set;}
        //路由名
        public string RoutingKey { get; set;}
    }
}
