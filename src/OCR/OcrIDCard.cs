/*
 * Sends an ID card image reference to a fixed HTTP OCR endpoint and deserializes the JSON reply
 * into a face-side or back-side result. Both methods build the same request body, differing only
 * in the side value "face" or "back". They authenticate with the AppCode from
 * AliyunOptions.OcrIDCardOptions in an APPCODE authorization header and post the body as UTF-8
 * JSON. The reply body is deserialized whatever the response status, and the return type is
 * nullable because a body of JSON null yields null.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

using System.Net.Http.Headers;
using System.Text;
using QuasaRio.Aliyun.OCR.Models;

namespace QuasaRio.Aliyun.OCR
{
    public class OcrIDCard : IOcrIDCard
    {
        private OcrIDCardOptions ocrIDCardOptions;

        private IHttpClientFactory httpClientFactory;
        public OcrIDCard(IOptions<AliyunOptions> options, IHttpClientFactory httpClientFactory)
        {
            // The nested options are read once at construction, so a later AppCode change is not
            // seen by this instance.
            ocrIDCardOptions = options.Value.OcrIDCardOptions;
            this.httpClientFactory = httpClientFactory;
        }
       
        public async Task<IdCardFaceResult?> OcrIDCardFace(string imageUrl, bool quality_info = false)
        {
            // imageUrl is sent as given in the image field. Setting side to "face" selects the
            // front-side fields, and quality_info is passed through, with a default of false.
            StringContent content = new StringContent(JsonConvert.SerializeObject(new IdCardRequest() { image = imageUrl, configure = new Configure() { side = "face", quality_info = quality_info } }), Encoding.UTF8, "application/json");

            string url = "https://cardnumber.market.alicloudapi.com/rest/160601/ocr/ocr_idcard.json";

            using (var httpClient = httpClientFactory.CreateClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", ocrIDCardOptions.AppCode);

                var result = await httpClient.PostAsync(url, content);

                // Property names in IdCardFaceResult match the reply's snake_case keys directly,
                // so no renaming attributes are needed. Keys without a matching property are
                // ignored.
                return JsonConvert.DeserializeObject<IdCardFaceResult>(await result.Content.ReadAsStringAsync());
            }
        }

        public async Task<IdCardBackResult?> OcrIDCardBack(string imageUrl, bool quality_info = false)
        {
            // This request is identical to the face request except that side is "back".
            StringContent content = new StringContent(JsonConvert.SerializeObject(new IdCardRequest() { image = imageUrl, configure = new Configure() { side = "back", quality_info = quality_info } }), Encoding.UTF8, "application/json");

            string url = "https://cardnumber.market.alicloudapi.com/rest/160601/ocr/ocr_idcard.json";

            using (var httpClient = httpClientFactory.CreateClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("APPCODE", ocrIDCardOptions.AppCode);

                var result = await httpClient.PostAsync(url, content);

                // Back-side keys such as issue, start_date and end_date map onto IdCardBackResult
                // in the same way.
                return JsonConvert.DeserializeObject<IdCardBackResult>(await result.Content.ReadAsStringAsync());
            }
        }
    }

    public class OcrIDCardOptions
    {
        public string AppCode { get; set; }
    }
}
