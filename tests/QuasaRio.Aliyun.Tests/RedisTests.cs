using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using QuasaRio.Aliyun.Redis;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// IRedis through AddAliyun against the local redis-server.
    /// </summary>
    public class RedisTests
    {
        private readonly IRedis redis = Support.Aliyun(o => o.RedisOptions = new RedisOptions { Configuration = "127.0.0.1:6379,defaultDatabase=0" })
            .GetRequiredService<IRedis>();
        private readonly string key = "quasario-test:" + Guid.NewGuid().ToString("N");

        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public async Task StringsExpireAndTypedValuesRoundTrip()
        {
            // The string expires after one second, and the item is set with no expiry.
            Assert.True(await redis.SetString(key, "v1", TimeSpan.FromSeconds(1)));
            Assert.True(await redis.Set(key + ":item", new Item { Name = "a", Count = 3 }, null));

            Assert.Equal("v1", await redis.GetString(key));
            Assert.Equal(3, (await redis.Get<Item>(key + ":item")).Count);
            // Waits past the one-second expiry; afterwards only the string is gone.
            await Task.Delay(1500);
            Assert.Null(await redis.GetString(key));
            Assert.Equal("a", (await redis.Get<Item>(key + ":item")).Name);
            await redis.Remove(key + ":item");
        }

        [Fact]
        public async Task HashesSetReadAndRemoveFields()
        {
            await redis.HashSet(key, "a", "1");
            await redis.HashSet(key, new Dictionary<string, string> { ["b"] = "2", ["c"] = "3" });

            Assert.Equal("2", await redis.HashGet(key, "b"));
            // Counts only the fields that existed: a and c, not missing.
            Assert.Equal(2, await redis.HashRemove(key, "a", "c", "missing"));
            Assert.Equal(new Dictionary<string, string> { ["b"] = "2" }, await redis.HashGetAll(key));
            await redis.Remove(key);
        }

        [Fact]
        public async Task ListsPushReadAndSetTheHead()
        {
            // LPushX pushes only onto an existing list, so on the missing key it returns length 0.
            Assert.Equal(0, redis.LPushX(key, "x"));
            Assert.Equal(2, redis.LPush(key, new[] { "a", "b" }));
            Assert.Equal(3, redis.LPushX(key, "c"));
            // Overwrites the head element, c, with C, and the length stays 3.
            Assert.True(redis.SetList(key, "C"));

            Assert.Equal(3, await redis.GetListLength(key));
            // Each pushed value goes to the head in turn, so a then b gives b,a, and c lands in
            // front of them.
            Assert.Equal(new[] { "C", "b", "a" }, redis.GetList<string>(key));
            Assert.Equal(new[] { "C", "b", "a" }, await redis.GetListAsync<string>(key));
            await redis.Remove(key);
        }

        [Fact]
        public async Task IncrByCountsFromZeroAndRemoveDeletesKeys()
        {
            // A missing key counts from zero: 0+1=1, then 1+10=11.
            Assert.Equal(1, redis.IncrBy(key));
            Assert.Equal(11, await redis.IncrByAsync(key, 10));
            await redis.SetString(key + ":other", "x", null);

            // Returns the number of keys that existed: two of the three.
            Assert.Equal(2, await redis.Remove(key, key + ":other", key + ":missing"));
            Assert.Null(await redis.GetString(key));
        }

        [Fact]
        public void LockIsExclusiveUntilUnLock()
        {
            var held = redis.Lock(key, 5);
            Assert.NotNull(held);
            // A second Lock on the same key returns null while the first is held.
            Assert.Null(redis.Lock(key, 1));

            // UnLock takes the handle Lock returned, and after it a new Lock succeeds.
            Assert.True(redis.UnLock(held));
            var again = redis.Lock(key, 1);
            Assert.NotNull(again);
            redis.UnLock(again);
        }

        [Fact]
        public async Task TryGetDataCallsTheDelegateOnlyOnAMiss()
        {
            int calls = 0;
            Func<object> load = () => { calls++; return new Item { Name = "loaded", Count = 7 }; };

            var first = await redis.TryGetData(key, load, TimeSpan.FromMinutes(1));
            var second = await redis.TryGetData(key, load, TimeSpan.FromMinutes(1));

            Assert.Equal(1, calls);
            // A miss returns the delegate's own object; a hit returns the cached JSON as a JToken,
            // not an Item.
            Assert.Equal("loaded", ((Item)first).Name);
            Assert.Equal(7, ((JToken)second).Value<int>("Count"));
            await redis.Remove(key);
        }

        [Fact]
        public async Task TryGetDataWithTotalCachesTheCountWithThePage()
        {
            int calls = 0;
            Func<object> load = () => { calls++; return new[] { "a", "b" }; };
            Func<int> count = () => { calls++; return 42; };

            // On a miss both delegates run once each and the total is cached with the page, so the
            // second call runs neither: calls ends at 2.
            var first = redis.TryGetData(key, load, count, TimeSpan.FromMinutes(1), out int firstTotal);
            var second = redis.TryGetData(key, load, count, TimeSpan.FromMinutes(1), out int secondTotal);

            Assert.Equal(2, calls);
            Assert.Equal(new[] { "a", "b" }, first);
            Assert.Equal(42, firstTotal);
            Assert.Equal(42, secondTotal);
            Assert.Equal(new[] { "a", "b" }, ((JToken)second).ToObject<string[]>());
            await redis.Remove(key);
        }
    }
}
