namespace QuasaRio.Aliyun.Storage
{
    /// <summary>
    /// 裁剪原点的位置; ImageTailor sends g_ and the name as declared.
    /// </summary>
    public enum ImageTailorType
    {
        /// <summary>
        /// 左上
        /// </summary>
        nw,
        /// <summary>
        /// 中上
        /// </summary>
        north,
        /// <summary>
        /// 右上
        /// </summary>
        ne,
        /// <summary>
        /// 左中
        /// </summary>
        west,
        /// <summary>
        /// 中部
        /// </summary>
        center,
        /// <summary>
        /// 右中
        /// </summary>
        east,
        /// <summary>
        /// 左下
        /// </summary>
        sw,
        /// <summary>
        /// 中下
        /// </summary>
        south,
        /// <summary>
        /// 右下
        /// </summary>
        se
    }
}
