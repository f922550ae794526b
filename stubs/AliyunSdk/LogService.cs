// Local stand-in for the Alibaba Cloud log service SDK (Aliyun.Api.LogService) and the log service.
// Entries are appended as JSON lines to endpoint/project/logstore.log under the local folder that
// the endpoint names, so a reader in another process finds them. Reading a log store that has no
// file yet fails, as reading an unknown log store does on the service.
using Aliyun.Api.LogService.Domain.Log;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;
using Newtonsoft.Json;

namespace Aliyun.Api.LogService
{
    public static class LogServiceClientBuilders
    {
        public static HttpLogServiceClientBuilder HttpBuilder => new HttpLogServiceClientBuilder();
    }

    public class HttpLogServiceClientBuilder
    {
        private string endpoint;
        private string project;

        public HttpLogServiceClientBuilder Endpoint(string endpoint, string project)
        {
            this.endpoint = endpoint;
            this.project = project;
            return this;
        }

        /// <summary>
        /// This stub ignores both keys and returns the builder unchanged, so no request is signed;
        /// the real builder keeps them to sign each request.
        /// </summary>
        public HttpLogServiceClientBuilder Credential(string accessKeyId, string accessKeySecret) => this;

        public HttpLogServiceClient Build() => new HttpLogServiceClient(endpoint, project);
    }
}

namespace Aliyun.Api.LogService.Infrastructure.Protocol.Http
{
    public class HttpLogServiceClient
    {
        private static readonly object WriteLock = new();
        private readonly string endpoint;
        private readonly string project;

        internal HttpLogServiceClient(string endpoint, string project)
        {
            this.endpoint = Path.GetFullPath(endpoint);
            this.project = project;
        }

        public Task PostLogStoreLogsAsync(PostLogsRequest request)
        {
            string file = StoreFile(project, request.LogstoreName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var lines = request.LogGroup.Logs.Select(log => JsonConvert.SerializeObject(new StoredLog
            {
                Time = log.Time.ToUnixTimeSeconds(),
                Topic = request.LogGroup.Topic,
                Source = request.LogGroup.Source,
                Contents = log.Contents,
            }) + "\n");
            lock (WriteLock)
            {
                using var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                using var writer = new StreamWriter(stream);
                foreach (string line in lines)
                {
                    writer.Write(line);
                }
            }
            return Task.CompletedTask;
        }

        public Task<LogServiceResponse<GetLogsResult>> GetLogsAsync(GetLogsRequest request)
        {
            string file = StoreFile(request.ProjectName ?? project, request.Logstore);
            var entries = new List<StoredLog>();
            if (!File.Exists(file))
            {
                return Task.FromResult(new LogServiceResponse<GetLogsResult> { Error = "LogStoreNotExist: logstore " + request.Logstore + " does not exist" });
            }
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0) entries.Add(JsonConvert.DeserializeObject<StoredLog>(line));
                }
            }
            string query = request.Query?.Trim();
            // Matching here is a case-insensitive substring test against every content value, and
            // an empty query or "*" matches all entries; the real service parses its own query
            // syntax instead.
            IEnumerable<StoredLog> matches = entries
                .Where(e => e.Time >= request.From && e.Time < request.To)
                .Where(e => string.IsNullOrEmpty(query) || query == "*"
                    || e.Contents.Values.Any(v => v != null && v.Contains(query, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(e => e.Time);
            if (request.Reverse)
            {
                matches = matches.Reverse();
            }
            var logs = matches.Skip(request.Offset).Take(request.Line)
                .Select(e => (IDictionary<string, string>)new Dictionary<string, string>(e.Contents)
                {
                    ["__time__"] = e.Time.ToString(),
                    ["__topic__"] = e.Topic ?? "",
                    ["__source__"] = e.Source ?? "",
                })
                .ToList();
            return Task.FromResult(new LogServiceResponse<GetLogsResult> { Result = new GetLogsResult { Logs = logs } });
        }

        private string StoreFile(string projectName, string logstore) => Path.Combine(endpoint, projectName, logstore + ".log");

        private class StoredLog
        {
            public long Time { get; set; }
            public string Topic { get; set; }
            public string Source { get; set; }
            public IDictionary<string, string> Contents { get; set; }
        }
    }

    public class LogServiceResponse<TResult>
    {
        public TResult Result { get; set; }

        /// <summary>The service's error code and message; null on success.</summary>
        internal string Error { get; set; }
    }
}

namespace Aliyun.Api.LogService.Infrastructure.Protocol
{
    public static class ResponseExtensions
    {
        public static LogServiceResponse<TResult> EnsureSuccess<TResult>(this LogServiceResponse<TResult> response)
            => response.Error == null ? response : throw new InvalidOperationException(response.Error);
    }
}

namespace Aliyun.Api.LogService.Domain.Log
{
    public class LogInfo
    {
        public DateTimeOffset Time { get; set; }
        public IDictionary<string, string> Contents { get; set; }
    }

    public class LogGroupInfo
    {
        public IList<LogInfo> Logs { get; set; }
        public IDictionary<string, string> LogTags { get; set; }
        public string Source { get; set; }
        public string Topic { get; set; }
    }

    public class PostLogsRequest
    {
        public PostLogsRequest(string logstoreName, LogGroupInfo logGroup)
        {
            LogstoreName = logstoreName;
            LogGroup = logGroup;
        }

        public string LogstoreName { get; }
        public LogGroupInfo LogGroup { get; }
    }

    public class GetLogsRequest
    {
        public GetLogsRequest(string logstore, int from, int to)
        {
            Logstore = logstore;
            From = from;
            To = to;
        }

        public string Logstore { get; }
        public int From { get; }
        public int To { get; }
        public int Offset { get; set; }
        public int Line { get; set; } = 100;
        public string Query { get; set; }
        public string ProjectName { get; set; }
        public bool Reverse { get; set; }
    }

    public class GetLogsResult
    {
        public IList<IDictionary<string, string>> Logs { get; set; }
    }
}
