namespace QuasaRio.Aliyun.RocketMQ
{
    public class RocketMQOptions
    {

        /// <summary>
        /// 名称
        /// </summary>
        public string? RocketMQName { get; set; }

        public string? AccessKeyId { get; set; }
        public string? SecretAccessKey { get; set; }
        public string? Endpoint { get; set; }

        public string? TopicName { get; set; }
        /// <summary>
        /// Passed with TopicName when the producer is created.
        /// </summary>
        public string InstanceId { get; set; }
        /// <summary>
        /// 消费组ID, passed when a consumer is created.
        /// </summary>
        public string? GroupId { get; set; }
    }
}
