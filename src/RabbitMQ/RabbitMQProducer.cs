/*
 * Publishes messages to RabbitMQ over one connection opened in the constructor and one channel
 * reused across calls. The channel is created on the first publish and again whenever the previous
 * one has closed, so callers never open it themselves. Dispose closes the channel and then the
 * connection.
 */
using Microsoft.Extensions.Options;
using RabbitMQ.Client;
using System;
using System.Text;

namespace QuasaRio.Aliyun.RabbitMQ
{
    public class RabbitMQProducer : IRabbitMQProducer,IDisposable
    {
        private RabbitMQOptions rabbitMQOptions;
        IConnection connection;
        IModel channel;
        public RabbitMQProducer(IOptions<RabbitMQOptions> options)
        {
            rabbitMQOptions = options.Value;
            var factory = new ConnectionFactory();
            factory.UserName = rabbitMQOptions.UserName;
            factory.Password = rabbitMQOptions.Password;
            factory.VirtualHost = rabbitMQOptions.VirtualHost;
            factory.HostName = rabbitMQOptions.HostName;
            factory.Port = rabbitMQOptions.Port;
            connection = factory.CreateConnection();
        }

        public void Dispose()
        {
            // The channel is closed first, then the connection; each step is skipped when that
            // object was never created or is already closed.
            if (channel !=null && channel.IsOpen)
            {
                channel.Close();
            }
            if (connection != null && connection.IsOpen)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Lets the caller fill the message properties through the callback before publishing. The
        /// returned MessageId is whatever the callback set, so it stays unset when there is no
        /// callback or the callback assigns no id.
        /// </summary>
        public string PublishMessage(byte[] messageBody, string exchangeName, string routingKey, Action<IBasicProperties>? basicProperties)
        {
            if (channel == null || !channel.IsOpen)
            {
                channel = connection.CreateModel();
            }
            IBasicProperties properties = channel.CreateBasicProperties();
            if (basicProperties != null) {
                basicProperties(properties);
            }
            channel.BasicPublish(exchangeName, routingKey, properties, messageBody);
            return properties.MessageId;
        }

        public string PublishMessage(string messageBody, string exchangeName, string routingKey, Action<IBasicProperties> basicProperties = null)
        {
            // A null or empty string returns an empty string and publishes nothing; a non-empty
            // body is sent as its UTF-8 bytes.
            if (string.IsNullOrEmpty(messageBody))
            {
                return string.Empty;
            }

            if (channel == null || !channel.IsOpen)
            {
                channel = connection.CreateModel();
            }
            var properties = channel.CreateBasicProperties(); 
            if (basicProperties != null) {
                basicProperties(properties);
            }
            channel.BasicPublish(exchangeName, routingKey, properties, Encoding.UTF8.GetBytes(messageBody));


            return properties.MessageId;
        }
    }
}
