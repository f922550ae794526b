/*
 * Shape of the showapi_res_body object returned by the tracking query. The property names match
 * the JSON field names, which is why they are lowercase.
 */
using System.Collections.Generic;

namespace QuasaRio.Aliyun.Logistics.Models
{
    public class LogisticsTrackingResult
    {
        /// <summary>
        /// 最后更新时间的时间戳
        /// </summary>
        public long update { get; set; }

        /// <summary>
        /// 升级提示
        /// </summary>
        public string upgrade_info { get; set; }

        /// <summary>
        /// 最后更新时间的文本缩写
        /// </summary>
        public string updateStr { get; set; }

        public string logo { get; set; }

        public int dataSize { get; set; }

        /// <summary>
        /// 0表示正常,其他情况属异常,请查看msg
        /// </summary>
        public int status { get; set; }

        public int fee_num { get; set; }
        public string tel { get; set; }
        /// <summary>
        /// Tracking entries, each a DataItem whose fields are kept as the strings received.
        /// </summary>
        public List<DataItem> data { get; set; }

        /// <summary>
        /// 快递公司对应的拼音
        /// </summary>
        public string expSpellName { get; set; }

        public string msg { get; set; }
        public string mailNo { get; set; }
        public long queryTimes { get; set; }
        public int ret_code { get; set; }
        public string flag { get; set; }
        public string expTextName { get; set; }
        public List<string> possibleExpList { get; set; }
    }

    /// <summary>
    /// The time is a string, not a parsed date, so any ordering or formatting is left to the
    /// caller.
    /// </summary>
    public class DataItem
    {
        /// <summary>
        /// 时间
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string context { get; set; }
    }
}
