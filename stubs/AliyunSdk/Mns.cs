// Local stand-in for the Alibaba Cloud MNS SDK (Aliyun.MNS) and the message service's queues and
// topics. State lives in this process, one account per endpoint.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Aliyun.MNS.Model;

namespace Aliyun.MNS
{
    public interface IMNS
    {
        Queue CreateQueue(CreateQueueRequest request);
        Queue GetNativeQueue(string queueName);
        void DeleteQueue(DeleteQueueRequest request);
        Topic CreateTopic(CreateTopicRequest request);
        Topic GetNativeTopic(string topicName);
        void DeleteTopic(string topicName);
    }

    public class MNSClient : IMNS
    {
        private static readonly ConcurrentDictionary<string, Account> Accounts = new();
        private readonly Account account;

        /// <summary>
        /// The access key pair is ignored, so requests succeed with any keys; the real service
        /// refuses requests signed with keys it does not know.
        /// </summary>
        public MNSClient(string accessKeyId, string accessKeySecret, string endpoint)
        {
            account = Accounts.GetOrAdd(endpoint ?? "", _ => new Account());
        }

        public Queue CreateQueue(CreateQueueRequest request)
        {
            // Creating a queue under a name that is taken keeps the existing queue and its first
            // attributes without complaint, while the real service answers QueueAlreadyExist when
            // the new attributes differ.
            account.Queues.TryAdd(request.QueueName, new QueueState(request.Attributes));
            return GetNativeQueue(request.QueueName);
        }

        public Queue GetNativeQueue(string queueName) => new Queue(account, queueName);

        public void DeleteQueue(DeleteQueueRequest request) => account.Queues.TryRemove(request.QueueName, out _);

        public Topic CreateTopic(CreateTopicRequest request)
        {
            account.Topics.TryAdd(request.TopicName, new ConcurrentDictionary<string, string>());
            return GetNativeTopic(request.TopicName);
        }

        public Topic GetNativeTopic(string topicName) => new Topic(account, topicName);

        public void DeleteTopic(string topicName) => account.Topics.TryRemove(topicName, out _);
    }

    internal class Account
    {
        public readonly ConcurrentDictionary<string, QueueState> Queues = new();
        // Topic name to its subscriptions: subscription name to queue name.
        public readonly ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Topics = new();

        public QueueState Queue(string name) => Queues.TryGetValue(name, out var queue)
            ? queue : throw new MNSException("QueueNotExist", $"The queue {name} does not exist.");
    }

    internal class StoredMessage
    {
        public string Id;
        public string Body;
        public DateTime Enqueued;
        public DateTime VisibleFrom;
        public string ReceiptHandle;
    }

    internal class QueueState
    {
        public readonly QueueAttributes Attributes;
        public readonly List<StoredMessage> Messages = new();

        public QueueState(QueueAttributes attributes)
        {
            Attributes = attributes;
        }
    }

    public class Queue
    {
        private readonly Account account;
        private readonly string name;

        internal Queue(Account account, string name)
        {
            this.account = account;
            this.name = name;
        }

        public SendMessageResponse SendMessage(SendMessageRequest request)
        {
            var queue = account.Queue(name);
            if (Encoding.UTF8.GetByteCount(request.MessageBody ?? "") > queue.Attributes.MaximumMessageSize)
            {
                throw new MNSException("InvalidArgument", "The message body is larger than MaximumMessageSize.");
            }
            var message = new StoredMessage { Id = Guid.NewGuid().ToString("N").ToUpperInvariant(), Body = request.MessageBody, Enqueued = DateTime.UtcNow, VisibleFrom = DateTime.UtcNow };
            lock (queue)
            {
                queue.Messages.Add(message);
                Monitor.PulseAll(queue);
            }
            return new SendMessageResponse { MessageId = message.Id, HttpStatusCode = HttpStatusCode.Created };
        }

