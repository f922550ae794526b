/*
 * Creates AliyunLogger instances for the logging framework. The constructor builds one
 * HttpLogServiceClient from the options' endpoint, project and keys, and every logger shares it.
 * Loggers are cached by category name, ignoring case, so each category gets one logger. The
 * framework supplies the scope provider through SetScopeProvider, and each logger receives
 * whatever value the field holds when it is created.
 */
using Aliyun.Api.LogService;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace QuasaRio.Aliyun.Logs.Logger
{

    /// <summary>
    /// 自定义Provider
    /// </summary>
    public class AliyunLoggerProvider : ILoggerProvider, ISupportExternalScope
    {
        //保存创建的ILogger
        private readonly ConcurrentDictionary<string, AliyunLogger> _loggers = new(StringComparer.OrdinalIgnoreCase);
        private readonly IOptionsMonitor<LogsOptions> options;
        private readonly HttpLogServiceClient client;

        private IExternalScopeProvider externalScopeProvider;

        private IServiceProvider serviceProvider;
        public AliyunLoggerProvider(IOptionsMonitor<LogsOptions> options,
             IServiceProvider serviceProvider)
        {
            this.options = options;
            LogsOptions logsOptions = options.CurrentValue;
            this.serviceProvider = serviceProvider;
            // The endpoint and credentials are read from CurrentValue once here; later option
            // changes do not rebuild the client.
            client = LogServiceClientBuilders.HttpBuilder
              .Endpoint(logsOptions.Endpoint, logsOptions.Project)
              .Credential(logsOptions.AccessKeyId, logsOptions.SecretAccessKey)
              .Build();
        }

        /// <summary>
        /// 根据类别名称创建日志记录器
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public ILogger CreateLogger(string categoryName)
        {
            // GetEnvironment runs only when a category is first seen, so the environment JSON is
            // fixed for each logger.
            return _loggers.GetOrAdd(categoryName, name =>
            {
                return new AliyunLogger(
                    client,
                    GetEnvironment(),
                    categoryName,
                    options,
                    serviceProvider,
                    externalScopeProvider);
            });
        }

        //获取环境变量
        private string GetEnvironment()
        {
            // The environment field is a JSON object holding the machine name, OS version, user
            // domain, user name and runtime version.
            return JsonConvert.SerializeObject(new
            {
                MachineName = Environment.MachineName,
                OSVersion = Environment.OSVersion,
                UserDomainName = Environment.UserDomainName,
                UserName = Environment.UserName,
                Version = Environment.Version
            });
        }


        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
        }

        public void SetScopeProvider(IExternalScopeProvider externalScopeProvider)
        {
            // Loggers already cached keep the scope provider they were built with.
            this.externalScopeProvider = externalScopeProvider;
        }
    }
}
