/*
 * Performs the same identity check as RealNameAuth against an API with a different shape. It posts
 * cardNo and realName, then reads a nested result object and maps its isok flag to the RespCode
 * convention that RealNameResult.IsSuccess expects. Failures at any stage surface as exceptions: a
 * non-success status, an empty body, JSON that isn't an object, or a reply missing the nested
 * objects. Age and County are never filled here and stay null.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using QuasaRio.Aliyun.RealName.Models;

namespace QuasaRio.Aliyun.RealName
{
    public class RealNameAuthV2 : IRealNameAuth
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly RealNameAuthOptions _realNameAuthOptions;
        private readonly ILogger<RealNameAuthV2> _logger;

        public RealNameAuthV2(IHttpClientFactory httpClientFactory, IOptions<RealNameAuthOptions> realNameAuthOptions, ILogger<RealNameAuthV2> logger)
        {
            _httpClientFactory = httpClientFactory;
            _realNameAuthOptions = realNameAuthOptions.Value;
            _logger = logger;
        }

        public async Task<RealNameResult> VerifyIDCard(string idno, string name)
        {
            var ret = new RealNameResult();
            using (var httpClient = _httpClientFactory.CreateClient())
            {
                _logger.LogInformation("VerifyIDCard");
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("APPCODE", _realNameAuthOptions.AppCode);

                var formContent = new System.Net.Http.FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("cardNo", idno),
                    new KeyValuePair<string, string>("realName",name)
                });
                var postRet = await httpClient.PostAsync(_realNameAuthOptions.ApiUrl, formContent);
                var strRet = await postRet.Content.ReadAsStringAsync();
                _logger.LogInformation("VerifyIDCard:请求返回:" + strRet);
                if (!postRet.IsSuccessStatusCode)
                {
                    _logger.LogError("VerifyIDCard:请求失败:" + strRet);
                    throw new Exception("VerifyIDCard请求失败");
                }
                // An empty reply is rejected before parsing, since JObject.Parse would otherwise
                // throw a JSON reader error instead of this message.
                if (string.IsNullOrEmpty(strRet))
                {
                    throw new Exception("VerifyIDCard校验失败");
                }

                // Parse runs outside the try below, so a body that isn't a JSON object propagates
                // the parser's own exception.
                var respJson = Newtonsoft.Json.Linq.JObject.Parse(strRet);

                if (respJson == null)
                {
                    throw new Exception("VerifyIDCard校验失败");
                }
                // The null-conditional only guards the last key. A missing result or IdCardInfor
                // makes the chained indexer throw, and the catch turns that into the generic
                // validation exception.
                try
                {
                    ret.Birthday = respJson["result"]["IdCardInfor"]["birthday"]?.ToString();
                    ret.City = respJson["result"]["IdCardInfor"]["city"]?.ToString();
                    ret.IdNo = respJson["result"]["idcard"]?.ToString();
                    ret.Name = respJson["result"]["realname"]?.ToString();
                    ret.Province = respJson["result"]["IdCardInfor"]["province"]?.ToString();
                    // Example: isok true serialises to "True", lower-cases to "true" and maps to
                    // "0000". false, a string such as "no", or a missing isok (the chain yields
                    // null) all map to "1111".
                    ret.RespCode = (respJson["result"]["isok"]?.ToString().ToLower() == "true" ? "0000" : "1111");
                    ret.RespMessage = respJson["reason"]?.ToString();
                    ret.Sex = respJson["result"]["IdCardInfor"]["sex"]?.ToString();
                }
                catch (Exception)
                {
                    throw new Exception("VerifyIDCard校验失败");
                }
            }
            return ret;
        }
    }
}
