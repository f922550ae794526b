// Local stand-in for the Alibaba Cloud OCR SDK (AlibabaCloud.SDK.Ocr_api20210707) and the card OCR
// service. Reading pictures is beyond any package here, so it reads the image it is given (the
// Body's bytes, or what it downloads from Url) as UTF-8 lines "Field: value" and returns those
// fields as recognised.
using AlibabaCloud.SDK.Ocr_api20210707.Models;
using Newtonsoft.Json.Linq;

namespace AlibabaCloud.OpenApiClient.Models
{
    public class Config
    {
        public string AccessKeyId { get; set; }
        public string AccessKeySecret { get; set; }
        public string Endpoint { get; set; }
    }
}

namespace AlibabaCloud.SDK.Ocr_api20210707
{
    public class Client
    {
        private static readonly HttpClient Http = new();

        /// <summary>
        /// The config is ignored, so no key or endpoint is used or checked; the real client signs
        /// each call with the keys and sends it to the Endpoint.
        /// </summary>
        public Client(AlibabaCloud.OpenApiClient.Models.Config config)
        {
        }

        public Task<RecognizeResponse> RecognizeBankCardAsync(RecognizeBankCardRequest request) => Recognize(request, false);
        public Task<RecognizeResponse> RecognizeBusinessLicenseAsync(RecognizeBusinessLicenseRequest request) => Recognize(request, false);
        public Task<RecognizeResponse> RecognizeIdcardAsync(RecognizeIdcardRequest request) => Recognize(request, true);
        public Task<RecognizeResponse> RecognizePassportAsync(RecognizePassportRequest request) => Recognize(request, false);
        public Task<RecognizeResponse> RecognizeChinesePassportAsync(RecognizeChinesePassportRequest request) => Recognize(request, false);
        public Task<RecognizeResponse> RecognizeExitEntryPermitToMainlandAsync(RecognizeExitEntryPermitToMainlandRequest request) => Recognize(request, false);
        public Task<RecognizeResponse> RecognizeExitEntryPermitToHKAsync(RecognizeExitEntryPermitToHKRequest request) => Recognize(request, false);

        private static async Task<RecognizeResponse> Recognize(RecognizeRequest request, bool idCard)
        {
            byte[] image;
            if (request.Body != null)
            {
                using var buffer = new MemoryStream();
                await request.Body.CopyToAsync(buffer);
                image = buffer.ToArray();
            }
            else if (!string.IsNullOrEmpty(request.Url))
            {
                image = await Http.GetByteArrayAsync(request.Url);
            }
            else
            {
                // Missing or empty images fail with InvalidOperationException, with the error code
                // in the message text, where the real client throws TeaException carrying the
                // code.
                throw new InvalidOperationException("MissingUrlOrBody: either the image Url or Body is required.");
            }
            if (image.Length == 0)
            {
                throw new InvalidOperationException("IllegalImageContent: the image is empty.");
            }
            var fields = new JObject();
            foreach (string line in System.Text.Encoding.UTF8.GetString(image).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    fields[line[..colon].Trim()] = line[(colon + 1)..].Trim();
                }
            }
            JToken data = idCard
                ? new JObject { [fields.ContainsKey("IdNumber") ? "face" : "back"] = new JObject { ["data"] = fields } }
                : fields;
            return new RecognizeResponse
            {
                Body = new RecognizeResponseBody { RequestId = Guid.NewGuid().ToString(), Data = new JObject { ["data"] = data }.ToString() }
            };
        }
    }
}

namespace AlibabaCloud.SDK.Ocr_api20210707.Models
{
    public abstract class RecognizeRequest
    {
        public Stream Body { get; set; }
        public string Url { get; set; }
    }

    public class RecognizeBankCardRequest : RecognizeRequest { }
    public class RecognizeBusinessLicenseRequest : RecognizeRequest { }
    public class RecognizeIdcardRequest : RecognizeRequest { }
    public class RecognizePassportRequest : RecognizeRequest { }
    public class RecognizeChinesePassportRequest : RecognizeRequest { }
    public class RecognizeExitEntryPermitToMainlandRequest : RecognizeRequest { }
    public class RecognizeExitEntryPermitToHKRequest : RecognizeRequest { }

    public class RecognizeResponse
    {
        public RecognizeResponseBody Body { get; set; }
    }

    public class RecognizeResponseBody
    {
        public string RequestId { get; set; }
        /// <summary>
        /// The recognised fields as a JSON string.
        /// </summary>
        public string Data { get; set; }
    }
}
