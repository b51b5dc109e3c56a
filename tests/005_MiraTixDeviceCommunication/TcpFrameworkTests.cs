/*
 * Exercises TcpFramework's server against a TcpDevice client over loopback, covering the list,
 * fetch, send and delete requests, a device that disconnects, and a port that is already taken.
 * RecordingListener is attached to each new connection and turns every callback into a text entry.
 * The tests therefore check results by waiting until an expected entry appears. Listening starts a
 * framework on a port and collects every ConnectionEventArgs it raises. The tests then drive the
 * first connection's instance and wait for the name of the TCPMessage that OperationCompleted
 * reports.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using HandheldDevice;
using MiraTix.CALTETIA.Common;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework.Models;
using MiraTix.Tests.Manager;
using Xunit;

namespace MiraTix.Tests.DeviceCommunication
{
    /// <summary>Records what a connection hands on, saving received files into Folder.</summary>
    internal class RecordingListener : ITcpConnectionListener
    {
        /// <summary>
        /// Each callback adds to this list under a lock on the list, and Saw reads it under the
        /// same lock.
        /// </summary>
        public readonly List<string> Events = new List<string>();
        /// <summary>
        /// Must be set before any file arrives, since RecieveFile saves into it and
        /// CheckFileRecieved looks there.
        /// </summary>
        public string Folder;

        /// <summary>
        /// The entry ends with SaveFileTo's result, so a good save reads as "file smith.adli True".
        /// </summary>
        public void RecieveFile(object sender, TCPFile file) { lock (Events) Events.Add("file " + file.FileName + " " + file.SaveFileTo(Folder)); }
        public void RecieveFilePreview(object sender, IProperty filePreview) { lock (Events) Events.Add("preview " + filePreview.Address); }
        public void OperationCompleted(object sender, TCPMessage lastOperationCompleted) { lock (Events) Events.Add(lastOperationCompleted.ToString()); }
        /// <summary>
        /// Answers whether the named file already exists in Folder with exactly the given length;
        /// the check is logged first, so it appears in Events whatever the answer.
        /// </summary>
        public bool CheckFileRecieved(object sender, string fileName, long fileLength)
        {
            var info = new FileInfo(Path.Combine(Folder, fileName));
            lock (Events) Events.Add("check " + fileName);
            return info.Exists && info.Length == fileLength;
        }

        /// <summary>
        /// Polls for up to 30 seconds for an exact entry, such as the name of a TCPMessage recorded
        /// by OperationCompleted.
        /// </summary>
        public bool Saw(string text) => LoopbackServer.WaitFor(() => { lock (Events) return Events.Contains(text); }, 30000);
    }

    public class TcpFrameworkTests
    {
        /// <summary>
        /// Returns the framework together with the live list that its Connection handler fills; the
        /// caller disposes the framework.
        /// </summary>
        internal static (TcpFramework, List<ConnectionEventArgs>) Listening(int port, RecordingListener listener)
        {
            var framework = new TcpFramework();
            var connections = new List<ConnectionEventArgs>();
            framework.Connection += (s, e) =>
            {
                // Listened to before it is listed, so a caller that takes the listed connection on
                // to its own listener keeps it.
                if (e.Connected) e.Instance.SetListener(listener);
                lock (connections) connections.Add(e);
            };
            // Fails the test at once if the server cannot take the port.
            Assert.True(framework.RestartServer(port));
            return (framework, connections);
        }

        [Fact]
        public void DeviceConnectsListsSendsReceivesAndDeletesOverTcp()
        {
            using (var device = new TempFolder())
            using (var mobile = new TempFolder())
            using (var pc = new TempFolder())
            {
                utils.SaveXml(device.File("smith.adli"), ImportInspectionTests.Report("12 Smith Rd", "Ann"));
                // Each test gets a fresh loopback port, so the servers of different tests do not
                // share one.
                int port = LoopbackServer.FreePort();
                var listener = new RecordingListener { Folder = mobile.Path };
                var (framework, connections) = Listening(port, listener);
                using (framework)
                {
                    var phone = new TcpDevice(device.Path);
                    Assert.True(phone.Connect("127.0.0.1", port));
                    // Waits up to 60 seconds for the server's Connection event; exactly one is
                    // expected for the single device.
                    Assert.True(LoopbackServer.WaitFor(() => { lock (connections) return connections.Count == 1; }, 60000));
                    var instance = connections[0].Instance;
                    Assert.True(connections[0].Connected);

                    // Once FileList completes, the preview of the only inspection is expected to
                    // be in Events already, and the instance counts one inspection.
                    instance.RequestFileList();
                    Assert.True(listener.Saw(TCPMessage.FileList.ToString()));
                    Assert.Contains("preview 12 Smith Rd", listener.Events);
                    Assert.Equal(1, instance.InspectionCount);

                    // The listener saves the fetched file into mobile, and the byte comparison
                    // shows it arrived unchanged.
                    instance.RequestFiles(new[] { "smith.adli" });
                    Assert.True(listener.Saw(TCPMessage.FileUploaded.ToString()));
                    Assert.Contains("file smith.adli True", listener.Events);
                    Assert.Equal(File.ReadAllBytes(device.File("smith.adli")), File.ReadAllBytes(mobile.File("smith.adli")));

                    // pc.File writes the content and returns its path, which SendFiles pushes into
                    // the device folder.
                    instance.SendFiles(new[] { pc.File("jones.adli", "<Property />") });
                    Assert.True(listener.Saw(TCPMessage.FileSent.ToString()));
                    Assert.Equal("<Property />", File.ReadAllText(device.File("jones.adli")));

                    instance.DeleteFiles(new[] { "jones.adli" });
                    Assert.True(listener.Saw(TCPMessage.FilesDeleted.ToString()));
                    Assert.False(File.Exists(device.File("jones.adli")));
                    phone.Disconnect();
                }
            }
        }

        [Fact]
        public void DeviceLeavingMidwayIsReportedAndItsRequestsEndQuietly()
        {
            using (var device = new TempFolder())
            using (var mobile = new TempFolder())
            {
                int port = LoopbackServer.FreePort();
                var listener = new RecordingListener { Folder = mobile.Path };
                var (framework, connections) = Listening(port, listener);
                using (framework)
                {
                    var phone = new TcpDevice(device.Path);
                    Assert.True(phone.Connect("127.0.0.1", port));
                    // Uses WaitFor's default 10 seconds; only the first connection's instance is
                    // used afterwards.
                    Assert.True(LoopbackServer.WaitFor(() => { lock (connections) return connections.Count >= 1; }), "connections: " + connections.Count);
                    phone.Disconnect();
                    // Any entry with Connected false counts as the report of the device leaving.
                    Assert.True(LoopbackServer.WaitFor(() => { lock (connections) return connections.Any(c => !c.Connected); }, 30000));
                    // A request on the dropped connection must end without any callback, so after
                    // a one-second pause Events is still empty.
                    connections[0].Instance.RequestFiles(new[] { "smith.adli" });
                    System.Threading.Thread.Sleep(1000);
                    Assert.Empty(listener.Events);
                }
            }
        }

        [Fact]
        public void PortInUseIsRefused()
        {
            // Port 0 lets the operating system pick a free port, which this listener then holds
            // while RestartServer tries to bind it.
            var taken = new TcpListener(IPAddress.Any, 0);
            taken.Start();
            try
            {
                using (var framework = new TcpFramework())
                    Assert.False(framework.RestartServer(((IPEndPoint)taken.LocalEndpoint).Port));
            }
            finally
            {
                // Released in finally even when the assert fails.
                taken.Stop();
            }
        }
    }
}
