using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Configuration;
using ElneVo;

namespace ZALDERENSync {
    /// <summary>
    /// Container for files passed from user to ZALDERENSync and back.
    /// Use this container especially for files that will be handled by the shared file dll
    /// </summary>
    public struct userfile : IDisposable {
        public byte[] file;
        public string filename;
        public int fileno;

        /// <summary>
        /// Dispose only drops the references held by this copy of the struct; other copies keep
        /// their arrays, and fileno is left as is.
        /// </summary>
        public void Dispose() {
            file = null;
            filename = null;
        }
    }

    /// <summary>
    /// ClientObject holds all the information related to the Surface/Manager pairing that has connected to the object
    /// </summary>
    public class ClientObject {
        #region Variables

        private const string TITLE = "ZALDERENSync";
        private int _timeout;
        private long _lastContactFromPhone;
        private System.Timers.Timer _PCtimeout;
        private Stack<userfile> _files;
        private Status _status;
        private bool _IsSynced;
        private System.Timers.Timer _checkSuccess;
        private System.Timers.Timer _waitForPhoneUpdate;
        private int _lastFileCount;

        #endregion

        #region Properties

        public IntPtr ZALDERENManagerHandle { get; set; }
        public ICallbackInterface callback { get; set; }
        public string clientID { get; set; }
        public string[] filelist { get; set; }
        public int filecount { get; set; }
        public string workingdir { get; set; }

        /// <summary>
        /// Commonly used when filelists are passed between the PC Manager and the phone.
        /// Getting a file pulls the file off of the stack, setting a file puts it back on the stack
        /// </summary>
        public userfile files {
            get {
                // Reading this property removes the top entry. On an empty stack it returns a
                // default container whose file and filename are null, which writeFileToPC skips.
                if (_files.Count > 0) { return _files.Pop(); }
                else { _files.Clear(); return new userfile(); }
            }
            set {
                _files.Push(value);
            }
        }

        /// <summary>
        /// General Status Object, indicates what current stage the object is in.
        /// </summary>
        public Status status {
            get { return _status; }
            set {
                // Only real transitions reach the manager. Any failure of pushStatus is swallowed,
                // including the one from a null callback after the default constructor.
                if (_status == value) { return; }
                _status = value;
                try {
                    callback.pushStatus(_status);
                }
                catch {
                    // nothing
                }
            }
        }

        /// <summary>
        /// Flag used to determine if the Phone and the Manager are considered synced.
        /// </summary>
        public bool IsSynced {
            get { return _IsSynced; }
            set {
                // Only a change notifies the manager, and a failing notification can remove this
                // client from the service list through Destory.
                if (_IsSynced == value) { return; }
                _IsSynced = value;
                OnSyncChanged();
            }
        }
        #endregion

        public delegate void DestroryHandler(string uid);
        public event DestroryHandler Destory;

        /// <summary>
        /// Constructor including client ID and a callback.  This method assumes the client ID and Callback have been determined ahead of time
        /// </summary>
        /// <param name="cid">String containing the client ID</param>
        /// <param name="callback">Callback interface to attempt communication with the Manager</param>
        public ClientObject(string cid, ICallbackInterface callback) {
            clientID = cid;
            this.callback = callback;
            // The 5000 ms heartbeat runs only when a callback is given; the default constructor
            // creates no such timer, so it gets no heartbeat and no phone timeout check.
            _PCtimeout = new System.Timers.Timer(5000);
            _PCtimeout.Elapsed += new System.Timers.ElapsedEventHandler(PCtimeout_Elapsed);
            _PCtimeout.Enabled = true;
            construct();
        }

        /// <summary>
        /// Default Constructor.  Sets default state of CO.
        /// </summary>
        public ClientObject() {
            // _status starts as Idle (0), so this assignment returns early and pushes nothing.
            status = Status.Idle;
            construct();
        }

