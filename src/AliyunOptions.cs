/*
 * Groups the settings of several Aliyun services into one options object. `AddAliyun` configures
 * it, and services read their own section through `IOptions<AliyunOptions>`: `RocketMQProducer`
 * reads `RocketMQOptions`, `ClientCertificate` reads `STSOptions` and `ObjectStorage` reads
 * `StorageOptions`.
 */
using QuasaRio.Aliyun.AFS;
using QuasaRio.Aliyun.Logs;
using QuasaRio.Aliyun.Market;
using QuasaRio.Aliyun.MNS;
using QuasaRio.Aliyun.Mongo;
using QuasaRio.Aliyun.OCR;
using QuasaRio.Aliyun.RabbitMQ;
using QuasaRio.Aliyun.Redis;
using QuasaRio.Aliyun.RocketMQ;
using QuasaRio.Aliyun.STS;
using QuasaRio.Aliyun.Storage;

namespace QuasaRio.Aliyun
{
    public class AliyunOptions
    {
        public LogsOptions? LogsOptions { get; set; }
        public StorageOptions? StorageOptions { get; set; }

        public STSOptions? STSOptions { get; set; }
        public RedisOptions? RedisOptions { get; set; }
        /// <summary>
        /// A list rather than one entry, because `RocketMQProducer` picks the entry whose
        /// `RocketMQName` equals the name given on each publish.
        /// </summary>
        public List<RocketMQOptions>? RocketMQOptions { get; set; }
        public ViolationQueryOptions ViolationQueryOptions { get; set; }


        public MNSMQOptions? MNSMQOptions { get; set; }

        public AFSOptions AFSOptions { get; set; }




        /// <summary>
        /// 身份证识别配置
        /// </summary>
        public OcrIDCardOptions OcrIDCardOptions { get; set; }

        /// <summary>
        /// MongoDB连接配置，由BaseMongo读取
        /// </summary>
        public MongoOptions MongoOptions { get; set; }
    }
}
