using Aliyun.OSS;

namespace QuasaRio.Aliyun.Storage
{
    /// <summary>
    /// OSS存储服务; every method returns the object's address under BucketAddress.
    /// </summary>
    public interface IObjectStorage
    {
        /// <summary>
        /// 下载地址内容并保存为随机名称的对象
        /// </summary>
        /// <param name="url">资源地址</param>
        /// <returns></returns>
        Task<string> DataPersistence(string url);

        /// <summary>
        /// 下载地址内容并保存到 项目/模块/年月/对象名
        /// </summary>
        /// <param name="url">资源地址</param>
        /// <param name="projectName">项目名称</param>
        /// <param name="moduleName">模块名称</param>
        /// <param name="objectName">对象名称</param>
        /// <returns></returns>
        Task<string> DataPersistence(string url, string projectName, string moduleName, string objectName);

        /// <summary>
        /// 按前缀列出对象
        /// </summary>
        /// <param name="prefix">前缀</param>
        /// <returns></returns>
        Task<ObjectListing> GetList(string prefix);

        /// <summary>
        /// 上传对象
        /// </summary>
        /// <param name="objectName">对象名称</param>
        /// <param name="binaryData">内容</param>
        /// <param name="dowFileName">下载时的文件名，为空则不设置</param>
        /// <returns></returns>
        Task<string> PutObject(string objectName, byte[] binaryData, string dowFileName = "");

        /// <summary>
        /// 上传对象到 项目/模块/年月/对象名
        /// </summary>
        /// <param name="projectName">项目名称</param>
        /// <param name="moduleName">模块名称</param>
        /// <param name="objectName">对象名称</param>
        /// <param name="binaryData">内容</param>
        /// <returns></returns>
        Task<string> PutObject(string projectName, string moduleName, string objectName, byte[] binaryData);
    }
}
