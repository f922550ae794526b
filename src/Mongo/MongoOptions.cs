/*
 * Connection string and database name that BaseMongo uses to open the database.
 */
namespace QuasaRio.Aliyun.Mongo
{
    public class MongoOptions
    {
        public MongoOptions()
        {

        }
        public string ConnectionString { get; set; }

        public string DatabaseName { get; set; }
    }
}
