/*
 * Configuration source whose Build passes its own options instance to a new provider, so callers
 * fill AliyunStorageOptions before the builder calls Build.
 */
using Microsoft.Extensions.Configuration;

namespace QuasaRio.Aliyun.Configuration
{
    public class AliyunStorageConfigurationSource : IConfigurationSource
    {
        public AliyunStorageConfigurationOptions AliyunStorageOptions;

        public AliyunStorageConfigurationSource()
        {
            AliyunStorageOptions = new AliyunStorageConfigurationOptions();
        }

        public IConfigurationProvider Build(IConfigurationBuilder builder)
            => new AliyunStorageConfigurationProvider(AliyunStorageOptions);
    }
}
