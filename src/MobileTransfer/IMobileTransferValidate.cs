namespace QuasaRio.Aliyun.MobileTransfer
{
    /// <summary>
    /// 手机号三要素核验
    /// </summary>
    public interface IMobileTransferValidate
    {
        /// <summary>
        /// 核验手机号、姓名与身份证号是否属于同一人
        /// </summary>
        /// <param name="mobile">手机号</param>
        /// <param name="name">姓名</param>
        /// <param name="idcard">身份证号</param>
        /// <returns></returns>
        Task<MobileTransferResult> Validate(string mobile, string name, string idcard);
    }
}
