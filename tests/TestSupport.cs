/*
 * Shared test helpers. TempFolder gives each test its own folder under the system temp path.
 * LoopbackServer starts an external program on a free loopback port and also offers FreePort and
 * WaitFor as static helpers. WaitFor is the polling loop the tests use to wait for work done on
 * other threads or in other processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Tests share the process-wide logger, the registry and loopback ports: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiraTix.Tests
{
    /// <summary>A temporary folder removed on Dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// A GUID without dashes keeps the folders of separate tests and runs apart.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "miratix-test-" + Guid.NewGuid().ToString("N"));

        public TempFolder() { Directory.CreateDirectory(Path); }

        /// <summary>
        /// With null content it only builds the path; with content it also creates any subfolder
        /// named in name and writes the file.
        /// </summary>
        public string File(string name, string content = null)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (content != null)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, content);
            }
            return path;
        }

        public void Dispose()
        {
            // An IOException during cleanup, such as a file still held open, is ignored so the
            // test does not fail at this point.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    /// <summary>A server program on a loopback port, stopped on Dispose.</summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly Process _process;
        public int Port { get; }

        public LoopbackServer(string fileName, Func<int, string> arguments)
        {
            Port = FreePort();
            // Output and error are redirected and drained with empty handlers, so the child is not
            // blocked by a full pipe.
            _process = Process.Start(new ProcessStartInfo(fileName, arguments(Port)) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            // Tries to connect up to 100 times, 100 ms apart (about 10 seconds), and returns as
            // soon as the program accepts.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException(fileName + " did not start");
        }

        public static int FreePort()
        {
            // Port 0 asks the operating system for a free port; the listener is stopped so that
            // the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Checks condition at once and then every 50 ms; it returns false once the time passes the
        /// limit, so the default 10000 ms allows about 200 checks.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            // An InvalidOperationException is ignored, such as when the process has already
            // exited.
            try { _process.Kill(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        }
    }
}
