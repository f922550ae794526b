namespace QuasaRio.Aliyun.AFS
{
    /// <summary>
    /// 阿里风控配置; nothing reads a setting from it, so it holds none.
    /// </summary>
    public class AFSOptions
    {
    }
}
