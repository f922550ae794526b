/*
 * Exercises IObjectStorage, as AddAliyun builds it, and the configuration source that reads a JSON
 * object from a bucket, with a local folder path as the OSS endpoint. xUnit creates a new instance
 * for each test, so each test gets its own folder. Writes go through the registered service, and
 * reads go through a separate OssClient on the same folder and bucket, so assertions check what
 * was stored. Returned addresses are BucketAddress plus the key.
 */
using System.Net;
using System.Text;
using Aliyun.OSS;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Aliyun.Configuration;
using QuasaRio.Aliyun.Storage;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// IObjectStorage and the OSS configuration source on the OSS stand-in in a temporary folder.
    /// </summary>
    public class ObjectStorageTests
    {
        private readonly string folder = Support.TempFolder();
        private readonly IObjectStorage storage;
        /// <summary>
        /// This is the yyyyMM segment that the project and category overloads of PutObject and
        /// DataPersistence put after the category.
        /// </summary>
        private readonly string month = DateTime.Now.ToString("yyyyMM");

        public ObjectStorageTests()
        {
            storage = Support.Aliyun(o => o.StorageOptions = new StorageOptions
            {
                Endpoint = folder, BucketName = "files", BucketAddress = "https://files.example.com", AccessKeyId = "id", AccessKeySecret = "secret",
            }).GetRequiredService<IObjectStorage>();
        }

        /// <summary>
        /// A new client is created on each use, and it reads the same folder and bucket the service
        /// writes to.
        /// </summary>
        private OssClient Oss => new(folder, "id", "secret");

        /// <summary>
        /// Reads an object's bytes back; the cast to MemoryStream throws if the content is any
        /// other stream type.
        /// </summary>
        private byte[] Stored(string key) => ((MemoryStream)Oss.GetObject("files", key).Content).ToArray();

        [Fact]
        public async Task PutObjectStoresTheBytesAndReturnsTheAddress()
        {
            Assert.Equal("https://files.example.com/docs/a.txt", await storage.PutObject("docs/a.txt", Encoding.UTF8.GetBytes("A")));
            Assert.Equal($"https://files.example.com/shop/goods/{month}/b.txt", await storage.PutObject("shop", "goods", "b.txt", Encoding.UTF8.GetBytes("B")));

            Assert.Equal("A", Encoding.UTF8.GetString(Stored("docs/a.txt")));
            Assert.Equal("B", Encoding.UTF8.GetString(Stored($"shop/goods/{month}/b.txt")));
            // Without a download name, no Content-Disposition is set.
            Assert.Null(Oss.GetObject("files", "docs/a.txt").Metadata.ContentDisposition);
        }

        [Fact]
        public async Task ADownloadNameGivesTheAttachmentDisposition()
        {
            await storage.PutObject("docs/report.pdf", new byte[] { 1 }, "月报 1.pdf");

            var stored = Oss.GetObject("files", "docs/report.pdf");
            // The download name is sent as a quoted attachment filename, with non-ASCII characters
            // as lowercase percent-encoded UTF-8 bytes and the space as '+'.
            Assert.Equal("attachment;filename=\"%e6%9c%88%e6%8a%a5+1.pdf\"", stored.Metadata.ContentDisposition);
        }

        [Fact]
        public async Task DataPersistenceStoresWhatTheUrlServes()
        {
            using var listener = new HttpListener();
            int port = Support.FreePort();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Each request gets a body naming its own path, so each stored object can be matched
            // to the URL it was fetched from.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes("image " + context.Request.Url.AbsolutePath);
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });

            string first = await storage.DataPersistence($"http://127.0.0.1:{port}/photos/cat.png");
            string second = await storage.DataPersistence($"http://127.0.0.1:{port}/photos/dog.png", "shop", "avatars", "dog.png");

            // Without a project, category and name, the key is 32 hex digits plus the source's
            // extension.
            Assert.Matches("^https://files.example.com/[0-9a-f]{32}\\.png$", first);
            Assert.Equal("image /photos/cat.png", Encoding.UTF8.GetString(Stored(first.Substring("https://files.example.com/".Length))));
            Assert.Equal($"https://files.example.com/shop/avatars/{month}/dog.png", second);
            Assert.Equal("image /photos/dog.png", Encoding.UTF8.GetString(Stored($"shop/avatars/{month}/dog.png")));
        }

        [Fact]
        public async Task GetListGivesTheKeysUnderAPrefix()
        {
            await storage.PutObject("a/1.txt", new byte[] { 1 });
            await storage.PutObject("a/2.txt", new byte[] { 2 });
            await storage.PutObject("b/3.txt", new byte[] { 3 });

            var listing = await storage.GetList("a/");

            // The a/ prefix leaves out b/3.txt, and Assert.Equal also requires the keys in this
            // order.
            Assert.Equal(new[] { "a/1.txt", "a/2.txt" }, listing.ObjectSummaries.Select(s => s.Key));
        }

        private IConfigurationRoot LoadConfiguration(string fileName)
        {
            // Only endpoint, bucket and file name are set here, and Build loads the file at once,
            // so a bad name throws from LoadConfiguration itself.
            var source = new AliyunStorageConfigurationSource();
            source.AliyunStorageOptions.Endpoint = folder;
            source.AliyunStorageOptions.BucketName = "files";
            source.AliyunStorageOptions.ConfigurationFileName = fileName;
            return new ConfigurationBuilder().Add(source).Build();
        }

        [Fact]
        public async Task ConfigurationIsLoadedFromAJsonObjectInTheBucket()
        {
            await storage.PutObject("config/app.json", Encoding.UTF8.GetBytes("{\"Db\":{\"Hosts\":[\"a\",\"b\"]},\"Name\":\"shop\"}"));

            var configuration = LoadConfiguration("config/app.json");

            // Array elements become numbered keys, so the second host is Db:Hosts:1.
            Assert.Equal("b", configuration["Db:Hosts:1"]);
            // Configuration keys are case-insensitive, so name finds Name.
            Assert.Equal("shop", configuration["name"]);
        }

        [Fact]
        public void AConfigurationFileNameStartingWithASlashFails()
        {
            var error = Assert.Throws<Exception>(() => LoadConfiguration("/config/app.json"));
            Assert.Contains("文件名称不能是/开头", error.Message);
        }
    }
}
