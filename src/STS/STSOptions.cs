/*
 * Key pair, region and role ARN that `ClientCertificate` uses for `AssumeRole`.
 */
namespace QuasaRio.Aliyun.STS
{
    public class STSOptions
    {
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string Region { get; set; }
        public string RoleArn { get; set; }
    }
}
