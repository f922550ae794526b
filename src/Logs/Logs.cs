/*
 * Reads entries from and writes entries to Log Service, with a client built once per instance from
 * LogsManagerOptions. GetLogs turns the service's result into plain string dictionaries, one per
 * log entry. The overload without a store name uses the configured LogStore. Error and Info go
 * through Write, which wraps the same client in a short-lived AliyunLogger so entries carry that
 * logger's fields.
 */
using Aliyun.Api.LogService.Domain.Log;
using Aliyun.Api.LogService;
using Aliyun.Api.LogService.Infrastructure.Protocol;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using QuasaRio.Aliyun.Logs.Logger;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace QuasaRio.Aliyun.Logs
{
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

            // Delegates with the configured LogStore, so this overload only ever queries that
            // store.
            return await GetLogs(logsOptions.LogStore, beginTime, endTime, query, reverse, offset, line);
        }

        public async Task<List<Dictionary<string, string>>> GetLogs(string logStore, DateTimeOffset beginTime, DateTimeOffset endTime, string query, bool reverse, int offset, int line)
        {
            // Begin and end times are sent as whole Unix seconds cast to int, Offset and Line page
            // through the results, and Reverse flips their order.
            var response = await Client.GetLogsAsync(new GetLogsRequest(logStore, (int)beginTime.ToUnixTimeSeconds(), (int)endTime.ToUnixTimeSeconds())
            {
                Offset = offset,
                Line = line,
                Query = query,
                ProjectName = logsOptions.Project,
                Reverse = reverse
            }
            );
            // A failed request throws with the service's error; else this returns a list, empty
            // when nothing matches.
            response.EnsureSuccess();
            var dataResult = new List<Dictionary<string, string>>();
            if (response.Result.Logs != null && response.Result.Logs.Count > 0)
            {
                foreach (var result in response.Result.Logs)
                {
                    var row = new Dictionary<string, string>();
                    // Each key/value pair of an entry is copied; Dictionary.Add throws if one
                    // entry repeats a key.
                    foreach (var keyValue in result)
                    {
                        row.Add(keyValue.Key, keyValue.Value);
                    }
                    dataResult.Add(row);
                }
                return dataResult;

            }
            return dataResult;
        }

        /// <summary>
        /// Writes one Error entry to the default LogStore.
        /// </summary>
        public void Error(string module, string content, Exception exception)
        {
            Write(LogLevel.Error, module, content, exception);
        }

        /// <summary>
        /// Writes one Information entry to the default LogStore.
        /// </summary>
        public void Info(string content)
        {
            Write(LogLevel.Information, string.Empty, content, null);
        }

        /// <summary>
        /// Writes one entry through this class's client, with the fields that AliyunLogger writes.
        /// </summary>
        private void Write(LogLevel logLevel, string module, string content, Exception? exception)
        {
            // A new logger is built on every call, carrying only the LogStore from the options, an
            // empty environment, the module as its category and no service provider.
            var logger = new AliyunLogger(Client, string.Empty, module, new LogsOptions { LogStore = logsOptions.LogStore }, null, new LoggerExternalScopeProvider());
            // The formatter returns the message text unchanged, and the event id is the default
            // one.
            logger.Log(logLevel, default, content, exception, (state, _) => state);
        }
    }
}
