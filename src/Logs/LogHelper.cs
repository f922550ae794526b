/*
 * Builds ILogger instances that write to Log Service through one client shared across the process.
 * GetInstance first calls SetClient, which creates the static client only while it is still null.
 * It then hands that client to a new AliyunLogger with a fresh scope provider and an empty service
 * provider.
 */
using Aliyun.Api.LogService;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using QuasaRio.Aliyun.Logs.Logger;

namespace QuasaRio.Aliyun.Logs
{
    public class LogHelper
    {
        public static HttpLogServiceClient client;

        public static void SetClient(LogsOptions logsOptions)
        {
            if (logsOptions == null)
            {
                throw new ArgumentNullException(nameof(logsOptions));
            }
            // Only the first options build the client; later calls with other endpoints or keys
            // reuse it unchanged.
            if (client == null)
            {
                client = LogServiceClientBuilders.HttpBuilder.
                Endpoint(logsOptions.Endpoint, logsOptions.Project).
                Credential(logsOptions.AccessKeyId, logsOptions.SecretAccessKey).Build();
            }
        }

        public static ILogger GetInstance(LogsOptions logsOptions, string environment = "", string categoryName = "")
        {

            SetClient(logsOptions);

            IExternalScopeProvider provider = new LoggerExternalScopeProvider();

            var serviceProvider = new ServiceCollection().BuildServiceProvider();

            return new AliyunLogger(client, environment, categoryName, logsOptions, serviceProvider, provider);

        }
    }

}
