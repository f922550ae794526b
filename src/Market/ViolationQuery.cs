/*
 * Queries a marketplace HTTP API with an engine number, frame number, prefix and number,
 * authenticating with the AppCode from AliyunOptions. The four values go into the query string. A
 * status of 0 in the JSON reply returns its result node, and any other status throws with the
 * reply's msg.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuasaRio.Aliyun;
using Microsoft.Extensions.Options;

namespace QuasaRio.Aliyun.Market
{
    public class ViolationQuery : IViolationQuery
    {
        private ViolationQueryOptions violationQueryOptions;
        IHttpClientFactory httpClientFactory;
        public ViolationQuery(IHttpClientFactory _httpClientFactory,
             IOptions<AliyunOptions> options
        )
        {
            violationQueryOptions = options.Value.ViolationQueryOptions;
            httpClientFactory = _httpClientFactory;
        }

        public async Task<JToken> Query(string EngineNo, string FrameNo, string Prefix, string Num)
        {
            string url = $"https://jisuqgclwz.market.alicloudapi.com/illegal/query?engineno={EngineNo}&frameno={FrameNo}&lsnum={Num}&lsprefix={Prefix}";
            using (var httpClient = httpClientFactory.CreateClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", violationQueryOptions.AppCode);
                // The HTTP status code is not checked; the body's status field alone decides the
                // outcome, and a non-JSON body makes JToken.Parse throw.
                var response = await httpClient.GetAsync(url);
                var content = await response.Content.ReadAsStringAsync();
                var jsonObj = JToken.Parse(content);
                if (jsonObj.Value<int>("status") == 0)
                {
                    return jsonObj.Value<JToken>("result");
                }
                else
                {
                    throw new Exception("查询失败:" + jsonObj.Value<string>("msg"));
                }
            }
        }
    }
}
