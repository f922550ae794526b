/*
 * Base for the Mongo classes: it reads MongoOptions from AliyunOptions and, on construction, opens
 * a MongoClient and database handle. Subclasses then get the collections they need from that
 * handle.
 */
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using QuasaRio.Aliyun;
namespace QuasaRio.Aliyun.Mongo
{
    /// <summary>
    /// Mongodb 类
    /// </summary>
    public class BaseMongo
    {
        protected MongoClient mongoClient;
        protected IMongoDatabase MongoDatabase;

        protected MongoOptions mongoOption;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="options"></param>
        public BaseMongo(IOptions<AliyunOptions> options)
        {
            mongoOption = options.Value.MongoOptions;
            mongoClient = new MongoClient(mongoOption.ConnectionString);
            MongoDatabase = mongoClient.GetDatabase(mongoOption.DatabaseName);
        }

    }
}
