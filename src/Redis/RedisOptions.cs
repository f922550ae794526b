/*
 * Connection string that Redis passes unchanged to its CSRedisClient.
 */
namespace QuasaRio.Aliyun.Redis
{
    public class RedisOptions
    {
        //Redis连接字符串
        public string Configuration { get; set; }
    }
}