        public ReceiveMessageResponse ReceiveMessage(uint waitSeconds)
        {
            var queue = account.Queue(name);
            DateTime deadline = DateTime.UtcNow.AddSeconds(waitSeconds);
            lock (queue)
            {
                while (true)
                {
                    DateTime now = DateTime.UtcNow;
                    queue.Messages.RemoveAll(m => m.Enqueued.AddSeconds(queue.Attributes.MessageRetentionPeriod) <= now);
                    var message = queue.Messages.FirstOrDefault(m => m.VisibleFrom <= now);
                    if (message != null)
                    {
                        message.VisibleFrom = now.AddSeconds(queue.Attributes.VisibilityTimeout);
                        message.ReceiptHandle = Guid.NewGuid().ToString("N");
                        // The received message carries only its id, body and receipt handle; the
                        // real service also reports details such as the enqueue time and how many
                        // times the message was received.
                        return new ReceiveMessageResponse { Message = new Message { Id = message.Id, Body = message.Body, ReceiptHandle = message.ReceiptHandle } };
                    }
                    if (now >= deadline)
                    {
                        throw new MNSException("MessageNotExist", "The queue has no message to receive.");
                    }
                    // Wakes on a send, or at the latest when a hidden message becomes visible again.
                    DateTime next = queue.Messages.Select(m => m.VisibleFrom).Append(deadline).Min();
                    Monitor.Wait(queue, next - now);
                }
            }
        }

        public void DeleteMessage(string receiptHandle)
        {
            var queue = account.Queue(name);
            lock (queue)
            {
                if (queue.Messages.RemoveAll(m => m.ReceiptHandle != null && m.ReceiptHandle == receiptHandle) == 0)
                {
                    throw new MNSException("ReceiptHandleError", "The receipt handle is not valid.");
                }
            }
        }

        public void DeleteMessage(DeleteMessageRequest request) => DeleteMessage(request.ReceiptHandle);
    }

    public class Topic
    {
        private readonly Account account;
        private readonly string name;

        internal Topic(Account account, string name)
        {
            this.account = account;
            this.name = name;
        }

        public void PublishMessage(string messageBody)
        {
            foreach (string queueName in Subscriptions().Values)
            {
                if (account.Queues.ContainsKey(queueName))
                {
                    new Queue(account, queueName).SendMessage(new SendMessageRequest(messageBody));
                }
            }
        }

        /// <summary>
        /// endpoint is a queue resource name: acs:mns:region:account:queues/name.
        /// </summary>
        public void Subscribe(string subscriptionName, string endpoint)
        {
            int index = endpoint?.IndexOf(":queues/", StringComparison.Ordinal) ?? -1;
            if (index < 0)
            {
                throw new MNSException("InvalidArgument", "The endpoint is not a queue resource name.");
            }
            Subscriptions()[subscriptionName] = endpoint.Substring(index + ":queues/".Length);
        }

        private ConcurrentDictionary<string, string> Subscriptions() => account.Topics.TryGetValue(name, out var subscriptions)
            ? subscriptions : throw new MNSException("TopicNotExist", $"The topic {name} does not exist.");
    }

    public class MNSException : Exception
    {
        public MNSException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}

namespace Aliyun.MNS.Model
{
    public class QueueAttributes
    {
        public uint VisibilityTimeout { get; set; } = 30;
        public uint MaximumMessageSize { get; set; } = 65536;
        public uint MessageRetentionPeriod { get; set; } = 345600;
        public uint PollingWaitSeconds { get; set; }
    }

    public class CreateQueueRequest
    {
        public string QueueName { get; set; }
        public QueueAttributes Attributes { get; } = new QueueAttributes();
    }

    public class DeleteQueueRequest
    {
        public DeleteQueueRequest(string queueName)
        {
            QueueName = queueName;
        }

        public string QueueName { get; }
    }

    public class CreateTopicRequest
    {
        public string TopicName { get; set; }
    }

    public class SendMessageRequest
    {
        public SendMessageRequest(string messageBody)
        {
            MessageBody = messageBody;
        }

        public string MessageBody { get; }
    }

    public class SendMessageResponse
    {
        public string MessageId { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }
    }

    public class ReceiveMessageResponse
    {
        public Message Message { get; set; }
    }

    public class Message
    {
        public string Id { get; set; }
        public string Body { get; set; }
        public string ReceiptHandle { get; set; }
    }

    public class DeleteMessageRequest
    {
        public DeleteMessageRequest(string receiptHandle)
        {
            ReceiptHandle = receiptHandle;
        }

        public string ReceiptHandle { get; }
    }
}
