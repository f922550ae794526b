/*
 * Models the liveness-check replies and the value handed back to callers. LifeCheckV3Result<T> is
 * the shared envelope, with LivingDetectData as T for the token call and LivingCheckResultData as
 * T for the result call. LifeCheck carries the token call's order number and URL back to the
 * caller.
 */
using Newtonsoft.Json;
using System;

namespace QuasaRio.Aliyun.FaceIdCard.Models
{
    public class LifeCheck
    {
        /// <summary>
        ///  本次活体请求的唯一标识
        /// </summary>
        public string token { get; set; }

        /// <summary>
        ///  一次性链接,仅5秒有效,请马上唤起
        /// </summary>
        public string checkUrl { get; set; }
    }

    /// <summary>
    /// Success decides the outcome of both liveness calls; Msg is used only in the exception raised
    /// when Success is false.
    /// </summary>
    public class LifeCheckV3Result<T>
    {
        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        /// <summary>
        /// Can be null; the result call treats a null Data as a failed check.
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }
    }

    /// <summary>
    /// 活体检测数据
    /// </summary>
    public class LivingDetectData
    {
        /// <summary>
        /// 链接
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; }
    }

    /// <summary>
    /// The result call accepts only Result equal to 1, and then returns FaceImageUrl.
    /// </summary>
    public class LivingCheckResultData
    {
        /// <summary>
        ///  请求时间
        /// </summary>
        [JsonProperty("requestTime")]
        public DateTime RequestTime { get; set; }

        /// <summary>
        /// 1通过 2未通过
        /// </summary>
        [JsonProperty("result")]
        public int Result { get; set; }

        /// <summary>
        /// 图信息 有效期 24H、不加密
        /// </summary>
        [JsonProperty("faceImageUrl")]
        public string FaceImageUrl { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [JsonProperty("desc")]
        public string Desc { get; set; }
    }
}
