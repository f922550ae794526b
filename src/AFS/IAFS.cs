namespace QuasaRio.Aliyun.AFS
{
    /// <summary>
    /// 阿里风控; only its registration names it, so it declares no members.
    /// </summary>
    public interface IAFS
    {
    }
}
