/*
 * An ILogger that sends each log entry to an Aliyun Log Service logstore. Log checks the level,
 * joins the active scopes into one string, formats the message and hands off to Write. Write
 * prepends the configured request headers, drops messages that match IgnoreFeature, serializes any
 * exception and posts a single LogInfo through the shared HttpLogServiceClient. Log is async void,
 * so the caller returns before the post finishes, and Write prints every failure to the console
 * instead of throwing.
 */
using Aliyun.Api.LogService;
using Aliyun.Api.LogService.Domain.Log;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace QuasaRio.Aliyun.Logs.Logger
{
    /// <summary>
    /// 自定义logger
    /// </summary>
    public class AliyunLogger : ILogger
    {
        /// <summary>
        /// The options are captured once at construction. The monitor overload reads CurrentValue
        /// only then, so later option changes do not reach an existing logger.
        /// </summary>
        private LogsOptions logsOptions;
        private HttpLogServiceClient client;
        private string categoryName;
        /// <summary>
        /// The host's AppDomain friendly name, sent as both the Source and the Topic of each log
        /// group.
        /// </summary>
        private string applicationName;
        private string environment = string.Empty;//当前环境
        private IExternalScopeProvider scopeProvider;

        private IServiceProvider serviceProvider;

        /// <summary>
        /// The two constructors differ only in how LogsOptions is obtained: from an options monitor
        /// or passed directly.
        /// </summary>
        public AliyunLogger(HttpLogServiceClient client,
            string environment,
            string categoryName,
            IOptionsMonitor<LogsOptions> logsOptions,
            IServiceProvider serviceProvider,
            IExternalScopeProvider scopeProvider)
        {
            this.logsOptions = logsOptions.CurrentValue;
            this.categoryName = categoryName;
            this.scopeProvider = scopeProvider;

            this.environment = environment;
            applicationName = AppDomain.CurrentDomain.FriendlyName;
            this.client = client;
            this.serviceProvider = serviceProvider;
        }

        public AliyunLogger(HttpLogServiceClient client,
            string environment,
            string categoryName,
            LogsOptions logsOptions,
            IServiceProvider serviceProvider,
            IExternalScopeProvider scopeProvider)
        {
            this.logsOptions = logsOptions;
            this.categoryName = categoryName;
            this.scopeProvider = scopeProvider;

            this.environment = environment;
            applicationName = AppDomain.CurrentDomain.FriendlyName;
            this.client = client;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// 记录状态
        /// </summary>
        /// <typeparam name="TState"></typeparam>
        /// <param name="state"></param>
        /// <returns></returns>
        public IDisposable BeginScope<TState>(TState state) =>
            scopeProvider?.Push(state) ?? NullScope.Instance;

        /// <summary>
        /// 是否可用
        /// </summary>
        /// <param name="logLevel"></param>
        /// <returns></returns>
        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level except None is logged; this method applies no minimum level.
            return logLevel != LogLevel.None;
        }

        //获取扩展跟踪
        private string GetExtendTracking()
        {
            try
            {
                // Each call replaces the configured header list with a copy that drops null and
                // empty names before reading them.
                if (logsOptions != null && logsOptions.ExtendHeaderTracking != null && logsOptions.ExtendHeaderTracking.Count > 0)
                {
                    logsOptions.ExtendHeaderTracking = logsOptions.ExtendHeaderTracking.Where(p => !string.IsNullOrEmpty(p)).ToList();
                    List<string> tracking = new List<string>();
                    // Header values come from the current request through IHttpContextAccessor.
                    // Without a registered accessor, or outside a request, no headers are added.
                    var httpContext = serviceProvider?.GetService<IHttpContextAccessor>()?.HttpContext;
                    if (httpContext != null && httpContext.Request != null && httpContext.Request.Headers != null)
                    {
                        foreach (var item in logsOptions.ExtendHeaderTracking)
                        {
                            if (httpContext.Request.Headers.TryGetValue(item, out var _val))
                            {
                                tracking.Add($"{item}={_val}");
                            }
                        }
                    }
                    string ret = string.Join(", ", tracking);
                    // With headers X-A: 1 and X-B: 2 present, the result is "X-A=1, X-B=2, ". The
                    // trailing separator lets Write append the scope text directly.
                    return ret.Length > 0 ? ret + ", " : ret;
                }
            }
            catch (Exception ex)
            {
                // A failure here is printed and tracking falls back to an empty string, so logging
                // still goes ahead.
                Console.WriteLine("日志扩展跟踪失败:" + ex.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <typeparam name="TState"></typeparam>
        /// <param name="logLevel"></param>
        /// <param name="eventId"></param>
        /// <param name="state"></param>
        /// <param name="exception"></param>
        /// <param name="formatter"></param>
        public async void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            var scopeStr = new StringWriter();

            bool paddingNeeded = true;
            // Scopes are written in order, separated by ", ". The flag suppresses the separator
            // before the first one, so scopes a and b give "a, b".
            scopeProvider.ForEachScope((scope, stringWrite) =>
            {
                if (paddingNeeded)
                {
                    paddingNeeded = false;
                }
                else
                {
                    stringWrite.Write(", ");
                }

                stringWrite.Write(scope);
            }, scopeStr);

            // The exception is not passed to the formatter; Write stores it separately in its own
            // field.
            var outputMessage = formatter?.Invoke(state, null!) ?? "";
            await Write(logLevel, eventId, scopeStr.ToString(), outputMessage, exception!);
        }

        private async Task Write(LogLevel logLevel, EventId eventId, string tracking, string logContent, Exception? exception)
        {
            try
            {
                //增加请求跟踪
                tracking = GetExtendTracking() + tracking;
                // A message containing the IgnoreFeature text anywhere is dropped without being
                // sent.
                if (!string.IsNullOrEmpty(logsOptions.IgnoreFeature))
                {
                    if (logContent.IndexOf(logsOptions.IgnoreFeature) != -1)
                    {
                        //符合忽略规则
                        return;
                    }
                }
                //堆栈
                string strException = "";
                if (exception != null)
                {
                    try
                    {
                        // The exception is stored as JSON; if serialization fails, the message of
                        // that failure is stored instead.
                        strException = JsonConvert.SerializeObject(exception);
                    }
                    catch (Exception ex)
                    {
                        strException = ex.Message;
                    }
                }
                //内容
                Dictionary<string, string> contents = new Dictionary<string, string>{
                    { "content",logContent},
                    { "exception",strException},
                    { "environment",environment},
                    { "module",categoryName},
                    { "level",logLevel.ToString()},
                    { "eventId",eventId.ToString()},
                    { "timestamp",new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds().ToString()},
                    { "time",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff")},
                    { "tracking",tracking},
                };

                // Each entry carries three times. The timestamp field is UTC Unix milliseconds,
                // the time field is local time with six fractional digits, and the LogInfo Time is
                // the local DateTimeOffset.
                var request = new PostLogsRequest(logsOptions.LogStore, new LogGroupInfo()
                {
                    Logs = new List<LogInfo>()
                    {
                         new LogInfo()
                         {
                             Time = DateTimeOffset.Now,
                             Contents =contents
                         }
                    },
                    LogTags = new Dictionary<string, string>(),
                    Source = applicationName,
                    Topic = applicationName
                });
                // Each Log call sends its own request with one entry; nothing is batched.
                await client.PostLogStoreLogsAsync(request);
            }
            catch (Exception ex)
            {
                // Failures end here on the console and are never rethrown to Log.
                await Console.Out.WriteLineAsync("日志记录失败：" + ex.ToString());
            }
        }

    }
}
