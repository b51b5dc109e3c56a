/*
 * Wraps the AutoUpdate component in a lazily created singleton that shares one WebClient, built
 * from the user's server URL, for AutoUpdate's file callback and for direct downloads. A
 * timestamped flag file in the Updates folder marks an update as running. CheckForUpdate skips
 * when the flag is under a minute old, writes it, and then asks AutoUpdate whether an update is
 * needed. Progress messages rewrite the flag during active stages and remove it on restart, finish
 * or error. DownloadFile retries failed downloads and rebuilds the client between attempts.
 */
using TorvoVan;
using MiraTix.Manager;
using ElneVo;
using InternalToolKit.Events.Delegates;
using System;
using System.Linq;
using System.Net;
using System.IO;
using DalriRen;
using System.Globalization;
using System.Diagnostics;
using System.Xml.XPath;

namespace MiraTix.Manager.Updating
{
    public class AutoUpdateWrapper
    {
        /// <summary>
        /// The constructor runs on the first read of SingletonInstance, so
        /// UserProfile.SingletonInstance and its local settings must already be usable at that
        /// point.
        /// </summary>
        static readonly Lazy<AutoUpdateWrapper> _Instance = new Lazy<AutoUpdateWrapper>(() => new AutoUpdateWrapper());

        public static AutoUpdateWrapper SingletonInstance
        {
            get
            {
                return _Instance.Value;
            }
        }
        
        public const string UPDATE_FOLDER = @"Updates";
        public const string UPDATE_RUNNING_FLAG = "AutoUpdateRunning.run";

        /// <summary>
        /// InitWebClient replaces this client after any failed DownloadFile attempt, so a server
        /// URL changed in settings takes effect from then on.
        /// </summary>
        WebClient _webClient;
        
        AutoUpdate _autoUpdate;

        UserProfile _user;

        /// <summary>
        /// Called when an update has been marked as pending installation
        /// </summary>
        public event GenericCallBack UpdatePending;

        AutoUpdateWrapper()
        {
            InitialiseAutoUpdate();
        }

        /// <summary>
        /// Initialises settings and ensures the Auto Update can run.
        /// </summary>
        void InitialiseAutoUpdate()
        {

            _user = UserProfile.SingletonInstance;

            InitWebClient();

            _autoUpdate = new AutoUpdate(_user.AppStartupPath, UPDATE_FOLDER, false);
            // AutoUpdate fetches each file through AutoUpdateGetFileDelegate and reports stages
            // through HandleUpdateProgressMessage.
            _autoUpdate.GetFileCallback = new AutoUpdate.GetFileDelegate(AutoUpdateGetFileDelegate);
            _autoUpdate.AddProgressDelegate(HandleUpdateProgressMessage);
        }

        void InitWebClient()
        {
            // Falls back to the profile singleton when _user has not been set yet.
            UserProfile user = _user == null ? UserProfile.SingletonInstance : _user;
            // UseDefaultCredentials sends the process's default credentials with each request.
            // BaseAddress is later prefixed by plain string concatenation.
            _webClient = new WebClient { UseDefaultCredentials = true, BaseAddress = user.LocalSettings.CurrentLocalSettings.ServerURL } ;
        }

        void AutoUpdateGetFileDelegate(string pFilename, string pLocalFilePath)
        {
            try
            {
                // The path is plain concatenation with no separators added: base address +
                // ServerUpdateFolder + file name. The settings values must therefore carry their
                // own slashes.
                string serverPath = _webClient.BaseAddress + _user.LocalSettings.CurrentLocalSettings.ServerUpdateFolder + pFilename;

                _webClient.DownloadFile(serverPath, pLocalFilePath);
            }
            catch (Exception)
            {
                // Any download failure stops the whole AutoUpdate process. It also removes the
                // running flag so the next CheckForUpdate is not blocked for the one-minute
                // window. The flag is unlocked through FileUtils before it is deleted.
                string updateRunningFlagPath = Path.Combine(_user.AppStartupPath, UPDATE_FOLDER, UPDATE_RUNNING_FLAG);
                _autoUpdate.StopProcess();

                _user.FileUtils.UnlockFile(updateRunningFlagPath);
                if (File.Exists(updateRunningFlagPath))
                {
                    File.Delete(updateRunningFlagPath);
                }
            }
        }

