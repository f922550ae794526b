/*
 * Runs the market API clients against one MarketServer process shared by the class: logistics,
 * real-name checks v1 and v2, mobile three-factor checks v1 and v2, face comparison, liveness
 * checks, violation query and ID card OCR. Services builds a fresh container on each call that
 * points the configurable clients at the server. ToStandIn reroutes the clients whose host is
 * fixed. Tests cover a matching person, a non-matching person and a wrong AppCode, and Captured
 * checks what the clients log.
 */
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using QuasaRio.Aliyun.FaceIdCard;
using QuasaRio.Aliyun.Logistics;
using QuasaRio.Aliyun.Market;
using QuasaRio.Aliyun.MobileTransfer;
using QuasaRio.Aliyun.OCR;
using QuasaRio.Aliyun.RealName;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// The arguments give the listen address with a {0} slot for the port and the one AppCode the
    /// server accepts. AppCode is public so tests can send it or a wrong one.
    /// </summary>
    public class MarketServer : StandInServer
    {
        public const string AppCode = "market-test-code";

        public MarketServer() : base("MarketApi", "--urls http://127.0.0.1:{0} --AppCode " + AppCode)
        {
        }

        /// <summary>
        /// The base address; the configurable clients get it, or a path under it, as ApiUrl.
        /// </summary>
        public string Url => $"http://127.0.0.1:{Port}";
    }

    /// <summary>
    /// The market API clients on the market stand-in server.
    /// </summary>
    public class MarketTests : IClassFixture<MarketServer>
    {
        private const string IdNumber = "110101199001011234";
        /// <summary>
        /// xUnit supplies this through IClassFixture, so one server process serves every test in
        /// the class.
        /// </summary>
        private readonly MarketServer server;

        public MarketTests(MarketServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Sends the requests for the fixed market hosts to the stand-in's http address.
        /// </summary>
        private class ToStandIn : DelegatingHandler
        {
            private readonly int port;

            public ToStandIn(int port)
            {
                this.port = port;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.RequestUri.Host is "jisuqgclwz.market.alicloudapi.com" or "cardnumber.market.alicloudapi.com")
                {
                    // UriBuilder keeps the path and query, so only scheme, host and port change.
                    request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = "http", Host = "127.0.0.1", Port = port }.Uri;
                }
                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Keeps every message that the services log.
        /// </summary>
        private class Captured : ILoggerProvider, ILogger
        {
            /// <summary>
            /// A concurrent queue, since log calls may run on other threads during async requests.
            /// </summary>
            public readonly ConcurrentQueue<string> Messages = new();
            /// <summary>
            /// It acts as its own logger for every category, so all messages land in one queue.
            /// </summary>
            public ILogger CreateLogger(string categoryName) => this;
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel logLevel) => true;
            /// <summary>
            /// It stores the formatted text, which is what the later checks for personal data
            /// search.
            /// </summary>
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Messages.Enqueue(formatter(state, exception));
            public void Dispose() { }
        }

        /// <summary>
        /// v2 picks the second versions of the real-name and mobile clients. appCode lets a test
        /// send a wrong code, and log adds a capturing provider.
        /// </summary>
        private ServiceProvider Services(bool v2 = false, string appCode = MarketServer.AppCode, ILoggerProvider log = null)
        {
            var services = new ServiceCollection();
            services.AddLogging(b => { if (log != null) b.AddProvider(log); });
            // These two options get only an AppCode and no ApiUrl, so their requests go to the
            // fixed hosts that ToStandIn rewrites.
            services.AddAliyun(o => { o.ViolationQueryOptions = new ViolationQueryOptions { AppCode = appCode }; o.OcrIDCardOptions = new OcrIDCardOptions { AppCode = appCode }; });
            services.AddLogistics(o => { o.ApiUrl = server.Url; o.AppCode = appCode; });
            services.AddFaceIdCard(o => { o.ApiUrl = server.Url; o.LifeCheckApiUrl = server.Url; o.AppCode = appCode; });
            if (v2)
            {
                // The path under Url selects which version the server answers as.
                services.AddRealNameAuthV2(o => { o.ApiUrl = server.Url + "/realname/v2"; o.AppCode = appCode; });
                services.AddMobileTransferValidate2(o => { o.ApiUrl = server.Url + "/mobile3/v2"; o.AppCode = appCode; });
            }
            else
            {
                services.AddRealNameAuth(o => { o.ApiUrl = server.Url + "/realname/v1"; o.AppCode = appCode; });
                services.AddMobileTransferValidate(o => { o.ApiUrl = server.Url + "/mobile3/v1"; o.AppCode = appCode; });
            }
            // This adds ToStandIn to every HttpClient the factory builds, so clients from each Add
            // call are covered.
            services.ConfigureHttpClientDefaults(b => b.AddHttpMessageHandler(() => new ToStandIn(server.Port)));
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Built with ActivatorUtilities rather than resolved, taking its constructor arguments
        /// from the container.
        /// </summary>
        private static NewFaceIdCard NewFaceIdCard(IServiceProvider services) => ActivatorUtilities.CreateInstance<NewFaceIdCard>(services);

        [Fact]
        public async Task TheCourierListIsFilteredByNameAndPaged()
        {
            var logistics = Services().GetRequiredService<ILogistics>();

            // Empty filter text with 100 and 1 returns all three couriers. Filter text with 1 and
            // 2 leaves the single second match.
            Assert.Equal(3, (await logistics.QueryExpressList("", 100, 1)).Count);
            Assert.Equal("yunda", Assert.Single(await logistics.QueryExpressList("快递", 1, 2)).simpleName);
        }

        [Fact]
        public async Task AParcelsTrackingIsBound()
        {
            var tracking = await Services().GetRequiredService<ILogistics>().QueryLogisticsTracking("zhongtong", "ZT7700001", "", "");

            Assert.Equal("ZT7700001", tracking.mailNo);
            Assert.Equal("中通快递", tracking.expTextName);
            Assert.Equal(3, tracking.data.Count);
            Assert.Equal("快件已签收", tracking.data[0].context);
        }

        [Fact]
        public async Task RealNameV1PassesAMatchingPerson()
        {
            var result = await Services().GetRequiredService<IRealNameAuth>().VerifyIDCard(IdNumber, "张三");

            Assert.True(result.IsSuccess);
            Assert.Equal("东城区", result.County);
            // Age is only checked to be present, since its value depends on the current date.
            Assert.False(string.IsNullOrEmpty(result.Age));
        }

        [Fact]
        public async Task RealNameV2PassesAMatchingPerson()
        {
            var result = await Services(v2: true).GetRequiredService<IRealNameAuth>().VerifyIDCard(IdNumber, "张三");

            Assert.True(result.IsSuccess);
            Assert.Equal("19900101", result.Birthday);
            Assert.Equal("成功", result.RespMessage);
        }

        [Fact]
        public async Task MobileCheckV1PassesThreeFactorsOfOnePerson()
        {
            Assert.True((await Services().GetRequiredService<IMobileTransferValidate>().Validate("13800000001", "张三", IdNumber)).IsSuccess);
        }

        [Fact]
        public async Task MobileCheckV2PassesThreeFactorsOfOnePerson()
        {
            var result = await Services(v2: true).GetRequiredService<IMobileTransferValidate>().Validate("13800000001", "张三", IdNumber);

            Assert.True(result.IsSuccess);
            Assert.Equal("一致", result.ErrMsg);
        }

        [Fact]
        public async Task FaceCompareMatchesThePersonsFace()
        {
            var result = await Services().GetRequiredService<IFaceIdCard>().Compare("张三", IdNumber, "", "face:zhangsan");

            Assert.True(result.IsPass);
            Assert.Equal("人像一致", result.Message);
        }

        [Fact]
        public async Task NewFaceIdCardCompareMatchesThePersonsFace()
        {
            var result = await NewFaceIdCard(Services()).Compare("张三", IdNumber, "", "face:zhangsan");

            Assert.True(result.IsPass);
            Assert.Equal("验证成功", result.Message);
        }

        [Fact]
        public async Task TheFaceAndMobileChecksKeepTheNameIdNumberAndFaceOutOfTheLogs()
        {
            var log = new Captured();

            await Services(log: log).GetRequiredService<IFaceIdCard>().Compare("张三", IdNumber, "", "face:zhangsan");
            await NewFaceIdCard(Services(log: log)).Compare("张三", IdNumber, "", "face:zhangsan");
            await Services(v2: true, log: log).GetRequiredService<IMobileTransferValidate>().Validate("13800000001", "张三", IdNumber);

            Assert.NotEmpty(log.Messages);
            // The three calls must have logged something, yet no message may contain the ID
            // number, the name or the face text.
            Assert.DoesNotContain(log.Messages, m => m.Contains(IdNumber) || m.Contains("张三") || m.Contains("face:zhangsan"));
        }

        [Fact]
        public async Task ALivenessCheckPassesOnceItsPageIsOpened()
        {
            var faceIdCard = NewFaceIdCard(Services());

            // checkUrl is a page on the server, and fetching it with a plain HttpClient completes
            // the check. LifeCheckResult then returns the face image URL built from the token.
            var check = await faceIdCard.LifeCheckInitV2("https://app.example.com/back", actions: "blink");
            (await new HttpClient().GetAsync(check.checkUrl)).EnsureSuccessStatusCode();

            Assert.Equal($"{server.Url}/liveness/{check.token}/face.jpg", await faceIdCard.LifeCheckResult(check.token));
        }

        [Fact]
        public async Task TheViolationQueryGivesTheVehiclesViolations()
        {
            var result = await Services().GetRequiredService<IViolationQuery>().Query("E0001", "F0001", "京", "A12345");

            // The result is JSON read through Value<T> and indexers, so fields are looked up by
            // their JSON names.
            Assert.Equal(2, result.Value<int>("count"));
            Assert.Equal("300", result.Value<string>("totalprice"));
            Assert.Equal("机动车超速行驶", result["list"][1].Value<string>("content"));
        }

        [Fact]
        public async Task TheIdCardOcrReadsTheFaceAndTheBack()
        {
            var ocr = Services().GetRequiredService<IOcrIDCard>();
            // ID card OCR takes the image as Base64 text, not as a byte body.
            string Image(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

            var face = await ocr.OcrIDCardFace(Image("name: 张三\nnum: " + IdNumber + "\nsex: 男\nbirth: 19900101"));
            var back = await ocr.OcrIDCardBack(Image("issue: 北京市公安局东城分局\nstart_date: 20100101\nend_date: 20300101"));

            Assert.True(face.success);
            Assert.Equal(IdNumber, face.num);
            Assert.Equal("男", face.sex);
            Assert.True(back.success);
            Assert.Equal("北京市公安局东城分局", back.issue);
            Assert.Equal("20300101", back.end_date);
            // An empty image gives success false rather than an exception.
            Assert.False((await ocr.OcrIDCardFace("")).success);
        }

        [Fact]
        public async Task AWrongAppCodeIsRefusedByTheGateway()
        {
            var v1 = Services(appCode: "wrong");
            var v2 = Services(v2: true, appCode: "wrong");

            // A wrong AppCode fails differently per client. v2 mobile puts the gateway message in
            // ErrMsg, v1 mobile gives IsSuccess false, OCR returns null, and the rest throw.
            Assert.Equal("Invalid AppCode", (await v2.GetRequiredService<IMobileTransferValidate>().Validate("13800000001", "张三", IdNumber)).ErrMsg);
            Assert.False((await v1.GetRequiredService<IMobileTransferValidate>().Validate("13800000001", "张三", IdNumber)).IsSuccess);
            Assert.Null(await v1.GetRequiredService<IOcrIDCard>().OcrIDCardFace("x"));
            await Assert.ThrowsAnyAsync<Exception>(() => v1.GetRequiredService<ILogistics>().QueryExpressList("", 10, 1));
            await Assert.ThrowsAnyAsync<Exception>(() => v1.GetRequiredService<IRealNameAuth>().VerifyIDCard(IdNumber, "张三"));
            await Assert.ThrowsAnyAsync<Exception>(() => v2.GetRequiredService<IRealNameAuth>().VerifyIDCard(IdNumber, "张三"));
            await Assert.ThrowsAnyAsync<Exception>(() => v1.GetRequiredService<IFaceIdCard>().Compare("张三", IdNumber, "", "face:zhangsan"));
            await Assert.ThrowsAnyAsync<Exception>(() => NewFaceIdCard(v1).Compare("张三", IdNumber, "", "face:zhangsan"));
            await Assert.ThrowsAnyAsync<Exception>(() => v1.GetRequiredService<IViolationQuery>().Query("E0001", "F0001", "京", "A12345"));
        }

        [Fact]
        public async Task APersonWhoDoesNotMatchIsNotPassed()
        {
            var v1 = Services();
            var v2 = Services(v2: true);

            var realName = await v1.GetRequiredService<IRealNameAuth>().VerifyIDCard(IdNumber, "李四");
            Assert.False(realName.IsSuccess);
            Assert.Equal("身份证号与姓名不一致", realName.RespMessage);
            Assert.False((await v2.GetRequiredService<IRealNameAuth>().VerifyIDCard(IdNumber, "李四")).IsSuccess);
            Assert.False((await v1.GetRequiredService<IMobileTransferValidate>().Validate("13900000002", "张三", IdNumber)).IsSuccess);
            Assert.Equal("不一致", (await v2.GetRequiredService<IMobileTransferValidate>().Validate("13900000002", "张三", IdNumber)).ErrMsg);
            Assert.False((await v1.GetRequiredService<IFaceIdCard>().Compare("张三", IdNumber, "", "face:lisi")).IsPass);
            Assert.False((await v1.GetRequiredService<IFaceIdCard>().Compare("李四", IdNumber, "", "face:zhangsan")).IsPass);
            Assert.Equal("人像与身份证不一致", (await NewFaceIdCard(v1).Compare("张三", IdNumber, "", "face:lisi")).Message);
            // A non-matching vehicle value makes the query throw, with the server's message in the
            // exception.
            var error = await Assert.ThrowsAnyAsync<Exception>(() => v1.GetRequiredService<IViolationQuery>().Query("E0001", "F9999", "京", "A12345"));
            Assert.Contains("车辆信息不匹配", error.Message);
        }

        [Fact]
        public async Task AnUnknownParcelThrows()
        {
            var error = await Assert.ThrowsAnyAsync<Exception>(() => Services().GetRequiredService<ILogistics>().QueryLogisticsTracking("zhongtong", "ZT0000000", "", ""));
            Assert.Contains("ZT0000000不存在", error.Message);
        }

        [Fact]
        public async Task AnUnknownOrUnpassedLivenessOrderThrows()
        {
            var faceIdCard = NewFaceIdCard(Services());
            // Before its page is visited the order exists but has not passed, so LifeCheckResultV2
            // throws. An unknown token throws with a different message.
            var check = await faceIdCard.LifeCheckInitV2("https://app.example.com/back");

            Assert.Contains("活体检测未通过", (await Assert.ThrowsAnyAsync<Exception>(() => faceIdCard.LifeCheckResultV2(check.token))).Message);
            Assert.Contains("订单不存在", (await Assert.ThrowsAnyAsync<Exception>(() => faceIdCard.LifeCheckResultV2("unknown"))).Message);
        }
    }
}
