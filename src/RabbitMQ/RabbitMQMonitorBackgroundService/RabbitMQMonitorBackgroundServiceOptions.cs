/*
 * Binds the consumer service's settings: one broker connection plus the queues to consume, with
 * one channel for each queue.
 */
using System.Collections.Generic;

namespace QuasaRio.Aliyun.RabbitMQ.RabbitMQMonitorBackgroundService
{
    public class RabbitMQMonitorBackgroundServiceOptions
    {
        public RabbitMQOptions RabbitMQOptions { get; set; }
        public List<RabbitMQMonitorOptions> MonitorOptions { get; set; }
    }
}
