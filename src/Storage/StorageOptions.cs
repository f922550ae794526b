/*
 * Endpoint, key pair and bucket for `ObjectStorage`; `BucketAddress` prefixes every returned
 * object address.
 */
namespace QuasaRio.Aliyun.Storage
{
    public class StorageOptions
    {
        public string? AccessKeyId { get; set; }
        public string? AccessKeySecret { get; set; }
        public string? Endpoint { get; set; }
        public string? BucketAddress { get; set; }
        public string? BucketName { get; set; }
    }
}
