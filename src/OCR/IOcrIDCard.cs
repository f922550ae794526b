using QuasaRio.Aliyun.OCR.Models;

namespace QuasaRio.Aliyun.OCR
{
    /// <summary>
    /// 身份证识别
    /// </summary>
    public interface IOcrIDCard
    {
        /// <summary>
        /// 识别身份证正面
        /// </summary>
        /// <param name="imageUrl">图片地址或base64内容</param>
        /// <param name="quality_info">是否返回质量判断信息</param>
        /// <returns></returns>
        Task<IdCardFaceResult?> OcrIDCardFace(string imageUrl, bool quality_info = false);

        /// <summary>
        /// 识别身份证反面
        /// </summary>
        /// <param name="imageUrl">图片地址或base64内容</param>
        /// <param name="quality_info">是否返回质量判断信息</param>
        /// <returns></returns>
        Task<IdCardBackResult?> OcrIDCardBack(string imageUrl, bool quality_info = false);
    }
}
