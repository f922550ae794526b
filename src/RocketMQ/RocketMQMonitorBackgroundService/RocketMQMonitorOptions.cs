namespace QuasaRio.Aliyun.RocketMQ.RocketMQMonitorBackgroundService
{
    // RocketMQ监控选项类
    public class RocketMQMonitorOptions
    {
        //访问密钥ID
        public string AccessKeyId { get; set; }
        //访问密钥
        public string SecretAccessKey { get; set; }
        //接入点
        public string Endpoint { get; set; }
        //主题名称
        public string TopicName { get; set; }
        //实例ID
        public string InstanceId { get; set; }
        //消费组ID
        public string GroupId { get; set; }
        //消息标签
        public string MessageTag { get; set; }
        //一次接收的消息数量
        public int ReceiveMessageNumber { get; set; }
        //接收等待时间
        public int ReceiveMessageTime { get; set; }
    }
}
