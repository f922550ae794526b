using Aliyun.MQ.Model;

namespace QuasaRio.Aliyun.RocketMQ.RocketMQMonitorBackgroundService
{
    /// <summary>
    /// RocketMQ消息处理，由使用方实现并通过AddRocketMQMonitor注册
    /// </summary>
    public interface IRocketMQMonitor
    {
        /// <summary>
        /// 处理一批消息
        /// </summary>
        /// <param name="rocketMQMonitorOptions">收到消息的监听配置</param>
        /// <param name="messages">消息</param>
        /// <returns>已处理消息的ReceiptHandle，这些消息会被确认</returns>
        List<string> ReceiveMessage(RocketMQMonitorOptions rocketMQMonitorOptions, List<Message> messages);
    }
}
