using Aliyun.MNS;
using Aliyun.MNS.Model;

namespace QuasaRio.Aliyun.MNS
{
    /// <summary>
    /// MNS队列与主题; failures are logged and reported as false or null.
    /// </summary>
    public interface IMNSMQ
    {
        /// <summary>
        /// 创建队列
        /// </summary>
        /// <param name="QueueName">队列名称</param>
        /// <param name="VisibilityTimeout">消息处理时长</param>
        /// <param name="MaximumMessageSize">消息最大长度</param>
        /// <param name="MessageRetentionPeriod">消息在队列中的生命周期</param>
        /// <param name="PollingWaitSeconds">消费者获取消息的长轮询等待时间</param>
        Task<bool> CreateQueue(string QueueName, uint VisibilityTimeout = 30, uint MaximumMessageSize = 65536, uint MessageRetentionPeriod = 345600, uint PollingWaitSeconds = 30);

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="QueueName">队列名称</param>
        /// <param name="MessageBody">消息内容</param>
        Task<bool> SendMessag(string QueueName, string MessageBody);

        /// <summary>
        /// 消费消息，最多等待30秒
        /// </summary>
        /// <param name="QueueName">队列名称</param>
        /// <param name="IsDeleteMsessage">是否删除收到的消息</param>
        Task<ReceiveMessageResponse> ReceiveMessage(string QueueName, bool IsDeleteMsessage = true);

        /// <summary>
        /// 消费消息但不删除，没有消息时返回null
        /// </summary>
        /// <param name="queueName">队列名称</param>
        /// <param name="waitSeconds">等待秒数</param>
        ReceiveMessageResponse ReceiveMessage(string queueName, int waitSeconds);

        /// <summary>
        /// 删除消息
        /// </summary>
        /// <param name="QueueName">队列名称</param>
        /// <param name="ReceiptHandle">消息句柄</param>
        Task<bool> DeleteMessage(string QueueName, string ReceiptHandle);

        /// <summary>
        /// 删除队列
        /// </summary>
        /// <param name="deleteQueueRequest">删除请求</param>
        Task<bool> DeleteQueue(DeleteQueueRequest deleteQueueRequest);

        /// <summary>
        /// 获取原生队列
        /// </summary>
        /// <param name="QueueName">队列名称</param>
        Task<Queue> GetNativeQueueAsync(string QueueName);

        /// <summary>
        /// 获取原生主题，为空时使用配置的TopicName
        /// </summary>
        /// <param name="TopicName">主题名称</param>
        Task<Topic> GetNavieTopicAsync(string TopicName = "");

        /// <summary>
        /// 创建主题，为空时使用配置的TopicName
        /// </summary>
        /// <param name="TopicName">主题名称</param>
        Task<bool> CreateTopic(string TopicName = "");

        /// <summary>
        /// 删除主题，为空时使用配置的TopicName
        /// </summary>
        /// <param name="TopicName">主题名称</param>
        Task<bool> DeleteTopic(string TopicName = "");

        /// <summary>
        /// 发布主题消息，为空时使用配置的TopicName
        /// </summary>
        /// <param name="MessageBody">消息内容</param>
        /// <param name="TopicName">主题名称</param>
        Task<bool> PublishMessage(string MessageBody, string TopicName = "");

        /// <summary>
        /// 订阅主题，消息推送到指定队列
        /// </summary>
        /// <param name="SubscriptionName">订阅名称</param>
        /// <param name="QueueName">队列名称</param>
        /// <param name="Region">地域</param>
        /// <param name="AccountId">账号Id</param>
        /// <param name="TopicName">主题名称</param>
        Task<bool> Subscribe(string SubscriptionName, string QueueName, string Region = "cn-hangzhou", string AccountId = "0000000000000000", string TopicName = "");
    }
}
