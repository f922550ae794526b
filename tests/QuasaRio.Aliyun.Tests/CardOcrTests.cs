/*
 * Tests the card OCR service from a container built by AddCardOcr. Each image body is UTF-8 text
 * of "Field: value" lines, and each test asserts which fields come back bound. For ID cards, the
 * text with Name and IdNumber lines is expected to give IsFace true, and the text with only
 * issuing-authority and validity lines to give false. A request with no body must fault.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Aliyun.OCR.CardOcrService;
using QuasaRio.Aliyun.OCR.CardOcrService.Models;
using Xunit;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// ICardOcrService through AddCardOcr on the OCR stand-in, which reads "Field: value" lines.
    /// </summary>
    public class CardOcrTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own container
        /// and service.
        /// </summary>
        private readonly ICardOcrService ocr = new ServiceCollection().AddLogging()
            .AddCardOcr(o => { o.AccessKeyId = "id"; o.SecretAccessKey = "secret"; o.Endpoint = "ocr-api.cn-hangzhou.aliyuncs.com"; })
            .BuildServiceProvider().GetRequiredService<ICardOcrService>();

        /// <summary>
        /// The bytes are read back as lines, so each field must sit on its own line, separated by
        /// \n.
        /// </summary>
        private static OcrRequest Image(string text) => new() { Body = Encoding.UTF8.GetBytes(text) };

        [Fact]
        public async Task AnIdCardFaceAndBackSetIsFace()
        {
            var face = await ocr.RecognizeIDCard(Image("Name: 张三\nIdNumber: 110101199001011234\nSex: 男"));
            var back = await ocr.RecognizeIDCard(Image("IssueAuthority: 北京市公安局\nValidPeriod: 2010.01.01-2030.01.01"));

            Assert.True(face.IsFace);
            Assert.Equal("张三", face.Name);
            Assert.Equal("110101199001011234", face.IdNumber);
            Assert.False(back.IsFace);
            Assert.Equal("北京市公安局", back.IssueAuthority);
        }

        [Fact]
        public async Task ABankCardsFieldsAreBound()
        {
            var card = await ocr.RecognizeBankCard(Image("BankName: 招商银行\nCardNumber: 6225880000000000\nValidToDate: 12/30"));

            Assert.Equal("招商银行", card.BankName);
            Assert.Equal("6225880000000000", card.CardNumber);
            Assert.Equal("12/30", card.ValidToDate);
        }

        [Fact]
        public async Task NoImageThrows()
        {
            // An OcrRequest with no Body is expected to fail, and any exception type passes.
            await Assert.ThrowsAnyAsync<Exception>(() => ocr.RecognizeBankCard(new OcrRequest()));
        }
    }
}
