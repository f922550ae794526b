/*
 * Calls an HTTP face and ID card comparison service. Compare posts the name, ID number, image URL
 * and image data as a form with an APPCODE authorization header. It then checks the status and
 * body and maps the JSON reply to a FaceIdCardResult. HTTP errors, an empty body and an unexpected
 * reply shape all surface as exceptions, while a well-formed rejection returns a result with
 * IsPass false.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuasaRio.Aliyun.FaceIdCard.Models;
using QuasaRio.Aliyun.Logistics;

namespace QuasaRio.Aliyun.FaceIdCard
{
    public class FaceIdCard: IFaceIdCard
    {

        private IHttpClientFactory _httpClientFactory;
        private ILogger<FaceIdCard> _logger;
        private FaceIdCardOptions _faceIdCardOptions;

        /// <summary>
        /// 人脸比对
        /// </summary>
        /// <param name="httpClientFactory"></param>
        /// <param name="logger"></param>
        /// <param name="options"></param>
        public FaceIdCard(IHttpClientFactory httpClientFactory, ILogger<FaceIdCard> logger, IOptions<FaceIdCardOptions> options)
        {
            _faceIdCardOptions = options.Value;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        /// <summary>
        /// 人脸 身份证1:1 验证
        /// </summary>
        /// <param name="name"></param>
        /// <param name="idCard"></param>
        /// <param name="url"></param>
        /// <param name="images"></param>
        /// <returns></returns>
        public async Task<FaceIdCardResult> Compare(string name, string idCard, string url, string images)
        {
            FaceIdCardResult result = new FaceIdCardResult();
            using (HttpClient httpClient = _httpClientFactory.CreateClient())
            {
                // The name, ID number and image data are kept out of the log.
                _logger.LogInformation("人脸比对查询");
                // A new client is created for each call, so this header applies to this request
                // only.
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("APPCODE", _faceIdCardOptions.AppCode);

                var responseMessage = await httpClient.PostAsync(_faceIdCardOptions.ApiUrl + "/face-idcard/compare", new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("name", name),
                    new KeyValuePair<string, string>("idcard", idCard),
                    new KeyValuePair<string, string>("url", url),
                    new KeyValuePair<string, string>("image", images)
                }));
                var stringResults = await responseMessage.Content.ReadAsStringAsync();
                // The raw response body is logged in full and also appended to the exception
                // messages below.
                _logger.LogInformation($"人脸比对查询结果:[{stringResults}]");
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new Exception($"人脸比对请求失败{stringResults}");
                }
                if (string.IsNullOrEmpty(stringResults))
                {
                    throw new Exception($"人脸比对校验失败");
                }
                // Invalid JSON throws from Parse here, outside the try, so it is neither logged
                // nor rewrapped.
                JObject jsons = JObject.Parse(stringResults);
                if (jsons == null)
                {
                    throw new Exception($"人脸比对校验失败{stringResults}");
                }
                try
                {
                    // A missing field such as data or data.msg throws inside this try. It is
                    // logged, then rethrown with the message and body but without the original
                    // exception as inner exception.
                    if (jsons["code"].ToString() == "200")
                    {
                        short incorrect = Convert.ToInt16(jsons["data"]["incorrect"]);
                        double score = Convert.ToDouble(jsons["data"]["score"]);
                        string msg = jsons["data"]["msg"].ToString();
                        result.IsPass=false;
                        // Both values are needed to pass. Incorrect 100 with score 0.6 passes,
                        // while score 0.59 or incorrect 101 fails and leaves IsPass false.
                        if (incorrect==100 && score >= 0.6)
                        {
                            result.IsPass = true;
                        }
                        result.Message = msg;
                    }
                    else
                    {
                        // A code other than 200 still reads data.msg for the message, so a reply
                        // without data goes to the catch.
                        string msg = jsons["data"]["msg"].ToString();
                        result.IsPass = false;
                        result.Message = msg;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.ToString());
                    throw new Exception($"人脸比对查询异常{ex.Message}{stringResults}");
                }
            }
            return result;
        }

    }
}
