/*
 * Connection and logging settings passed to LogHelper and AliyunLogger; LogsOption is a constant
 * equal to the class name, and ExtendHeaderTracking starts as an empty list.
 */
namespace QuasaRio.Aliyun.Logs
{
    public class LogsOptions
    {
        public const string LogsOption = "LogsOptions";
        public string Endpoint { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string Project { get; set; }
        public string LogStore { get; set; }

        public string IgnoreFeature { get; set; }

        public List<string> ExtendHeaderTracking { get; set; } = new List<string>();
    }
}
