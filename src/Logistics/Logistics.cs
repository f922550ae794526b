/*
 * Queries a logistics HTTP service. Each method creates a client and sends a GET with an APPCODE
 * authorization header and URL-encoded query values. It then rejects a non-success status and an
 * empty body. A showapi_res_code of "0" means success, and the showapi_res_body part is
 * deserialized into the model types. Any other code, or a reply missing expected fields, throws
 * inside the try and is logged and replaced by a new exception.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Web;
using QuasaRio.Aliyun.Logistics.Models;

namespace QuasaRio.Aliyun.Logistics
{
    public class Logistics : ILogistics
    {
        private IHttpClientFactory _httpClientFactory;
        private ILogger<Logistics> _logger;
        private LogisticsOptions _logisticsOptions;

        /// <summary>
        /// Options are read once here, so ApiUrl and AppCode stay as they were when this instance
        /// was built.
        /// </summary>
        public Logistics(IHttpClientFactory httpClientFactory, ILogger<Logistics> logger, IOptions<LogisticsOptions> options)
        {
            _logisticsOptions = options.Value;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        /// <summary>
        /// 根据物流公司名称列表
        /// </summary>
        /// <param name="expName">物流公司名称，支持模糊查询，空或查询所有</param>
        /// <param name="maxSize">每页总记录数，最大100条</param>
        /// <param name="page">当前页码</param>
        /// <returns></returns>
        public async Task<List<ExpressListItem>> QueryExpressList(string expName, int maxSize, int page)
        {
            // On success this list is replaced by the deserialized expressList; every other path
            // throws.
            List<ExpressListItem> expresses = new List<ExpressListItem>();

            using (HttpClient httpClient = _httpClientFactory.CreateClient())
            {
                _logger.LogInformation($"物流公司查询:[{expName}]");
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("APPCODE", _logisticsOptions.AppCode);

                // expName is URL encoded, so characters such as & or # in it stay in the value.
                var responseMessage = await httpClient.GetAsync($"{_logisticsOptions.ApiUrl}/showapi_expressList?expName={HttpUtility.UrlEncode(expName)}&maxSize={maxSize}&page={page}");
                var stringResults = await responseMessage.Content.ReadAsStringAsync();
                if (!responseMessage.IsSuccessStatusCode)
                {
                    // The failure message here leaves out the response body, unlike
                    // QueryLogisticsTracking.
                    throw new Exception($"QueryExpressList请求失败");
                }
                if (string.IsNullOrEmpty(stringResults))
                {
                    throw new Exception($"QueryExpressList校验失败");
                }
                // A body that is not a JSON object throws from Parse before the try, so it is not
                // logged.
                JObject jsons = JObject.Parse(stringResults);
                if (jsons == null)
                {
                    throw new Exception($"QueryExpressList校验失败");
                }
                try
                {
                    // The code is compared as text, so a numeric 0 and the string "0" both count
                    // as success.
                    if (jsons["showapi_res_code"].ToString() == "0")
                    {
                        expresses = jsons["showapi_res_body"]["expressList"].ToObject<List<ExpressListItem>>();
                    }
                    else
                    {
                        string msg = jsons["showapi_res_error"]?.ToString();
                        // The catch below also catches this throw, so the caller sees only the
                        // generic message; the showapi_res_error text reaches just the error log.
                        throw new Exception($"QueryExpressList查询失败{msg}");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.ToString());
                    throw new Exception($"QueryExpressList查询失败");
                }
            }
            return expresses;
        }

        /// <summary>
        /// 查询物流轨迹
        /// </summary>
        /// <param name="company">快递公司编号，可通过快递公司列表接口查询</param>
        /// <param name="nu">快递单号</param>
        /// <param name="phone">顺丰单号，顺丰速运必填，其他快递公司非必填。</param>
        /// <param name="callback_url">回调链接</param>
        /// <returns></returns>
        public async Task<LogisticsTrackingResult> QueryLogisticsTracking(string company, string nu, string phone, string callback_url)
        {
            // Replaced whole by the deserialized body on success.
            LogisticsTrackingResult result = new LogisticsTrackingResult();

            using (HttpClient httpClient = _httpClientFactory.CreateClient())
            {
                _logger.LogInformation($"物流轨迹查询:[{company}][{nu}][{phone}][{callback_url}]");
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("APPCODE", _logisticsOptions.AppCode);

                // Parameters are URL encoded; the phone number is also written to the information
                // log above.
                var responseMessage = await httpClient.GetAsync($"{_logisticsOptions.ApiUrl}/showapi_expInfo?com={HttpUtility.UrlEncode(company)}&nu={HttpUtility.UrlEncode(nu)}&phone={HttpUtility.UrlEncode(phone)}&callback_url={HttpUtility.UrlEncode(callback_url)}");
                var stringResults = await responseMessage.Content.ReadAsStringAsync();
                // The full response body is logged and also appended to every failure message from
                // here on.
                _logger.LogInformation($"物流轨迹查询结果:[{stringResults}]");
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new Exception($"QueryLogisticsTracking请求失败{stringResults}");
                }
                if (string.IsNullOrEmpty(stringResults))
                {
                    throw new Exception($"QueryLogisticsTracking校验失败");
                }
                JObject jsons = JObject.Parse(stringResults);
                if (jsons == null)
                {
                    throw new Exception($"QueryLogisticsTracking校验失败{stringResults}");
                }
                try
                {
                    if (jsons["showapi_res_code"].ToString() == "0")
                    {
                        // Only the showapi_res_body object is mapped; its JSON fields match the
                        // lowercase property names of LogisticsTrackingResult.
                        result = jsons["showapi_res_body"].ToObject<LogisticsTrackingResult>();
                    }
                    else
                    {
                        string msg = jsons["showapi_res_error"]?.ToString();
                        // The catch below also catches this throw, so the rethrown message carries
                        // this text plus the body a second time.
                        throw new Exception($"QueryLogisticsTracking查询失败{msg}{stringResults}");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.ToString());
                    // The new exception holds the original message and the body text but not the
                    // original exception.
                    throw new Exception($"QueryLogisticsTracking查询失败{ex.Message}{stringResults}");
                }
            }
            return result;
        }
    }
}
