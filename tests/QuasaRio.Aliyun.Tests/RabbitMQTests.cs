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
            public bool Answer;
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
                inbox.Received.TrySetResult(rabbitMessage);
                return Task.FromResult(inbox.Answer);
            }
        }

        [Theory]
        [InlineData(true, 0u)]
        [InlineData(false, 1u)]
        public async Task APublishedMessageReachesTheMonitorAndIsAckedOnlyWhenItYieldsTrue(bool answer, uint leftInQueue)
        {
            string queue = "quasario-test-" + Guid.NewGuid().ToString("N");
            using var connection = new ConnectionFactory { HostName = Connection.HostName, UserName = "guest", Password = "guest" }.CreateConnection();
            using var channel = connection.CreateModel();
            // Bound before the host starts, because the service declares and binds it in the background.
            channel.QueueDeclare(queue, durable: true, exclusive: false, autoDelete: false);
            channel.QueueBind(queue, "amq.direct", queue);
            var inbox = new Inbox { Answer = answer };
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
            await Task.Delay(300);
            await host.StopAsync();

            Assert.Equal("hello", message.MessageBody);
            Assert.Equal(leftInQueue, channel.QueueDeclarePassive(queue).MessageCount);
            channel.QueueDelete(queue);
        }
    }
}
