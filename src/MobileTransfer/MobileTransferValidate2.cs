/*
 * Checks that a mobile number, name and ID card number belong together by posting them as a form
 * to the configured ApiUrl with an APPCODE authorization header. Failures in the request and in
 * parsing are caught. Callers get a MobileTransferResult whose IsSuccess and ErrMsg describe the
 * outcome rather than an exception. Each reply is logged with its gateway request id and error
 * headers.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace QuasaRio.Aliyun.MobileTransfer
{

    public class MobileTransferValidate2 : IMobileTransferValidate
    {
        private readonly IOptions<MobileTransferOptions> _mobileTransferOptions;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<MobileTransferValidate2> _logger;
        public MobileTransferValidate2(
            IOptions<MobileTransferOptions> mobileTransferOptions,
            IHttpClientFactory httpClientFactory, ILogger<MobileTransferValidate2> logger)
        {
            _mobileTransferOptions = mobileTransferOptions;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        public async Task<MobileTransferResult> Validate(string mobile, string name, string idcard)
        {
            // Starts as a failure with a generic message, which 403 and 500 replies keep when they
            // carry no error header.
            MobileTransferResult resultObj = new MobileTransferResult { ErrMsg = "实名校验失败" };
            _logger.LogInformation("聚美智数实名认证");
            using (var httpClient = _httpClientFactory.CreateClient())
            {
                try
                {

                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", _mobileTransferOptions.Value.AppCode);

                    var ret = await httpClient.PostAsync(_mobileTransferOptions.Value.ApiUrl, new FormUrlEncodedContent(
                        new List<KeyValuePair<string, string>>{
                            new ("idcard", idcard),
                            new ("name", name),
                            new ("mobile", mobile)
                        }));
                    string content = await ret.Content.ReadAsStringAsync();
                    // Missing headers leave these out values null, hence the ?. checks when
                    // logging and reading them.
                    ret.Headers.TryGetValues("X-Ca-Request-Id", out var RequestId);
                    ret.Headers.TryGetValues("X-Ca-Error-Code", out var CaErrorCode);
                    ret.Headers.TryGetValues("X-Ca-Error-Message", out var CaErrorMessage);
                    // The status is logged as its number, e.g. 403 for Forbidden.
                    _logger.LogInformation($"聚美智数实名认证 状态码 {(int)ret.StatusCode} {RequestId?.FirstOrDefault()} {CaErrorCode?.FirstOrDefault()} {CaErrorMessage?.FirstOrDefault()} 返回 {content}");
                    // On 200 the body decides: code 200 with data.result 0 is a match, and code
                    // 200 with any other result is a mismatch, both taking data.desc as the
                    // message; any other code fails with msg. For example
                    // {code:200,data:{result:1,desc:...}} gives IsSuccess false.
                    if (ret.StatusCode == HttpStatusCode.OK)
                    {
                        JToken jToken = JToken.Parse(content);
                        if (jToken.Value<int>("code") == 200)
                        {
                            if (jToken.Value<JToken>("data").Value<int>("result") == 0)
                            {
                                resultObj.IsSuccess = true;
                                resultObj.ErrMsg = jToken.Value<JToken>("data").Value<string>("desc");
                            }
                            else
                            {
                                resultObj.IsSuccess = false;
                                resultObj.ErrMsg = jToken.Value<JToken>("data").Value<string>("desc");
                            }
                        }
                        else
                        {
                            resultObj.IsSuccess = false;
                            resultObj.ErrMsg = jToken.Value<string>("msg");
                        }
                    }
                    else if (ret.StatusCode == HttpStatusCode.Forbidden || ret.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        resultObj.IsSuccess = false;
                        resultObj.ErrMsg = CaErrorMessage?.FirstOrDefault() ?? resultObj.ErrMsg;
                    }
                    else
                    {
                        // Other statuses are expected to carry a JSON body with msg; a non-JSON
                        // body throws into the catch below.
                        JToken jToken = JToken.Parse(content);
                        resultObj.IsSuccess = false;
                        resultObj.ErrMsg = jToken.Value<string>("msg");
                    }
                }
                catch (Exception ex)
                {
                    // Network, parsing and missing-field errors all land here and are reported as
                    // a failed result rather than rethrown.
                    _logger.LogError(ex, $"聚美智数实名认证 请求异常：{ex.ToString()}");
                    resultObj.IsSuccess = false;
                    resultObj.ErrMsg = "校验接口异常:" + ex.Message;
                }
            }

            return resultObj;


        }
    }
}
