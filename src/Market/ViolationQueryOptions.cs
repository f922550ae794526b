/*
 * Holds the AppCode that ViolationQuery sends in its APPCODE authorization header.
 */
namespace QuasaRio.Aliyun.Market
{
    public class ViolationQueryOptions
    {
        public string AppCode { get; set; }
    }
}
