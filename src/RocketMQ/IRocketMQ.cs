using Aliyun.MQ;
using Aliyun.MQ.Model;
using System.Threading.Tasks;
using QuasaRio.Aliyun;
namespace QuasaRio.Aliyun.RocketMQ
{
    public interface IRocketMQ
    {
       
        /// <summary>
        /// 通过TAG 获取消费者
        /// </summary>
        /// <param name="messageTag"></param>
        /// <returns></returns>
        Task<global::Aliyun.MQ.MQConsumer> GetConsumer(string messageTag = null);

       
        /// <summary>
        /// 发送 队列消息
        /// </summary>
        /// <param name="topicMessage"></param>
        /// <returns></returns>
        Task<TopicMessage> PublishMessage(TopicMessage topicMessage);

        /// <summary>
        /// 发送 队列消息
        /// </summary>
        /// <param name="MessageTag"></param>
        /// <param name="MessageBody"></param>
        /// <param name="DeliverTime"></param>
        /// <returns></returns>
        Task<string> PublishMessage(int MessageTag, string MessageBody, int DeliverTime = 0);

        /// <summary>
        /// 发送 队列消息
        /// </summary>
        /// <typeparam name="T">消息主体</typeparam>
        /// <param name="MessageTag"></param>
        /// <param name="MessageBody"></param>
        /// <param name="DeliverTime"></param>
        /// <returns></returns>
        Task<string> PublishMessage<T>(int MessageTag, T MessageBody, int DeliverTime = 0) where T : new();
    }
}
