using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using QuasaRio.Aliyun.RabbitMQ;
using QuasaRio.Aliyun.RabbitMQ.RabbitMQMonitorBackgroundService;
using RabbitMQ.Client;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// AddRabbitMQ and AddRabbitMQMonitor against the local rabbitmq-server.
    /// </summary>
    public class RabbitMQTests
    {
        private static readonly RabbitMQOptions Connection = new() { HostName = "127.0.0.1", UserName = "guest", Password = "guest", VirtualHost = "/" };

        public class Inbox
        {
            /// <summary>
            /// Null makes the first delivery throw, false rejects it, and true accepts it at once.
            /// </summary>
            public bool? FirstAnswer;
            public int Deliveries;
            /// <summary>
            /// Continuations run asynchronously, so the awaiting test does not resume inside the
            /// handler's call.
            /// </summary>
            public readonly TaskCompletionSource<RabbitMessage> Received = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public class Monitor : IRabbitMQMonitor
        {
            private readonly Inbox inbox;

            public Monitor(Inbox inbox)
            {
                this.inbox = inbox;
            }

            public Task<bool> ReceiveMessage(RabbitMQOptions rabbitMQOptions, RabbitMQMonitorOptions rabbitMQMonitorOptions, RabbitMessage rabbitMessage)
            {
                // The first delivery answers FirstAnswer, or throws when it is null; later ones yield true.
                if (Interlocked.Increment(ref inbox.Deliveries) == 1 && inbox.FirstAnswer != true)
                {
                    return inbox.FirstAnswer == false ? Task.FromResult(false) : throw new InvalidOperationException("handler failed");
                }
                inbox.Received.TrySetResult(rabbitMessage);
                return Task.FromResult(true);
            }
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 2)]
        [InlineData(null, 2)]
        public async Task APublishedMessageIsRequeuedUntilTheMonitorYieldsTrueAndThenAcked(bool? firstAnswer, int deliveries)
        {
            // A new queue name for each run keeps runs from reading each other's leftover
            // messages.
            string queue = "quasario-test-" + Guid.NewGuid().ToString("N");
            using var connection = new ConnectionFactory { HostName = Connection.HostName, UserName = "guest", Password = "guest" }.CreateConnection();
            using var channel = connection.CreateModel();
            // Bound before the host starts, because the service declares and binds it in the background.
            channel.QueueDeclare(queue, durable: true, exclusive: false, autoDelete: false);
            // Routes by exact key through the broker's built-in amq.direct exchange, with the
            // queue name as the key.
            channel.QueueBind(queue, "amq.direct", queue);
            var inbox = new Inbox { FirstAnswer = firstAnswer };
            using var host = new HostBuilder().ConfigureServices(services =>
            {
                services.AddSingleton(inbox);
                services.AddRabbitMQ(o => { o.HostName = Connection.HostName; o.UserName = Connection.UserName; o.Password = Connection.Password; o.VirtualHost = Connection.VirtualHost; });
                services.AddRabbitMQMonitor<Monitor>(o =>
                {
                    o.RabbitMQOptions = Connection;
                    o.MonitorOptions = new List<RabbitMQMonitorOptions> { new() { QueueName = queue, ExchangeName = "amq.direct", RoutingKey = queue } };
                });
            }).Build();
            await host.StartAsync();

            host.Services.GetRequiredService<IRabbitMQProducer>().PublishMessage("hello", "amq.direct", queue);
            var message = await inbox.Received.Task.WaitAsync(TimeSpan.FromSeconds(15));
            // Gives the broker time to handle the acknowledgement before the delivery count and
            // queue depth are read.
            await Task.Delay(300);
            await host.StopAsync();

            Assert.Equal("hello", message.MessageBody);
            Assert.Equal(deliveries, inbox.Deliveries);
            // Zero messages left shows the accepted delivery was acknowledged, not requeued.
            Assert.Equal(0u, channel.QueueDeclarePassive(queue).MessageCount);
            channel.QueueDelete(queue);
        }
    }
}
