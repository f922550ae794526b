/*
 * Uploads byte data to one OSS bucket and returns its address, formed as
 * `BucketAddress/objectName`. The `DataPersistence` overloads download a URL synchronously and
 * hand the bytes to `PutObject`. The project and module overloads prefix the key with
 * `project/module/yyyyMM`. Every method does its work before returning an already completed task.
 */
using Aliyun.OSS;
using Microsoft.Extensions.Options;
using System.Net;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Web;


namespace QuasaRio.Aliyun.Storage
{
    /// <summary>
    /// OSS存储服务
    /// </summary>
    public class ObjectStorage : IObjectStorage
    {

        private StorageOptions? storageOptions;
        private OssClient? ossClient = null;
        public ObjectStorage(IOptions<AliyunOptions> options)
        {
            storageOptions = options.Value.StorageOptions;
            // One `OssClient` is built here and reused by every call on this singleton.
            ossClient = new OssClient(storageOptions.Endpoint, storageOptions.AccessKeyId, storageOptions.AccessKeySecret);
        }

        public Task<string> DataPersistence(string url)
        {
            
            string objectName = string.Empty;

            // Keeps the source file's extension on a random 32-hex-digit name, so a path ending
            // `a.png` gives `guid.png`. A URL that cannot be parsed falls back to `.jpg`.
            try { objectName = $"{Guid.NewGuid():N}{Path.GetExtension(new Uri(url).AbsolutePath)}"; }
            catch (Exception ) { 
                objectName = $"{Guid.NewGuid():N}.jpg"; 
            }

            using (WebClient webClient = new WebClient())
            {
                byte[] imageData = webClient.DownloadData(url);
                // An empty download name is passed, so the object is stored without a
                // `Content-Disposition` header.
                return PutObject(objectName, imageData, "");
            }

        }

        public Task<string> DataPersistence(string url, string projectName, string moduleName, string objectName)
        {
            using (WebClient webClient = new WebClient())
            {
                // Year and month come from local time, so uploads within one month share a folder
                // under project and module.
                string fullObjectName = $"{projectName}/{moduleName}/{DateTime.Now.ToString("yyyyMM")}/{objectName}";
                byte[] imageData = webClient.DownloadData(url);
                return PutObject(fullObjectName, imageData, "");
            }
        }


        public Task<ObjectListing> GetList(string prefix)
        {
            return Task.FromResult(ossClient.ListObjects(storageOptions.BucketName, prefix));
        }


        public Task<string> PutObject(string objectName, byte[] binaryData, string dowFileName = "")
        {
            var stream = new MemoryStream(binaryData);
            if (!string.IsNullOrEmpty(dowFileName))
            {
                // A download name adds an attachment `Content-Disposition` header. The name is
                // URL-encoded so that non-ASCII characters stay valid in the header.
                ossClient.PutObject(storageOptions.BucketName, objectName, stream, new ObjectMetadata
                {
                    ContentDisposition = $"attachment;filename=\"{HttpUtility.UrlEncode(dowFileName)}\"",
                });
                  
            }
            else
            {
                ossClient.PutObject(storageOptions.BucketName, objectName, stream);
            }
            // The address is built from configuration and the key, not read from the SDK response.
            return Task.FromResult($"{storageOptions.BucketAddress}/{objectName}");
        }


        public Task<string> PutObject(string projectName, string moduleName, string objectName, byte[] binaryData)
        {
            string fullObjectName = $"{projectName}/{moduleName}/{DateTime.Now.ToString("yyyyMM")}/{objectName}";
            // Uses the default empty download name, so no attachment header is set.
            return PutObject(fullObjectName, binaryData);
        }










    }
}
