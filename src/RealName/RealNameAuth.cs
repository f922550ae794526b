/*
 * Checks an ID number and name against an HTTP API configured by RealNameAuthOptions. Each call
 * posts a form with APPCODE authorization to ApiUrl, logs the raw reply, and throws on a
 * non-success status. Otherwise it copies top-level JSON fields into a RealNameResult.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuasaRio.Aliyun.RealName.Models;

namespace QuasaRio.Aliyun.RealName
{
    public class RealNameAuth: IRealNameAuth
    {
        System.Net.Http.IHttpClientFactory httpClientFactory;
        ILogger<RealNameAuth> logger;
        RealNameAuthOptions realNameAuthOptions;
        public RealNameAuth(System.Net.Http.IHttpClientFactory httpClientFactory, ILogger<RealNameAuth> logger, IOptions<RealNameAuthOptions> options) {
            this.realNameAuthOptions = options.Value;
            this.httpClientFactory = httpClientFactory;
            this.logger = logger;
        }
        /// <summary>
        /// Returns a result even when verification fails, so callers must read IsSuccess; only a
        /// non-success status or an unparsable body throws.
        /// </summary>
        public async Task<RealNameResult> VerifyIDCard(string idno, string name)
        {
            RealNameResult ret = new RealNameResult();
            using (var httpClient=httpClientFactory.CreateClient())
            {
                logger.LogInformation("VerifyIDCard");
                // Headers are set on a client made for this call alone, so the AppCode does not
                // carry over into other requests.
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("APPCODE", realNameAuthOptions.AppCode);

                var formContent = new System.Net.Http.FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("idNo", idno),
                    new KeyValuePair<string, string>("name",name)
                });
                var postRet = await httpClient.PostAsync(realNameAuthOptions.ApiUrl,formContent);
                    // The body is read before the status check so that failed replies are logged
                    // with their content too.
                    var strRet = await postRet.Content.ReadAsStringAsync();
                logger.LogInformation("VerifyIDCard:请求返回:"+strRet);
                if (!postRet.IsSuccessStatusCode)
                {
                    logger.LogError("VerifyIDCard:请求失败:" + strRet);
                    throw new Exception("VerifyIDCard请求失败");
                }
                // Value<string> gives null for a missing key, so absent fields leave the matching
                // result properties null. The call still returns, and only RespCode decides
                // IsSuccess.
                var jRet = JToken.Parse(strRet);
                ret.Age = jRet.Value<string>("age");
                ret.Birthday = jRet.Value<string>("birthday");
                ret.City = jRet.Value<string>("city");
                ret.County = jRet.Value<string>("county");
                ret.IdNo = jRet.Value<string>("idNo");
                ret.Name = jRet.Value<string>("name");
                ret.Province = jRet.Value<string>("province");
                ret.RespCode = jRet.Value<string>("respCode");
                ret.RespMessage = jRet.Value<string>("respMessage");
                ret.Sex = jRet.Value<string>("sex");
            }
            return ret;
        }
    }
}
