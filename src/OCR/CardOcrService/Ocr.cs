/*
 * Recognizes bank cards, business licenses, ID cards, passports and travel permits through the
 * Alibaba Cloud OCR SDK client, taking the image either as raw bytes or as a URL. The constructor
 * builds a single client from the endpoint and key pair in CardOcrOptions, and every recognize
 * method shares it. Each method follows the same path: it logs the request, calls the matching SDK
 * operation, and logs the reply body. It then parses the reply's Data string as JSON and maps its
 * "data" object onto the result model by property name. Any exception is logged together with the
 * request and rethrown. ID cards differ: their reply nests the fields under "face" or "back", and
 * the method records which side was found.
 */
using AlibabaCloud.SDK.Ocr_api20210707;
using AlibabaCloud.SDK.Ocr_api20210707.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace QuasaRio.Aliyun.OCR.CardOcrService
{
    /// <summary>
    /// https://help.aliyun.com/document_detail/280537.html
    /// </summary>
    public class CardOcrOptions
    {
        /// <summary>
        /// 访问域名
        /// </summary>
        public string Endpoint { get; set; } = string.Empty;

        /// <summary>
        /// 阿里云账号AccessKey
        /// </summary>
        public string AccessKeyId { get; set; } = string.Empty;

        /// <summary>
        /// 阿里云账号AccessKeySecret
        /// </summary>
        public string SecretAccessKey { get; set; } = string.Empty;
    }

    public class CardOcrService : ICardOcrService
    {
        private readonly ILogger<CardOcrService> logger;
        private readonly CardOcrOptions ocrOptions;
        /// <summary>
        /// Created once in the constructor and shared by every recognize call, so the options are
        /// read only at construction.
        /// </summary>
        private readonly Client client;

        /// <summary>
        /// If client creation throws, the error is logged and rethrown, so the service is not built
        /// without a client.
        /// </summary>
        public CardOcrService(IOptions<CardOcrOptions> options, ILogger<CardOcrService> logger)
        {
            this.logger = logger;
            ocrOptions = options.Value;
            try
            {
                // The options name the secret SecretAccessKey, while the SDK config calls it
                // AccessKeySecret; this mapping is the only place the two names meet.
                client = new Client(new AlibabaCloud.OpenApiClient.Models.Config
                {
                    AccessKeyId = ocrOptions.AccessKeyId,
                    AccessKeySecret = ocrOptions.SecretAccessKey,
                    Endpoint = ocrOptions.Endpoint,
                });
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 初始化客户端异常");
                // Rethrowing means the service cannot be built without a working client, so a
                // configuration error shows up when the service is resolved rather than on the
                // first recognize call.
                throw;
            }
        }
        public async Task<Models.BankCardResult> RecognizeBankCard(Models.OcrRequest request)
        {
            // JsonConvert writes the byte array in Body as one base64 string, so this log line
            // grows with the image size.
            logger.LogInformation("阿里云OCR识别 识别银行卡 参数 " + JsonConvert.SerializeObject(request));
            try
            {
                // Null bytes leave Body null rather than becoming an empty stream, and Url is
                // passed on unchanged, so the caller decides which source to send.
                var response = await client.RecognizeBankCardAsync(new RecognizeBankCardRequest
                {
                    Body = request.Body is null ? null : new MemoryStream(request.Body),
                    Url = request.Url,
                });
                logger.LogInformation("阿里云OCR识别 识别银行卡 返回值 " + JsonConvert.SerializeObject(response.Body));
                // Data is itself a JSON string and has to be parsed a second time. If it lacks
                // "data", the indexer returns null and ToObject throws, which the catch logs and
                // rethrows. Model properties with no matching key stay null.
                return JObject.Parse(response.Body.Data)["data"].ToObject<Models.BankCardResult>();
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 识别银行卡 异常 " + JsonConvert.SerializeObject(request));
                // A bare throw keeps the original stack trace and exception type for the caller.
                throw;
            }
        }

        public async Task<Models.BusinessLicenseResult> RecognizeBusinessLicense(Models.OcrRequest request)
        {
            logger.LogInformation("阿里云OCR识别 识别营业执照 参数 " + JsonConvert.SerializeObject(request));
            try
            {
                var response = await client.RecognizeBusinessLicenseAsync(new RecognizeBusinessLicenseRequest
                {
                    Body = request.Body is null ? null : new MemoryStream(request.Body),
                    Url = request.Url,
                });
                logger.LogInformation("阿里云OCR识别 识别营业执照 返回值 " + JsonConvert.SerializeObject(response.Body));
                return JObject.Parse(response.Body.Data)["data"].ToObject<Models.BusinessLicenseResult>();
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 识别营业执照 异常 " + JsonConvert.SerializeObject(request));
                throw;
            }
        }

        public async Task<Models.IDCardResult> RecognizeIDCard(Models.OcrRequest request)
        {
            logger.LogInformation("阿里云OCR识别 识别身份证 参数 " + JsonConvert.SerializeObject(request));
            try
            {
                var response = await client.RecognizeIdcardAsync(new RecognizeIdcardRequest
                {
                    Body = request.Body is null ? null : new MemoryStream(request.Body),
                    Url = request.Url,
                });
                logger.LogInformation("阿里云OCR识别 识别身份证 返回值 " + JsonConvert.SerializeObject(response.Body));
                // The ID card reply puts the fields one level deeper, as data.face.data or
                // data.back.data, rather than directly under data.
                var jToken = JObject.Parse(response.Body.Data)["data"];
                Models.IDCardResult model;
                // Only "face" is tested. Any other reply is read as the back side, and if "back"
                // is also missing, indexing null throws into the catch.
                if(jToken["face"] is not null)
                {
                    model = jToken["face"]["data"].ToObject<Models.IDCardResult>();
                    // IsFace is set after mapping so that it reflects which branch matched,
                    // whatever the mapped JSON held. For example, {"data":{"face":{"data":{...}}}}
                    // gives true.
                    model.IsFace = true;
                }
                else
                {
                    model = jToken["back"]["data"].ToObject<Models.IDCardResult>();
                    // This must be assigned explicitly because the model's property default is
                    // true, which would otherwise mislabel a back-side result.
                    model.IsFace = false;
                }
                return model;
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 识别身份证 异常 " + JsonConvert.SerializeObject(request));
                throw;
            }
        }

        public async Task<Models.PassportResult> RecognizePassport(Models.OcrRequest request)
        {
            logger.LogInformation("阿里云OCR识别 识别国际护照 参数 " + JsonConvert.SerializeObject(request));
            try
            {
                var response = await client.RecognizePassportAsync(new RecognizePassportRequest
                {
                    Body = request.Body is null ? null : new MemoryStream(request.Body),
                    Url = request.Url,
                });
                logger.LogInformation("阿里云OCR识别 识别国际护照 返回值 " + JsonConvert.SerializeObject(response.Body));
                // The international passport reply maps onto PassportResult in the same way as the
                // other document types, with no side handling.
                return JObject.Parse(response.Body.Data)["data"].ToObject<Models.PassportResult>();
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 识别国际护照 异常 " + JsonConvert.SerializeObject(request));
                throw;
            }
        }

        public async Task<Models.ChinesePassportResult> RecognizeChinesePassport(Models.OcrRequest request)
        {
            logger.LogInformation("阿里云OCR识别 识别中国护照 参数 " + JsonConvert.SerializeObject(request));
            try
            {
                // The request fields are the same as in the other methods; only the SDK operation
                // and the request type differ.
                var response = await client.RecognizeChinesePassportAsync(new RecognizeChinesePassportRequest
                {
                    Body = request.Body is null ? null : new MemoryStream(request.Body),
                    Url = request.Url,
                });
                logger.LogInformation("阿里云OCR识别 识别中国护照 返回值 " + JsonConvert.SerializeObject(response.Body));
                return JObject.Parse(response.Body.Data)["data"].ToObject<Models.ChinesePassportResult>();
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 识别中国护照 异常 " + JsonConvert.SerializeObject(request));
                throw;
            }
        }

        public async Task<Models.ExitEntryPermitToMainlandResult> RecognizeExitEntryPermitToMainland(Models.OcrRequest request)
        {
            logger.LogInformation("阿里云OCR识别 识别来往大陆通行证 参数 " + JsonConvert.SerializeObject(request));
            try
            {
                var response = await client.RecognizeExitEntryPermitToMainlandAsync(new RecognizeExitEntryPermitToMainlandRequest
                {
                    Body = request.Body is null ? null : new MemoryStream(request.Body),
                    Url = request.Url,
                });
                logger.LogInformation("阿里云OCR识别 识别来往大陆通行证 返回值 " + JsonConvert.SerializeObject(response.Body));
                // Mainland travel permit fields are taken directly from data, and any key without
                // a matching property is dropped.
                return JObject.Parse(response.Body.Data)["data"].ToObject<Models.ExitEntryPermitToMainlandResult>();
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 识别来往大陆通行证 异常 " + JsonConvert.SerializeObject(request));
                throw;
            }
        }

        public async Task<Models.ExitEntryPermitToHKResult> RecognizeExitEntryPermitToHK(Models.OcrRequest request)
        {
            logger.LogInformation("阿里云OCR识别 识别港澳台通行证 参数 " + JsonConvert.SerializeObject(request));
            try
            {
                var response = await client.RecognizeExitEntryPermitToHKAsync(new RecognizeExitEntryPermitToHKRequest
                {
                    Body = request.Body is null ? null : new MemoryStream(request.Body),
                    Url = request.Url,
                });
                logger.LogInformation("阿里云OCR识别 识别港澳台通行证 返回值 " + JsonConvert.SerializeObject(response.Body));
                // The Hong Kong permit follows the same parse-and-map step, so a reply without
                // "data" throws here and is logged and rethrown.
                return JObject.Parse(response.Body.Data)["data"].ToObject<Models.ExitEntryPermitToHKResult>();
            }
            catch (System.Exception e)
            {
                logger.LogError(e, "阿里云OCR识别 识别港澳台通行证 异常 " + JsonConvert.SerializeObject(request));
                throw;
            }
        }
    }
}