        void HandleUpdateProgressMessage(AutoUpdate.MessageType pMessageType, AutoUpdate.UpdateProcessStage pProcessStage, string pMessage, int pPercentageComplete)
        {
            string updateFlagPath = Path.Combine(_user.AppStartupPath, UPDATE_FOLDER, UPDATE_RUNNING_FLAG);

            switch (pMessageType)
            {
                case AutoUpdate.MessageType.Progress:
                    switch (pProcessStage)
                    {
                        case AutoUpdate.UpdateProcessStage.WaitingForRestart:
                            try
                            {
                                // The flag is cleared before UpdatePending is raised. An exception
                                // thrown by a subscriber is caught and logged here rather than
                                // reaching AutoUpdate.
                                RemoveUpdateRunningFlag();
                                if (UpdatePending != null)
                                {
                                    UpdatePending();
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.Logger.Append(ex.Message + "\n\nStack Trace:\n" + Environment.StackTrace, LogLevel.Error);
                            }
                            break;
                        case AutoUpdate.UpdateProcessStage.Finished:
                            try
                            {
                                RemoveUpdateRunningFlag();
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.Logger.Append(ex.Message + "\n\nStack Trace:\n" + Environment.StackTrace, LogLevel.Error);
                            }
                            break;
                        case AutoUpdate.UpdateProcessStage.DownloadingMasterList:
                        case AutoUpdate.UpdateProcessStage.ComparingLists:
                        case AutoUpdate.UpdateProcessStage.DownloadingUpdates:
                        case AutoUpdate.UpdateProcessStage.ApplyingUpdates:
                            // Each active-stage message stamps the flag with the current time.
                            // isUpdateAlreadyRunning keeps reporting true while these messages
                            // arrive less than a minute apart.
                            WriteUpdateFlag();
                            break;
                    }
                    break;
                case AutoUpdate.MessageType.Error:
                    DebugLogger.Logger.Append("An Error ocurred when downloading Automatic Updates:\n\n" + pMessage, LogLevel.Error);
                    try
                    {
                        // ResetDownload runs after the flag is removed. If the removal throws, the
                        // reset is skipped and only the exception is logged.
                        RemoveUpdateRunningFlag();
                        _autoUpdate.ResetDownload();
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.Logger.Append(ex.Message + "\n\nStack Trace:\n" + Environment.StackTrace, LogLevel.Error);
                    }
                    break;
            }
        }

        public void CheckForUpdate()
        {

            DebugLogger.Logger.Append("Checking for Update", LogLevel.Error);
            // A flag younger than one minute means another check or update is in progress, so this
            // call does nothing.
            if (isUpdateAlreadyRunning())
            {
                return;
            }

            // The flag is written before AutoUpdate is queried, so a second call within a minute
            // returns early.
            WriteUpdateFlag();


            // Call the required methods to update the program.
            try
            {
                if (_autoUpdate.UpdateRequired())
                {
                    DebugLogger.Logger.Append("Update Pending", LogLevel.Error);
                    if (UpdatePending != null)
                    {
                        // When an update is required, the flag is left in place for the progress
                        // stages, or for StartUpdate, to refresh or remove.
                        UpdatePending();
                    }
                }
                else
                {
                    DebugLogger.Logger.Append("No Updates Available", LogLevel.Error);
                    RemoveUpdateRunningFlag();
                }
            }
            catch (OpenFileTimeoutException e)
            {
                // A timeout leaves the flag in place. isUpdateAlreadyRunning treats it as stale
                // once a minute has passed.
                DebugLogger.Logger.Append(e);
            }
            catch (Exception e)
            {
                DebugLogger.Logger.Append(e.Message + "\n\nStack Trace:\n" + Environment.StackTrace, "Error Attempting to download updates", LogLevel.Error);
                RemoveUpdateRunningFlag(); 
            }
        }

        [Obsolete("Use CheckForUpdate instead")]
        public void RunAutoUpdate()
        {
            CheckForUpdate();
        }

        public void StartUpdate()
        {
            // Starts the actual update. Its progress then arrives through
            // HandleUpdateProgressMessage, which maintains the flag.
            _autoUpdate.RunAutoUpdate();
        }

        public void RemoveUpdateRunningFlag()
        {
            string updateRunningFlagPath = Path.Combine(_user.AppStartupPath, UPDATE_FOLDER, UPDATE_RUNNING_FLAG);
            if (File.Exists(updateRunningFlagPath))
            {
                File.Delete(updateRunningFlagPath);
            }
        }

        /// <summary>
        /// Only the first line of the flag is read. If that line is blank or cannot be parsed,
        /// userDate stays at DateTime.MinValue and the result is false. For example, a flag written
        /// at 10:00:00 gives true at 10:00:40 and false from 10:01:00, because the comparison is
        /// strict.
        /// </summary>
        public bool isUpdateAlreadyRunning()
        {
            string updateFlagPath = Path.Combine(_user.AppStartupPath, UPDATE_FOLDER, UPDATE_RUNNING_FLAG);

            if (!File.Exists(updateFlagPath))
            {
                return false;
            }

            using (StreamReader sr = new StreamReader(File.OpenRead(updateFlagPath)))
            {
                string s = sr.ReadLine();

                if(String.IsNullOrWhiteSpace(s))
                {
                    return false;
                }

                DateTime userDate;
                // The invariant-culture parse matches the format WriteUpdateFlag uses. Both times
                // come from DateTime.Now, so they compare in local time.
                DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out userDate);

                return ((userDate.AddMinutes(1) > DateTime.Now));
            }
        }

