/*
 * Checks whether a mobile number, a person's name and an ID card number belong together by calling
 * the configured HTTP API, and reduces the reply to a success flag. Validate gets a client from
 * the factory, sends the configured AppCode in an APPCODE authorization header and the three
 * values as query parameters, then logs the raw reply body. The check passes only when the reply
 * JSON has success true and data.result equal to "0". Every failure, including a bad status, an
 * unparseable body, missing fields or a network error, is logged and returned as IsSuccess false
 * instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace QuasaRio.Aliyun.MobileTransfer
{
    public class MobileTransferOptions
    {
        public string ApiUrl { get; set; }
        public string AppCode { get; set; }
    }

    public class MobileTransferResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// 错误提示
        /// </summary>
        public string ErrMsg { get; set; }
    }

    public class MobileTransferValidate : IMobileTransferValidate
    {
        private readonly IOptions<MobileTransferOptions> _mobileTransferOptions;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<MobileTransferValidate> _logger;
        public MobileTransferValidate(IOptions<MobileTransferOptions> mobileTransferOptions, IHttpClientFactory httpClientFactory, ILogger<MobileTransferValidate> logger)
        {
            _mobileTransferOptions = mobileTransferOptions;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        public async Task<MobileTransferResult> Validate(string mobile, string name, string idcard)
        {
            // ErrMsg is set here and is not changed further down, so even a passing result carries
            // this text; callers should decide by IsSuccess alone.
            MobileTransferResult resultObj = new MobileTransferResult() { ErrMsg = "实名校验失败" };

            using (var httpClient = _httpClientFactory.CreateClient())
            {
                try
                {
                    // The AppCode is read from the options on every call, so a changed options
                    // value is picked up without rebuilding the service.
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("APPCODE", _mobileTransferOptions.Value.AppCode);

                    // The values are URL encoded into the query string.
                    var ret = await httpClient.GetAsync($"{_mobileTransferOptions.Value.ApiUrl}?mobile={System.Web.HttpUtility.UrlEncode(mobile)}&name={System.Web.HttpUtility.UrlEncode(name)}&idcard={System.Web.HttpUtility.UrlEncode(idcard)}");
                    string result = await ret.Content.ReadAsStringAsync();
                    _logger.LogInformation("MobileTransferValidate:" + result);

                    // The body is read before this check so that a non-success status can put the
                    // reply text into the exception message, which the catch below logs.
                    if (!ret.IsSuccessStatusCode)
                    {
                        throw new Exception("MobileTransferValidateq请求失败" + result);
                    }
                    var json = Newtonsoft.Json.Linq.JObject.Parse(result);
                    // Both parts must hold. For example, {"success":true,"data":{"result":"0"}}
                    // passes, while a result of 1 renders as "1" and fails. A missing "result"
                    // renders as an empty string and fails, and a missing "data" throws, which
                    // lands in the catch.
                    if (Convert.ToBoolean(json["success"]) && $"{json["data"]["result"]}" == "0")
                    {
                        resultObj.IsSuccess = true;
                    }
                    else
                    {
                        resultObj.IsSuccess = false;
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions stop here and are not rethrown, so every error path ends in a
                    // returned result with IsSuccess false.
                    _logger.LogError(ex.ToString());
                    resultObj.IsSuccess = false;
                }
            }

            return resultObj;
        }
    }

}
