/*
 * Wraps a single CSRedisClient built from RedisOptions.Configuration and exposes strings, hashes,
 * lists, counters and distributed locks as thin pass-throughs. The two TryGetData overloads add
 * cache-aside on top of GetString and SetString: a miss runs the supplied delegate and stores its
 * result as JSON, while a hit returns parsed JSON rather than the delegate's type. GetRedis hands
 * out the underlying client for commands not wrapped here.
 */
using CSRedis;
using Microsoft.Extensions.Options; // 引用配置选项相关的功能
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System; // 引用系统相关的功能
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
namespace QuasaRio.Aliyun.Redis
{
    public class Redis : IRedis
    {
        private CSRedisClient Client;// Redis客户端
        private RedisOptions _redisOptions;
        // 构造函数，注入配置选项
        public Redis(IOptions<AliyunOptions> options)
        {
            _redisOptions = options.Value.RedisOptions;
            // One client per Redis instance; every method below sends its command through it.
            Client = new CSRedisClient(_redisOptions.Configuration);
        }
        /// <summary>
        /// 设置字符串类型的值
        /// </summary>
        /// <param name="Key">键</param>
        ///<param name="Value">值</param>
        ///<param name="expiry">过期时间</param>
        ///<returns></returns>
        public Task<bool> SetString(string Key, string Value, TimeSpan? expiry)
        {
            // Without an expiry the value is written with no TTL, which in Redis also clears any
            // TTL the key already had.
            if (expiry.HasValue)
            {
                return Client.SetAsync(Key, Value, expiry.Value);
            }
            return Client.SetAsync(Key, Value);
        }

        /// <summary>
        /// 获取字符串类型的值
        /// </summary>
        /// <param name="Key">键</param>
        ///<returns></returns>
        public Task<string> GetString(string Key)
        {
            return Client.GetAsync(Key);
        }

        /// <summary>
        /// 设置哈希字段的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <param name="Key">哈希字段名</param>
        /// <param name="Value">值</param>
        /// <returns></returns>
        public Task<bool> HashSet(string HashKey, string Key, string Value)
        {
            return Client.HSetAsync(HashKey, Key, Value);
        }

        /// <summary>
        /// 设置哈希字段的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <param name="KeyValues">哈希字段名</param>
        /// <returns></returns>
        public Task<bool> HashSet(string HashKey, Dictionary<string, string> KeyValues)
        {
            // Flattens the dictionary into alternating field and value arguments for HMSET, e.g.
            // {a:1, b:2} becomes [a, 1, b, 2].
            return Client.HMSetAsync(HashKey, KeyValues.SelectMany(kv => new object[] { kv.Key, kv.Value }).ToArray());
        }

        /// <summary>
        /// 获取哈希字段的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        /// <param name="Key">哈希字段名</param>
        ///<returns></returns>
        public Task<string> HashGet(string HashKey, string Key)
        {
            return Client.HGetAsync(HashKey, Key);
        }

        public Task<long> HashRemove(string HashKey, params string[] Key)
        {
            // Returns how many of the given fields existed and were removed; absent fields count
            // as zero.
            return Client.HDelAsync(HashKey, Key);
        }

        /// <summary>
        /// 获取整个哈希对象的值
        /// </summary>
        /// <param name="HashKey">哈希键</param>
        ///<returns></returns>
        public Task<Dictionary<string, string>> HashGetAll(string HashKey)
        {
            return Client.HGetAllAsync(HashKey);
        }
        /// <summary>
        /// 设置键的过期时间
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="seconds">时间</param>
        ///<returns></returns>
        public Task<bool> ExpireAsync(string key, int seconds)
        {
            return Client.ExpireAsync(key, seconds);
        }

        public Task<T> Get<T>(string Key)
        {
            return Client.GetAsync<T>(Key);
        }

        public Task<long> GetListLength(string key)
        {
            return Client.LLenAsync(key);
        }

        /// <summary>
        /// Each element is pushed to the head in turn, so [a, b, c] ends up as c, b, a; returns the
        /// list length after the push.
        /// </summary>
        public long LPush<T>(string key, T[] value)
        {
            return Client.LPush(key, value);
        }

        public long LPushX(string key, object value)
        {
            // Pushes only when the list already exists; for a missing key nothing is stored and
            // the returned length is 0.
            return Client.LPushX(key, value);
        }

        public Task<T[]> GetListAsync<T>(string key)
        {
            // LLEN is sent first and synchronously, and its result is used as the inclusive stop
            // index. Redis clamps an out-of-range stop, so for length 3 the range 0..3 returns
            // elements 0 to 2, i.e. the whole list.
            return Client.LRangeAsync<T>(key, 0, Client.LLen(key));
        }