        private void construct() {
            _files = new Stack<userfile>();
            ZALDERENManagerHandle = IntPtr.Zero;
            status = Status.Idle;
            workingdir = string.Empty;
            try {
                // A missing or unparsable setting leaves _timeout at 0. The finally raises
                // anything up to 3000 ms to 10000, so "2000" and "abc" both give 10000, while
                // "4000" stays 4000.
                int.TryParse(ConfigurationManager.AppSettings["PhoneInterval"], out _timeout);
            }
            catch (Exception e) {
                DebugLogger.Logger.Append(TITLE, e);
            }
            finally {
                if (_timeout <= 3000) { _timeout = 10000; }
            }

            //build checkSuccess timer
            _checkSuccess = new System.Timers.Timer(2500);
            // Not started here; StartHangCheck starts it.
            _checkSuccess.Elapsed += new System.Timers.ElapsedEventHandler(CheckSuccess_Elapsed);

            //build waitForPhoneUpdate timer
            _waitForPhoneUpdate = new System.Timers.Timer(2500);
            _waitForPhoneUpdate.Elapsed += new System.Timers.ElapsedEventHandler(_waitForPhoneUpdate_Elapsed);
        }

        private void OnDestory(string uid) {
            if (Destory != null) { Destory(uid); }
        }

        private void OnSyncChanged() {
            if (callback == null) { return; }
            try {
                // The manager receives 1 when synced and 0 when not.
                callback.updateManager(_IsSynced ? 1 : 0, clientID);
            }
            catch (Exception) {
                OnDestory(clientID);
            }
        }

        private void PCtimeout_Elapsed(object sender, ElapsedEventArgs e) {
            if (callback == null) { return; }
            try {
                callback.heartbeat();
            }
            catch (Exception) {
                DebugLogger.Logger.Append(TITLE, "PCTimeout Fired ", LogLevel.Minimal);
                // The heartbeat failure stops this timer and raises Destory, but the method still
                // goes on to the phone check below.
                _PCtimeout.Enabled = false;
                OnDestory(clientID);
            }

            // The phone timeout applies only while a phone holds the sync.
            if (!_IsSynced) { return; }

            if (CheckPhoneTimeout()) {
                PhoneTimeoutAction();
            }
        }

        private void PhoneTimeoutAction() {
            DebugLogger.Logger.Append(TITLE, "PhoneTimeout Fired", LogLevel.Minimal);
            IsSynced = false;
        }

        private bool CheckPhoneTimeout() {
            // Both values are in milliseconds. Before any LogTime the last contact is 0, so the
            // gap is huge and counts as a timeout. With _timeout 10000, a contact 12 s ago gives
            // 12000 > 10000 and drops the sync.
            long curTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            long lastTimePhone = _lastContactFromPhone / TimeSpan.TicksPerMillisecond;
            return (curTime - lastTimePhone) > _timeout;
        }

