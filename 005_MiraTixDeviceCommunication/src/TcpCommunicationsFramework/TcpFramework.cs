/*
 * Accepts device connections on one TCP port and runs each connected device's requests. A
 * background thread waits for one connection at a time with a fresh TCPConnector. It wraps each
 * accepted connection in a TcpConnectionInstance, keeps it in a shared list and raises Connection.
 * When a connection leaves, it is removed and Connection is raised again, once. Each instance
 * queues its requests onto pool threads, serialised by a lock, sends SyncCommands through its
 * connector and hands files, previews and completions to the listener given by SetListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalsaZo;
using JalsaZo.TCPConnector;
using MiraTix.CALTETIA.Common;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework.Models;
using MiraTix.DeviceCommunication.WiFiSyncServer;

namespace MiraTix.DeviceCommunication.TcpCommunicationsFramework
{
    /// <summary>
    /// What a TCP connection hands on to the desktop.
    /// </summary>
    public interface ITcpConnectionListener
    {
        void RecieveFile(object sender, TCPFile file);
        void RecieveFilePreview(object sender, IProperty filePreview);
        void OperationCompleted(object sender, TCPMessage lastOperationCompleted);
        /// <summary>
        /// Called after each file is handed over, with its name and byte length; false means it was
        /// not saved, and that is logged.
        /// </summary>
        bool CheckFileRecieved(object sender, string fileName, long fileLength);
    }

    /// <summary>
    /// Listens on a TCP port for devices (over USB or Wi-Fi) and raises Connection for each device
    /// that connects or leaves. The connections run on JalsaZo's TCPConnector.
    /// </summary>
    public class TcpFramework : IDisposable
    {
        public const int HeartbeatTimeout = 9000;
        /// <summary>
        /// ConnectTimeout also bounds, in milliseconds, how long Stop waits for the accept thread
        /// to end.
        /// </summary>
        public const int ConnectTimeout = 3000;
        /// <summary>How long one wait for a device lasts before the framework waits anew.</summary>
        public const int AcceptTimeout = 30000;

        /// <summary>
        /// Guarded by locking the list itself, since the accept thread, the connectors' events and
        /// pool threads all change it.
        /// </summary>
        private readonly List<TcpConnectionInstance> _connections = new List<TcpConnectionInstance>();
        private volatile bool _listening;
        /// <summary>
        /// The connector now waiting for a device, kept so Stop can cut the wait short.
        /// </summary>
        private volatile TCPConnector _pending;
        private Thread _acceptThread;
        private int _port;

        public event EventHandler<ConnectionEventArgs> Connection;

        /// <summary>
        /// Listens on the port from now on; false, listening nowhere, when the port cannot be had.
        /// </summary>
        public bool RestartServer(int port)
        {
            // Stopping first means a failed probe leaves nothing listening.
            Stop();
            try
            {
                // Starting and stopping a listener checks that the port can be bound now; a port
                // already in use throws SocketException and the method returns false.
                TcpListener probe = new TcpListener(IPAddress.Any, port);
                probe.Start();
                probe.Stop();
            }
            catch (SocketException)
            {
                return false;
            }
            _port = port;
            _listening = true;
            // A background thread, so it does not keep the process alive.
            _acceptThread = new Thread(AcceptConnections) { IsBackground = true, Name = "TcpFramework" };
            _acceptThread.Start();
            return true;
        }

        public void Stop()
        {
            _listening = false;
            _pending?.Disconnect();
            // Waits at most ConnectTimeout, 3000 ms, for the accept thread to finish.
            _acceptThread?.Join(ConnectTimeout);
            _acceptThread = null;
        }

        private void AcceptConnections()
        {
            while (_listening)
            {
                // A new connector for each wait, with no commands of its own to answer.
                TCPConnector connector = new TCPConnector(new List<ACommand>(), HeartbeatTimeout, new SyncLogger(), "DeviceConnection");
                _pending = connector;
                // Waits up to AcceptTimeout for one device. _listening is checked again so that a
                // device accepted while Stop runs is dropped.
                if (connector.ReceiveConnection(_port, new SyncServerAuthenticator(), new SyncServerSecurity(), 1, AcceptTimeout) && _listening)
                {
                    TcpConnectionInstance instance = new TcpConnectionInstance(connector, Disconnected);
                    lock (_connections) _connections.Add(instance);
                    Connection?.Invoke(this, new ConnectionEventArgs(instance, true));
                }
                else
                {
                    // A wait that timed out or was cut off releases its connector; the loop then
                    // checks _listening and waits anew.
                    connector.Disconnect();
                }
            }
            _pending = null;
        }

        private void Disconnected(TcpConnectionInstance instance)
        {
            lock (_connections)
            {
                // Remove fails for an instance already gone. The leave event therefore fires once,
                // even though the Disconnection report, Disconnect and a failed Execute can all
                // reach this point.
                if (!_connections.Remove(instance)) return;
            }
            Connection?.Invoke(this, new ConnectionEventArgs(instance, false));
        }

        public void Dispose()
        {
            Stop();
            lock (_connections)
            {
                // The list is copied first because each Disconnect calls Disconnected, which
                // removes from the list. The lock is re-entrant on the same thread, so that nested
                // lock does not block.
                foreach (TcpConnectionInstance connection in _connections.ToList()) connection.Disconnect();
            }
        }
    }

    /// <summary>
    /// One device connected over TCP. Each request runs on a pool thread, one at a time, and its
    /// results go to the listener.
    /// </summary>
    public class TcpConnectionInstance : ISyncClient
    {
        public const int CommandTimeout = 30000;

        private readonly TCPConnector _connector;
        private readonly Action<TcpConnectionInstance> _disconnected;
        private readonly object _requests = new object();
        private ITcpConnectionListener _listener;
        private int _inspectionCount;
        /// <summary>
        /// Set once the connector reports disconnection; it tells RequestFiles to give up instead
        /// of moving to the next file.
        /// </summary>
        private volatile bool _left;

        internal TcpConnectionInstance(TCPConnector connector, Action<TcpConnectionInstance> disconnected)
        {
            _connector = connector;
            _disconnected = disconnected;
            // The remote end point is an address and a port, so two devices at one address get
            // different identifiers.
            ClientIdentifier = connector.RemoteEndPoint.ToString();
            Name = "Device at " + connector.RemoteEndPoint.Address;
            connector.OnTCPConnectorProgressUpdate += (s, e) =>
            {
                // Only the Disconnection report matters here; other progress reports are ignored.
                if (e.Type != MessageEventArgs.MessageType.Disconnection) return;
                _left = true;
                _disconnected(this);
            };
        }

        public void SetListener(ITcpConnectionListener listener)
        {
            _listener = listener;
        }

        public void Disconnect()
        {
            _connector.Disconnect();
            _disconnected(this);
        }

        public SyncClientType Type { get; set; }
        /// <summary>
        /// Always a new Version, which is 0.0.
        /// </summary>
        public Version Version { get { return new Version(); } }
        public string DeviceModel { get; set; }
        public string OS { get; set; }
        public int InspectionCount { get { return _inspectionCount; } }
        public string ClientIdentifier { get; set; }
        public string Name { get; set; }
        public bool IsPaired { get; set; }

        public void RequestFileList()
        {
            Run(() =>
            {
                ListInspectionsCommand list = new ListInspectionsCommand();
                if (!Execute(list)) return;
                List<InspectionPreview> inspections = list.Inspections();
                // Holds the count from the last list received; other threads read it without a
                // lock.
                _inspectionCount = inspections.Count;
                // Each preview goes out before the single FileList completion.
                foreach (InspectionPreview inspection in inspections) _listener?.RecieveFilePreview(this, inspection);
                _listener?.OperationCompleted(this, TCPMessage.FileList);
            });
        }

        public void RequestTemplateList()
        {
            throw new NotSupportedException();
        }

        public void RequestFile(string filename)
        {
            RequestFiles(new[] { filename });
        }

        public void RequestFiles(string[] files)
        {
            Run(() =>
            {
                foreach (string name in files)
                {
                    GetFileCommand get = new GetFileCommand(name, true);
                    // A file the device cannot give is left out (the import marks it failed); a
                    // device that has left ends the request quietly.
                    if (!Execute(get))
                    {
                        // Ends without FileUploaded when the device is gone; a file that merely
                        // failed is skipped.
                        if (_left || !_connector.Connected) return;
                        continue;
                    }
                    TCPFile file = new TCPFile(name, get.Reply);
                    _listener?.RecieveFile(this, file);
                    // The check runs after the listener has the file and compares its name with
                    // the byte length received.
                    if (_listener != null && !_listener.CheckFileRecieved(this, file.FileName, file.Data.Length))
                        ElneVo.DebugLogger.Logger.Append("The file received from the device was not saved: " + name, ElneVo.LogLevel.Error);
                }
                _listener?.OperationCompleted(this, TCPMessage.FileUploaded);
            });
        }

        public void SendFile(string filename)
        {
            SendFiles(new[] { filename });
        }

        public void SendFile(string filename, string destName, params string[] args)
        {
            Run(() =>
            {
                // A file that cannot be read throws inside the request, which Run logs, and no
                // FileSent is reported then.
                if (Execute(new PutFileCommand(destName, File.ReadAllBytes(filename))))
                    _listener?.OperationCompleted(this, TCPMessage.FileSent);
            });
        }

        public void SendFiles(string[] files)
        {
            Run(() =>
            {
                foreach (string file in files)
                {
                    // A file no longer here is left out; a device that has left ends the request quietly.
                    if (!File.Exists(file)) continue;
                    // A failed send stops the loop, so FileSent is reported only when every file
                    // still present went through.
                    if (!Execute(new PutFileCommand(Path.GetFileName(file), File.ReadAllBytes(file)))) return;
                }
                _listener?.OperationCompleted(this, TCPMessage.FileSent);
            });
        }

        public void DeleteFiles(string[] files)
        {
            Run(() =>
            {
                if (Execute(new DeleteFilesCommand(files)))
                    _listener?.OperationCompleted(this, TCPMessage.FilesDeleted);
            });
        }

        private void Run(Action request)
        {
            // The caller returns at once, and the work runs later on a pool thread.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Requests for one device run one at a time, but the lock does not fix the order
                // in which waiting requests start.
                lock (_requests)
                {
                    try
                    {
                        request();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged here so none escapes a pool thread.
                        ElneVo.DebugLogger.Logger.Append(ex);
                    }
                }
            });
        }

        /// <summary>False, logged, when the device does not answer, as when it has left.</summary>
        private bool Execute(SyncCommand command)
        {
            string errors = string.Empty;
            // A connector that is already closed is not asked at all, and the command counts as
            // failed.
            if (_connector.Connected && _connector.ExecuteCommand(command, CommandTimeout, ref errors))
            {
                return true;
            }
            ElneVo.DebugLogger.Logger.Append("Device request " + command.GetType().Name + " failed: " + errors, ElneVo.LogLevel.Error);
            // Reports the device gone when the connection is lost; Disconnected ignores repeats.
            if (!_connector.Connected) _disconnected(this);
            return false;
        }
    }
}
