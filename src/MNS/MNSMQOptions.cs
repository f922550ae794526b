/*
 * Credentials, endpoint and default topic name that MNSMQ reads from AliyunOptions.
 */
namespace QuasaRio.Aliyun.MNS
{
    public class MNSMQOptions
    {
        public string AccessKeyId { get; set; }
        public string AccessKeySecret { get; set; }
        public string Endpoint { get; set; }
        public string TopicName { get; set; }
    }
}