        void WriteUpdateFlag()
        {
            string filePath = Path.Combine(_user.AppStartupPath, UPDATE_FOLDER, UPDATE_RUNNING_FLAG);

            // File.Create overwrites any existing flag. It throws if the Updates folder under
            // AppStartupPath does not exist.
            using (StreamWriter sw = new StreamWriter(File.Create(filePath)))
            {
                sw.WriteLine(System.DateTime.Now.ToString(CultureInfo.InvariantCulture));
                sw.Flush();
            }
        }

        /// <summary>
        /// checks if an update is required and returns the result without affecting GUI
        /// </summary>
        /// <returns></returns>
        public bool isUpdateRequired()
        {
            // Unlike CheckForUpdate, this neither checks nor writes the running flag.
            bool toReturn = _autoUpdate.UpdateRequired();

            if (toReturn)
            {
                if (UpdatePending != null)
                {
                    UpdatePending();
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Calls the autoUpdate StopProcess method
        /// </summary>
        /// <see cref="AutoUpdate.StopProcess"/>
        public void StopProcess()
        {
            _autoUpdate.StopProcess();
        }

        /// <summary>
        /// Calls the autoUpdate ResetDownload method (this is done after a stop process call)
        /// </summary>
        /// <see cref="AutoUpdate.ResetDownload"/>
        /// <see cref="StopProcess"/>
        public void ResetDownload()
        {
            _autoUpdate.ResetDownload();
        }

        /// <summary>
        /// Downloads a file with the web client, making up to three attempts
        /// </summary>
        /// <param name="url"></param>
        /// <param name="destination"></param>
        public void DownloadFile(string url, string destination)
        {
            // A success breaks out of the loop. A failure logs the exception, rebuilds the web
            // client and tries again. After the third failure the method returns without throwing,
            // so callers must inspect the destination file; TemplateManager checks that it exists
            // and is not empty.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    if (File.Exists(destination))
                    {
                        // The old copy is removed before each attempt, so a download that never
                        // succeeds does not leave an earlier file at the destination looking
                        // current.
                        File.Delete(destination);
                    }
                    _webClient.DownloadFile(url, destination);
                }
                catch (Exception e)
                {
                    InitWebClient();
                    DebugLogger.Logger.Append(e);
                    continue;
                }

                break;
            }
        }
    }
}
