/*
 * Plain settings holder for a base API URL and an app code.
 */
namespace QuasaRio.Aliyun.MobileTransfer
{
    public class MobileTransferTwoFactorOptions
    {
        public string ApiUrl { get; set; }
        public string AppCode { get; set; }
    }
}
