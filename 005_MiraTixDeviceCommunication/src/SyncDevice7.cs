/*
 * Pushes a library's tasked items and an optional dictionary file to a mobile device through a
 * shared singleton sync manager, then checks the result. The object overload of SyncItems unpacks
 * its thread argument and calls the private overload, which reads the phone's file list, sorts
 * each Uploading item into already on the phone, no staged file, or to be sent, uploads the files
 * to be sent, reads the list again and confirms or resets each item. Every wait polls the
 * manager's IsDownloadInProgress flag while calling UpdateProgress. The inherited isSyncRunning
 * flag blocks overlapping runs, and _isShuttingDown is checked between stages to abandon a run.
 * GetAllMobilePropertyFiles turns the manager's current phone list into Property records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using MiraTix.Manager;
using JalsaZo;
using MiraTix.CALTETIA.Common;
using MimeZo;
using SolreRio;


namespace MiraTix.DeviceCommunication
{
    public class SyncDevice7 : SyncDevice
    {
        /// <summary>
        /// Shared singleton that handles all device traffic; the list, upload and status calls in
        /// this class go through it, so its PhoneFileList holds whatever the most recent list
        /// request produced.
        /// </summary>
        private ZALDERENManager _ZALDERENSync;

        public SyncDevice7(UserProfile userProfile)
        {
            _UserProfile = userProfile;
            _ZALDERENSync = ZALDERENManager.SingletonInstance;
            // The thread is not started here. Its start argument must be an object array holding a
            // Library at index 0 and a Boolean at index 1, as the object overload of SyncItems
            // expects.
            _SyncThread = new Thread(SyncItems);
            _isShuttingDown = false;
        }

        /// <summary>
        ///     Retrieves the inspection file list from the device
        /// </summary>
        /// <returns></returns>
        private bool RetrieveFilesFromPhone()
        {
            // Returns false without contacting the device if a shutdown has been requested, and
            // clears the running flag so later calls are not blocked.
            if (_isShuttingDown)
            {
                isSyncRunning = false;                
                return false;
            }

            UpdateProgress("Retrieving Inspection list from Device\n", MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.Syncronising);
            ElneVo.DebugLogger.Logger.Append("", "Retrieving Inspection list from Device", ElneVo.LogLevel.Debug);

            // Only starts the request. The loop below busy-waits on IsDownloadInProgress without
            // sleeping and without a shutdown check, and sends an empty progress message on each
            // pass.
            _ZALDERENSync.getPhoneList();

            ElneVo.DebugLogger.Logger.Append("", "Waiting for List", ElneVo.LogLevel.Debug);

            while (_ZALDERENSync.IsDownloadInProgress)
            {
                UpdateProgress("", MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.Syncronising);
            }
            // if no files available exit
            if (_ZALDERENSync.HasDownloadFailed)
            {
                ElneVo.DebugLogger.Logger.Append("", "Retrieving files list from Phone Failed", ElneVo.LogLevel.Debug);
                UpdateProgress("Retrieving files list from Phone Failed\n", MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.DeviceDisconnected);
                isSyncRunning = false;
                return false;
            }
            return true;
        }

        internal override void SyncItems(object args)
        {
            // Casting null to object[] gives null, so the null test below still returns cleanly. A
            // non-null argument that is not an object array, or that has no Boolean at index 1,
            // throws on the cast or the unboxing. A non-Library at index 0 becomes null and is
            // rejected by the guard in the other overload.
            object[] newargs = (object[])args;
            if (args == null)
                return;
            SyncItems(newargs[0] as Library, (Boolean)newargs[1]);
        }
        /// <summary>
        /// Thread Entry function used to synchronise the Library items xml with the mobile device.
        /// </summary>
        /// <param name="library">Library item list that is to be synchronised.</param>
        private void SyncItems(MiraTix.Manager.Library library, Boolean doCopyDictionaries)
        {
            // Returns without touching isSyncRunning, because when it is already true another run
            // owns it. On each exit after it is set to true below, it is cleared again.
            if (library == null || isSyncRunning || _isShuttingDown)
            {
                return;
            }

            isSyncRunning = true;

            // Start time for the duration reported in the completion message.
            DateTime taskStart = DateTime.Now;
            try
            {
                UpdateProgress("Starting Synchronisation...", MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.Syncronising);
                ElneVo.DebugLogger.Logger.Append("", "Starting Synchronisation", ElneVo.LogLevel.Debug);

                List<string> detectedFilesToDownload = new List<string>();

                // if no files available exit
                if (!RetrieveFilesFromPhone())
                {
                    isSyncRunning = false;
                    return;
                }

                // Snapshot of the list fetched just above. The first pass over the items compares
                // against this snapshot.
                var currentMobileFilelist = _ZALDERENSync.PhoneFileList;

                ElneVo.DebugLogger.Logger.Append("", "Check for files to download", ElneVo.LogLevel.Debug);

                foreach (LibraryItem li in library.TaskedItems)
                {
                    if (_isShuttingDown)
                    {
                        isSyncRunning = false;
                        return;
                    }

                    // Only items marked Uploading are examined. An item whose FileFullName matches
                    // a phone entry's LocalPCFilePath, compared case-insensitively, becomes
                    // UpLoaded and its staged copy in MobileInspectionPath is deleted. An item
                    // with no phone match and no staged copy is reset. Otherwise the staged copy's
                    // path is queued for upload.
                    if (li.MobileFileTask == MiraTix.Manager.LibraryItem.enumMobileFileTask.Uploading)
                    {
                        // Have we already got it on the phone?
                        if (
                            currentMobileFilelist.FindIndex(iPreview =>
                                                                string.Compare(iPreview.LocalPCFilePath, li.FileFullName,
                                                                               true) == 0) != -1)
                        {
                            // update the status so it doesnt download the file again.
                            li.MobileFileTask = MiraTix.Manager.LibraryItem.enumMobileFileTask.UpLoaded;
                            // delete the local copy   
                            if (
                                File.Exists(Path.Combine(_UserProfile.CurrentUserSettings.MobileInspectionPath, li.MobileFileName)))
                                File.Delete(Path.Combine(_UserProfile.CurrentUserSettings.MobileInspectionPath, li.MobileFileName));
                        }
                        else if (!File.Exists(Path.Combine(_UserProfile.CurrentUserSettings.MobileInspectionPath, li.MobileFileName)))
                        {
                            // With nothing on the phone and no staged file to send, the item can
                            // no longer be uploaded, so it stops being marked as mobile.
                            li.MobileFileTask = MiraTix.Manager.LibraryItem.enumMobileFileTask.NoTask;
                            li.IsMobile = false;
                        }
                        else
                            detectedFilesToDownload.Add(Path.Combine(_UserProfile.CurrentUserSettings.MobileInspectionPath, li.MobileFileName));
                    }
                }
                // Only releases spare list capacity; the contents are unchanged.
                detectedFilesToDownload.TrimExcess();

                if (doCopyDictionaries)
                {
                    if (_isShuttingDown)
                    {
                        isSyncRunning = false;
                        return;
                    }

                    // Fixed dictionary file name under the mobile inspection folder. It is queued
                    // only if it exists, so a missing dictionary is skipped silently.
                    string dictionaryPath = Path.Combine(_UserProfile.CurrentUserSettings.MobileInspectionPath, "distributed.dic");
                    ElneVo.DebugLogger.Logger.Append(string.Format("Adding Dictionary to phone list:{0}", dictionaryPath), ElneVo.LogLevel.Debug);
                    if (File.Exists(dictionaryPath))
                    {
                        detectedFilesToDownload.Add(dictionaryPath);
                    }
                    detectedFilesToDownload.TrimExcess();
                }

                // The upload call is made only when something was queued. The second list
                // retrieval and the confirmation pass below run either way.
                if (detectedFilesToDownload.Count > 0)
                {
                    ElneVo.DebugLogger.Logger.Append("", "Downloading files to Phone", ElneVo.LogLevel.Debug);
                    UpdateProgress("Downloading files to Phone\n", MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.Syncronising);

                    if (_isShuttingDown)
                    {
                        isSyncRunning = false;
                        return;
                    }

                    //download all the files that need to go to the phone.
                    _ZALDERENSync.uploadToPhone(detectedFilesToDownload.ToArray());

                    ElneVo.DebugLogger.Logger.Append("", "Waiting while files download", ElneVo.LogLevel.Debug);

                    // The same progress flag tracks uploads. Unlike the list wait, this loop
                    // checks for shutdown on each pass.
                    while (_ZALDERENSync.IsDownloadInProgress)
                    {
                        if (_isShuttingDown)
                        {
                            isSyncRunning = false;
                            return;
                        }

                        UpdateProgress("", MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.Syncronising);
                    }

                    // exit if no files received
                    if (_ZALDERENSync.HasDownloadFailed)
                    {
                        ElneVo.DebugLogger.Logger.Append("", "Download of files Failed", ElneVo.LogLevel.Debug);
                        UpdateProgress("Downloading files to Phone Failed\n", MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.DeviceDisconnected);
                        isSyncRunning = false;
                        return;
                    }
                }
                else
                {
                    ElneVo.DebugLogger.Logger.Append("", "No files to download", ElneVo.LogLevel.Debug);
                }



                // Reads the list again so that the confirmation pass sees files added by the
                // upload.
                if (!RetrieveFilesFromPhone())
                {
                    isSyncRunning = false;
                    return;
                }

                currentMobileFilelist = _ZALDERENSync.PhoneFileList;

                ElneVo.DebugLogger.Logger.Append("", "Confirming downloaded files", ElneVo.LogLevel.Debug);
                // confirm all uploads
                foreach (LibraryItem li in library.TaskedItems)
                {
                    if (_isShuttingDown)
                    {
                        isSyncRunning = false;
                        return;
                    }
                    // Second pass: any Uploading item still missing from the refreshed list is
                    // reset to NoTask and not mobile, whether or not its staged file exists. A
                    // failed upload therefore clears the item's task instead of leaving it
                    // pending.
                    if (li.MobileFileTask == MiraTix.Manager.LibraryItem.enumMobileFileTask.Uploading)
                    {
                        // Have we already got it on the phone?
                        if (
                            currentMobileFilelist.FindIndex(iPreview =>
                                                                string.Compare(iPreview.LocalPCFilePath, li.FileFullName,
                                                                               true) == 0) != -1)
                        {
                            // update the status so it doesnt download the file again.
                            li.MobileFileTask = MiraTix.Manager.LibraryItem.enumMobileFileTask.UpLoaded;
                            // delete the local copy   
                            if (
                                File.Exists(Path.Combine(_UserProfile.CurrentUserSettings.MobileInspectionPath, li.MobileFileName)))
                                File.Delete(Path.Combine(_UserProfile.CurrentUserSettings.MobileInspectionPath, li.MobileFileName));
                        }
                        else
                        {
                            li.MobileFileTask = MiraTix.Manager.LibraryItem.enumMobileFileTask.NoTask;
                            li.IsMobile = false;
                        }
                    }
                }

                TimeSpan ts = DateTime.Now.Subtract(taskStart);

                ElneVo.DebugLogger.Logger.Append("", "Sychronisation Completed Successfully", ElneVo.LogLevel.Debug);

                // Uses the Minutes and Seconds components of the TimeSpan, not totals. A run of 1
                // hour 2 minutes 5 seconds is reported as "2 minutes and 5 seconds".
                string syncCompleteMessage = "Sychronisation Completed Successfully in " + ts.Minutes.ToString() + " minutes and " + ts.Seconds.ToString() + " seconds.";
                UpdateProgress(syncCompleteMessage, MessageEventArgs.MessageType.Information, SynchronisationEventArgs.SyncStatus.Syncronised);
            }
            catch (Exception ex)
            {
                // The manager's connection flag decides how the error is shown. While it is still
                // connected, the exception message is shown as an error; otherwise the failure is
                // reported as a device disconnect.
                if (_ZALDERENSync.IsConnectedToSyncService)
                {
                    UpdateProgress(ex.Message, MessageEventArgs.MessageType.Error, SynchronisationEventArgs.SyncStatus.ErrorThrown);
                    ElneVo.DebugLogger.Logger.Append("", ex.Message, ElneVo.LogLevel.Error);
                }
                else
                {
                    ElneVo.DebugLogger.Logger.Append("", "Connection disconnected.\n" + ex.Message, ElneVo.LogLevel.Debug);
                    UpdateProgress("Connection disconnected.", MessageEventArgs.MessageType.Error, SynchronisationEventArgs.SyncStatus.DeviceDisconnected);
                }
            }

            // Reached after success or after a caught exception, so both paths clear the running
            // flag.
            isSyncRunning = false;
        }

        
        public override bool IsConnected
        {
            get 
            {
                // Reports not connected when no manager is held, instead of throwing.
                return (_ZALDERENSync == null) ? false : _ZALDERENSync.IsConnectedToSyncService;
            }
        }

        public override bool IsServerNotificationThreadRunning
        {
            get
            {
                // This device type runs no server notification thread.
                return false;
            }
        }

        /// <summary>
        ///     Connect to the device
        /// </summary>
        /// <returns>Connection Successful</returns>
        public override bool Connect()
        {
            // Makes no connection attempt; it only reports the manager's current connection flag.
            return IsConnected;
        }

        /// <summary>
        ///     Disconnects the device from the mobile
        /// </summary>
        public override void Disconnect()
        {
            // Only clears the flag on the shared singleton, so every other user of the manager
            // sees it as disconnected too.
            _ZALDERENSync.IsConnectedToSyncService = false;
        }

        /// <summary>
        ///     dispose function
        /// </summary>
        /// <param name="isDisposing"></param>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Scans all Mobile Inspection Files To Get All the Information about the Mobile Inspections
        /// </summary>
        /// <returns>a List of all mobile Inspections</returns>
        public override List<Property> GetAllMobilePropertyFiles()
        {
            return GetAllMobilePropertyFiles(string.Empty);
        }
        /// <summary>
        /// Scans all Mobile Inspection Files To Get All the Information about the Mobile Inspections
        /// </summary>
        /// <param name="userName">userName to filter on</param>
        /// <returns>a List of all mobile Inspections</returns>
        public override List<Property> GetAllMobilePropertyFiles(string userName)
        {
            List<MiraTix.CALTETIA.Common.Property> lPropertyList = new List<Property>();

            // check the files in the current phone file list
            var currentMobileFilelist = _ZALDERENSync.PhoneFileList;

            // Uses the list from the most recent retrieval without requesting a new one. When
            // there is none, an empty list is returned rather than null.
            if (currentMobileFilelist == null)
                return lPropertyList;           // If no current mobile file list then return

            // Skips entries with a null or empty Address, then keeps those whose Name ends with
            // userName, ignoring case under the current culture. For example, with userName "abc",
            // an entry named "report_ABC" is kept. Each kept entry maps to a Property carrying its
            // address, date, finalised flag, name as XMLPath, report type and local PC path.
            lPropertyList.AddRange(currentMobileFilelist.Where(ip => !string.IsNullOrEmpty(ip.Address)).Where(ip => ip.Name.EndsWith(userName, StringComparison.CurrentCultureIgnoreCase)).Select(ip => new Property { Address = new StringValue { Value = ip.Address }, InspectionDate = new StringValue { Value = ip.Date }, Finalised = ip.IsFinalised, XMLPath = ip.Name, InspectionType = ip.ReportType, LocalFormPath = ip.LocalPCFilePath }));
            
            return lPropertyList;
        }

    }
}
