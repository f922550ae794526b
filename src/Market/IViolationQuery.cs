using Newtonsoft.Json.Linq;

namespace QuasaRio.Aliyun.Market
{
    /// <summary>
    /// 违章查询
    /// </summary>
    public interface IViolationQuery
    {
        /// <summary>
        /// 查询车辆违章，返回接口的result节点
        /// </summary>
        /// <param name="EngineNo">发动机号</param>
        /// <param name="FrameNo">车架号</param>
        /// <param name="Prefix">车牌前缀</param>
        /// <param name="Num">车牌号码</param>
        /// <returns></returns>
        Task<JToken> Query(string EngineNo, string FrameNo, string Prefix, string Num);
    }
}
