/*
 * Calls two remote services through IFaceIdCard: a face-versus-ID-card comparison posted to
 * ApiUrl, and a liveness flow posted to LifeCheckApiUrl. Each request builds a new HttpClient,
 * adds an APPCODE authorization header from the options, and posts a form-encoded body; the raw
 * reply is logged and then parsed with Newtonsoft into the Models types. The liveness flow needs
 * two calls in order: LifeCheckInitV2 returns an order number as token and a check URL, and once
 * the user has finished that page, LifeCheckResult or LifeCheckResultV2 takes the same order
 * number and yields the face image URL.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuasaRio.Aliyun.FaceIdCard.Models;
using QuasaRio.Aliyun.Logistics;

namespace QuasaRio.Aliyun.FaceIdCard
{
    public class NewFaceIdCard : IFaceIdCard
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<FaceIdCard> _logger;
        private readonly FaceIdCardOptions _faceIdCardOptions;

        /// <summary>
        /// Options are read once here through options.Value; every request then takes AppCode and
        /// both base URLs from this instance.
        /// </summary>
        public NewFaceIdCard(IHttpClientFactory httpClientFactory, ILogger<FaceIdCard> logger, IOptions<FaceIdCardOptions> options)
        {
            _faceIdCardOptions = options.Value;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        /// <summary>
        /// 人像比对
        /// </summary>
        /// <param name="name"></param>
        /// <param name="idCard"></param>
        /// <param name="url"></param>
        /// <param name="images"></param>
        /// <returns></returns>
        public async Task<FaceIdCardResult> Compare(string name, string idCard, string url, string images)
        {
            // The Authorization header is set on DefaultRequestHeaders, which belong to this
            // client instance only, so each call builds its own client.
            using var httpClient = _httpClientFactory.CreateClient();
            // 姓名、身份证号与人像不写入日志
            _logger.LogInformation("人像比对_请求");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", _faceIdCardOptions.AppCode);
            // 设置请求参数
            var postdata = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("idcard", idCard),
                new KeyValuePair<string, string>("name", name),
                new KeyValuePair<string, string>("image", images),
                new KeyValuePair<string, string>("url", url)
            });

            // The path is joined to ApiUrl by plain string concatenation.
            var ret = await httpClient.PostAsync(_faceIdCardOptions.ApiUrl + "/api-mall/api/face_id_card_yi_suo/check", postdata);
            var res = await ret.Content.ReadAsStringAsync();
            // The HTTP status code is only logged; success is decided from the parsed body alone,
            // so a non-2xx reply with a JSON body is handled like any other.
            _logger.LogInformation("活体检测_结果:[" + res + "] 状态码:" + ret.StatusCode.ToString());
            // An empty body throws here, outside the try block, so this message reaches the caller
            // without the wrapping applied below.
            if (string.IsNullOrEmpty(res))
            {
                throw new Exception("活体检测校验失败");
            }

            // 处理返回结果
            try
            {
                // Anything thrown inside this block is caught below and rethrown with a new
                // prefix, the inner message and the raw body. This includes the explicit throw for
                // a null parse result, so in that case the body appears twice in the final
                // message.
                var post = JsonConvert.DeserializeObject<FaceVerifyResponse>(res);
                if (post == null)
                {
                    throw new Exception("活体检测校验失败" + res);
                }

                // A service-level failure returns a non-passing result instead of throwing; Data
                // can be absent then, so the message falls back to the outer Msg.
                if (!post.Success)
                {
                    return new FaceIdCardResult()
                    {
                        IsPass = false,
                        Message = post.Data?.Msg ?? post.Msg
                    };
                }
                // With Success true, Data is read without a null check, and a missing Data ends in
                // the catch block as an exception. Only 1001 passes: a reply with success true and
                // resultCode 1002 still returns IsPass false with Data.Msg.
                if (post.Data.ResultCode != 1001)
                {
                    return new FaceIdCardResult()
                    {
                        IsPass = false,
                        Message = post.Data.Msg
                    };
                }

                return new FaceIdCardResult()
                {
                    IsPass = true,
                    Message = post.Data.Msg
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                throw new Exception("活体检测校验异常" + ex.Message + res);
            }
        }

        /// <summary>
        /// 获取活体检测参数V2（3.0）
        /// </summary>
        /// <param name="returnUrl"></param>
        /// <param name="actionStyle">相机样式 1=弹窗，2=全屏</param>
        /// <param name="actions">动作 mouth=张嘴，blink=眨眼（多个动作英文逗号隔开）</param>
        /// <param name="actionMutex">动作互斥 0 非互斥 （相机样式为全屏时生效 1 互斥</param>
        /// <param name="antiCameraHack">防劫持 0-7  前置摄像头防劫持 1=开启 0=关闭</param>
        /// <param name="title">页面展示的标题</param>
        /// <returns>活体检测参数</returns>
        /// <exception cref="Exception"></exception>
        public Task<LifeCheck> LifeCheckInitV2(string returnUrl, string actionStyle = "1", string actions = "", string actionMutex = "1", string antiCameraHack = "1", string title = "实名认证-活体检测")
        {
            // The string flags become booleans by comparison with "1": "1" gives true, while "0",
            // "" or any other text gives false. The remaining parameters keep BaseLifeCheckInit's
            // defaults: showSuccess, showFail, hideGuidePage, backLiveOn and wxMiniProgram stay
            // false, and foreLiveOn stays true.
            return BaseLifeCheckInit(returnUrl: returnUrl,
                style: actionStyle, // 活动参数的样式
                actionLiveList: actions, // 动作
                actionMutex: actionMutex == "1", // 动作是否互斥
                antiCameraHack: antiCameraHack == "1",
                title: title);
        }

        /// <summary>
        /// 获取活体检测结果
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> LifeCheckResult(string token)
        {
            // Delegates unchanged, so both method names query the same result endpoint.
            return await LifeCheckResultV2(token);
        }

        /// <summary>
        /// 获取活体检测结果v2
        /// </summary>
        /// <param name="token">活体检测init 接口返回的deviceInfo</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<string> LifeCheckResultV2(string token)
        {
            // The token passed in is the order number that BaseLifeCheckInit stored in
            // LifeCheck.token; it is sent as the orderNo field.
            using var httpClient = _httpClientFactory.CreateClient();
            _logger.LogInformation("获取活体检测参数 [" + token + "]");
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", _faceIdCardOptions.AppCode);
            // 设置请求参数
            var postdata = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("orderNo", token)
            });

            // 变更为 公司平台API地址 ['olineapi']['LifeCheckApiUrl'];
            var ret = await httpClient.PostAsync(_faceIdCardOptions.LifeCheckApiUrl + "/api/liveness/h5/result", postdata);
            var res = await ret.Content.ReadAsStringAsync();
            // As in Compare, the status code is logged but not checked; the decision rests on the
            // body.
            _logger.LogInformation("获取活体检测参数:[" + res + "] 状态码:" + ret.StatusCode.ToString());
            if (string.IsNullOrEmpty(res))
            {
                throw new Exception("获取活体检测参数失败");
            }

            // 处理返回结果
            try
            {
                var post = JsonConvert.DeserializeObject<LifeCheckV3Result<LivingCheckResultData>>(res);
                if (post == null)
                {
                    throw new Exception("获取活体检测参数失败" + res);
                }

                // A passing check needs success true, a data object and a result of exactly 1. A
                // result of 2 or any other value throws, with the service's desc text appended
                // when present.
                if (post.Success)
                {
                    if (post.Data == null || post.Data.Result != 1)
                    {
                        throw new Exception("活体检测未通过" + post.Data?.Desc);
                    }

                    // The face image URL is the only output; the order number, request time and
                    // desc are discarded.
                    return post.Data.FaceImageUrl;
                }
                else
                {
                    // Unlike Compare, a reported failure throws rather than returning a value.
                    throw new Exception("活体检测_初始化校验失败" + post.Msg);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                // Every exception from the block above, including the deliberate ones, is rethrown
                // as a plain Exception with the original message and raw body appended. Callers
                // therefore cannot tell the failure kinds apart by type.
                throw new Exception("获取活体检测异常" + ex.Message + res);
            }
        }

        /// <summary>
        /// 基本生成活体检测数据
        /// </summary>
        /// <param name="returnUrl">返回页面 相对连接</param>
        /// <returns></returns>
        private async Task<LifeCheck> BaseLifeCheckInit(string returnUrl, string style = "1", string actionLiveList = "", bool actionMutex = false, bool antiCameraHack = true, string title = "实名认证-活体检测", bool showSuccess = false, bool showFail = false, bool hideGuidePage = false, bool foreLiveOn = true, bool backLiveOn = false, bool wxMiniProgram = false)
        {
            // The view is filled only when success is true, and every other path throws, so a
            // returned view has always passed through the assignments below.
            var view = new LifeCheck();
            using var httpClient = _httpClientFactory.CreateClient();
            _logger.LogInformation($"活体检测_初始化:[{returnUrl}][{title}][{wxMiniProgram}][{actionLiveList}][{style}][{actionMutex}][{antiCameraHack}][{showSuccess}][{showFail}][{hideGuidePage}][{foreLiveOn}][{backLiveOn}]");
            // Boolean fields go into the form through bool.ToString, so the service receives the
            // text True or False.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", _faceIdCardOptions.AppCode);
            // 设置请求参数
            var postdata = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("returnUrl", returnUrl),
                new KeyValuePair<string, string>("title", title),
            new KeyValuePair<string, string>("wxMiniProgram", wxMiniProgram.ToString()),
            new KeyValuePair<string, string>("actionLiveList", actionLiveList),
            new KeyValuePair<string, string>("style", style),
            new KeyValuePair<string, string>("actionMutex", actionMutex.ToString()),
            new KeyValuePair<string, string>("antiCameraHack", antiCameraHack.ToString()),
            new KeyValuePair<string, string>("showSuccess", showSuccess.ToString()),
            new KeyValuePair<string, string>("showFail", showFail.ToString()),
            new KeyValuePair<string, string>("hideGuidePage", hideGuidePage.ToString()),
            new KeyValuePair<string, string>("foreLiveOn", foreLiveOn.ToString()),
            new KeyValuePair<string, string>("backLiveOn", backLiveOn.ToString())
            });

            // 变更为 公司平台API地址
            var ret = await httpClient.PostAsync(_faceIdCardOptions.LifeCheckApiUrl + "/api/liveness/h5/token", postdata);
            var res = await ret.Content.ReadAsStringAsync();
            _logger.LogInformation("活体检测_初始化结果:[" + res + "] 状态码:" + ret.StatusCode.ToString());


            if (string.IsNullOrEmpty(res))
            {
                throw new Exception("活体检测_初始化校验失败");
            }

            // 处理返回结果
            try
            {
                var post = JsonConvert.DeserializeObject<LifeCheckV3Result<LivingDetectData>>(res);
                if (post == null)
                {
                    throw new Exception("活体检测_初始化校验失败" + res);
                }

                // When success is true, Data is read without a null check; a missing data object
                // ends in the catch block as a wrapped exception.
                if (post.Success)
                {
                    // The order number doubles as the token that LifeCheckResultV2 later sends
                    // back as orderNo.
                    view.token = post.Data.OrderNo;
                    view.checkUrl = post.Data.Url;
                }
                else
                {
                    throw new Exception("活体检测_初始化校验失败" + post.Msg);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                throw new Exception("活体检测_初始化校验异常" + ex.Message + res);
            }

            return view;
        }
    }
}
