using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using ElneVo;
using System.Configuration;

namespace ZALDERENSync
{
    /// <summary>
    /// Messages that pass between machines,use in the service ping of 80801 for the Windows Surface.
    /// </summary>
    public enum MessageParms
    {

        /// <summary>
        /// Users to disconnect from from the service immediately.
        /// </summary>
        Disconnect=0,

        /// <summary>
        /// Users to connect to the service immediately.
        /// </summary>
        Connect=1,

        /// <summary>
        /// ServiceID returns this constant so clients can recognise the service.
        /// </summary>
        SYNC_SERVICE_ID = 80801,
    }

    /// <summary>
    /// Status's which the between the manager and the Mobile Device are possible.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// No Actions are available to the Maagner and the Mobile device at this point
        /// </summary>
        Idle = 0,

        /// <summary>
        /// A file list has been passed from the Mobile device to the Manager for approval for Download, from the Manager to the Mobile device.
        /// </summary>
        SendPhoneList = 1,

        /// <summary>
        /// The file list has been passed to the Mobile device for approval.
        /// </summary>
        SendPhoneListCompleted = 2,


        SendToPhone = 3,
        CompleteSendToPhone = 4,
        /// <summary>
        /// CheckSuccess_Elapsed treats SendToZALDEREN with no new file as frozen, and
        /// _waitForPhoneUpdate_Elapsed later moves it to ReadyToZALDEREN.
        /// </summary>
        SendToZALDEREN = 5,
        ReadyToZALDEREN = 6,
        CompleteSendToZALDEREN = 7,

        /// <summary>
        /// The Manager alerts the Mobile device that inspections to be deleted.
        /// </summary>
        DeleteInspections = 8,

        /// <summary>
        /// The Manager alerts the Mobile device that the deleted inspection have been successfull.
        /// </summary>
        DeleteInspectionsComplete = 9,

        /// <summary>
        /// The client is attempting to establish a connection with the service.
        /// </summary>
        Connecting = 10,

