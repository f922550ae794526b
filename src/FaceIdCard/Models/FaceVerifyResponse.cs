/*
 * Shapes the JSON reply of the face-to-ID comparison: an outer envelope with a success flag, code
 * and message, wrapping a data object with a score, personal fields, an order number and a result
 * code.
 */
using System.Text.Json.Serialization;

namespace QuasaRio.Aliyun.FaceIdCard.Models
{
    public class FaceVerifyResponse
    {
        //{ "success": true,
        //  "code": 200,
        //  "msg": "查询成功",
        //  "data": {
        //        "orderNo": "80950d5a87c84473b43a11d20dc25be9",
        //        "score": 88.11,
        //        "birthday": "出生年月，格式yyyyMMdd",
        //        "address": "住址",
        //        "sex": "性别",
        //        "resultCode": 1001,
        //        "msg": "验证成功"
        //    },
        //  "transId": "bf1bae1d687a456da47ce8e29c683c88"
        //}
        [JsonPropertyName("msg")]
        public string Msg { get; set; }

        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("code")]
        public int Code { get; set; }

        /// <summary>
        /// Compare reads Data.Msg first and falls back to the outer Msg when Data is absent on a
        /// failed reply.
        /// </summary>
        [JsonPropertyName("data")]
        public FaceVerifyData Data { get; set; }
    }

    public class FaceVerifyData
    {
        [JsonPropertyName("birthday")]
        public string Birthday { get; set; }

        [JsonPropertyName("msg")]
        public string Msg { get; set; }

        [JsonPropertyName("score")]
        public decimal Score { get; set; }

        [JsonPropertyName("address")]
        public string Address { get; set; }

        [JsonPropertyName("orderNo")]
        public string OrderNo { get; set; }

        [JsonPropertyName("sex")]
        public string Sex { get; set; }

        /// <summary>
        /// Compare passes only on 1001; any other code gives IsPass false.
        /// </summary>
        [JsonPropertyName("resultCode")]
        public int ResultCode { get; set; }
    }
}
