/*
 * Keeps one shared record of the mobile devices connected through either the ZALDERENManager sync
 * service or the TCP framework, chooses one of them as the active client, and holds the
 * instruction set of files to send, receive or remove. Both transports feed
 * ConnectedChangedWithClient, which wraps the device in a NotifySyncClient, tracks it in
 * ConnectedDevices and calls SetConnectedClient. Pairing a client exchanges dictionaries or
 * templates and then asks the device for its file list. Status updates from either transport go
 * through _zalderenSync_CommandStatusChanged, where Completed queues pending sends and starts the
 * TaskManager, and every other status goes to the task in progress. When all tasks finish, the
 * file list is requested again, which closes the loop.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using MiraTix.Common;
using MiraTix.DeviceCommunication;
using MiraTix.DeviceCommunication.ZALDERENSyncService;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework.Models;
using MiraTix.DeviceCommunication.WiFiSyncServer;
using MiraTix.Manager;
using MiraTix.CALTETIA.Common;
using ElbeNor.Model;
using ElbeNor.Utils.Extensions;
using ElneVo;
using InternalToolKit.Components.Collections;
using InternalToolKit.Components.Collections.ExtensionMethods;

#endregion

namespace ElbeNor.Utils {
/// <summary>
/// Process-wide singleton that also acts as the TCP connection listener, so TCP clients call the
/// RecieveFile, RecieveFilePreview, OperationCompleted and CheckFileRecieved members below.
/// </summary>
public sealed class SyncManager : IDisposable, ITcpConnectionListener {
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode creates the instance once, even if several threads read
    /// Instance at the same moment.
    /// </summary>
    private static readonly Lazy<SyncManager> _instance = new Lazy<SyncManager>(() => new SyncManager());

    private ZALDERENManager _zalderenSync;
    private TcpFramework _tcpConnection;
    private readonly TaskManager _taskManager;

    public delegate void FilesUploaded(IEnumerable<RemoteFile> files);

    public static SyncManager Instance {
        get { return _instance.Value; }
    }

    public event FilesUploaded FileUploadCompleted;
    public event ZALDERENManager.StatusConnectedChangedHandler RemoteDeviceConnectionStatusChanged;
    public event ZALDERENManager.ServerConnectionHandler SyncServiceConnectionStatusChanged;
    public event ZALDERENManager.CommandStatusChangedHandler SyncServiceCommandStatusChanged;

    public NotifySyncClient ConnectedClient { get; private set; }
    public ObservableCollection<NotifySyncClient> ConnectedDevices { get; private set; }
    /// <summary>
    /// This class never assigns it, so it must be set before anything connects, because the
    /// pairing, task and preview paths all read it.
    /// </summary>
    public ThreadSafeObservableCollection<RemoteFile> InstructionSet { get; set; }

    public bool IsConnectedToSyncService {
        // This reflects only whether a client is currently chosen, not whether the service itself
        // is reachable.
        get { return ConnectedClient != null; }
    }

    public string ZALDERENSyncConnectionStatus { get; private set; }

    public ZALDERENFileManager FileManager { get; } = ZALDERENFileManager.FileManagerSingleton;

    private SyncManager() {
        ConnectedDevices = new ObservableCollection<NotifySyncClient>();
        // The TaskManager calls TaskCompleted after each task and AllTasksCompleted once its queue
        // is empty.
        _taskManager = new TaskManager(AllTasksCompleted, TaskCompleted);
    }

    private void OnFileUploadCompleted(IEnumerable<RemoteFile> files) {
        // The delegate is copied to a local first, so a handler removed on another thread between
        // the null check and the call cannot cause a null call.
        var handle = FileUploadCompleted;
        if (handle != null)
            handle(files);
    }

    private void OnRemoteDeviceConnectionStatusChanged(int status, String uid) {
        var handle = RemoteDeviceConnectionStatusChanged;
        if (handle != null) {
            handle(status, uid);
        }
    }

    private void OnSyncServiceConnectionStatusChanged(string serverStatusInfo) {
        var handle = SyncServiceConnectionStatusChanged;
        if (handle != null) {
            handle(serverStatusInfo);
        }
    }

    private void OnSyncServiceCommandStatusChanged(Status newStatus) {
        var handle = SyncServiceCommandStatusChanged;
        if (handle != null) {
            handle(newStatus);
        }
    }

    private void ClearRemovedFilesFromInstructionSet(IEnumerable<RemoteFile> files) {
        // Removes every entry for which some file in the list compares equal (CompareTo returns
        // 0), so matching is by comparison and not by reference.
        InstructionSet.RemoveAll(r => files.FirstOrDefault(y => y.CompareTo(r) == 0) != null);
    }

    private static void CleanUpMobileInspectionsFolder(IEnumerable<RemoteFile> files) {
        foreach (var remoteFile in files) {
            ZALDERENFileManager.DeleteFile(remoteFile.FilePath, ".adli");
        }
    }

    public List<RemoteFile> GetTasks(RemoteFile.Tasks cmd) {
        // The result is copied into a new list, so callers can iterate it while InstructionSet
        // keeps changing.
        return new List<RemoteFile>(InstructionSet.Where(t => t.Task == cmd));
    }

    private void ConnectedChangedWithClient(ISyncClient client, bool isConnected) {
        // This case-sensitive name test marks the device whose name equals the stored paired name
        // as the one to reconnect to automatically.
        var nClient = new NotifySyncClient(client) {
            AutoConnect = client.Name.Equals(UserProfile.SingletonInstance.CurrentUserSettings.pairedClientName),
            AutoConnectAction = AutoConnection
        };

        if (isConnected) {
            // The client's own status reports reach the same handler as the sync service's command
            // status.
            nClient.StatusChangedAction = _zalderenSync_CommandStatusChanged;

            // A device is listed only once per Name, but removal further down matches on
            // ClientIdentifier instead.
            if (ConnectedDevices.FirstOrDefault(x => x.Name.Equals(nClient.Name)) == null) {
                App.UiInvoke(() => ConnectedDevices.Add(nClient));
            }

            // The first device to connect becomes active, and a later device whose name matches
            // the paired name, ignoring case, takes over from it.
            if ((ConnectedClient == null) || client.Name.Equals(UserProfile.SingletonInstance.CurrentUserSettings.pairedClientName, StringComparison.CurrentCultureIgnoreCase)) {
                SetConnectedClient(nClient);
            }

            // This runs on a pool thread so the connection handler does not wait for the HTTP
            // request, whose result is not read here.
            ThreadPool.QueueUserWorkItem(o => {
                var result = String.Empty;

                Tools.ExecuteHttpRequest("http://www.stats-host.example/downloads/device_sync_stats.php", String.Format("client={0}&platform={1}&model={2}&os={3}", UserProfile.SingletonInstance.CurrentRego.ClientNum, nClient.Type, nClient.DeviceModel, nClient.OS), out result);
            });
        }
        else {
            App.UiInvoke(() => {
                NotifySyncClient cl = ConnectedDevices.FirstOrDefault(d => d.ClientIdentifier.Equals(client.ClientIdentifier));
                if (cl != null) {
                    ConnectedDevices.Remove(cl);
                }
            });
            // If the leaving device was the active one, or none was active, the selection is
            // reset. This raises status 0 and keeps only entries that are not on the remote
            // device.
            if ((ConnectedClient == null) || ConnectedClient.ClientIdentifier == nClient.ClientIdentifier) {
                SetConnectedClient(null);

                // The leaving device is excluded explicitly, so the choice holds whether or not
                // the removal above has already run.
                var nextClient = ConnectedDevices.FirstOrDefault(d => !d.ClientIdentifier.Equals(client.ClientIdentifier));
                if (nextClient != null) {
                    SetConnectedClient(nextClient);
                }
            }
        }
    }

    /// <summary>
    /// Stores the chosen device as the paired name and clears the AutoConnect flag on all other
    /// listed devices, so at most one stays flagged.
    /// </summary>
    private void AutoConnection(ISyncClient c) {
        UserProfile.SingletonInstance.CurrentUserSettings.pairedClientName = c.Name;
        foreach (NotifySyncClient client in ConnectedDevices.Where(r => !r.Name.Equals(c.Name))) {
            client.AutoConnect = false;
        }
    }

    private void ClearNonPending() {
        // Drops the entries that mirror files on the device, and keeps local-only entries such as
        // sends still waiting to go out.
        InstructionSet.RemoveAll(x => x.ExistsOnRemote);
    }

    public void RunTasks() {
        _taskManager.Start();
    }

    public void AddTask(Task task) {
        _taskManager.AddTask(task);
    }

    private void ProcessDictionaries() {
        var iPadDictionaryPath = UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath.stringByAppendingPathComponent("local.dic");

        // Needs ConnectedClient to be set. The device's dictionary file in the mobile inspection
        // folder is merged into the user dictionary, the result is sent back, and the file is then
        // deleted.
        FileManager.MergeRemoteDictionaryWithUserDictionary(iPadDictionaryPath, ConnectedClient.IsClientZALDERENManager);
        ConnectedClient.SendDictionary();
        ZALDERENFileManager.DeleteFile(iPadDictionaryPath, "");
    }

    private void SendOutdatedTemplates() {
        var templatesLatest = TemplateManager.Instance.FindLatestLocalTemplatesAssociatedWithUser(App.CurrentUser);
        // A null result means there is nothing to send, so the client gets no template files.
        if (templatesLatest == null) {
            return;
        }
        ConnectedClient.SendTemplateFiles(templatesLatest);
    }

    public void SetConnectedClient(NotifySyncClient client) {
        // A null client clears the selection, detaches the TaskManager and reports status 0 with
        // an empty id.
        if (client == null) {
            ConnectedClient = null;
            _taskManager.SetClient(null);
            ClearNonPending();
            OnRemoteDeviceConnectionStatusChanged(0, String.Empty);
            return;
        }

        // Reselecting the same instance returns at once, with no re-pairing and no new file list
        // request.
        if (client == ConnectedClient) {
            return;
        }

        // When switching devices, the old one is unpaired and the whole instruction set is
        // cleared, because its entries described the old device's files.
        if (ConnectedClient != null) {
            ConnectedClient.IsPaired = false;
            InstructionSet.Clear();
        }

        ConnectedClient = client;
        _taskManager.SetClient(ConnectedClient);
        OnRemoteDeviceConnectionStatusChanged(1, ConnectedClient.Name);

        ConnectedClient.IsPaired = true;

        // A ZALDERENManager client takes part in the dictionary merge. Other clients get the
        // latest templates and are asked for their dictionary unless IgnoreDictionary is set.
        if (ConnectedClient.IsClientZALDERENManager) {
            ProcessDictionaries();
        }
        else {
            SendOutdatedTemplates();

            if (!SettingsHelper.Instance.IgnoreDictionary)
                ConnectedClient.RequestDictionary();
        }

        // The reply to this request ends with a Completed status, which triggers pending sends and
        // starts the TaskManager.
        GetRemoteFileList();
    }

    private void SendPendingFilesToDevice() {
        var pendigFiles = InstructionSet.Where(x => x.Task == RemoteFile.Tasks.SendToDevice);
        // The query is turned into an array once, so Any and the new Task both see the same files.
        var remoteFiles = pendigFiles as RemoteFile[] ?? pendigFiles.ToArray();
        if (remoteFiles.Any())
            AddTask(new Task(RemoteFile.Tasks.SendToDevice, remoteFiles));
    }

    public void InitService() {
        // USB TCP mode does not use the sync service at all, so nothing is created.
        if (UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.DeviceConnectionType == DeviceConnectionType.uSBTcpConnection) {
            return;
        }

        // The service is registered under the alias, or under the username when the alias is blank
        // or only whitespace.
        ZALDERENManager.setSingletonInstance(String.IsNullOrWhiteSpace(UserProfile.SingletonInstance.ZALDERENSyncAlias) ? UserProfile.SingletonInstance.Username : UserProfile.SingletonInstance.ZALDERENSyncAlias, UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath);
        _zalderenSync = ZALDERENManager.SingletonInstance;
        _zalderenSync.ServiceConnectionStatusChanged += _zalderenSync_ServiceConnectionStatusChanged;
        _zalderenSync.ConnectedChanged += _zalderenSync_ConnectedChanged;
        _zalderenSync.CommandStatusChanged += _zalderenSync_CommandStatusChanged;
    }

    public void ConnectToService() {
        if (UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.DeviceConnectionType == DeviceConnectionType.uSBTcpConnection) {
            return;
        }
        // This work runs on a pool thread. Setup is created on first use, and errors from the
        // install check are logged rather than thrown to the caller.
        ThreadPool.QueueUserWorkItem(delegate {
            if (_zalderenSync == null) {
                InitService();
            }

            try {
                _zalderenSync?.CheckServiceInstalled(Paths.ExecutionDirectory);
            }
            catch (Exception e) {
                DebugLogger.Logger.Append(e);
            }
        });
    }

    public void GetRemoteFileList() {
        ConnectedClient?.RequestFileList();
    }

    private void _zalderenSync_ServiceConnectionStatusChanged(string serverStatusInfo) {
        ZALDERENSyncConnectionStatus = serverStatusInfo;
        OnSyncServiceConnectionStatusChanged(serverStatusInfo);
    }

    /// <summary>
    /// Every status is forwarded to subscribers first. On Completed, NoClient is reported as well
    /// when no device is chosen, and the service's file list refreshes the instruction set only for
    /// a ZALDERENManager client.
    /// </summary>
    private void _zalderenSync_CommandStatusChanged(Status status) {
        OnSyncServiceCommandStatusChanged(status);
        if (status == Status.Completed) {
            if (ConnectedClient == null) {
                OnSyncServiceCommandStatusChanged(Status.NoClient);
            }
            else {
                if (ConnectedClient.IsClientZALDERENManager) {
                    updateInstructionSet(_zalderenSync.PhoneFileList);
                }
            }

            SendPendingFilesToDevice();
            _taskManager.Start();
            return;
        }

        // Any status other than Completed belongs to the task that is running now.
        _taskManager.NotifyCurrentTaskWithStatus(status);
    }

    private void updateInstructionSet(IEnumerable<InspectionPreview> remoteFiles) {
        foreach (var rf in remoteFiles) {
            updateInstructionSet(rf);
        }
    }

    private void updateInstructionSet(IProperty remoteFile) {
        var file = new RemoteFile(remoteFile);

        // "Start" and "End" are removed from anywhere in the report type before the licence check.
        // For example, "Pool Start" becomes "Pool ", which Trim then turns into "Pool".
        var reportType = file.ReportType.Replace("Start", string.Empty);
        reportType = reportType.Replace("End", string.Empty);

        //If we're sending the file back this iteration, don't add it to the instruction set.
        var alreadyInTask = _taskManager.CurrentTask?.Files.FirstOrDefault(x => x.CompareTo(file) == 0);

        if (alreadyInTask != null) {
            return;
        }

        // The entry is reset to describe a file that exists on the device, with no action queued.
        file.ExistsOnRemote = true;
        file.Task = RemoteFile.Tasks.Nothing;
        file.IsLive = Library.HasValidLicense(App.CurrentUser, reportType.Trim());

        if (String.IsNullOrWhiteSpace(file.LocalPCFilePath)) {
            file.LocalPCFilePath = "[Created on Device]";
        }

        // An existing entry that compares equal is replaced, but its IsSelected value is carried
        // over so the user's selection survives a refresh. Otherwise the file is appended.
        int idxExisting = InstructionSet.FindIndex(r => r.CompareTo(file) == 0);
        if (idxExisting != -1) {
            file.IsSelected = InstructionSet[idxExisting].IsSelected;
            InstructionSet[idxExisting] = file;
        }
        else {
            InstructionSet.Add(file);
        }
    }

    private void _zalderenSync_ConnectedChanged(int status, string uid) {
        // Only status 1 counts as connected. Any other value goes through the disconnect path.
        if (status == 1) {
            _zalderenSync.IsConnectedToSyncService = true;
        }

        // We don't need to worry about TCP clients here.
        ConnectedChangedWithClient(_zalderenSync, status == 1);
    }

    #region TCP Connection Methods

    public void InitTcpConnections() {
        // TCP is set up only for the USB or Wi-Fi TCP connection types, and otherwise
        // _tcpConnection stays null.
        if (UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.DeviceConnectionType != DeviceConnectionType.uSBTcpConnection &&
            UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.DeviceConnectionType != DeviceConnectionType.wifiTcpConnection) {
            return;
        }

        _tcpConnection = new TcpFramework();
        _tcpConnection.Connection += TcpConnectionChanged;
    }

    private void TcpConnectionChanged(object sender, ConnectionEventArgs e) {
        // Events that carry no client instance are ignored.
        if (e.Instance == null) {
            return;
        }

        ConnectedChangedWithClient(e.Instance, e.Connected);

        // Set the listener for connections
        if (e.Connected) {
            // Registering this object as the listener routes the client's file and operation
            // callbacks into the handlers below.
            e.Instance.SetListener(this);
        }
        else {
            e.Instance = null;
        }
    }


    public bool BeginTcpListening(int port) {
        if (UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.DeviceConnectionType != DeviceConnectionType.uSBTcpConnection &&
            UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.DeviceConnectionType != DeviceConnectionType.wifiTcpConnection) {
            return false;
        }
        // InitTcpConnections must have run first in these modes, because _tcpConnection is created
        // there. On failure the user is told and false is returned.
        if (!_tcpConnection.RestartServer(port)) {
            global::Microsoft.Windows.Controls.MessageBox.Show($"Unable to listen on port: {port}, port maybe blocked or in use by another applcation, please try an alternate port #", "TCP Port Issue");
            return false;
        }
        return true;
    }

    #region Client Event Handlers

    public void RecieveFile(object sender, TCPFile file) {
        if (file != null) {
            DebugLogger.Logger.Append("Recieved File: " + file.FileName, LogLevel.Info);
        }

        // The file is saved into the mobile inspection folder, and a failed save is only logged.
        if ((file != null) && !file.SaveFileTo(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath)) {
            DebugLogger.Logger.Append("RecieveFile: Could not save TCPFile to: " + UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath.stringByAppendingPathComponent(file.FileName), LogLevel.Error);
        }

        // A received "local.dic" file, in any letter case, is merged straight away, which needs an
        // active client.
        if ((file != null) && "local.dic".Equals(file.FileName, StringComparison.CurrentCultureIgnoreCase)) {
            ProcessDictionaries();
        }
    }

    public void RecieveFilePreview(object sender, IProperty filePreview) {
        var client = sender as ISyncClient;

        // Previews from a device that is not paired are dropped, so only the active device fills
        // the instruction set.
        if ((client != null) && client.IsPaired) {
            updateInstructionSet(filePreview);
        }
    }

    public void OperationCompleted(object sender, TCPMessage lastOperationCompleted) {
    	// TCP results are mapped onto the same status handler the sync service uses, and messages
    	// not listed here are ignored.
    	switch (lastOperationCompleted) {
    	case TCPMessage.FileUploaded:
    		_zalderenSync_CommandStatusChanged(Status.FilesUploaded);
    		break;
    	case TCPMessage.FileSent:
    		// The send is done; then, as after the device's list, pending files and the next task go on.
    		_zalderenSync_CommandStatusChanged(Status.SyncSuccessful);
    		_zalderenSync_CommandStatusChanged(Status.Completed);
    		break;
    	case TCPMessage.FilesDeleted:
    		_zalderenSync_CommandStatusChanged(Status.RemoteFileRemoved);
    		break;
    	}
    }

    public bool CheckFileRecieved(object sender, string fileName, long fileLength) {
        // A file counts as received when it exists in the mobile inspection folder with exactly
        // the expected length. Its contents are not compared.
        var fileInfo = new FileInfo(Path.Combine(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, fileName));
        return fileInfo.Exists && (fileInfo.Length == fileLength);
    }

    #endregion

    #endregion

    #region IDisposable methods

    public void Dispose() {
        Dispose(true);
    }

    /// <summary>
    /// Only disposal from Dispose() does any work. If the service was never set up, only this
    /// class's events are detached, and finalization is suppressed in every case.
    /// </summary>
    private void Dispose(bool isDisposing) {
        if (!isDisposing) {
            return;
        }

        try {
            FileUploadCompleted -= FileUploadCompleted;
            RemoteDeviceConnectionStatusChanged -= RemoteDeviceConnectionStatusChanged;
            SyncServiceConnectionStatusChanged -= SyncServiceConnectionStatusChanged;

            if (_zalderenSync == null) {
                return;
            }

            _zalderenSync.ServiceConnectionStatusChanged -= _zalderenSync_ServiceConnectionStatusChanged;
            _zalderenSync.ConnectedChanged -= _zalderenSync_ConnectedChanged;
            _zalderenSync.CommandStatusChanged -= _zalderenSync_CommandStatusChanged;
            _zalderenSync.Dispose();
        }
        finally {
            GC.SuppressFinalize(this);
        }
    }

    #endregion

    #region TaskManager Delegate Handlers

    private void AllTasksCompleted() {
        // Asking for the file list again brings back a Completed status, which queues any new
        // pending sends and restarts the TaskManager.
        GetRemoteFileList();
    }

    private void TaskCompleted(Model.Task task) {
        if (task == null) {
            return;
        }

        // The task's files are copied into a list once, so every branch below works on the same
        // items.
        var files = task.Files.ToList();

        switch (task.Command) {
        case RemoteFile.Tasks.SentToDevice:
            CleanUpMobileInspectionsFolder(files);
            break;
        // A removed file has its local copy deleted and its entries dropped from the instruction
        // set.
        case RemoteFile.Tasks.RemoteFileRemoved:
            CleanUpMobileInspectionsFolder(files);
            ClearRemovedFilesFromInstructionSet(files);
            break;
        case RemoteFile.Tasks.ReceivedFromDevice:
            // Files received from the device are handed to FileUploadCompleted subscribers.
            OnFileUploadCompleted(files);
            break;
        }
    }

    #endregion
}
}
