/*
 * Base class for test fixtures that start a server program with dotnet on a free port and kill its
 * whole process tree on Dispose. The constructor returns once the port accepts a TCP connection.
 * It rethrows the SocketException if the process exits or 30 seconds pass first.
 */
using System.Diagnostics;
using System.Net.Sockets;

namespace QuasaRio.Aliyun.Tests
{
    /// <summary>
    /// Runs one of the stand-in programs under stubs/ on 127.0.0.1 for the tests of a class.
    /// </summary>
    public abstract class StandInServer : IDisposable
    {
        private readonly Process process;

        protected StandInServer(string name, string arguments)
        {
            Port = Support.FreePort();
            // Test output is tests/QuasaRio.Aliyun.Tests/bin/<configuration>/<framework>; the stand-in's is alike under stubs/.
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Five levels up from the output folder is the repository root.
            string root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            string program = Path.Combine(root, "stubs", name, "bin", output.Parent.Name, output.Name, name + ".dll");
            // The arguments string is a format string whose {0} receives the port.
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" {string.Format(arguments, Port)}") { RedirectStandardOutput = true });
            // Output is read and discarded, so a full pipe cannot block the child process.
            process.OutputDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", Port);
                    return;
                }
                catch (SocketException) when (DateTime.UtcNow < deadline && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public void Dispose()
        {
            process.Kill(true);
            process.Dispose();
        }
    }
}
