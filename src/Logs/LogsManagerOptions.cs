/*
 * Connection settings that Logs reads once in its constructor to build its client and choose its
 * default LogStore.
 */
using QuasaRio.Aliyun.Logs;

namespace QuasaRio.Aliyun.Logs
{
    public class LogsManagerOptions
    {
        public string Endpoint { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string Project { get; set; }
        public string LogStore { get; set; }
    }

}
