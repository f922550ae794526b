namespace QuasaRio.Aliyun.OCR.CardOcrService
{
    /// <summary>
    /// 卡证识别; every method logs and rethrows a failure.
    /// </summary>
    public interface ICardOcrService
    {
        /// <summary>
        /// 识别银行卡
        /// </summary>
        /// <param name="request">图片地址或内容</param>
        /// <returns></returns>
        Task<Models.BankCardResult> RecognizeBankCard(Models.OcrRequest request);

        /// <summary>
        /// 识别营业执照
        /// </summary>
        /// <param name="request">图片地址或内容</param>
        /// <returns></returns>
        Task<Models.BusinessLicenseResult> RecognizeBusinessLicense(Models.OcrRequest request);

        /// <summary>
        /// 识别身份证正面或反面
        /// </summary>
        /// <param name="request">图片地址或内容</param>
        /// <returns></returns>
        Task<Models.IDCardResult> RecognizeIDCard(Models.OcrRequest request);

        /// <summary>
        /// 识别国际护照
        /// </summary>
        /// <param name="request">图片地址或内容</param>
        /// <returns></returns>
        Task<Models.PassportResult> RecognizePassport(Models.OcrRequest request);

        /// <summary>
        /// 识别中国护照
        /// </summary>
        /// <param name="request">图片地址或内容</param>
        /// <returns></returns>
        Task<Models.ChinesePassportResult> RecognizeChinesePassport(Models.OcrRequest request);

        /// <summary>
        /// 识别来往大陆通行证
        /// </summary>
        /// <param name="request">图片地址或内容</param>
        /// <returns></returns>
        Task<Models.ExitEntryPermitToMainlandResult> RecognizeExitEntryPermitToMainland(Models.OcrRequest request);

        /// <summary>
        /// 识别港澳台通行证
        /// </summary>
        /// <param name="request">图片地址或内容</param>
        /// <returns></returns>
        Task<Models.ExitEntryPermitToHKResult> RecognizeExitEntryPermitToHK(Models.OcrRequest request);
    }
}
