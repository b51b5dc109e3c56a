using MiraTix.Manager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using MiraTix.DeviceCommunication.ZALDERENSyncService;
using BrateNia;
using MimeZo.Installers;
using ElneVo;
using System.Timers;
using System.IO.Compression;
using JalsaZo;
using MiraTix.CALTETIA.Common;


namespace MiraTix.DeviceCommunication
{
    /// <summary>
    /// Reentrant lets the service call back into this object (for example pushStatus) while an
    /// outgoing call on the same channel is still waiting, and pushStatus itself makes service
    /// calls.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public sealed class ZALDERENManager : IManagerConnectionCallback, ISyncClient, IDisposable
    {
        #region Singleton Instance Fields

        /// <summary>
        /// Volatile so the unlocked null check in setSingletonInstance sees a fully built instance
        /// created on another thread.
        /// </summary>
        private static volatile ZALDERENManager _ZALDERENManagerInstance;
        private static Object syncRoot = new Object();

        #endregion

        #region Private Fields
        /// <summary>
        /// Set only on the non-terminal-server path, where the sync service is hosted inside this
        /// process instead of running as a Windows service.
        /// </summary>
        private ServiceHost _HostProxy;
        /// <summary>
        /// Created only on a terminal server; every use checks for null first.
        /// </summary>
        private System.Timers.Timer _tmrHeartBeat;
        private System.Timers.Timer _tmrIdleDetection;
        /// <summary>
        /// Volatile because the client is replaced from thread-pool threads and from the channel
        /// Faulted handler.
        /// </summary>
        private volatile ManagerConnectionClient _scc;
        private const string NETTCP_BINDING = "NetTcpBinding_IManagerConnection"; // this is the binding for client connections
        private string _uid = null;
        private string _WorkingDir = null;
        /// <summary>
        /// Not referenced in this class.
        /// </summary>
        private const int MAX_WAIT = 30;

        /// <summary>
        /// Limits StartService to three attempts until a caller passes resetCounter.
        /// </summary>
        private Int32 _StartServiceRetryCount = 0;
        /// <summary>
        /// Once set, DoServiceCommand returns null without calling the service.
        /// </summary>
        private bool _isShuttingDown = false;
        private readonly object _callbackOrder = new object();
        private System.Threading.Tasks.Task _callbacks = System.Threading.Tasks.Task.FromResult(0);
        #endregion

        #region Public Fields
        public event ServerConnectionHandler ServiceConnectionStatusChanged;
        public event StatusConnectedChangedHandler ConnectedChanged;
        public event IdleDetectedHandler IdleDetected;
        public event CommandStatusChangedHandler CommandStatusChanged;
        public event TransactionUpdateHandle TransactionUpdateChanged;
        
        public bool IsConnectedToSyncService { get; set; }

        public const string SERVICE_STARTING = "STARTING";
        public const string SERVICE_STARTED = "STARTED";
        public const string SERVICE_STOPPED = "STOPPED";

        public String CurrentSyncStatus { get; set; }
        public String CurrentSyncErrorMsg { get; set; }
        
        
        /// <summary>
        /// List of returned InspectionPreview objects. Created empty when not yet set.
        /// </summary>

        public List<InspectionPreview> PhoneFileList
        {
            get
            {
                // Created on first read, so PhoneFileList and InspectionCount never return null,
                // even after a null assignment or a failed parse.
                return _PhoneFileList ?? (_PhoneFileList = new List<InspectionPreview>());
                
            }
            set { _PhoneFileList = value; }
        }

        /// <summary>
        /// How many files have been received for current operation.
        /// </summary>
        public Int32 FileReceivedCount { get; set; }

        /// <summary>
        /// How many files will be sent for the current operation from the phone.
        /// </summary>
        public Int32 FilesToDownloadCount { get; set; }

        /// <summary>
        /// Flag to indicate if transmission to adlmanager is in progress.
        /// </summary>
        public Boolean IsDownloadInProgress { get; set; }

        /// <summary>
        /// Flag to indicate the last operation has failed.
        /// </summary>
        public Boolean HasDownloadFailed { get; set; }

        /// <summary>
        /// Property that contains current working directory of decompressed data from phone
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                // Always appends a backslash, so a null working directory gives "\" and "C:\Work"
                // gives "C:\Work\".
                return _WorkingDir + @"\";
            }
        }

        #endregion

        /// <summary>
        /// Direct Constructor for ZALDERENManager. However usually used through new Singleton functionality
        /// </summary>
        /// <param name="uid">This the pc namespace identifier used during WCF connection (not IP)</param>
        private ZALDERENManager(string uid, string workingdir)
        {
            doConstruct(uid, workingdir);
        }

        /// <summary>
        /// Common constructor for both Singleton and Direct construction
        /// </summary>
        /// <param name="uid">This the pc namespace identifier used during WCF connection (not IP)</param>
        private void doConstruct(string uid, string workingdir)
        {
            // The uid is sent with every service call to identify this PC's namespace.
            _uid = uid;
            _WorkingDir = workingdir;
            
            _scc = null;
            _tmrHeartBeat = null;

            // Heart Beat Detection Functionality
            if (UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.TerminalServer)
            {
                // Heartbeat pings from the service (every 5 seconds) restart this 15-second
                // countdown; if it runs out, heartbeat_Flatlined treats the phone as disconnected.
                _tmrHeartBeat = new System.Timers.Timer();
                _tmrHeartBeat.Enabled = false;
                _tmrHeartBeat.Elapsed += heartbeat_Flatlined;
                _tmrHeartBeat.Interval = 15000;
            }

            // Idle Update Functionality
            _tmrIdleDetection = new System.Timers.Timer(2000d);
            // The handler disables the timer, so each Idle status raises IdleDetected once, 2
            // seconds later.
            _tmrIdleDetection.Elapsed += _tmrIdleDetection_Elapsed;
            _tmrIdleDetection.Enabled = false;

            // Default Values set for Sync functinality
            this.IsDownloadInProgress = false;
            this.HasDownloadFailed = false;
            this.FileReceivedCount = 0;
            this.FilesToDownloadCount = 0;
            // Setting null is allowed; the getter builds an empty list on the next read.
            this.PhoneFileList = null;
            this.CurrentSyncStatus = string.Empty;
            this.CurrentSyncErrorMsg = string.Empty;
        }

        /// <summary>
        /// Multi-runtime safe method of providing access to an instance of the class
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static ZALDERENManager setSingletonInstance(string uid, string workingdir)
        {
            // Double-checked locking. Once an instance exists, later uid and workingdir arguments
            // are ignored until Dispose clears the instance.
            if (_ZALDERENManagerInstance == null)
            {
                lock (syncRoot)
                {
                    if (_ZALDERENManagerInstance == null)
                        _ZALDERENManagerInstance = new ZALDERENManager(uid, workingdir);
                }
            }
            return _ZALDERENManagerInstance;
        }
       
        /// <summary>
        /// get reference to current singleton instance
        /// </summary>
        public static ZALDERENManager SingletonInstance
        {
            get
            {
                // Null before setSingletonInstance is called and again after Dispose.
                return _ZALDERENManagerInstance;
            }
        }

        #region Service Calls

        /// <summary>
        /// Command to Get List From Service, which eventually is returned with the Service call statusChanged event 
        /// </summary>
        public void getPhoneList()
        {
            // Marks a transfer as in progress before the request. The list itself arrives later
            // when the service pushes SendPhoneListCompleted.
            DoWaitForCompleted();
            DebugLogger.Logger.Append(string.Empty, @"Call to Service: SendPhoneList", ElneVo.LogLevel.DeviceSync);
            
            updateSyncStatus(Status.SendPhoneList);      
        }

        private void getPhoneListCompleted()
        {
            DebugLogger.Logger.Append(string.Empty, @"Get Phone List Completed Fired", ElneVo.LogLevel.DeviceSync);

            // If the service returns null, the cast still succeeds. parseList then
            // returns null, and the getter replaces it with an empty list.
            string[] ids = (string[])DoServiceCommand(ServiceCommands.GetFilesList);

            PhoneFileList = parseList(ids);

            // Returns the service to Idle so it accepts the next command.
            updateSyncStatus(Status.Idle);
            
            DoStatusCompleted();
        }

        public void uploadToPhone(string[] list)
        {
            // A null list is ignored. Nothing is sent and no progress flags change.
            if (list == null)
                return;

            DoWaitForCompleted();
            // The file list has to reach the service before the status change that tells it to act
            // on that list.
            DoServiceCommand(ServiceCommands.GiveFileList, list);
            updateSyncStatus(Status.SendToPhone);
        }

        private void uploadToPhoneCompleted()
        {
            updateSyncStatus(Status.Idle);
            DoStatusCompleted();
        }

        
        /// <summary>
        /// Update PC status, the service status will then be propagated back
        /// </summary>
        /// <param name="newStatus"></param>

        public void updateSyncStatus(Status newStatus)
        {
            // UpdateStatus is what starts each operation on the service. The result comes back
            // later through pushStatus.
            DoServiceCommand(ServiceCommands.UpdateStatus, newStatus);
        }

        public void deleteInspections(string[] list)
        {
            DoWaitForCompleted();
            // Same order as uploads: list first, then the status that makes the service process
            // it.
            DoServiceCommand(ServiceCommands.GiveFileList, list);
            updateSyncStatus(Status.DeleteInspections);
        }


        public void initDownloadFromPhone(string[] list)
        {
            if (list == null)
                return;

            DoWaitForCompleted();
            DoServiceCommand(ServiceCommands.GiveFileList, list);
            updateSyncStatus(Status.SendToZALDEREN);
        }


        public void completeDownloadFromPhone()
        {
            // The returned data is not used here. The call makes the service deliver the files
            // into the working directory set during connection.
            try
            {
                DoServiceCommand(ServiceCommands.GetFiles);
            }
            catch (Exception)
            {
                DoStatusFailed();
                return;
            }
            updateSyncStatus(Status.Idle);
            // Resets counters and clears the in-progress flag when the fetch has completed.
            DoStatusCompleted();
        }

        #endregion
    
        /// <summary>
        /// Manufactures list of inspections from a string array
        /// </summary>
        /// <param name="data">expects a string array of size 0, or 6 mod x</param>
        /// <returns>List(Inspection) contianing preview files, or null</returns>
        private List<InspectionPreview> parseList(string[] data)
        {
            DebugLogger.Logger.Append(string.Empty, @"Parse file list data sent from phone", ElneVo.LogLevel.DeviceSync);

            // A null input gives null, and the PhoneFileList getter turns that into an empty list.
            if (data == null)
                return null;

            List<InspectionPreview> il = null;

            try
            {

                il = new List<InspectionPreview>();
                // Each preview takes six consecutive strings: name, address, date, report type,
                // finalised flag, local PC path. Leftover strings are dropped, so 13 strings give
                // 2 previews.
                int cnt = (data.Length / 6);

                for (int i = 0; i < cnt; i++)
                {
                    InspectionPreview ins = new InspectionPreview();
                    // Case-insensitive, so "True" and "TRUE" count as finalised. Any other text
                    // counts as not finalised.
                    string finalised = data[(i * 6) + 4].ToLower();

                    ins.Name = data[(i * 6) + 0];
                    ins.Address = data[(i * 6) + 1];
                    ins.Date = data[(i * 6) + 2];
                    ins.ReportType = data[(i * 6) + 3];
                    ins.IsFinalised = (finalised == "true" ? true : false);
                    ins.LocalPCFilePath = data[(i * 6) + 5];

                    il.Add(ins);
                }
            }
            catch (Exception e)
            {
                DebugLogger.Logger.Append(string.Empty, e);
                // Any failure while parsing discards every entry parsed so far.
                il = null;
            }

            return il;
        }

        #region IDisposable

        /// <summary>
        /// Opens a ServiceConnection and stores to _scc
        /// </summary>
        /// 
        public void OpenConnection()
        {
            ConnectToService();
        }

        /// <summary>
        /// Queues DoCheckServiceInstall on the thread pool
        /// </summary>
        public void CheckServiceInstalled(string DirectoryContainingService)
        {
            // Create new thread to hook onto, so we dont lock the main app
            ThreadPool.QueueUserWorkItem(DoCheckServiceInstall, DirectoryContainingService);
        }

        /// <summary>
        /// Method that attempts to detect and start service
        /// </summary>
        public void StartService(bool resetCounter)
        {
            if (resetCounter)
                _StartServiceRetryCount = 0;

            // After three calls without a reset, StartService does nothing.
            if (_StartServiceRetryCount == 3)
                return;

            _StartServiceRetryCount++;
        
            // Generate new thread to hook onto
            Thread thr = new Thread(DoStartService);
            // A background thread does not keep the process alive on exit.
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Will close WCF connection and raise ServiceConnectionStatusChanged event
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                
                // Any exception here, including a null client, is reported as NOT_CONNECTED
                // together with its message.
                _scc.Close();
                OnServiceConnectionStatusChanged(MobileConnectionState.NOT_CONNECTED.ToString(), string.Empty);
            }
            catch (Exception ex)
            {
                OnServiceConnectionStatusChanged(MobileConnectionState.NOT_CONNECTED.ToString(), ex.Message);
            }
        }

        /// <summary>
        /// (Re)Starts the service using the IntegratedServiceInstaller class
        /// </summary>
        private void DoStartService()
        {
            try
            {
                // Without a terminal server the service is hosted in-process, so there is no
                // Windows service to start.
                if (!UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.TerminalServer)
                {
                    ConnectToService();
                    return;
                }

                OnServiceConnectionStatusChanged(SERVICE_STARTING, string.Empty);

                // Gives listeners time to show STARTING before the blocking start call.
                Thread.Sleep(1000);

                if (IntegratedServiceInstaller.StartService("ZALDERENSync"))
                {
                    OnServiceConnectionStatusChanged(SERVICE_STARTED, string.Empty);
                    ConnectToService();
                }
                else
                    OnServiceConnectionStatusChanged(SERVICE_STOPPED, string.Empty);
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException is reported with advice to run elevated. Other
                // failures are reported with the message only.
                string StartErrorMessage = "Service could not be started. Please manually start the ZALDERENSync service or alternatively restart MiraTix Manager using 'Run As Administrator.'\n\nThe original error was:\n";
                StartErrorMessage += ex.Message + "\n" + (ex.InnerException != null ? ex.InnerException.Message : string.Empty);

                OnServiceConnectionStatusChanged(SERVICE_STOPPED, StartErrorMessage);
            }
            catch (Exception ex)
            {
                OnServiceConnectionStatusChanged(SERVICE_STOPPED, ex.Message + "\n" + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }

        /// <summary>
        /// Callback function used to Detect or install service
        /// </summary>        
        private void DoCheckServiceInstall(object DirectoryContainingService)
        {
            // The firewall rule is added only when it is missing, so repeated checks do not
            // duplicate it.
            if (!Firewall.DoesZALDERENSyncPortRuleExist(""))
                AddPortExceptions();

            if (!UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.TerminalServer)
            {
                // Host the service the first time; after that only reconnect.
                if (_HostProxy == null)
                    DoHostService();   // Fires DoServiceConnect
                else
                    DoServiceConnect();
            }
            else {
                // Try to connect to an already running service first
                try
                {
                    // An already running service is tried first. If it is reachable, no install or
                    // start is attempted.
                    _scc = new ManagerConnectionClient(new InstanceContext(this), NETTCP_BINDING);
                    _scc.Open();
                    if (_scc.InnerChannel != null)
                        _scc.InnerChannel.Faulted += InnerChannel_Faulted;
                    // After a successful open, the full connect sequence (Open, Auth,
                    // SetWorkingDir) is queued.
                    ConnectToService(); 
                    return;
                }
                catch (Exception ex)
                {
                    // Failure here is expected when the service is not running yet, so it is only
                    // logged.
                    DebugLogger.Logger.Append(ex);
                }

                try
                {
                    if (!MimeZo.Installers.IntegratedServiceInstaller.IsServiceInstalled("ZALDERENSync"))
                    {
                        OnServiceConnectionStatusChanged(MobileConnectionState.INSTALLING.ToString(), string.Empty);
                        
                        // Lets listeners show INSTALLING before the install blocks.
                        Thread.Sleep(2000);

                       // Creates serveice with system local account permissions
                        MimeZo.Installers.IntegratedServiceInstaller.Install(DirectoryContainingService.ToString() + "\\ZALDERENSyncService.exe",
                                                                                        "ZALDERENSync",
                                                                                        "ZALDERENSync",
                                                                                        "Allows MiraTix Manager to Connect mobile devices such as WP7",
                                                                                        string.Empty,
                                                                                        ServiceAccount.LocalSystem,
                                                                                        ServiceStartMode.Automatic);

                        OnServiceConnectionStatusChanged(MobileConnectionState.INSTALLED.ToString(), string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    // Install errors are only logged. The check below decides what is reported.
                    DebugLogger.Logger.Append(ex);
                }

                // When finally installed, begin. A service manager that cannot be asked counts as
                // not installed, so this pool thread does not end the process.
                bool installed;
                try
                {
                    installed = MimeZo.Installers.IntegratedServiceInstaller.IsServiceInstalled("ZALDERENSync");
                }
                catch (Exception ex)
                {
                    DebugLogger.Logger.Append(ex);
                    installed = false;
                }
                if (!installed)
                    OnServiceConnectionStatusChanged(MobileConnectionState.NOT_INSTALLED.ToString(), "ZALDERENSync service not installed.\nPlease try starting MiraTix Manager using 'Run as Administrator'");
                else
                    StartService(true);
            }
        }

        private void InnerChannel_Faulted(object sender, EventArgs e)
        {
            // A faulted channel cannot be reused, so a new client is built for the next command.
            InitConnectionClient();
        }

        /// <summary>
        /// helper method
        /// </summary>
        private void DoHostService()
        {
            try
            {
                OnServiceConnectionStatusChanged(SERVICE_STARTING, string.Empty);

                // Start ZALDERENSync service Host proxy
                _HostProxy = new ServiceHost(typeof(ZALDERENSync.ZALDERENService));
                // Hosting may fail on port conflicts. That case is handled separately below.
                _HostProxy.Open();

                OnServiceConnectionStatusChanged(SERVICE_STARTED, string.Empty);
                ConnectToService();
            }
            catch (AddressAlreadyInUseException)
            {
                // This is a bit of a hack - We are getting port in use error, but the service is started, deal with it? To prevent the app crashing
                OnServiceConnectionStatusChanged(SERVICE_STARTED, string.Empty);
                _HostProxy = null;
                ConnectToService();
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(ex);
                OnServiceConnectionStatusChanged(SERVICE_STOPPED, ex.Message + "\n" + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                _HostProxy = null;
            }
        }

        /// <summary>
        /// Mod the firewall to open the sync ports
        /// </summary>
        private void AddPortExceptions()
        {
            // These are the two ports the sync service uses.
            Firewall.AddPortsToOpen(new int[] { 8080, 8081 });
        }

        private void ConnectToService()
        {
            // Create new thread to handle hook onto
            ThreadPool.QueueUserWorkItem(DoServiceConnect);
        }

        /// <summary>
        /// The parameter exists only to match the thread-pool callback signature.
        /// </summary>
        private void DoServiceConnect(object obj = null)
        {
            try
            {
                //Make Service Connection
                OnServiceConnectionStatusChanged(MobileConnectionState.CONNECTING.ToString(), string.Empty);
                // The order matters: the channel must be open before Auth, and Auth must come
                // before the working directory is set for this uid.
                DoServiceCommand(ServiceCommands.Open);

                OnServiceConnectionStatusChanged(MobileConnectionState.AUTHORISING.ToString(), string.Empty);
                DoServiceCommand(ServiceCommands.Auth);
                DoServiceCommand(ServiceCommands.SetWorkingDir);

                OnServiceConnectionStatusChanged(MobileConnectionState.CONNECTED.ToString(), string.Empty);
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(ex);
                OnServiceConnectionStatusChanged(MobileConnectionState.NOT_CONNECTED.ToString(), ex.Message);
            }
        }


        private enum ServiceCommands { Open, Auth, SetWorkingDir, UpdateStatus, GiveFileList, GetStatus, GetFiles, GetFilesList }

        private object DoServiceCommand(ServiceCommands command) { return DoServiceCommand(command, null); }

        /// <summary>
        /// Helper method to decode Service commands and execute on the class
        /// </summary>
        /// <param name="command"></param>
        /// <param name="value"></param>
        private object DoServiceCommand(ServiceCommands command, Object value)
        {
            if (_isShuttingDown == true)
            {
                return null;
            }
            // A null, faulted or closed client is replaced before every command, so callers never
            // have to reopen it.
            if (_scc == null || _scc.State == CommunicationState.Faulted || _scc.State == CommunicationState.Closed)
            {
                InitConnectionClient();
            }
            try
            {
                switch (command)
                {
                    case ServiceCommands.Open:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: Open", ElneVo.LogLevel.DeviceSync);
                        _scc.Open();
                        break;
                    case ServiceCommands.Auth:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: Auth", ElneVo.LogLevel.DeviceSync);
                        _scc.AuthPC(_uid);
                        break;
                    case ServiceCommands.SetWorkingDir:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: SetWorkingDir", ElneVo.LogLevel.DeviceSync);
                        _scc.setWorkingDirectory(_uid, _WorkingDir);
                        break;
                    case ServiceCommands.UpdateStatus:
                        // value must be a Status. A null value throws here and ends up in the
                        // general catch.
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: UpdateStatus(" + value.ToString() + @")", ElneVo.LogLevel.DeviceSync);
                        _scc.updateStatus(_uid, (Status)value);
                        break;
                    case ServiceCommands.GiveFileList:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: GiveFileList", ElneVo.LogLevel.DeviceSync);
                        _scc.giveFilelist(_uid, (string[])value);
                        break;
                    case ServiceCommands.GetStatus:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: GetStatus", ElneVo.LogLevel.DeviceSync);
                        return _scc.getStatus(_uid);
                    case ServiceCommands.GetFiles:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: GetFiles", ElneVo.LogLevel.DeviceSync);
                        return _scc.getFiles(_uid);
                    case ServiceCommands.GetFilesList:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: GetFilesList", ElneVo.LogLevel.DeviceSync);
                        return _scc.getFilelist(_uid);
                    default:
                        DebugLogger.Logger.Append(string.Empty, @"Call to Service: default:" + command.ToString(), ElneVo.LogLevel.DeviceSync);
                        break;
                }

            }
            catch (ActionNotSupportedException ex)
            {
                DebugLogger.Logger.Append(string.Empty, ex);
                throw;
            }
            catch (EndpointNotFoundException ex)
            {
                DebugLogger.Logger.Append(string.Empty, ex);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(string.Empty, ex);
                // Other failures are logged, reported with the NOT_CONNECTED state and the
                // exception message, and then rethrown.
                OnServiceConnectionStatusChanged(MobileConnectionState.NOT_CONNECTED.ToString(), ex.Message);
                throw;
            }
            return null;
        }

        private void InitConnectionClient()
        {
            // Unhooks the old channel so its Faulted event cannot replace the new client.
            if (_scc != null && _scc.InnerChannel != null)
                _scc.InnerChannel.Faulted -= InnerChannel_Faulted;
            _scc = new ManagerConnectionClient(new InstanceContext(this), NETTCP_BINDING);
            _scc.InnerChannel.Faulted += InnerChannel_Faulted;
        }

        private void OnServiceConnectionStatusChanged(string serviceStatus, string serviceError)
        {
            // Stored before the event is raised, so handlers can read the error message from
            // CurrentSyncErrorMsg.
            this.CurrentSyncStatus = serviceStatus;
            this.CurrentSyncErrorMsg = serviceError;

            if (ServiceConnectionStatusChanged != null)
                ServiceConnectionStatusChanged(serviceStatus);
        }

        private void DoStatusCompleted()
        {
            this.FileReceivedCount = 0;
            this.FilesToDownloadCount = 0;
            this.HasDownloadFailed = false;
            this.IsDownloadInProgress = false;
        }

        private void DoStatusFailed()
        {
            this.FileReceivedCount = 0;
            this.FilesToDownloadCount = 0;
            this.HasDownloadFailed = true;
            this.IsDownloadInProgress = false;
        }

        public IEnumerable<String> GetDictionaries()
        {
            IEnumerable<String> files = null;

            try
            {
                // Returns null, not an empty list, when the folder cannot be read.
                files = Directory.GetFiles(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, "*.adld");
            }
            catch
            {

            }

            return files;
        }


        /// <summary>
        /// Called before each request. It resets the counters and marks a transfer as in progress
        /// with no failure.
        /// </summary>
        public void DoWaitForCompleted()
        {
            this.FileReceivedCount = 0;
            this.FilesToDownloadCount = 0;
            this.IsDownloadInProgress = true;
            this.HasDownloadFailed = false;
        }

        #endregion
        #region Callbacks

        public void Shutdown()
        {
            // Check if we are disposed, prevents race condition sending service command after we close
            _isShuttingDown = true;
        }

        /// <summary>
        /// Delegate triggered by Service side, simply set to update values and trigger event.
        /// </summary>
        /// <param name="status">Status of Connection</param>
        /// <param name="uid">Namespace of Identifier</param>
        public void updateManager(int status, string uid)
        {
            // Called by the service; also called locally with status 0 when the heartbeat runs
            // out.
            DebugLogger.Logger.Append(string.Empty, string.Format("OnSyncChanged from service fired (status={0}, uid={1}", status.ToString(), uid), ElneVo.LogLevel.DeviceSync);
            DoStatusCompleted();

            // Builds the client identity from the uid, e.g. "abc" gives "abc's Windows Phone".
            ClientIdentifier = uid + @"'s Windows Phone";
            Name = ClientIdentifier;
            Type = SyncClientType.WindowsPhone;
            InCallbackOrder(() =>
            {
                if (ConnectedChanged != null)
                    ConnectedChanged(status, uid);
            });
        }

        /// <summary>
        /// Runs the work of the service's callbacks one after another, in the order the service
        /// sent them, off the callback's thread: a call back into the service from that thread
        /// would block until its timeout.
        /// </summary>
        private void InCallbackOrder(Action work)
        {
            lock (_callbackOrder)
                _callbacks = _callbacks.ContinueWith(_ => work(), System.Threading.Tasks.TaskScheduler.Default);
        }

        /// <summary>
        /// This is called from the service side to act as a ping back (obviously).
        /// This is used to detect when the remote phone becomes disconnected and 
        /// The finalise status is not reached on a normal transaction - ie the service can call this before timing out
        /// thus causing the heart beat to reset.
        ///     NOTE: that even if the phone is reading, it should still present a ping back
        /// </summary>
        public void heartbeat()
        {
            // Double tap stop to try ensure its stopped.
            if (_tmrHeartBeat != null)
            {
                // Stop then Start restarts the full interval.
                _tmrHeartBeat.Stop();
                _tmrHeartBeat.Start();
            }
        }

        private void OnCommandStatusChanged(Status status)
        {
            // Sent to (most likely) GUI components to which need notification
            if (CommandStatusChanged != null)
                CommandStatusChanged(status);
        }

        /// <summary>
        /// Push service status over to ZALDERENManager class - used to indicate any outstanding states.
        /// ZALDERENManager should propagate statuses to GUI using events, thus making the interface more cohesive
        /// to View's pattern.
        /// </summary>
        /// <param name="status"></param>
        public void pushStatus(Status status)
        {
            switch (status)
            {
                case Status.Idle:
                    // Idle starts the 2-second idle countdown. Every other status cancels it.
                    _tmrIdleDetection.Enabled = true;
                    InCallbackOrder(() => OnCommandStatusChanged(status));
                    break;
                case Status.ReadyToZALDEREN:
                    // On ReadyToZALDEREN the files are fetched and the service is set back to
                    // Idle, in callback order (see InCallbackOrder).
                    _tmrIdleDetection.Enabled = false;
                    InCallbackOrder(() => { completeDownloadFromPhone(); OnCommandStatusChanged(status); });
                    break;
                case Status.CompleteSendToZALDEREN: // received from the phone indicating it has successfully sent files
                    // Actually find that the service can now call ZALDERENManager with its own ReadyToZALDEREN
                    _tmrIdleDetection.Enabled = false;
                    InCallbackOrder(() => OnCommandStatusChanged(status));
                    break;
                case Status.SendPhoneListCompleted:
                    // get filelist completed
                    _tmrIdleDetection.Enabled = false;
                    // Fetches and parses the list before listeners are notified, so their handlers
                    // see the new PhoneFileList; in callback order, as above.
                    InCallbackOrder(() => { getPhoneListCompleted(); OnCommandStatusChanged(status); });
                    break;
                case Status.CompleteSendToPhone:
                    _tmrIdleDetection.Enabled = false;
                    InCallbackOrder(() => { uploadToPhoneCompleted(); OnCommandStatusChanged(status); });
                    break;
                case Status.DeleteInspectionsComplete:
                    _tmrIdleDetection.Enabled = false;
                    DoStatusCompleted();
                    InCallbackOrder(() => OnCommandStatusChanged(status));
                    break;
                default:
                    InCallbackOrder(() => OnCommandStatusChanged(status));
                    _tmrIdleDetection.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Handler for determining file transfer status. Stores the counts and raises TransactionUpdateChanged.
        /// </summary>
        /// <param name="count">Handled Number of files</param>
        /// <param name="total">Total Number of files</param>
        public void transactionUpdate(int count, int total)
        {
            // set value to instance config
            this.FileReceivedCount = count;
            // Progress values are overwritten as they arrive; nothing here checks that count stays
            // at or below total.
            this.FilesToDownloadCount = total;

            if (TransactionUpdateChanged != null)
                TransactionUpdateChanged(count, total);
        }
        #endregion

        #region Timers
        private void heartbeat_Flatlined(object sender, ElapsedEventArgs e)
        {
            DebugLogger.Logger.Append(string.Empty, @"Disconnection Called, possible time-out occurred from device to service", ElneVo.LogLevel.DeviceSync);
            // Stops the timer so a lost connection is reported once, until the next heartbeat
            // restarts it.
            _tmrHeartBeat.Stop();

            // Marks the transfer as failed, notifies listeners with status 0, then closes the
            // client.
            DoStatusFailed();
            this.updateManager(0, this._uid);
            CloseConnection();
        }

        private void _tmrIdleDetection_Elapsed(object sender, ElapsedEventArgs e)
        {
            // One-shot: disabled before IdleDetected is raised.
            _tmrIdleDetection.Enabled = false;
            if (this.IdleDetected != null)
                this.IdleDetected();
        }
        #endregion

        #region Disposable

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool isDisposing)
        {
            if (!isDisposing) return;
            // Does nothing once the singleton is cleared, so repeated Dispose calls are harmless.
            if (_ZALDERENManagerInstance == null) return;

            _HostProxy = null;
            // The client is dropped without being closed.
            _scc = null;

            PhoneFileList = null;

            if (_tmrHeartBeat != null)
            {
                _tmrHeartBeat.Dispose();
                _tmrHeartBeat = null;
            }

            if (_tmrIdleDetection != null)
            {
                _tmrIdleDetection.Dispose();
                _tmrIdleDetection = null;
            }

            _uid = null;
            _WorkingDir = null;
            CurrentSyncErrorMsg = null;
            CurrentSyncStatus = null;

            // Removing an event's own delegate from itself clears every subscriber. The other
            // events keep theirs.
            ServiceConnectionStatusChanged -= ServiceConnectionStatusChanged;
            ConnectedChanged -= ConnectedChanged;

            // Clearing the singleton lets setSingletonInstance build a fresh instance.
            _ZALDERENManagerInstance = null;
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ISyncClient Members

        public SyncClientType Type { get; set; }

        public System.Version Version
        {
            // Always reports version 0.0.
            get { return new Version(); }
        }

        public string DeviceModel { get; set; }

        public string OS { get; set; }

        public int InspectionCount
        {
            // Reading the property lazily creates the list, so this is 0 before any list has been
            // fetched.
            get { return PhoneFileList.Count; }
        }

        public string ClientIdentifier { get; set; }

        public string Name { get; set; }

        public bool IsPaired { get; set; }

        /// <summary>
        /// Wrapper for connection
        /// </summary>
        public void RequestFileList()
        {
            getPhoneList();
        }

        /// <summary>
        /// Not supported by this client
        /// </summary>
        public void RequestTemplateList()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this client
        /// </summary>
        /// <param name="filename"></param>
        public void RequestFile(string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Wrapper for connection. Requests file from phone
        /// </summary>
        /// <param name="files">files to request via the UID (not full file name)</param>
        public void RequestFiles(string[] files)
        {
            initDownloadFromPhone(files);
        }

        /// <summary>
        /// Wrapper for connection. Sends file to phone
        /// </summary>
        /// <param name="filename">Uploads file to phone (requries ID of Inspection, not full filename whilst in zalderen)</param>
        public void SendFile(string filename)
        {
            SendFiles(new string[] { filename });
        }

        /// <summary>
        /// Wrapper for connection. Sends file to phone
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="destName"></param>
        /// <param name="args"></param>
        public void SendFile(string filename, string destName, params string[] args)
        {
            // destName and args are ignored; only the file identifier is sent.
            SendFiles(new string[] { filename });
        }

        /// <summary>
        /// Wrapper for connection
        /// </summary>
        /// <param name="files">list of file identifiers to upload to device</param>
        public void SendFiles(string[] files)
        {
            // A null array is ignored by uploadToPhone.
            uploadToPhone(files);
        }

        /// <summary>
        /// Delete files from phone
        /// </summary>
        /// <param name="files">list of ident to remove from phone</param>
        public void DeleteFiles(string[] files)
        {
            // Unlike upload and download, a null list is passed straight to the service.
            deleteInspections(files);
        }
        #endregion

        #region Events
        #region CALTETIA Communication Events
        /// <summary>
        /// Handles WCF record status from device, current options are:
        ///     Idle Set Timer for Reporting, Done, Sending To Phone, Open, 
        /// </summary>
        /// <param name="status"></param>
        public delegate void CommandStatusChangedHandler(Status status);
        public delegate void IdleDetectedHandler();
        #endregion

        /// <summary>
        /// Called whenever a TransactionUpdate occurs with the number of files handled and the total.
        /// </summary>
        public delegate void TransactionUpdateHandle(Int32 filesReceived, Int32 total);

        /// <summary>
        /// Indicates to calling class the status of the service and/or the host binding.
        /// </summary>
        /// <param name="ServerStatusInfo"></param>
        public delegate void ServerConnectionHandler(String ServerStatusInfo);

        /// <summary>
        /// Called from the Service side in preview mode to indicate connection statuses
        /// of the host binding or client connection.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="uid"></param>
        public delegate void StatusConnectedChangedHandler(int status, string uid);

        #endregion
        private List<InspectionPreview> _PhoneFileList;
    }
}
