using Aliyun.Api.LogService.Domain.Log;
using Aliyun.Api.LogService;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace QuasaRio.Aliyun.Logs
{
    /// <summary>
    /// Reads entries from the log store; builds its own client rather than sharing the one in
    /// LogHelper.
    /// </summary>
    public class Logs : ILogs
    {
        private LogsManagerOptions logsOptions;
        private HttpLogServiceClient Client;
        public Logs(
           IOptions<LogsManagerOptions> _options
           )
        {
            logsOptions = _options.Value;
            Client = LogServiceClientBuilders.HttpBuilder.
              Endpoint(logsOptions.Endpoint, logsOptions.Project).
              Credential(logsOptions.AccessKeyId, logsOptions.SecretAccessKey).Build()
          ;
        }
        public async Task<List<Dictionary<string, string>>> GetLogs(DateTimeOffset beginTime, DateTimeOffset endTime, string query, bool reverse, int offset, int line)
        {

            return await GetLogs(logsOptions.LogStore, beginTime, endTime, query, reverse, offset, line);
        }

        /// <summary>
        /// Times are cut to whole Unix seconds and cast to int, so times after 2038 overflow.
        /// Offset and line page through the results.
        /// </summary>
        public async Task<List<Dictionary<string, string>>> GetLogs(string logStore, DateTimeOffset beginTime, DateTimeOffset endTime, string query, bool reverse, int offset, int line)
        {
            var response = await Client.GetLogsAsync(new GetLogsRequest(logStore, (int)beginTime.ToUnixTimeSeconds(), (int)endTime.ToUnixTimeSeconds())
            {
                Offset = offset,
                Line = line,
                Query = query,
                ProjectName = logsOptions.Project,
                Reverse = reverse
            }
            );
            // Always returns a list, empty when nothing matches.
            var dataResult = new List<Dictionary<string, string>>();
            if (response.Result.Logs != null && response.Result.Logs.Count > 0)
            {
                foreach (var result in response.Result.Logs)
                {
                    var Rresult = new Dictionary<string, string>();
                    foreach (var keyValue in result)
                    {
                        // Add throws if one entry repeats a key.
                        Rresult.Add(keyValue.Key, keyValue.Value);
                    }
                    dataResult.Add(Rresult);
                }
                return dataResult;

            }
            return dataResult;
        }

        /// <summary>
        /// Posts one entry to the default LogStore with the fields the logger provider writes, and
        /// waits until the post is done.
        /// </summary>
        public void Error(string module, string content, Exception exception)
        {
            string applicationName = AppDomain.CurrentDomain.FriendlyName;
            var contents = new Dictionary<string, string>
            {
                { "content", content },
                { "exception", exception == null ? "" : JsonConvert.SerializeObject(exception) },
                { "module", module },
                { "level", "Error" },
                { "timestamp", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() },
                { "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff") },
            };
            Client.PostLogStoreLogsAsync(new PostLogsRequest(logsOptions.LogStore, new LogGroupInfo()
            {
                Logs = new List<LogInfo>() { new LogInfo() { Time = DateTimeOffset.Now, Contents = contents } },
                LogTags = new Dictionary<string, string>(),
                Source = applicationName,
                Topic = applicationName
            })).GetAwaiter().GetResult();
        }
    }
}
