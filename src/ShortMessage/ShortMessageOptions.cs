namespace QuasaRio.Aliyun.ShortMessage
{
    /// <summary>
    /// 阿里云短信配置（阿里云接口需要 基本弃用 根据实际情况重写）
    /// </summary>
    public class ShortMessageOptions
    {
        /// <summary>
        /// Key id sent to the SMS service; SecretAccessKey below is its secret pair.
        /// </summary>
        public string AccessKeyId { get; set; }

        public string SecretAccessKey { get; set; }

        /// <summary>
        /// 接入点
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// 点名
        /// </summary>
        public string EndpointName { get; set; }

        /// <summary>
        /// 地域
        /// </summary>
        public string Region { get; set; }
    }
}
