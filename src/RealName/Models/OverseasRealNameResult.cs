/*
 * Reply model for a real-name check: a string Code where 200 means success, a Success flag and a
 * message, data carrying an order number and a result text, and a separate IsRealNameSuccess flag.
 */
namespace QuasaRio.Aliyun.RealName.Models
{
    public class OverseasRealNameResult
    {
        /// <summary>
        /// 200 -成功
        /// </summary>
        public string Code { get; set; }

        public bool Success { get; set; }

        public string Msg { get; set; }

        public OverseasRealNameData Data { get; set; }

        /// <summary>
        /// 是否通过实名认证
        /// </summary>
        public bool IsRealNameSuccess { get; set; }
    }

    public class OverseasRealNameData
    {
        public string OrderNo { get; set; }

        public string Result { get; set; }
    }
}
