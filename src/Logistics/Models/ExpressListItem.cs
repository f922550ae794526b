namespace QuasaRio.Aliyun.Logistics.Models
{
    /// <summary>
    /// Property names match the JSON fields of the API response because they bind by name.
    /// </summary>
    public class ExpressListItem
    {
        /// <summary>
        /// 物流公司图标链接
        /// </summary>
        public string imgUrl { get; set; }

        /// <summary>
        /// 物流公司简称
        /// </summary>
        public string simpleName { get; set; }

        /// <summary>
        /// 物流公司联系电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 物流公司名称
        /// </summary>
        public string expName { get; set; }

        /// <summary>
        /// 物流公司官网
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// 备注，目前主要用作标识是否支持电子面单，S：支持，空：不支持
        /// </summary>
        public string note { get; set; }


    }
}
