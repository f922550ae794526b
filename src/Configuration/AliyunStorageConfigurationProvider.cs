/*
 * Loads configuration from one JSON object stored in an Aliyun OSS bucket. The constructor builds
 * the OSS client from the options. Load downloads the object, copies it into memory, flattens it
 * with JsonConfigurationParser and replaces Data with the result.
 */
using Aliyun.OSS;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;

namespace QuasaRio.Aliyun.Configuration
{
    public class AliyunStorageConfigurationProvider : ConfigurationProvider
    {
        public AliyunStorageConfigurationOptions options;

        private OssClient ossClient;

        public AliyunStorageConfigurationProvider(AliyunStorageConfigurationOptions aliyunStorageConfigurationOptions)
        {
            // The options instance is kept by reference, but the endpoint and keys are read only
            // here, when the client is built.
            options = aliyunStorageConfigurationOptions;
            //创建OSS客户端
            ossClient = new OssClient(options.Endpoint, options.AccessKeyId, options.AccessKeySecret);
        }


        public override void Load()
        {
            try
            {
                // An empty file name makes Substring throw, and the catch below wraps that like
                // any other failure.
                if (options.ConfigurationFileName.Substring(0, 1) == "/")
                {
                    throw new Exception("文件名称不能是/开头");
                }
                using Stream stream = ossClient.GetObject(options.BucketName, options.ConfigurationFileName).Content;
                using MemoryStream memoryStream = new MemoryStream();
                //建立1024字节的缓冲区
                byte[] byteArray = new byte[1024];
                int size = 0;
                //读取 GET的内容. 读写到到一个自定义的内存MemoryStream中；
                while ((size = stream.Read(byteArray, 0, byteArray.Length)) != 0)
                {
                    memoryStream.Write(byteArray, 0, size);
                }
                //内存Stream从0开始;否则会报错
                memoryStream.Position = 0;

                //加载配置
                IDictionary<string, string> jsonData = new JsonConfigurationParser().Parse(memoryStream, "");

                // Data is replaced whole, so keys missing from the downloaded file are gone after
                // a reload.
                this.Data = jsonData;
            }
            catch (Exception ex)
            {
                throw new Exception($"阿里云OSS加载配置文件异常:{ex.Message}", ex);
            }
        }

    }
}
