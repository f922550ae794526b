/*
 * Tests IRocketMQProducer, the monitor started by AddRocketMQMonitor and the RocketMQ class
 * against an MQ endpoint named anew for each test instance. The producer finds its settings by
 * RocketMQName. The monitor subscribes by group and tag, hands each batch to Monitor and
 * acknowledges the receipt handles Monitor returns. Received messages collect in the shared Inbox,
 * so the test can assert on them after the host stops.
 */
using System.Collections.Concurrent;
using Aliyun.MQ;
using Aliyun.MQ.Model;
using Aliyun.MQ.Model.Exp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using QuasaRio.Aliyun.RocketMQ;
using QuasaRio.Aliyun.RocketMQ.RocketMQMonitorBackgroundService;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// IRocketMQProducer and AddRocketMQMonitor on the RocketMQ stand-in.
    /// </summary>
    public class RocketMQTests
    {
        private readonly string endpoint = "http://mq-" + Guid.NewGuid().ToString("N");

        private void Configure(AliyunOptions o) => o.RocketMQOptions = new List<RocketMQOptions>
        {
            new() { RocketMQName = "orders", Endpoint = endpoint, InstanceId = "i1", TopicName = "order-topic", AccessKeyId = "id", SecretAccessKey = "secret" },
        };

        public class Order
        {
            public int OrderId { get; set; }
        }

        public class Inbox
        {
            public readonly ConcurrentQueue<Message> Received = new();
        }

        public class Monitor : IRocketMQMonitor
        {
            private readonly Inbox inbox;

            public Monitor(Inbox inbox)
            {
                this.inbox = inbox;
            }

            public List<string> ReceiveMessage(RocketMQMonitorOptions rocketMQMonitorOptions, List<Message> messages)
            {
                messages.ForEach(inbox.Received.Enqueue);
                // Returning every receipt handle acknowledges the whole batch.
                return messages.Select(m => m.ReceiptHandle).ToList();
            }
        }

        [Fact]
        public async Task APublishedMessageReachesTheMonitorAndIsAcked()
        {
            // Shortens the redelivery period to one second, so within the 2.5-second wait below an
            // unacknowledged message would be delivered again and Assert.Single would fail.
            MQConsumer.RedeliveryPeriod = TimeSpan.FromSeconds(1);
            var inbox = new Inbox();
            using var host = new HostBuilder().ConfigureServices(services =>
            {
                services.AddLogging();
                services.AddSingleton(inbox);
                services.AddAliyun(Configure).AddRocketMQMonitor<Monitor>(o => o.MonitorOptions = new List<RocketMQMonitorOptions>
                {
                    new() { Endpoint = endpoint, InstanceId = "i1", TopicName = "order-topic", GroupId = "GID_test", MessageTag = "created", ReceiveMessageNumber = 16, ReceiveMessageTime = 1 },
                });
            }).Build();
            await host.StartAsync();

            // The object body is sent as JSON, {"OrderId":7}, and the returned id is the message
            // id the consumer sees.
            string id = host.Services.GetRequiredService<IRocketMQProducer>().PublishMessage("created", new Order { OrderId = 7 }, "orders");
            host.Services.GetRequiredService<IRocketMQProducer>().PublishMessage("cancelled", "skipped by the tag", "orders");

            Assert.True(await Support.Eventually(() => !inbox.Received.IsEmpty));
            await Task.Delay(2500);
            await host.StopAsync();
            var message = Assert.Single(inbox.Received);
            Assert.Equal(id, message.Id);
            Assert.Equal("{\"OrderId\":7}", message.Body);
        }

        [Fact]
        public void ADeliverTimeHoldsTheMessageBackAndAnUnknownNameThrows()
        {
            var producer = Support.Aliyun(Configure).GetRequiredService<IRocketMQProducer>();
            var consumer = new MQClient("id", "secret", endpoint).GetConsumer("i1", "order-topic", "GID_delay", "");

            // A DeliverTime of 2 holds the message back, so a one-second wait finds nothing and a
            // three-second wait finds it.
            producer.PublishMessage("created", "later", "orders", DeliverTime: 2);

            Assert.Throws<MessageNotExistException>(() => consumer.ConsumeMessage(1, 1));
            Assert.Equal("later", Assert.Single(consumer.ConsumeMessage(1, 3)).Body);
            // A RocketMQName with no matching options throws a plain Exception.
            var error = Assert.Throws<Exception>(() => producer.PublishMessage(new TopicMessage("x", "created"), "missing"));
            Assert.Equal("RocketMQOptions配置信息不存在", error.Message);
        }

        [Fact]
        public async Task TheOlderRocketMQClassPublishesToItsGroupsConsumerAndLogsTheId()
        {
            string folder = Support.TempFolder();
            var services = Support.Aliyun(o => { Configure(o); o.RocketMQOptions[0].GroupId = "GID_older"; },
                s => s.AddAliyunLogs(o => { o.Endpoint = folder; o.Project = "app"; o.LogStore = "main"; }));
            // ActivatorUtilities builds RocketMQ.RocketMQ from the provider, which also supplies
            // the log service that AddAliyunLogs registered with a folder as its endpoint.
            var rocketMQ = ActivatorUtilities.CreateInstance<RocketMQ.RocketMQ>(services);

            string id = await rocketMQ.PublishMessage(7, "body");

            var message = Assert.Single((await rocketMQ.GetConsumer("7")).ConsumeMessage(1, 1));
            Assert.Equal(id, message.Id);
            // Reads one minute either side of now; the publish should have written exactly one
            // Information entry containing the id.
            var logged = await services.GetRequiredService<Logs.ILogs>().GetLogs(DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now.AddMinutes(1), "", false, 0, 10);
            Assert.Equal("Information", Assert.Single(logged)["level"]);
            Assert.Contains(id, logged[0]["content"]);
        }
    }
}
