/*
 * Contract for logging a request together with its response status, content and exception.
 */
using Microsoft.AspNetCore.Http;
using System;

namespace QuasaRio.Aliyun.Logs
{
    public interface IExceptionLogs
    {
        void WriteLogs(HttpRequest httpRequest, int responseStatusCode, string responseContent,  Exception exception);
    }
}
