/*
 * Writes entries through each logging entry point and reads them back with ILogs.GetLogs. The
 * entry points are IExceptionLogs, ILogs itself, the ILogger provider from AddAliyun, and
 * LogHelper. Every writer and the reader use the same folder as Endpoint, plus the same Project
 * and LogStore, so a fresh reader from Reader sees what any writer stored. Entries come back as
 * dictionaries keyed by field names such as content, level, module, tracking and environment.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using QuasaRio.Aliyun.Logs;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// Entries written through the library's loggers, read back through AddAliyunLogs, both on the
    /// log service stand-in in a temporary folder.
    /// </summary>
    public class LogsTests
    {
        /// <summary>
        /// A new folder for each test instance keeps tests' entries apart, which is what lets them
        /// use Assert.Single.
        /// </summary>
        private readonly string folder = Support.TempFolder();

        private ILogs Reader() => new ServiceCollection()
            .AddAliyunLogs(o => { o.Endpoint = folder; o.Project = "app"; o.LogStore = "main"; })
            .BuildServiceProvider().GetRequiredService<ILogs>();

        /// <summary>
        /// Reads one minute either side of now, wide enough for entries written moments before, and
        /// takes up to 100 from the start. An empty query is expected to match everything.
        /// </summary>
        private Task<List<Dictionary<string, string>>> Read(ILogs logs, string query = "")
            => logs.GetLogs(DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now.AddMinutes(1), query, false, 0, 100);

        [Fact]
        public async Task ExceptionLogsWritesTheRequestAsAnErrorEntry()
        {
            var provider = new ServiceCollection().AddAliyunLogs(o => { o.Endpoint = folder; o.Project = "app"; o.LogStore = "main"; }).BuildServiceProvider();
            var request = new DefaultHttpContext().Request;
            request.Path = "/orders/42";
            request.Headers["X-Trace"] = "t-1";

            // The request carries only a path and a header, and the test expects both to be
            // written into content.
            provider.GetRequiredService<IExceptionLogs>().WriteLogs(request, 500, "failed", new InvalidOperationException("boom"));

            var entry = Assert.Single(await Read(provider.GetRequiredService<ILogs>()));
            Assert.Equal("ExceptionLogs", entry["module"]);
            Assert.Equal("Error", entry["level"]);
            Assert.Contains("/orders/42", entry["content"]);
            Assert.Contains("t-1", entry["content"]);
            Assert.Contains("boom", entry["exception"]);
        }

        [Fact]
        public async Task GetLogsFiltersByQueryAndPagesNewestFirst()
        {
            var logs = Reader();
            logs.Error("a", "first", null);
            logs.Error("b", "second", null);
            logs.Error("c", "third match", null);

            // With the ordering flag true, the entries read third, second, first. Skipping one and
            // taking one leaves "second", and "*" matches all three.
            var page = await logs.GetLogs(DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now.AddMinutes(1), "*", true, 1, 1);
            Assert.Equal("second", Assert.Single(page)["content"]);
            // "MATCH" in upper case finds "third match", so the query ignores case.
            Assert.Equal("third match", Assert.Single(await Read(logs, "MATCH"))["content"]);
            // A window that starts a minute in the future holds nothing and yields an empty list,
            // not null.
            Assert.Empty(await logs.GetLogs(DateTimeOffset.Now.AddMinutes(1), DateTimeOffset.Now.AddMinutes(2), "", false, 0, 100));
        }

        [Fact]
        public async Task TheLoggerProviderSendsLevelModuleAndScope()
        {
            var services = new ServiceCollection();
            // IgnoreFeature "heartbeat" is expected to drop the later "heartbeat ok" message,
            // which is why only one entry arrives.
            services.AddLogging(b => b.AddAliyun(o => { o.Endpoint = folder; o.Project = "app"; o.LogStore = "main"; o.IgnoreFeature = "heartbeat"; }));
            var logger = services.BuildServiceProvider().GetRequiredService<ILogger<LogsTests>>();

            using (logger.BeginScope("order-42"))
            {
                // The template is stored formatted, with {Sku} filled in, and the scope text is
                // expected in tracking.
                logger.LogWarning("stock low for {Sku}", "A1");
            }
            logger.LogInformation("heartbeat ok");

            var entry = Assert.Single(await Read(Reader()));
            Assert.Equal("stock low for A1", entry["content"]);
            Assert.Equal("Warning", entry["level"]);
            // ILogger<T> uses T's full name as its category, and the provider stores that as
            // module.
            Assert.Equal(typeof(LogsTests).FullName, entry["module"]);
            Assert.Contains("order-42", entry["tracking"]);
        }

        [Fact]
        public async Task TheConfigurationOverloadBindsLogsOptions()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Endpoint"] = folder, ["Project"] = "app", ["LogStore"] = "main",
            }).Build();
            var services = new ServiceCollection();
            // The configuration's top-level keys bind straight onto the options, with no section
            // name.
            services.AddLogging(b => b.AddAliyun(configuration));

            services.BuildServiceProvider().GetRequiredService<ILoggerFactory>().CreateLogger("Orders").LogError("failed once");

            var entry = Assert.Single(await Read(Reader()));
            Assert.Equal("Orders", entry["module"]);
            Assert.Equal("Error", entry["level"]);
        }

        [Fact]
        public async Task LogHelperGivesALoggerThatWrites()
        {
            // The second argument is expected back as environment and the third as module.
            var logger = LogHelper.GetInstance(new LogsOptions { Endpoint = folder, Project = "app", LogStore = "main" }, "test", "Jobs");

            logger.LogCritical("nightly job stopped");

            var entry = Assert.Single(await Read(Reader()));
            Assert.Equal("nightly job stopped", entry["content"]);
            Assert.Equal("Jobs", entry["module"]);
            Assert.Equal("test", entry["environment"]);
        }
    }
}
