/*
 * Wraps the service collection so `AddRocketMQMonitor` can be chained after `AddAliyun`.
 */
using Microsoft.Extensions.DependencyInjection;

namespace QuasaRio.Aliyun
{
    /// <summary>
    /// 阿里云服务注册结果
    /// </summary>
    public class Aliyun
    {
        public IServiceCollection Service { get; set; }
    }
}
