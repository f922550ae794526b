/*
 * Broker connection settings for both the producer and the consumer service; Port is normalised
 * when it is read.
 */
using RabbitMQ.Client;

namespace QuasaRio.Aliyun.RabbitMQ
{
    public class RabbitMQOptions
    {
        //账号
        public string UserName { get; set; }
        //口令
        public string Password { get; set; }
        //虚拟主机
        public string VirtualHost { get; set; }
        //服务器地址
        public string HostName { get; set; }
        //端口
        private int port;
        /// <summary>
        /// Example: a configured 0 or -3 reads as DefaultPort, while 5673 reads as 5673; the field
        /// itself keeps the raw value.
        /// </summary>
        public int Port { 
            get
            {
                if (port <= 0)
                {
                    return Protocols.DefaultProtocol.DefaultPort;
                }
                return port;
            }
            set
            {
                port = value;
            }
        }
    }
}
