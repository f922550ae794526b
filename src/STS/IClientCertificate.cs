using Newtonsoft.Json.Linq;

namespace QuasaRio.Aliyun.STS
{
    /// <summary>
    /// STS临时凭证
    /// </summary>
    public interface IClientCertificate
    {
        /// <summary>
        /// 扮演配置的角色，返回临时凭证的原始JSON
        /// </summary>
        /// <param name="roleSessionName">会话名称</param>
        /// <param name="durationSeconds">有效秒数</param>
        /// <returns></returns>
        JToken GetAcsCertificate(string roleSessionName, long durationSeconds = 3600);
    }
}
