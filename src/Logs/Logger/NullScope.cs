/*
 * A do-nothing disposable that BeginScope returns when no scope provider is set.
 */
namespace QuasaRio.Aliyun.Logs.Logger
{
    internal sealed class NullScope : IDisposable
    {
        private NullScope()
        {
        }

        public static NullScope Instance { get; } = new NullScope();

        public void Dispose()
        {
        }
    }
}
