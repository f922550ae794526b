using CSRedis;

namespace QuasaRio.Aliyun.Redis
{
    /// <summary>
    /// Redis缓存服务
    /// </summary>
    public interface IRedis
    {
        /// <summary>
        /// 设置字符串类型的值
        /// </summary>
        /// <param name="Key">键</param>
        /// <param name="Value">值</param>
        /// <param name="expiry">过期时间，为空则不过期</param>
        /// <returns></returns>
        Task<bool> SetString(string Key, string Value, TimeSpan? expiry);

        /// <summary>
        /// 获取字符串类型的值
        /// </summary>
        /// <param name="Key">键</param>
        /// <returns></returns>
        Task<string> GetString(string Key);

        /// <summary>
        /// 设置哈希字段的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <param name="Key">哈希字段名</param>
        /// <param name="Value">值</param>
        /// <returns></returns>
        Task<bool> HashSet(string HashKey, string Key, string Value);

        /// <summary>
        /// 设置多个哈希字段的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <param name="KeyValues">字段与值</param>
        /// <returns></returns>
        Task<bool> HashSet(string HashKey, Dictionary<string, string> KeyValues);

        /// <summary>
        /// 获取哈希字段的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <param name="Key">哈希字段名</param>
        /// <returns></returns>
        Task<string> HashGet(string HashKey, string Key);

        /// <summary>
        /// 删除哈希字段，返回删除的数量
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <param name="Key">哈希字段名</param>
        /// <returns></returns>
        Task<long> HashRemove(string HashKey, params string[] Key);

        /// <summary>
        /// 获取整个哈希对象的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <returns></returns>
        Task<Dictionary<string, string>> HashGetAll(string HashKey);

        /// <summary>
        /// 设置键的过期时间
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="seconds">秒数</param>
        /// <returns></returns>
        Task<bool> ExpireAsync(string key, int seconds);

        /// <summary>
        /// 获取指定类型的值
        /// </summary>
        /// <param name="Key">键</param>
        /// <returns></returns>
        Task<T> Get<T>(string Key);

        /// <summary>
        /// 获取列表长度
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        Task<long> GetListLength(string key);

        /// <summary>
        /// 从列表头部插入，返回列表长度
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        long LPush<T>(string key, T[] value);

        /// <summary>
        /// 列表存在时从头部插入，返回列表长度
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        long LPushX(string key, object value);

        /// <summary>
        /// 获取整个列表
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        Task<T[]> GetListAsync<T>(string key);

        /// <summary>
        /// 获取整个列表
        /// </summary>
        /// <param name="key">键</param>
        /// <returns></returns>
        T[] GetList<T>(string key);

        /// <summary>
        /// 设置列表头部元素的值
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        bool SetList<T>(string key, T value);

        /// <summary>
        /// 设置指定类型的值
        /// </summary>
        /// <param name="Key">键</param>
        /// <param name="Value">值</param>
        /// <param name="expiry">过期时间，为空则不过期</param>
        /// <returns></returns>
        Task<bool> Set<T>(string Key, T Value, TimeSpan? expiry);

        /// <summary>
        /// 根据键删除缓存信息，返回删除的数量
        /// </summary>
        /// <param name="Key">键</param>
        /// <returns></returns>
        Task<long> Remove(params string[] Key);

        /// <summary>
        /// 获取分布式锁，获取失败返回null
        /// </summary>
        /// <param name="name">锁名称</param>
        /// <param name="timeoutSeconds">超时秒数</param>
        /// <param name="autoDelay">是否自动延长</param>
        /// <returns></returns>
        CSRedisClientLock Lock(string name, int timeoutSeconds = 5, bool autoDelay = false);

        /// <summary>
        /// 延长锁的时间
        /// </summary>
        /// <param name="csRedisClientLock">锁</param>
        /// <param name="milliseconds">毫秒数</param>
        /// <returns></returns>
        bool Delay(CSRedisClientLock csRedisClientLock, int milliseconds);

        /// <summary>
        /// 刷新锁的时间
        /// </summary>
        /// <param name="csRedisClientLock">锁</param>
        /// <param name="milliseconds">毫秒数</param>
        /// <returns></returns>
        bool Refresh(CSRedisClientLock csRedisClientLock, int milliseconds);

        /// <summary>
        /// 释放锁
        /// </summary>
        /// <param name="csRedisClientLock">锁</param>
        /// <returns></returns>
        bool UnLock(CSRedisClientLock csRedisClientLock);

        /// <summary>
        /// 原子递增
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="value">自增量</param>
        /// <returns></returns>
        Task<long> IncrByAsync(string key, long value = 1);

        /// <summary>
        /// 原子递增
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="value">自增量</param>
        /// <returns></returns>
        long IncrBy(string key, long value = 1);

        /// <summary>
        /// 获取Redis缓存，若缓存不存在则调用指定的委托获取结果，并将结果缓存一定时间
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="getAction">获取结果的委托</param>
        /// <param name="expiry">缓存时间</param>
        /// <returns></returns>
        Task<object> TryGetData(string key, Func<object> getAction, TimeSpan? expiry);

        /// <summary>
        /// 获取Redis缓存，若缓存不存在则调用指定的委托获取结果及总数，并一起缓存一定时间
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="getAction">获取结果的委托</param>
        /// <param name="getCount">获取总记录数的委托</param>
        /// <param name="expiry">缓存时间</param>
        /// <param name="total">总数</param>
        /// <returns></returns>
        object TryGetData(string key, Func<object> getAction, Func<int> getCount, TimeSpan? expiry, out int total);

        /// <summary>
        /// 获取客户端及配置
        /// </summary>
        /// <returns></returns>
        (CSRedisClient, RedisOptions) GetRedis();
    }
}
