namespace QuasaRio.Aliyun.Storage
{
    /// <summary>
    /// 图片缩放模式; ImageZoom sends m_ and the name in lower case.
    /// </summary>
    public enum ImageZoomType
    {
        /// <summary>
        /// 等比缩放，限制在指定w与h的矩形内的最大图片
        /// </summary>
        Lfit,
        /// <summary>
        /// 等比缩放，延伸出指定w与h的矩形框外的最小图片
        /// </summary>
        Mfit,
        /// <summary>
        /// 等比缩放后居中裁剪为指定w与h
        /// </summary>
        Fill,
        /// <summary>
        /// 等比缩放后填充为指定w与h
        /// </summary>
        Pad,
        /// <summary>
        /// 强制缩放为指定w与h
        /// </summary>
        Fixed
    }
}