        /// <summary>
        /// Terminate service and Manager connection
        /// </summary>
        Aborted = 11,
    }

    /// <summary>
    /// ConnectionStatus holds the value of authentication status that are returned from ZALDERENService.Auth
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// NoMatchingUsername is returned from ZALDERENService.Auth when no matching username is found for the callback ID.
        /// </summary>
        NoMatchingUsername = 0,
        /// <summary>
        /// UsernameinUse is returned from ZALDERENService.Auth when a matching username is found but the peripheral is already
        /// communicating with ZALDERENService.
        /// </summary>
        UsernameInUse = 1,
        /// <summary>
        /// Connected is returned from ZALDERENService.Auth when a matching username is found and the peripheral is available.
        /// </summary>
        Connected = 2,
    };


    /// <summary>
    /// Interface used to add callback functions to a Manager object.
    /// </summary>
    [ServiceContract]
    public interface ICallbackInterface
    {
        /// <summary>
        /// External function to modify the connection status of the user.
        /// </summary>
        /// <param name="status">0 if disconnecting. 1 if connected.</param>
        [OperationContract(IsOneWay = true)]
        void updateManager(int status, string uid);

        /// <summary>
        /// Ping to detect if the manager is still operational
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void heartbeat();

        /// <summary>
        /// Push the current status
        /// </summary>
        /// <param name="status">Status Enum</param>
        [OperationContract(IsOneWay = true)]
        void pushStatus(Status status);

        /// <summary>
        /// Push a progress report for transactions
        /// </summary>
        /// <param name="count">Current count</param>
        /// <param name="total">Total Count</param>
        [OperationContract(IsOneWay = true)]
        void transactionUpdate(int count, int total);
    }

    /// <summary>
    /// Interface for a manager connection.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required,CallbackContract = typeof(ICallbackInterface))]
    public interface IManagerConnection : IServiceComm
    {
        /// <summary>
        /// Authenticate a manager object against the service
        /// </summary>
        /// <param name="idn">identifying id</param>
        /// <returns>int, 0 for a new connection, 1 if the id was already known</returns>
        [OperationContract]
        int AuthPC(string idn);
    }
    
    /// <summary>
    /// Communication with the Windows Surface Manager
    /// </summary>
    [ServiceContract]
    public interface IServiceComm
    {
        /// <summary>
        /// Authenticates user
        /// </summary>
        /// <param name="idn">Identifying ID </param>
        /// <returns>ConnectionStatus Enum</returns>
        [OperationContract]
        ConnectionStatus Auth(string idn);

        /// <summary>
        /// Queries the status of the user
        /// </summary>
        /// <param name="idn">Identifying ID</param>
        /// <returns>Status Enum</returns>
        [OperationContract]
        Status getStatus(string idn);

        /// <summary>
        /// Sets the status of the user
        /// </summary>
        /// <param name="idn">Identifying ID</param>
        /// <param name="i">Status Enum</param>
        [OperationContract]
        void updateStatus(string idn, Status i);

        /// <summary>
        /// Gets the filelist of a user
        /// </summary>
        /// <param name="idn">Identifying ID</param>
        /// <returns>string[] array holding filelist</returns>
        [OperationContract]
        string[] getFilelist(string idn);

        /// <summary>
        /// Overwrites the users filelist
        /// </summary>
        /// <param name="idn">Identifying ID</param>
        /// <param name="list">String array continaing the list.  ALWAYS sends the full path, if the peripheral requires the pathless filename, it is the consumer's responsibility to strip it off.</param>
        /// <returns>int, 1 = success</returns>
        [OperationContract]
        int giveFilelist(string idn, string[] list);

        /// <summary>
        /// Requests that a single file is loaded into the userfile object and pushed to the user
        /// </summary>
        /// <param name="idn">Identifying ID</param>
        /// <param name="fname">Full path to file</param>
        /// <returns>loaded file container</returns>
        [OperationContract]
        userfile getFileFromPC(string idn, string fname);

        /// <summary>
        /// Pushes a file to the ZALDERENSync Service to be resolved into the users working directory.
        /// </summary>
        /// <param name="idn"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        [OperationContract]
        int giveFile(string idn, userfile file);

        /// <summary>
        /// Writes all queued files of the user into the working directory
        /// </summary>
        /// <param name="idn">Identifying ID</param>
        /// <returns>empty userfile container</returns>
        [OperationContract]
        userfile getFiles(string idn);

        /// <summary>
        /// Target working directory when the user requests a push of completed files
        /// </summary>
        /// <param name="idn">Identifying ID</param>
        /// <param name="dir">calling apps working dir</param>
        [OperationContract]
        void setWorkingDirectory(string idn, string dir);

        /// <summary>
        /// Service identification
        /// </summary>
        MessageParms ServiceID { 
            // The getter alone is marked as an operation, so ServiceID is exposed as a call.
            [OperationContract]
            get; }
    }


    /// <summary>
    /// Service implementation holding the business logic for pairing managers and phones and transferring files.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class ZALDERENService : IServiceComm, IManagerConnection
    {
        #region Variables

        private const string TITLE = "ZALDERENSync";
        private const string defaultString = "Default";

        /// <summary>
        /// PerCall gives every call a fresh instance, so all client state must live in this static
        /// dictionary. Every access takes userlistLock, and the keys are lowercased ids.
        /// </summary>
        private static volatile Dictionary<string, ClientObject> userlist = new Dictionary<string, ClientObject>();
        private static readonly object userlistLock = new object();

        #endregion

        #region Events

        /// <summary>
        /// This event is static so that subscribers receive it from any per-call instance.
        /// </summary>
        public static event EventHandler StatusChanged;

        #endregion

        #region EventHandle

        private void OnStatusChanged(EventArgs e) {
            if (StatusChanged != null) {
                StatusChanged(this, e);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// This is raised from ClientObject timer threads and failing callbacks. It takes the lock
        /// itself, and an id that is already gone is a no-op.
        /// </summary>
        private void co_Destory(string uid) {
            lock (userlistLock) {
                if (userlist.ContainsKey(uid)) {
                    userlist.Remove(uid);
                }
            }
        }

        /// <summary>
        /// Pulls the filelist for a designated ID
        /// </summary>
        /// <param name="idn">Stores the ID to return a filelist.</param>
        /// <returns>Array holding the filelist</returns>
        public string[] getFilelist(string idn) {
            // Requests an array of file paths (as strings).
            ClientObject c = getUser(idn);
            if (c == null) {
                DebugLogger.Logger.Append(TITLE, string.Format("at getFilelist {0}: No Client Object", idn), LogLevel.Standard);
                // An unknown id yields null rather than an empty array.
                return null;
            }
            // This returns the array held by the client object itself.
            string[] files = c.filelist;
            DebugLogger.Logger.Append(TITLE, string.Format("at getFilelist {0}: Successful", idn), LogLevel.Minimal);
            return files;
        }

        /// <summary>
        /// Handshake function, handles the acceptance of the phone device with regards to establishing a communication channel
        /// </summary>
        /// <param name="idn">Stores the ID to test</param>
        /// <returns>ConnectionStatus Enum</returns>
        public ConnectionStatus Auth(string idn) {
            // Authenticate the username against the list of validated usernames.
            if (string.IsNullOrWhiteSpace(idn)) { return ConnectionStatus.NoMatchingUsername; }
            // The keys are lowercase, so lookups must be too. getUser also lowercases.
            idn = idn.ToLower();
            // getUser finds the id, or for the default id the first user, and gives null otherwise.
            ClientObject co = getUser(idn);
            if (co != null) {
                // exists, continuing
                if (co.IsSynced) {
                    DebugLogger.Logger.Append(TITLE, string.Format("at Auth {0}: UsernameinUse", idn), LogLevel.Standard);
                    // A second phone with the same id is refused until a phone timeout or an
                    // Aborted status clears IsSynced.
                    return ConnectionStatus.UsernameInUse;
                }
                else {
                    DebugLogger.Logger.Append(TITLE, string.Format("at Auth {0}: Connected", idn), LogLevel.Minimal);
                    // getUser has just logged contact, so the phone timeout counts from now.
                    // Setting the flag sends 1 to the manager through updateManager.
                    co.IsSynced = true;
                    return ConnectionStatus.Connected;
                }
            }
            else {
                DebugLogger.Logger.Append(TITLE, string.Format("at Auth {0}: NoUserName", idn), LogLevel.Standard);
                return ConnectionStatus.NoMatchingUsername;
            }
           
        }


        /// <summary>
        /// Handshake funcation, handles the acceptance of the windows manager with regards to establishes a communication channel
        /// </summary>
        /// <param name="idn">ID to add</param>
        /// <returns>0 if added or the ID is empty. 1 if the ID already existed.</returns>
        public int AuthPC(string idn) {
            // Hand a username to the validation list so that users can sign in, and store its callback function.
            if (string.IsNullOrWhiteSpace(idn)) { return 0; }
            ClientObject co = null;
            // Lowercased so that Auth and the other lookups match this key.
            idn = idn.ToLower();
            lock (userlistLock) {
                if (userlist.ContainsKey(idn)) {
                    // getUser takes userlistLock again; C# lock is reentrant on the same thread,
                    // so this does not deadlock.
                    co = getUser(idn);
                    // A reconnecting manager replaces the old session's callback. Resetting to
                    // Idle pushes that state through the new channel if it differs.
                    co.callback = OperationContext.Current.GetCallbackChannel<ICallbackInterface>();
                    co.status = Status.Idle;
                    DebugLogger.Logger.Append(TITLE, "Connected to service (Name Existed)", LogLevel.Minimal);
                    // No new Destory subscription is added here, so the handler attached on first
                    // connect is not doubled.
                    return 1;
                }
                // The new client's 5000 ms heartbeat timer starts inside this constructor.
                co = new ClientObject(idn, OperationContext.Current.GetCallbackChannel<ICallbackInterface>());
                userlist.Add(idn, co);
            }
            // Subscribed outside the lock; co_Destory takes userlistLock itself when it fires.
            co.Destory += new ClientObject.DestroryHandler(co_Destory);
            DebugLogger.Logger.Append(TITLE, "Connected to service", LogLevel.Minimal);
            return 0;
        }

        /// <summary>
        /// Hands an array of files to the interface/service
        /// </summary>
        /// <param name="idn">Stores the ID of the user</param>
        /// <param name="list">String array of file paths to pass to the system. These file
        /// paths will be full paths and assume passing on the same machine (i.e., doesn't assume that
        /// the file exists on the other device).</param>
        /// <returns>1 on success, 0 if the user is unknown</returns>
        public int giveFilelist(string idn, string[] list) {
            ClientObject co = getUser(idn);
            if (co == null) { return 0; }
            if (co.filelist != null && co.filelist.Length > 1) {
                Array.Clear(co.filelist, 0, co.filelist.Length - 1);
                DebugLogger.Logger.Append(TITLE, string.Format("at giveFilelist {0}: Filelist cleared", idn), LogLevel.Minimal);
            }
            co.filelist = list;
            // A new list restarts the count that giveFile reports as progress and the hang check
            // compares.
            co.filecount = 0;
            DebugLogger.Logger.Append(TITLE, string.Format("at giveFilelist {0}: Succeeded", idn), LogLevel.Minimal);
            return 1;
        }

        /// <summary>
        /// Writes all queued file containers of the user into the working directory.
        /// </summary>
        /// <param name="idn">ID to retrieve</param>
        /// <returns>Empty file container</returns>
        public userfile getFiles(string idn) {
            ClientObject co = getUser(idn);
            if (co == null) { return new userfile(); }
            userfile u;
            // The total is fixed before the loop. Each read of co.files pops the newest entry, so
            // files are written last in, first out.
            int total = co.stackcount();
            DebugLogger.Logger.Append(TITLE, string.Format("at getFiles {0}: {1} files to get", idn, total.ToString()), LogLevel.Minimal);
            for (int i = 0; i < total; i++) {
                using (u = co.files) {
                    co.writeFileToPC(u);
                    // Progress is reported from 0, so three files report 0, 1 and 2 of 3.
                    co.callback.transactionUpdate(i, total);
                }
            }
            // This empties anything pushed while the loop ran.
            co.ClearStack();
            // This pushes CompleteSendToZALDEREN to the manager if the status changed.
            co.status = Status.CompleteSendToZALDEREN;
            DebugLogger.Logger.Append(TITLE, string.Format("at getFiles {0}: Success", idn), LogLevel.Minimal);
            return new userfile();
        }

        /// <summary>
        /// Passes a file container to the service
        /// </summary>
        /// <param name="idn">identifying ID</param>
        /// <param name="file">file Container</param>
        /// <returns></returns>
        public int giveFile(string idn, userfile file) {
            int retval = 0;
            try {
                DebugLogger.Logger.Append(TITLE, string.Format("at GiveFile {0}: File= {1}",idn,file.filename), LogLevel.Minimal);
                ClientObject co = getUser(idn);
                // The count is raised before writing, so progress includes this file; the third
                // file of a set of 5 reports (3, 5). fileno is used as the total.
                co.filecount++;
                co.writeFileToPC(file);
                co.callback.transactionUpdate(co.filecount, file.fileno);
                // The match on ".adli" is case-sensitive and arms the hang check.
                if (file.filename.EndsWith(".adli")) { co.StartHangCheck(); }
            }
            catch (Exception e) {
                DebugLogger.Logger.Append(TITLE, e);
                // Any failure, including an unknown id, returns -1.
                retval = -1;
            }
            DebugLogger.Logger.Append(TITLE, string.Format("at GiveFile {0}: Success",idn), LogLevel.Minimal);
            return retval;
        }

        /// <summary>
        /// Gets the status of the user
        /// </summary>
        /// <param name="idn">ID to query</param>
        /// <returns>Status Enum</returns>
        public Status getStatus(string idn) {
            ClientObject co = getUser(idn);
            // An unknown id is reported as Aborted.
            if (co == null) { return Status.Aborted; }
            return co.status;
        }

        /// <summary>
        /// Pulls a single file container from the PC associated with the ID
        /// </summary>
        /// <param name="idn">ID to look up</param>
        /// <param name="fname">Full path to requested file</param>
        /// <returns>File Container</returns>
        public userfile getFileFromPC(string idn, string fname) {
            ClientObject co = getUser(idn);
            if (co == null) { return new userfile(); }
            return co.getFileFromPC(fname);
        }

        /// <summary>
        /// Sets the status of the user
        /// </summary>
        /// <param name="idn">ID to set</param>
        /// <param name="i">Status Enum</param>
        public void updateStatus(string idn, Status i) {
            ClientObject co = getUser(idn);
            if (co == null) { return; }
            co.status = i;
            DebugLogger.Logger.Append(TITLE, string.Format("at updateStatus {0}: {1}",idn,i.ToString()), LogLevel.Minimal);

            // Aborting a synced pair sends 0 to the manager and frees the id for the next Auth.
            if ((co.status == Status.Aborted) && (co.IsSynced == true)) {
                DebugLogger.Logger.Append(TITLE, string.Format("at updateStatus {0}: Sync lost ",idn), LogLevel.Minimal);
                co.IsSynced = false;
            }

        }

        public void setWorkingDirectory(string idn, string dir) {
            ClientObject co = getUser(idn);
            if (co == null) { return; }
            co.workingdir = dir;
        }

        private ClientObject getUser(string idn) {
            if (string.IsNullOrWhiteSpace(idn)) { return null; }
            string id = idn.ToLower();
            ClientObject co = null;
            lock (userlistLock) {
                // "Default" takes the first entry in dictionary enumeration order, which
                // Dictionary does not define. A user literally named "default" then overrides it
                // on the next line.
                if (string.Equals(defaultString, id, StringComparison.CurrentCultureIgnoreCase)) { co = userlist.FirstOrDefault().Value; }  //  grab first object
                if (userlist.ContainsKey(id)) { co = userlist[id]; }                        // grab desired object
            }
            if (co == null) { return null; }                                            // return, don't bother logging the time.
            // Every lookup refreshes the phone contact time, whichever side made the call.
            co.LogTime();
            return co;

        }
        #endregion

        #region Private Funtions

        /// <summary>
        /// Starts DebugLogger. Grabs Loggin variables from Settings as needed.
        /// </summary>
        private void SetupLogging() {
            LogLevel lv;
            string path = string.Empty;
            try {
                // Enum.Parse throws on a missing or unknown value, which falls back to None. path
                // keeps whatever was read before the throw.
                lv = (LogLevel)Enum.Parse(typeof(LogLevel), ConfigurationManager.AppSettings["LogLevel"], true);
                path = ConfigurationManager.AppSettings["LogPath"];
            }
            catch {
                lv = LogLevel.None;
            }

            if ((path == string.Empty) || (path == null)) {
                // An empty or missing LogPath falls back to a Logs folder under the current
                // directory.
                path = Environment.CurrentDirectory + "\\Logs";
            }

            DebugLogger.SetDebugLoggerInstance(TITLE, path, lv);
        }

        #endregion



        /// <summary>
        /// Returns the constant ID for th purposes of service detection.
        /// </summary>
        public MessageParms ServiceID {
            get {
                return MessageParms.SYNC_SERVICE_ID;
            }
        }

    }

}