        public T[] GetList<T>(string key)
        {
            return Client.LRange<T>(key, 0, Client.LLen(key));
        }

        public bool SetList<T>(string key, T value)
        {
            // Overwrites only the head element (index 0); Redis rejects LSET on a missing key, so
            // the list must already hold at least one element.
            return Client.LSet(key, 0, value);
        }


        /// <summary>
        /// 设置字符串类型的值
        /// </summary>
        /// <param name="Key">键</param>
        ///<param name="Value">值</param>
        ///<param name="expiry">过期时间</param>
        ///<returns></returns>
        public Task<bool> Set<T>(string Key, T Value, TimeSpan? expiry)
        {
            if (expiry.HasValue)
            {
                return Client.SetAsync(Key, Value, expiry.Value);
            }
            return Client.SetAsync(Key, Value);
        }

        /// <summary>
        /// 根据键删除缓存信息
        /// </summary>
        /// <param name="Key">键</param>
        ///<returns></returns>
        public Task<long> Remove(params string[] Key)
        {
            return Client.DelAsync(Key);
        }

        public CSRedisClientLock Lock(string name, int timeoutSeconds = 5, bool autoDelay = false)
        {
            return Client.Lock(name, timeoutSeconds, autoDelay);
        }

        public bool Delay(CSRedisClientLock csRedisClientLock, int milliseconds)
        {
            return csRedisClientLock.Delay(milliseconds);
        }

        public bool Refresh(CSRedisClientLock csRedisClientLock, int milliseconds)
        {
            return csRedisClientLock.Refresh(milliseconds);
        }

        public bool UnLock(CSRedisClientLock csRedisClientLock)
        {
            return csRedisClientLock.Unlock();
        }
        /// <summary>
        /// 原子递增
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="value">自增量</param>
        /// <returns></returns>
        public async Task<long> IncrByAsync(string key, long value = 1)
        {
            // INCRBY treats a missing key as 0, so the first call with the default 1 returns 1; a
            // stored value that isn't an integer makes Redis reject the command.
            return await Client.IncrByAsync(key, value);
        }

        /// <summary>
        /// 原子递增
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="value">自增量</param>
        /// <returns></returns>
        public long IncrBy(string key, long value = 1)
        {
            return Client.IncrBy(key, value);
        }
        /// <summary>
        /// 获取Redis缓存，若缓存不存在则调用指定的委托获取结果，并将结果缓存一定时间
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="getAction">获取结果的委托</param>
        /// <param name="expiry">缓存时间</param>
        /// <returns></returns>
        public async Task<object> TryGetData(string key, Func<object> getAction, TimeSpan? expiry)
        {
            // A missing key and a stored empty string both count as a miss. A null result from
            // getAction is not cached, so the delegate runs again on the next call.
            var json = await GetString(key);
            if (string.IsNullOrEmpty(json))
            {
                var ret = getAction();
                if (ret != null)
                {
                    await SetString(key, JsonConvert.SerializeObject(ret), expiry);
                }

                return ret;
            }

            // Hits return a JToken, not the type getAction produced; for example, a cached list
            // comes back as a JArray.
            return JToken.Parse(json);
        }

        /// <summary>
        /// 获取Redis缓存，若缓存不存在则调用指定的委托获取结果，并将结果缓存一定时间
        /// </summary>
        /// <param name="key">缓存key</param>
        /// <param name="getAction">获取结果的委托</param>
        /// <param name="getCount">获取总记录数的委托</param>
        /// <param name="expiry">缓存时间</param>
        /// <param name="total">总数</param>
        /// <returns></returns>
        public object TryGetData(string key, Func<object> getAction, Func<int> getCount, TimeSpan? expiry, out int total)
        {
            // Blocking counterpart of the overload above; it waits on the async calls with Result
            // and Wait. The cache entry holds both values, e.g. {"Total":42,"Data":[...]}, and
            // getCount runs only on a miss.
            var json = GetString(key).Result;
            if (string.IsNullOrEmpty(json))
            {
                var ret = getAction();
                total = getCount();
                if (ret != null)
                {
                    SetString(key, JsonConvert.SerializeObject(new { Total = total, Data = ret }), expiry).Wait();
                }

                return ret;
            }
            var jobj = JToken.Parse(json);

            total = jobj.Value<int>("Total");
            // On a hit, Total is read back as an int and Data is returned as its JToken.
            return jobj.Value<object>("Data");
        }
        public (CSRedisClient,RedisOptions) GetRedis()
        {
            // Exposes the shared client itself, so commands issued through it use the same
            // configuration as this wrapper.
            return (Client, _redisOptions);
        }
    }
}
