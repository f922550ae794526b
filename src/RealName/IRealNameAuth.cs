using QuasaRio.Aliyun.RealName.Models;

namespace QuasaRio.Aliyun.RealName
{
    /// <summary>
    /// 身份证二要素核验
    /// </summary>
    public interface IRealNameAuth
    {
        /// <summary>
        /// 核验身份证号与姓名，RespCode为0000表示通过
        /// </summary>
        /// <param name="idno">身份证号</param>
        /// <param name="name">姓名</param>
        /// <returns></returns>
        Task<RealNameResult> VerifyIDCard(string idno, string name);
    }
}
