/*
 * Registers a set of service extensions without options actions and checks that the provider still
 * builds. It also checks that a value set later through services.Configure reaches
 * IOptions<CardOcrOptions>, and that ICardOcrService and ILogistics resolve.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using QuasaRio.Aliyun.Logistics;
using QuasaRio.Aliyun.OCR.CardOcrService;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void TheRegistrationsWithoutAnOptionsActionLeaveTheOptionsToOtherSources()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            // The Monitor classes of the RocketMQ and RabbitMQ tests serve only as handler types;
            // no host is started here.
            services.AddAliyun().AddRocketMQMonitor<RocketMQTests.Monitor>();
            services.AddRabbitMQ().AddRabbitMQMonitor<RabbitMQTests.Monitor>();
            services.AddCardOcr().AddRealNameAuth().AddRealNameAuthV2().AddMobileTransferValidate().AddMobileTransferValidate2();
            services.AddAFS2().AddLogistics().AddFaceIdCard();
            services.Configure<CardOcrOptions>(o => o.Endpoint = "ocr-api.cn-hangzhou.aliyuncs.com");
            var provider = services.BuildServiceProvider();

            Assert.Equal("ocr-api.cn-hangzhou.aliyuncs.com", provider.GetRequiredService<IOptions<CardOcrOptions>>().Value.Endpoint);
            Assert.NotNull(provider.GetRequiredService<ICardOcrService>());
            Assert.NotNull(provider.GetRequiredService<ILogistics>());
        }
    }
}
