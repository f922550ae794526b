// Local stand-in for the Alibaba Cloud OSS SDK (Aliyun.OSS) and the object storage service.
// Buckets are folders under the local folder that the endpoint names, and objects are files at
// endpoint/bucket/key; an object's metadata is kept beside it under endpoint/.metadata.
namespace Aliyun.OSS
{
    public class OssClient
    {
        private readonly string root;

        /// <summary>
        /// The access key pair is ignored and the endpoint is taken as a local folder path, so
        /// nothing is signed or authenticated as with the real client.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            root = Path.GetFullPath(endpoint);
        }

        public void PutObject(string bucketName, string key, Stream content)
            => PutObject(bucketName, key, content, new ObjectMetadata());

        public void PutObject(string bucketName, string key, Stream content, ObjectMetadata metadata)
        {
            string file = ObjectPath(bucketName, key);
            // A bucket that does not exist is simply created as a folder here, while the real
            // service fails with NoSuchBucket.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var target = File.Create(file))
            {
                content.CopyTo(target);
            }
            string metaFile = MetadataPath(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(metaFile));
            File.WriteAllText(metaFile, metadata?.ContentDisposition ?? "");
        }

        public OssObject GetObject(string bucketName, string key)
        {
            string file = ObjectPath(bucketName, key);
            if (!File.Exists(file))
            {
                throw new OssException("NoSuchKey", $"The specified key does not exist: {bucketName}/{key}");
            }
            string metaFile = MetadataPath(bucketName, key);
            string disposition = File.Exists(metaFile) ? File.ReadAllText(metaFile) : "";
            return new OssObject
            {
                Key = key,
                BucketName = bucketName,
                Content = new MemoryStream(File.ReadAllBytes(file)),
                Metadata = new ObjectMetadata { ContentDisposition = disposition.Length > 0 ? disposition : null }
            };
        }

        /// <summary>
        /// Every matching key comes back in a single listing; the real call returns at most 100
        /// keys by default and pages the rest, and fails with NoSuchBucket where this gives an
        /// empty list.
        /// </summary>
        public ObjectListing ListObjects(string bucketName, string prefix)
        {
            string bucket = Path.Combine(root, bucketName);
            var summaries = Directory.Exists(bucket)
                ? Directory.EnumerateFiles(bucket, "*", SearchOption.AllDirectories)
                    .Select(f => new OssObjectSummary { BucketName = bucketName, Key = Path.GetRelativePath(bucket, f).Replace('\\', '/'), Size = new FileInfo(f).Length })
                    .Where(s => s.Key.StartsWith(prefix ?? "", StringComparison.Ordinal))
                    .OrderBy(s => s.Key, StringComparer.Ordinal)
                    .ToList()
                : new List<OssObjectSummary>();
            return new ObjectListing { BucketName = bucketName, Prefix = prefix, ObjectSummaries = summaries };
        }

        private string ObjectPath(string bucketName, string key) => Path.Combine(root, bucketName, key);

        private string MetadataPath(string bucketName, string key) => Path.Combine(root, ".metadata", bucketName, key);
    }

    public class ObjectMetadata
    {
        public string ContentDisposition { get; set; }
    }

    public class OssObject : IDisposable
    {
        public string Key { get; set; }
        public string BucketName { get; set; }
        public Stream Content { get; set; }
        public ObjectMetadata Metadata { get; set; }

        public void Dispose() => Content?.Dispose();
    }

    public class ObjectListing
    {
        public string BucketName { get; set; }
        public string Prefix { get; set; }
        public IEnumerable<OssObjectSummary> ObjectSummaries { get; set; }
    }

    public class OssObjectSummary
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
        public long Size { get; set; }
    }

    public class OssException : Exception
    {
        public OssException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }
}