        /// <summary>
        /// Records the current time in ticks as the last contact from the phone
        /// </summary>
        public void LogTime() {
           // The service calls this on every successful id lookup, so any call for this id counts
           // as contact.
           _lastContactFromPhone = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Pushes a file container to the file stack
        /// </summary>
        /// <param name="f"></param>
        public void pushfile(userfile f) {
            _files.Push(f);
        }

        /// <summary>
        /// Pops the file from the stack
        /// </summary>
        /// <returns></returns>
        public userfile popfile() {
            // Unlike the files getter, this throws InvalidOperationException on an empty stack.
            return _files.Pop();
        }

        /// <summary>
        /// Gets the count of files in the stack.  Useful for queueing comparison.
        /// </summary>
        /// <returns></returns>
        public int stackcount() {
            return _files.Count;
        }

        /// <summary>
        /// Deletes all items from the stack.
        /// </summary>
        public void ClearStack() {
            _files.Clear();
        }

        /// <summary>
        /// Pulls a file from the users working directory and loads it into a file container for transfer
        /// </summary>
        /// <param name="fname">Full path to the file being requested</param>
        /// <returns>Loaded file container</returns>
        public userfile getFileFromPC(string fname) {
            // A null or missing path gives an empty container with null file and filename.
            if ((fname == null) || !File.Exists(fname)) { return new userfile();}
            userfile uf = new userfile();
            
            DebugLogger.Logger.Append(TITLE, string.Format("Retrieving File {0}",fname), LogLevel.Minimal);
            FileStream stream = null;
            try {
                stream = new FileStream(fname, FileMode.Open, FileAccess.Read);
                int msize = (int)stream.Length;
                uf.file = new byte[msize];
                uf.filename = Path.GetFileName(fname);
                stream.Read(uf.file, 0, msize);
            }
            catch (Exception e) {
                DebugLogger.Logger.Append(TITLE, e);
            }
            finally {
                if (stream != null) { stream.Close(); }
            }
            return uf;
        }

        /// <summary>
        /// Writes a file container to disk.
        /// This method will resolve the bitsream into the users working directory.
        /// </summary>
        /// <param name="uf"></param>
        public void writeFileToPC(userfile uf) {
            if ((uf.file == null) || (uf.filename == null)) { return; }

            string separator = Path.DirectorySeparatorChar.ToString();
            // This adds exactly one trailing separator before the file name is appended.
            string dir = workingdir.EndsWith(separator) ? workingdir : workingdir + separator;
            string path = dir + uf.filename;

            DebugLogger.Logger.Append(TITLE, string.Format("Writing file to: {0} ", path), LogLevel.Minimal);

            BinaryWriter w = null;

            try {
                // GetFullPath resolves ".." segments and rooted names, so the check below sees
                // where the file would really land. For example, workingdir C:\work with filename
                // "..\x.txt" resolves to C:\x.txt and is rejected.
                string fullDir = Path.GetFullPath(dir);
                string fullPath = Path.GetFullPath(path);
                if (!fullDir.EndsWith(separator)) { fullDir += separator; }
                // A length equal to the directory's means the name resolved to the directory
                // itself, for example ".". The comparison ignores case.
                if (!fullPath.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase) || fullPath.Length == fullDir.Length) {
                    DebugLogger.Logger.Append(TITLE, string.Format("Rejected file name outside working directory: {0} ", uf.filename), LogLevel.Standard);
                    return;
                }
                // File.Create overwrites an existing file of the same name.
                w = new BinaryWriter(File.Create(fullPath));
                w.Write(uf.file);
                w.Flush();
            }
            catch (Exception e) {
                DebugLogger.Logger.Append(TITLE, e);
            }
            finally {
                if (w != null) { w.Close(); }
            }
        }

        /// <summary>
        /// Initiates efforts to determine if the service has hung after an ADLI file was received.
        /// </summary>
        public void StartHangCheck() {
            // This snapshot is compared on each tick. Stop then Start restarts the 2500 ms
            // interval, so every new .adli file pushes the check back, and AutoReset keeps it
            // ticking until a branch disables it.
            _lastFileCount = filecount;
            DebugLogger.Logger.Append(TITLE, "ADLI File Received", LogLevel.Minimal);
            _checkSuccess.AutoReset = true;
            _checkSuccess.Stop();
            _checkSuccess.Start();
        }

        private void CheckSuccess_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // More files arrived since the last tick, so the snapshot is taken again and the timer
            // keeps running.
            if (filecount != _lastFileCount) {
                DebugLogger.Logger.Append(TITLE, "Possible hang. Waiting for recovery.", LogLevel.Standard);
                _lastFileCount = filecount;
                return;
            }
            else if (status == Status.SendToZALDEREN) {
                DebugLogger.Logger.Append(TITLE, "Service frozen", LogLevel.Standard);
                _waitForPhoneUpdate.Enabled = true;
                _checkSuccess.Enabled = false;
                // This writes the field directly, so Idle is not pushed to the manager. Because it
                // differs from ReadyToZALDEREN, the setter call 2500 ms later does push that
                // state.
                _status = Status.Idle;
            }
            else {
                _checkSuccess.Enabled = false;
                DebugLogger.Logger.Append(TITLE, "No service hang detected", LogLevel.Minimal);
                return;
            }
            
        }

        void _waitForPhoneUpdate_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
                // Disabling itself first makes this a one-shot.
                _waitForPhoneUpdate.Enabled = false;
                DebugLogger.Logger.Append(TITLE, "Unfreezing service", LogLevel.Standard);
                status = Status.ReadyToZALDEREN;
        }
    }
}
