namespace QuasaRio.Aliyun.Logs
{
    /// <summary>
    /// 日志读取与错误日志写入
    /// </summary>
    public interface ILogs
    {
        /// <summary>
        /// 查询默认日志库的日志
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="query">查询语句</param>
        /// <param name="reverse">是否按时间倒序</param>
        /// <param name="offset">起始行</param>
        /// <param name="line">行数</param>
        /// <returns></returns>
        Task<List<Dictionary<string, string>>> GetLogs(DateTimeOffset beginTime, DateTimeOffset endTime, string query, bool reverse, int offset, int line);

        /// <summary>
        /// 查询指定日志库的日志
        /// </summary>
        /// <param name="logStore">日志库</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="query">查询语句</param>
        /// <param name="reverse">是否按时间倒序</param>
        /// <param name="offset">起始行</param>
        /// <param name="line">行数</param>
        /// <returns></returns>
        Task<List<Dictionary<string, string>>> GetLogs(string logStore, DateTimeOffset beginTime, DateTimeOffset endTime, string query, bool reverse, int offset, int line);

        /// <summary>
        /// 写入一条错误日志到默认日志库
        /// </summary>
        /// <param name="module">模块</param>
        /// <param name="content">内容</param>
        /// <param name="exception">异常</param>
        void Error(string module, string content, Exception exception);

        /// <summary>
        /// 写入一条信息日志到默认日志库
        /// </summary>
        /// <param name="content">内容</param>
        void Info(string content);
    }
}
