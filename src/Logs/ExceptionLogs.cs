/*
 * Logs a request and its outcome through the injected ILogs. It turns the request's form into
 * JSON, preferring a key-to-text dictionary. It then writes the headers, path, form and response
 * content as one JSON message at error level, with the exception attached. Form reading is guarded
 * so that a request without a readable form still gets logged.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuasaRio.Aliyun.Logs
{
    public class ExceptionLogs : IExceptionLogs
    {
        private ILogs logs;

        public ExceptionLogs(ILogs _logs)
        {
            logs = _logs;
        }

        public void WriteLogs(HttpRequest httpRequest, int responseStatusCode, string responseContent, Exception exception)
        {
            string formStr = string.Empty;
            Dictionary<string, string> formDicStr = new Dictionary<string, string>();
            // Reading Form throws for requests whose content type is not a form, and the empty
            // catch lets logging go on; formStr then stays an empty string.
            try
            {
                formStr = JsonConvert.SerializeObject(httpRequest.Form);
                if (httpRequest.Form != null)
                {
                    foreach (var h in httpRequest.Form)
                    {
                        // StringValues.ToString joins repeated keys with commas, so a=1&a=2
                        // becomes "1,2".
                        formDicStr.Add(h.Key, h.Value.ToString());
                    }
                }
            }
            catch (Exception)
            {

            }
            object form = null;
            // The dictionary wins when the form had fields; otherwise the earlier serialization
            // result, or the empty string after a failure, is logged.
            if (formDicStr.Count > 0)
            {
                form = JsonConvert.SerializeObject(formDicStr);
            }
            else
            {
                form = formStr;
            }
            if (responseStatusCode != StatusCodes.Status200OK)
            {
                logs.Error("ExceptionLogs", JsonConvert.SerializeObject(new { headers = httpRequest.Headers, uri = httpRequest.Path.Value, form = form, responseContent = responseContent }), exception);
            }
            else
            {
                logs.Error("ExceptionLogs", JsonConvert.SerializeObject(new { headers = httpRequest.Headers, uri = httpRequest.Path.Value, form = form, responseContent = responseContent }), exception);
            }
        }
    }
}
