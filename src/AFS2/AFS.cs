namespace QuasaRio.Aliyun.AFS2
{
    /// <summary>
    /// 阿里风控; only its registration names it, so it holds no members.
    /// </summary>
    public class AFS : IAFS
    {
    }
}
