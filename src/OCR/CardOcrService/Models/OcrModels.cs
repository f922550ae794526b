namespace QuasaRio.Aliyun.OCR.CardOcrService.Models
{
    /// <summary>
    /// Either Url or Body is expected. Both are forwarded to the SDK unchanged.
    /// </summary>
    public class OcrRequest
    {
        /// <summary>
        /// 图片的 URL 地址
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 图片的二进制流
        /// </summary>
        public byte[] Body { get; set; }
    }

    /// <summary>
    /// Property names bind case-insensitively to the "data" object the service returns, and
    /// unmatched keys stay null.
    /// </summary>
    public class BankCardResult
    {
        /// <summary>
        /// 发卡行
        /// </summary>
        public string BankName { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNumber { get; set; }
        /// <summary>
        /// 卡片类型
        /// </summary>
        public string CardType { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidToDate { get; set; }
    }

    /// <summary>
    /// Every value, the registered capital and the dates included, is kept as the raw recognized
    /// text.
    /// </summary>
    public class BusinessLicenseResult
    {
        /// <summary>
        /// 社会统一信用代码
        /// </summary>
        public string CreditCode { get; set; }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 公司类型
        /// </summary>
        public string CompanyType { get; set; }
        /// <summary>
        /// 公司地址
        /// </summary>
        public string BusinessAddress { get; set; }
        /// <summary>
        /// 法人代表人
        /// </summary>
        public string LegalPerson { get; set; }
        /// <summary>
        /// 经营范围
        /// </summary>
        public string BusinessScope { get; set; }
        /// <summary>
        /// 注册资本
        /// </summary>
        public string RegisteredCapital { get; set; }
        /// <summary>
        /// 成立日期
        /// </summary>
        public string RegistrationDate { get; set; }
        /// <summary>
        /// 营业期限
        /// </summary>
        public string ValidPeriod { get; set; }
        /// <summary>
        /// 营业期自
        /// </summary>
        public string ValidFromDate { get; set; }
        /// <summary>
        /// 营业期至
        /// </summary>
        public string ValidToDate { get; set; }
        /// <summary>
        /// 单位性质
        /// </summary>
        public string CompanyForm { get; set; }
    }

    /// <summary>
    /// Properties that do not appear in the response stay null, since none of them has a default.
    /// </summary>
    public class ChinesePassportResult
    {
        /// <summary>
        /// 中国因私-姓名(汉语拼音)
        /// </summary>
        public string NameCn { get; set; }
        /// <summary>
        /// 中国因私-姓名(英语拼音)
        /// </summary>
        public string NameEn { get; set; }
        /// <summary>
        /// 中国因私-性别
        /// </summary>
        public string Sex { get; set; }
        /// <summary>
        /// 中国因私-证件号码
        /// </summary>
        public string PermitNumber { get; set; }
        /// <summary>
        /// 中国因私-证件类型
        /// </summary>
        public string PermitType { get; set; }
        /// <summary>
        /// 中国因私-出生日期
        /// </summary>
        public string BirthDate { get; set; }
        /// <summary>
        /// 中国因私-签发机关
        /// </summary>
        public string IssueAuthority { get; set; }
        /// <summary>
        /// 中国因私-签发次数
        /// </summary>
        public string IssueCount { get; set; }
        /// <summary>
        /// 中国因私-国家/地区编码
        /// </summary>
        public string CountryCode { get; set; }
        /// <summary>
        /// 中国因私-有效期限
        /// </summary>
        public string ValidPeriod { get; set; }
        /// <summary>
        /// 中国因私-国籍
        /// </summary>
        public string Nationality { get; set; }
        /// <summary>
        /// 中国因私-MRZ码第一行（仅护照类）
        /// </summary>
        public string MrzLine1 { get; set; }
        /// <summary>
        /// 中国因私-MRZ码第二行（仅护照类）
        /// </summary>
        public string MrzLine2 { get; set; }
    }

    /// <summary>
    /// Bound from the "data" object for the Hong Kong, Macau and Taiwan permit call.
    /// </summary>
    public class ExitEntryPermitToHKResult
    {
        /// <summary>
        /// 港澳台通行证-姓名(汉字)
        /// </summary>
        public string NameCn { get; set; }
        /// <summary>
        /// 港澳台通行证-姓名(英文)
        /// </summary>
        public string NameEn { get; set; }
        /// <summary>
        /// 港澳台通行证-出生日期
        /// </summary>
        public string BirthDate { get; set; }
        /// <summary>
        /// 港澳台通行证-签发机关
        /// </summary>
        public string IssueAuthority { get; set; }
        /// <summary>
        /// 港澳台通行证-签发地点
        /// </summary>
        public string IssuePlace { get; set; }
        /// <summary>
        /// 港澳台通行证-证件号码
        /// </summary>
        public string PermitNumber { get; set; }
        /// <summary>
        /// 港澳台通行证-证件类型
        /// </summary>
        public string PermitType { get; set; }
        /// <summary>
        /// 港澳台通行证-性别
        /// </summary>
        public string Sex { get; set; }
        /// <summary>
        /// 港澳台通行证-有效期
        /// </summary>
        public string ValidPeriod { get; set; }
        /// <summary>
        /// 港澳台通行证-MRZ码
        /// </summary>
        public string MrzCode { get; set; }
    }

    /// <summary>
    /// Bound from the "data" object for the permit to the mainland call.
    /// </summary>
    public class ExitEntryPermitToMainlandResult
    {
        /// <summary>
        /// 来往大陆通行证-姓名(汉字)
        /// </summary>
        public string NameCn { get; set; }
        /// <summary>
        /// 来往大陆通行证-姓名(英文)
        /// </summary>
        public string NameEn { get; set; }
        /// <summary>
        /// 来往大陆通行证-出生日期
        /// </summary>
        public string BirthDate { get; set; }
        /// <summary>
        /// 来往大陆通行证-签发机关
        /// </summary>
        public string IssueAuthority { get; set; }
        /// <summary>
        /// 来往大陆通行证-签发次数
        /// </summary>
        public string IssueCount { get; set; }
        /// <summary>
        /// 来往大陆通行证-签发地点
        /// </summary>
        public string IssuePlace { get; set; }
        /// <summary>
        /// 来往大陆通行证-证件号码
        /// </summary>
        public string PermitNumber { get; set; }
        /// <summary>
        /// 来往大陆通行证-证件类型
        /// </summary>
        public string PermitType { get; set; }
        /// <summary>
        /// 来往大陆通行证-性别
        /// </summary>
        public string Sex { get; set; }
        /// <summary>
        /// 来往大陆通行证-有效期
        /// </summary>
        public string ValidPeriod { get; set; }
    }

    /// <summary>
    /// Shared by both ID card sides, so the fields of the side that was not read keep their
    /// empty-string defaults.
    /// </summary>
    public class IDCardResult
    {
        /// <summary>
        /// 中文名
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// 身份证号
        /// </summary>
        public string IdNumber { get; set; } = string.Empty;
        /// <summary>
        /// 性别
        /// </summary>
        public string Sex { get; set; } = string.Empty;
        /// <summary>
        /// 民族
        /// </summary>
        public string Ethnicity { get; set; } = string.Empty;
        /// <summary>
        /// 生日
        /// </summary>
        public string BirthDate { get; set; } = string.Empty;
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; } = string.Empty;
        /// <summary>
        /// 签发机关
        /// </summary>
        public string IssueAuthority { get; set; } = string.Empty;
        /// <summary>
        /// 有效期限
        /// </summary>
        public string ValidPeriod { get; set; } = string.Empty;
        /// <summary>
        /// 是否身份证正面
        /// </summary>
        public bool IsFace { get; set; } = true;
    }

    /// <summary>
    /// Properties that are absent in the response stay null.
    /// </summary>
    public class PassportResult
    {
        /// <summary>
        /// 护照类型。
        /// </summary>
        public string PassportType { get; set; }
        /// <summary>
        /// 姓
        /// </summary>
        public string Surname { get; set; }
        /// <summary>
        /// 名
        /// </summary>
        public string GivenName { get; set; }
        /// <summary>
        /// 护照号
        /// </summary>
        public string PassportNumber { get; set; }
        /// <summary>
        /// 国籍
        /// </summary>
        public string Nationality { get; set; }
        /// <summary>
        /// 姓名（英文）
        /// </summary>
        public string NameEn { get; set; }
        /// <summary>
        /// 姓名（中文）
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string Sex { get; set; }
        /// <summary>
        /// 出生地（英文）
        /// </summary>
        public string BirthPlaceEn { get; set; }
        /// <summary>
        /// 出生地（中文）
        /// </summary>
        public string BirthPlace { get; set; }
        /// <summary>
        /// 国家代码
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidToDate { get; set; }
        /// <summary>
        /// 出生日期
        /// </summary>
        public string BirthDate { get; set; }
        /// <summary>
        /// 出生日期（年月日）
        /// </summary>
        public string BirthDateYmd { get; set; }
        /// <summary>
        /// 签发日期（年月日）
        /// </summary>
        public string IssueDateYmd { get; set; }
        /// <summary>
        /// 签发地点（英文）
        /// </summary>
        public string IssuePlaceEn { get; set; }
        /// <summary>
        /// 签发地点（中文）
        /// </summary>
        public string IssuePlace { get; set; }
        /// <summary>
        /// 签发机关（英文）
        /// </summary>
        public string IssueAuthorityEn { get; set; }
        /// <summary>
        /// 签发机关（中文）
        /// </summary>
        public string IssueAuthority { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string IdNumber { get; set; }
        /// <summary>
        /// MRZ 码第一行
        /// </summary>
        public string MrzLine1 { get; set; }
        /// <summary>
        /// MRZ 码第二行
        /// </summary>
        public string MrzLine2 { get; set; }
    }
}
