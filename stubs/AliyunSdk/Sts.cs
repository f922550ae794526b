// Local stand-in for the Alibaba Cloud core and STS SDKs (Aliyun.Acs.Core, Aliyun.Acs.Sts) and the
// security token service. No token service is rebuilt: AssumeRole issues fresh random credentials
// that expire DurationSeconds from now; nothing checks or accepts them.
using System.Security.Cryptography;
using System.Text;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Sts.Model.V20150401;
using Newtonsoft.Json;

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        private DefaultProfile(string regionId)
        {
            RegionId = regionId;
        }

        public string RegionId { get; }

        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret) => new DefaultProfile(regionId);
    }
}

namespace Aliyun.Acs.Core
{
    public class DefaultAcsClient
    {
        public DefaultAcsClient(IClientProfile profile)
        {
        }

        /// <summary>
        /// The role is never looked up and RoleSessionName is not checked, so any role ARN gets
        /// credentials here; the real service requires a session name and refuses roles it cannot
        /// assume.
        /// </summary>
        public AssumeRoleResponse GetAcsResponse(AssumeRoleRequest request)
        {
            if (string.IsNullOrEmpty(request.RoleArn))
            {
                throw new ClientException("MissingRoleArn", "RoleArn is mandatory for this action.");
            }
            if (request.DurationSeconds < 900 || request.DurationSeconds > 3600)
            {
                throw new ClientException("InvalidParameter.DurationSeconds", "DurationSeconds must be between 900 and 3600.");
            }
            string body = JsonConvert.SerializeObject(new
            {
                RequestId = Guid.NewGuid().ToString().ToUpperInvariant(),
                AssumedRoleUser = new
                {
                    Arn = $"{request.RoleArn}/{request.RoleSessionName}",
                    AssumedRoleId = $"{RandomText(12)}:{request.RoleSessionName}",
                },
                Credentials = new
                {
                    AccessKeyId = "STS." + RandomText(18),
                    AccessKeySecret = RandomText(30),
                    SecurityToken = RandomText(64),
                    Expiration = DateTime.UtcNow.AddSeconds(request.DurationSeconds).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                },
            });
            return new AssumeRoleResponse { HttpResponse = new HttpResponse { Content = Encoding.UTF8.GetBytes(body) } };
        }

        private static string RandomText(int length)
            => Convert.ToHexString(RandomNumberGenerator.GetBytes(length))[..length];
    }

    public class HttpResponse
    {
        public byte[] Content { get; set; }
    }

    public class ClientException : Exception
    {
        public ClientException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}

namespace Aliyun.Acs.Sts.Model.V20150401
{
    public class AssumeRoleRequest
    {
        public string RoleArn { get; set; }
        public string RoleSessionName { get; set; }
        public long DurationSeconds { get; set; } = 3600;
    }

    public class AssumeRoleResponse
    {
        public Aliyun.Acs.Core.HttpResponse HttpResponse { get; set; }
    }
}
