/*
 * Helpers shared by the tests: a new temporary folder, a service provider built the way a caller
 * registers services, a free loopback port and a polling wait.
 */
using Microsoft.Extensions.DependencyInjection;
using QuasaRio.Aliyun;

namespace QuasaRio.Aliyun.Tests
{
    internal static class Support
    {
        public static string TempFolder()
        {
            // Each call makes a new GUID-named folder, so no two calls share one.
            string folder = Path.Combine(Path.GetTempPath(), "quasario-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The services as a caller registers them: logging and AddAliyun.
        /// </summary>
        public static ServiceProvider Aliyun(Action<AliyunOptions> options, Action<IServiceCollection> more = null)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddAliyun(options);
            // Runs after AddAliyun, so extra registrations can build on its services.
            more?.Invoke(services);
            return services.BuildServiceProvider();
        }

        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            // The listener is stopped so that the caller can bind the port it found.
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Waits until the condition holds or the time runs out, and returns whether it held.
        /// </summary>
        public static async Task<bool> Eventually(Func<bool> condition, int seconds = 15)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // The condition is checked again after each 50 ms pause, and the result is false
                // only once the deadline has passed.
                if (DateTime.UtcNow > deadline) return false;
                await Task.Delay(50);
            }
            return true;
        }
    }
}
