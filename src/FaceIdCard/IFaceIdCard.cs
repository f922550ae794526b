using QuasaRio.Aliyun.FaceIdCard.Models;

namespace QuasaRio.Aliyun.FaceIdCard
{
    /// <summary>
    /// Face-to-ID-card comparison; a service rejection comes back as IsPass false, while transport
    /// or parse failures throw.
    /// </summary>
    public interface IFaceIdCard
    {

        /// <summary>
        /// 人脸 身份证1:1 验证
        /// </summary>
        /// <param name="name"></param>
        /// <param name="idCard"></param>
        /// <param name="url"></param>
        /// <param name="images"></param>
        /// <returns></returns>
        Task<FaceIdCardResult> Compare(string name, string idCard, string url,string images);
    }
}
