namespace QuasaRio.Aliyun.OCR.Models
{
    /// <summary>
    /// JSON property names are lower case to match the request fields the endpoint reads.
    /// </summary>
    public class IdCardRequest
    {
        public string image { get; set; }
        public Configure configure { get; set; }
    }
    public class Configure
    {
        /// <summary>
        /// 身份证正反面类型: face/back
        /// face：身份证正面
        /// back：身份证反面
        /// </summary>
        public string side { get; set; }
        /// <summary>
        /// 是否返回质量判断信息 false/true
        /// </summary>
        public bool quality_info { get; set; }
    }
    /// <summary>
    /// Fields shared by the face and back results, bound by name from the response JSON.
    /// </summary>
    public class IdCardBaseResult
    {
        public bool success { get; set; }
        public string config_str { get; set; }
        public bool is_fake { get; set; }
    }
    /// <summary>
    /// The lower-case names match the response keys. Renaming a property stops it binding, and it
    /// is left null.
    /// </summary>
    public class IdCardFaceResult:IdCardBaseResult
    {
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 国籍
        /// </summary>
        public string nationality { get; set; }
        /// <summary>
        /// 身份证号码
        /// </summary>
        public string num { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string sex { get; set; }
        /// <summary>
        /// 出生
        /// </summary>
        public string birth { get; set; }

    }
    /// <summary>
    /// The dates are kept as strings exactly as returned, with no parsing into DateTime.
    /// </summary>
    public class IdCardBackResult:IdCardBaseResult
    {
        /// <summary>
        /// 签发机关
        /// </summary>
        public string issue { get; set; }
        /// <summary>
        /// 证件有效起始日期
        /// </summary>
        public string start_date { get; set; }
        /// <summary>
        /// 证件有效截至日期
        /// </summary>
        public string end_date { get; set; }
    }
}
