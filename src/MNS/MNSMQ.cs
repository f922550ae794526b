/*
 * Wraps the MNS client for queue and topic work, building it once in the constructor from the
 * MNSMQOptions inside AliyunOptions. Most public methods call the synchronous SDK inside
 * try/catch, log any failure, and report it as false or a null response instead of throwing,
 * wrapped in an already completed Task. Topic methods fall back to the configured TopicName when
 * given an empty name. Received messages are removed either inside ReceiveMessage or later by
 * DeleteMessage with their receipt handle.
 */
using Aliyun.MNS;
using Aliyun.MNS.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace QuasaRio.Aliyun.MNS
{
    public class MNSMQ : IMNSMQ
    {
        private readonly ILogger<MNSMQ> Logs;
        private readonly MNSMQOptions mNSOptions;
        private readonly IMNS client;
        public MNSMQ(ILogger<MNSMQ> _Logs, IOptions<AliyunOptions> options)
        {
            this.mNSOptions = options.Value.MNSMQOptions;
            Logs = _Logs;
            // This single client is shared by every call made on this instance.
            client = new MNSClient(mNSOptions.AccessKeyId, mNSOptions.AccessKeySecret, mNSOptions.Endpoint);
        }

        /// <summary>
        /// 创建队列
        /// </summary>
        /// <param name="QueueName">队列名称</param>
        /// <param name="VisibilityTimeout">消息处理时长</param>
        /// <param name="MaximumMessageSize">消息最大长度</param>
        /// <param name="MessageRetentionPeriod">消息在队列中的生命周期</param>
        /// <param name="PollingWaitSeconds">消费者获取消息的长轮询等待时间</param>
        public Task<bool> CreateQueue(string QueueName, uint VisibilityTimeout = 30, uint MaximumMessageSize = 65536, uint MessageRetentionPeriod = 345600, uint PollingWaitSeconds = 30)
        {
            // Defaults: 30 s before an unacknowledged message becomes visible again, 65536-byte
            // bodies, 345600 s retention (4 days of 86400 s) and a 30 s long-poll wait.
            var createQueueRequest = new CreateQueueRequest
            {
                QueueName = QueueName,
                Attributes =
                {
                    VisibilityTimeout=VisibilityTimeout,
                    MaximumMessageSize=MaximumMessageSize,
                    MessageRetentionPeriod=MessageRetentionPeriod,
                    PollingWaitSeconds=PollingWaitSeconds
                }
            };
            // Both MNS and other errors are logged and turned into false, so a failed creation
            // never raises to the caller.
            try
            {
                client.CreateQueue(createQueueRequest);
            }
            catch (MNSException me)
            {
                Logs.LogError(me, $"创建队列出错,ErrorCode: {me.ErrorCode}");
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, $"创建队列出错,exception info: {ex.Message}");
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns true when the send does not throw; the returned message id is only logged.
        /// </summary>
        public Task<bool> SendMessag(string QueueName, string MessageBody)
        {
            // Stays empty unless the send returned, so failure logs show an empty id.
            string messageId = "";
            try
            {
                // The queue is looked up by name on each send.
                Queue cQueue = GetNativeQueue(QueueName);
                SendMessageRequest request = new SendMessageRequest(MessageBody);
                SendMessageResponse response = cQueue.SendMessage(request);
                messageId = response.MessageId;

                Logs.LogInformation("队列发送消息结果:" + messageId);
            }
            catch (MNSException me)
            {
                // The message id and error code fill the two placeholders as structured log
                // fields.
                Logs.LogError(me, "队列发送消息出错,ErrorCode: {messageId}{ErrorCode}", messageId, me.ErrorCode);
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "队列发送消息出错,{messageId}  ", messageId);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// 消费消息
        /// </summary>
        public Task<ReceiveMessageResponse> ReceiveMessage(string QueueName, bool IsDeleteMsessage = true)
        {
            // Remains null when receiving fails, and that null is what the caller gets back.
            ReceiveMessageResponse receiveMessageResponse = null;
            string? MessageID = "";
            try
            {
                Queue queue = GetNativeQueue(QueueName);
                // Waits up to 30 seconds for a message.
                receiveMessageResponse = queue.ReceiveMessage(30);
                MessageID = receiveMessageResponse.Message.Id;
                // With deletion on, the message is removed right after receipt, before the caller
                // has handled it; if the delete throws, the received response is still returned
                // but the message is not deleted.
                if (IsDeleteMsessage)
                {
                    queue.DeleteMessage(receiveMessageResponse.Message.ReceiptHandle);
                }
                return Task.FromResult(receiveMessageResponse);
            }
            catch (MNSException me)
            {
                // On MNS errors the same possibly-null response is returned, so callers must check
                // for null.
                Logs.LogError(me, "ReceiveMessage Failed! ErrorCode:{ErrorCode} messageid:{messageId} ", me.ErrorCode, MessageID);
                return Task.FromResult(receiveMessageResponse);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "ReceiveMessage failed,{messageId}", MessageID);
                return Task.FromResult(receiveMessageResponse);
            }
        }

        /// <summary>
        /// Receives without deleting and with a caller-chosen wait in seconds; the caller must
        /// later call DeleteMessage with the message's ReceiptHandle, and failures are logged and
        /// return null.
        /// </summary>
        public ReceiveMessageResponse ReceiveMessage(string queueName, int waitSeconds)
        {
            string? MessageID = "";
            ReceiveMessageResponse receiveMessageResponse = null;
            try
            {
                receiveMessageResponse = GetNativeQueue(queueName).ReceiveMessage((uint)waitSeconds);
                MessageID = receiveMessageResponse.Message.Id;
                return receiveMessageResponse;
            }
            catch (MNSException me)
            {
                Logs.LogError(me, "ReceiveMessage Failed! ErrorCode:{ErrorCode} messageId:{messageId} ", me.ErrorCode, MessageID);
                return receiveMessageResponse;
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "ReceiveMessage failed,{messageId}", MessageID);
                return receiveMessageResponse;
            }
        }

        /// <summary>
        /// Needs the ReceiptHandle from a ReceiveMessage response and returns false when the delete
        /// fails.
        /// </summary>
        public Task<bool> DeleteMessage(string QueueName, string ReceiptHandle)
        {
            try
            {
                DeleteMessageRequest request = new DeleteMessageRequest(ReceiptHandle);
                GetNativeQueue(QueueName).DeleteMessage(request);
            }
            catch (MNSException me)
            {
                Logs.LogError(me, "DeleteMessage Failed! ErrorCode:" + me.ErrorCode);
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                // Other errors go both to the console and to the logger.
                Console.WriteLine("Delete message failed, exception info: " + ex.Message);
                Logs.LogError(ex, "Delete message failed, exception info:" + ex.Message);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Takes a ready-built request rather than a queue name; failures are logged and yield
        /// false.
        /// </summary>
        public Task<bool> DeleteQueue(DeleteQueueRequest deleteQueueRequest)
        {
            try
            {
                client.DeleteQueue(deleteQueueRequest);
            }
            catch (MNSException me)
            {
                Logs.LogError(me, "DeleteQueue Failed! ErrorCode: " + me.ErrorCode);
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "Delete queue failed, exception info: " + ex.Message);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns the SDK queue object directly, for callers that need operations not wrapped
        /// here.
        /// </summary>
        public Task<Queue> GetNativeQueueAsync(string QueueName)
        {
            return Task.FromResult(GetNativeQueue(QueueName));
        }
        /// <summary>
        /// Every queue method goes through this lookup on the shared client.
        /// </summary>
        private Queue GetNativeQueue(string QueueName)
        {
            return client.GetNativeQueue(QueueName);
        }


        public Task<Topic> GetNavieTopicAsync(string TopicName = "")
        {
            return Task.FromResult(GetNavieTopic(TopicName));
        }
        /// <summary>
        /// An empty or null name means the configured TopicName; for example GetNavieTopic("")
        /// opens mNSOptions.TopicName.
        /// </summary>
        private Topic GetNavieTopic(string TopicName = "")
        {
            if (string.IsNullOrEmpty(TopicName))
            {
                TopicName = mNSOptions.TopicName;
            }
            return client.GetNativeTopic(TopicName);
        }
        /// <summary>
        /// Creates the named topic, or the configured one when the name is empty; errors give
        /// false.
        /// </summary>
        public Task<bool> CreateTopic(string TopicName = "")
        {
            if (string.IsNullOrEmpty(TopicName))
            {
                TopicName = mNSOptions.TopicName;
            }
            var createTopicRequest = new CreateTopicRequest { TopicName = TopicName };
            try
            {
                client.CreateTopic(createTopicRequest);
            }
            catch (MNSException me)
            {
                Logs.LogError(me, "CreateTopic Failed! ErrorCode: " + me.ErrorCode);
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "Create topic failed, exception info: " + ex.Message);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        public Task<bool> DeleteTopic(string TopicName = "")
        {
            if (string.IsNullOrEmpty(TopicName))
            {
                TopicName = mNSOptions.TopicName;
            }
            // Unlike the other methods, MNS and other exceptions share one catch and one log
            // message here.
            try
            {
                client.DeleteTopic(TopicName);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "Delete topic failed, exception info: " + ex.Message);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// The topic name defaults inside GetNavieTopic, so an empty TopicName publishes to the
        /// configured topic.
        /// </summary>
        public Task<bool> PublishMessage(string MessageBody, string TopicName = "")
        {
            try
            {

                Topic topic = GetNavieTopic(TopicName);
                topic.PublishMessage(MessageBody);
            }
            catch (MNSException me)
            {

                Logs.LogError(me, "PublishMessage Failed! ErrorCode: " + me.ErrorCode);
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "PublishMessage failed, exception info: " + ex.Message);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Subscribes the given queue to a topic so that the queue receives that topic's messages.
        /// </summary>
        public Task<bool> Subscribe(string SubscriptionName, string QueueName, string Region = "cn-hangzhou", string AccountId = "0000000000000000", string TopicName = "")
        {
            try
            {
                Topic topic = GetNavieTopic(TopicName);
                // The endpoint is the queue's resource name built from region, account and queue;
                // for example Region cn-hangzhou and QueueName orders give
                // acs:mns:cn-hangzhou:{AccountId}:queues/orders.
                topic.Subscribe(SubscriptionName, $"acs:mns:{Region}:{AccountId}:queues/{QueueName}");
            }
            catch (MNSException me)
            {
                Logs.LogError(me, "Subscribe Failed! ErrorCode: " + me.ErrorCode);
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Logs.LogError(ex, "Subscribe failed, exception info: " + ex.Message);
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

    }
}
