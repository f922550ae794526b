/*
 * Endpoint and APPCODE credential shared by both identity verifiers.
 */
namespace QuasaRio.Aliyun.RealName
{
    public class RealNameAuthOptions
    {
        public string ApiUrl { get; set; }
        public string AppCode { get; set; }
    }
}
