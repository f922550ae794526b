namespace QuasaRio.Aliyun.RabbitMQ.RabbitMQMonitorBackgroundService
{
    /// <summary>
    /// RabbitMQ消息处理，由使用方实现并通过AddRabbitMQMonitor注册
    /// </summary>
    public interface IRabbitMQMonitor
    {
        /// <summary>
        /// 处理一条消息
        /// </summary>
        /// <param name="rabbitMQOptions">连接配置</param>
        /// <param name="rabbitMQMonitorOptions">收到消息的监听配置</param>
        /// <param name="rabbitMessage">消息</param>
        /// <returns>true时确认消息</returns>
        Task<bool> ReceiveMessage(RabbitMQOptions rabbitMQOptions, RabbitMQMonitorOptions rabbitMQMonitorOptions, RabbitMessage rabbitMessage);
    }
}
