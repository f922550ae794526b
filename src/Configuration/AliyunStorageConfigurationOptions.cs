namespace QuasaRio.Aliyun.Configuration
{
    /// <summary>
    /// Settings for reading one JSON configuration file from an OSS bucket. All values default to
    /// empty strings, so an unset ConfigurationFileName fails inside Load rather than at
    /// construction.
    /// </summary>
    public class AliyunStorageConfigurationOptions
    {
        /// <summary>
        /// 阿里云AccessKeyId
        /// </summary>
        public string AccessKeyId { get; set; } = string.Empty;
        /// <summary>
        /// 阿里云AccessKeySecret
        /// </summary>
        public string AccessKeySecret { get; set; } = string.Empty;
        /// <summary>
        /// 阿里云Endpoint
        /// </summary>
        public string Endpoint { get; set; } = string.Empty;
        /// <summary>
        /// 阿里云BucketName
        /// </summary>
        public string BucketName { get; set; } = string.Empty;
        /// <summary>
        /// 配置文件名称必须是json
        /// </summary>
        public string ConfigurationFileName { get; set; } = string.Empty;
    }
}
