// Local stand-in for the Alibaba Cloud RocketMQ HTTP SDK (Aliyun.MQ) and the message queue service.
// State lives in this process, one topic per endpoint, instance and topic name; every consumer
// group keeps its own delivery state, so each group gets every message.
using System.Collections.Concurrent;
using Aliyun.MQ.Model;
using Aliyun.MQ.Model.Exp;
using Aliyun.MQ.Util;

namespace Aliyun.MQ
{
    public class MQClient
    {
        private static readonly ConcurrentDictionary<string, TopicState> Topics = new();
        private readonly string endpoint;

        /// <summary>
        /// The access key pair is ignored, so any keys work here, while the real service refuses
        /// requests signed with keys it does not know.
        /// </summary>
        public MQClient(string accessKeyId, string accessKeySecret, string endpoint)
        {
            this.endpoint = endpoint;
        }

        public MQProducer GetProducer(string instanceId, string topicName) => new MQProducer(Topic(instanceId, topicName));

        public MQConsumer GetConsumer(string instanceId, string topicName, string groupId, string messageTag)
            => new MQConsumer(Topic(instanceId, topicName), groupId ?? "", messageTag);

        /// <summary>
        /// Any instance and topic name is accepted and created on first use, and so is any group id
        /// when consuming; the real service fails for a topic or group that was never created in
        /// the instance.
        /// </summary>
        private TopicState Topic(string instanceId, string topicName)
            => Topics.GetOrAdd($"{endpoint}|{instanceId}|{topicName}", _ => new TopicState());
    }

    internal class TopicState
    {
        public readonly List<TopicMessage> Messages = new();
        // Group id to message id to the delivery state of that message in the group.
        public readonly Dictionary<string, Dictionary<string, Delivery>> Groups = new();
    }

    internal class Delivery
    {
        public bool Acked;
        public long VisibleFrom;
        public string ReceiptHandle;
    }

    public class MQProducer
    {
        private readonly TopicState topic;

        internal MQProducer(TopicState topic)
        {
            this.topic = topic;
        }

        public TopicMessage PublishMessage(TopicMessage topicMessage)
        {
            var stored = new TopicMessage(topicMessage.Body, topicMessage.MessageTag)
            {
                Id = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                StartDeliverTime = topicMessage.StartDeliverTime,
            };
            lock (topic)
            {
                topic.Messages.Add(stored);
                Monitor.PulseAll(topic);
            }
            topicMessage.Id = stored.Id;
            return topicMessage;
        }
    }

    public class MQConsumer
    {
        /// <summary>
        /// How long a delivered message that is not acked stays hidden before it is delivered again.
        /// </summary>
        public static TimeSpan RedeliveryPeriod { get; set; } = TimeSpan.FromMinutes(5);

        private readonly TopicState topic;
        private readonly string groupId;
        private readonly string[] tags;

        internal MQConsumer(TopicState topic, string groupId, string messageTag)
        {
            this.topic = topic;
            this.groupId = groupId;
            MessageTag = messageTag;
            tags = (messageTag ?? "").Split("||", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        public string MessageTag { get; }

        public List<Message> ConsumeMessage(uint batchSize, uint waitSeconds)
        {
            long deadline = AliyunSDKUtils.GetNowTimeStamp() + waitSeconds * 1000L;
            lock (topic)
            {
                if (!topic.Groups.TryGetValue(groupId, out var deliveries))
                {
                    topic.Groups[groupId] = deliveries = new Dictionary<string, Delivery>();
                }
                while (true)
                {
                    long now = AliyunSDKUtils.GetNowTimeStamp();
                    var result = new List<Message>();
                    foreach (var message in topic.Messages)
                    {
                        if (result.Count >= batchSize) break;
                        if (tags.Length > 0 && !tags.Contains(message.MessageTag)) continue;
                        if (message.StartDeliverTime > now) continue;
                        if (!deliveries.TryGetValue(message.Id, out var delivery))
                        {
                            deliveries[message.Id] = delivery = new Delivery();
                        }
                        if (delivery.Acked || delivery.VisibleFrom > now) continue;
                        delivery.VisibleFrom = now + (long)RedeliveryPeriod.TotalMilliseconds;
                        delivery.ReceiptHandle = Guid.NewGuid().ToString("N");
                        result.Add(new Message { Id = message.Id, Body = message.Body, MessageTag = message.MessageTag, ReceiptHandle = delivery.ReceiptHandle });
                    }
                    if (result.Count > 0)
                    {
                        return result;
                    }
                    if (now >= deadline)
                    {
                        throw new MessageNotExistException("No message arrived within the wait time.");
                    }
                    // Checks again at least every 100 ms, so delayed and hidden messages are seen soon after they are due.
                    Monitor.Wait(topic, (int)Math.Min(100, deadline - now));
                }
            }
        }

        /// <summary>
        /// Receipt handles that match no delivery, or a group that never consumed, are ignored
        /// without error; the real consumer throws AckMessageException naming the handles it could
        /// not ack.
        /// </summary>
        public void AckMessage(List<string> receiptHandles)
        {
            lock (topic)
            {
                if (!topic.Groups.TryGetValue(groupId, out var deliveries)) return;
                foreach (var delivery in deliveries.Values.Where(d => d.ReceiptHandle != null && receiptHandles.Contains(d.ReceiptHandle)))
                {
                    delivery.Acked = true;
                }
            }
        }
    }
}

namespace Aliyun.MQ.Model
{
    public class TopicMessage
    {
        public TopicMessage(string body, string messageTag = null)
        {
            Body = body;
            MessageTag = messageTag;
        }

        public string Id { get; set; }
        public string Body { get; }
        public string MessageTag { get; }
        /// <summary>
        /// Unix time in milliseconds before which the message is not delivered; 0 delivers at once.
        /// </summary>
        public long StartDeliverTime { get; set; }
    }

    public class Message
    {
        public string Id { get; set; }
        public string Body { get; set; }
        public string MessageTag { get; set; }
        public string ReceiptHandle { get; set; }
    }
}

namespace Aliyun.MQ.Model.Exp
{
    public class MessageNotExistException : Exception
    {
        public MessageNotExistException(string message) : base(message)
        {
        }
    }
}

namespace Aliyun.MQ.Util
{
    public static class AliyunSDKUtils
    {
        public static long GetNowTimeStamp() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
