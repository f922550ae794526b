/*
 * Registers the card OCR service as a singleton and returns the same collection for chaining.
 * `CardOcrOptions` are configured only when an action is passed.
 */
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Aliyun.OCR.CardOcrService;
namespace QuasaRio.Aliyun
{
    public static class CardOcrExpand
    {
        /// <summary>
        /// 添加卡证识别服务
        /// </summary>
        /// <param name="services"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static IServiceCollection AddCardOcr(this IServiceCollection services, Action<CardOcrOptions>? options = null)
        {
            services.ConfigureIfGiven(options);
            services.AddSingleton<ICardOcrService, CardOcrService>();
            return services;
        }
    }
}
