/*
 * Gives the process tests a repository root, fresh temp folders and short-lived Python stub
 * servers. The constructor picks a free loopback port, starts python3 on stubs/<script> with
 * --port and the extra arguments, and returns only once a TCP connection succeeds. Dispose kills
 * the server if it is still running and waits for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Drabenex.Tests
{
    /// <summary>
    /// 在 127.0.0.1 的空闲端口上启动 stubs/ 下的一个替身服务器，释放时结束它
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();
        private readonly Process process;
        public int Port { get; private set; }

        public StubServer(string script, string arguments)
        {
            // Binding port 0 lets the system pick a free port, which is released at once so the
            // script can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(RepoRoot, "stubs", script) + "\" --port " + Port + " " + arguments)
            {
                UseShellExecute = false
            });
            // Up to 100 tries at 100 ms, about 10 s, before giving up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException(script + " did not start");
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }

        public static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "drabenex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string FindRepoRoot()
        {
            // Walks up from the test binaries to the first folder containing stubs/oss_server.py.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "oss_server.py"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
