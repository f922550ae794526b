/*
 * Base address and APPCODE used by Logistics for every request.
 */
namespace QuasaRio.Aliyun.Logistics
{
    public class LogisticsOptions
    {
        public string ApiUrl { get; set; }
        public string AppCode { get; set; }
    }
}
