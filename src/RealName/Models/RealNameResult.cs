/*
 * Identity-check result filled by both IRealNameAuth versions from their differing responses;
 * success is judged only by RespCode.
 */
using System;

namespace QuasaRio.Aliyun.RealName.Models
{
    public class RealNameResult
    {
        //姓名
        public string Name { get; set; }
        //身份证号码
        public string IdNo { get; set; }
        //返回信息
        public string RespMessage { get; set; }
        //错误码，0000表示认证通过
        public string RespCode { get; set; }
        //省份
        public string? Province { get; set; }
        //城市
        public string? City { get; set; }
        //区
        public string? County { get; set; }
        //生日
        public string Birthday { get; set; }
        //性别
        public string? Sex { get; set; }
        //年龄
        public string? Age { get; set; }
        //是否认证通过
        public bool IsSuccess
        {
            get
            {
                // Calling Equals on the literal keeps a null RespCode safe: null or "1111" gives
                // false, and "0000" gives true.
                return "0000".Equals(RespCode);
            }
        }
    }
}
