/*
 * Requests temporary credentials for a role through IClientCertificate and checks the expiry,
 * token and assumed-role ARN of the answer. It also checks that a too-long duration fails.
 */
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Aliyun.STS;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    public class STSTests
    {
        private readonly IClientCertificate certificate = Support.Aliyun(o => o.STSOptions = new STSOptions
        {
            AccessKeyId = "id", SecretAccessKey = "secret", Region = "cn-hangzhou", RoleArn = "acs:ram::1:role/uploader",
        }).GetRequiredService<IClientCertificate>();

        [Fact]
        public void CredentialsExpireAfterTheDuration()
        {
            var result = certificate.GetAcsCertificate("user-7", 900);

            var expiration = result["Credentials"].Value<DateTime>("Expiration").ToUniversalTime();
            // The test requests 900 seconds, and the range allows ten seconds for the call's own
            // time.
            Assert.InRange(expiration, DateTime.UtcNow.AddSeconds(890), DateTime.UtcNow.AddSeconds(901));
            Assert.False(string.IsNullOrEmpty(result["Credentials"].Value<string>("SecurityToken")));
            // The session name user-7 is appended to the role ARN.
            Assert.Equal("acs:ram::1:role/uploader/user-7", result["AssumedRoleUser"].Value<string>("Arn"));
        }

        [Fact]
        public void ADurationOutOfRangeThrows()
        {
            Assert.ThrowsAny<Exception>(() => certificate.GetAcsCertificate("user-7", 7200));
        }
    }
}
