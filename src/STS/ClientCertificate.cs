/*
 * Issues temporary credentials through the STS `AssumeRole` call. The constructor builds one ACS
 * client from the region and key pair in `STSOptions`. Each `GetAcsCertificate` call then requests
 * the configured role under the given session name and returns the raw response body parsed as
 * JSON.
 */
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Sts.Model.V20150401;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System.Text;

namespace QuasaRio.Aliyun.STS
{
    public class ClientCertificate : IClientCertificate
    {
        private STSOptions sTSOptions;
        private IClientProfile profile;
        private DefaultAcsClient client;
        public ClientCertificate(IOptions<AliyunOptions> _options)
        {
            sTSOptions = _options.Value.STSOptions;
            profile = DefaultProfile.GetProfile(sTSOptions.Region, sTSOptions.AccessKeyId, sTSOptions.SecretAccessKey);
            client = new DefaultAcsClient(profile);
        }
        public JToken GetAcsCertificate(string roleSessionName, long durationSeconds = 3600)
        {
            AssumeRoleRequest request = new AssumeRoleRequest();
            request.RoleArn = sTSOptions.RoleArn;
            request.RoleSessionName = roleSessionName;
            // The lifetime is given in seconds; the default of 3600 is one hour.
            request.DurationSeconds = durationSeconds;
            var response = client.GetAcsResponse(request);
            // The whole response is returned as JSON rather than typed fields, so callers read the
            // credential properties from it themselves.
            return JToken.Parse(Encoding.Default.GetString(response.HttpResponse.Content));
        }
    }
}
