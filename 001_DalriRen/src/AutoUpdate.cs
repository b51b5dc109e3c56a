using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using TorvoVan;

namespace DalriRen
{
    public class AutoUpdate
    {
        #region Constants/Events/Types
        public enum MessageType { Progress, Error }
        public enum UpdateProcessStage { DownloadingMasterList, ComparingLists, DownloadingUpdates, ApplyingUpdates, WaitingForRestart, Stopping, Finished }

        //Delegates
        public delegate void HandleUpdateProgressMessage(MessageType pMessageType, UpdateProcessStage pProcessStage, string pMessage, int pPercentageComplete);
        public delegate void GetFileDelegate(string pFilename, string pSaveLocation);

        #endregion

        #region Private Member Variables
        string[] IGNORED_ASSEMBLIES = new string[] { "System", "mscorlib", "Microsoft" };
        const string LOCAL_FILE_LIST_NAME = "LocalFileDetails.xml";
        const string SERVER_FILE_LIST_NAME = "ServerFileDetails.xml";
        const string RESULTANT_FILE_LIST_NAME = "ResultantFileDetails.xml";
        const string DOWNLOADED_FILE_LIST_NAME = "DownloadedFileDetails.xml";
        const string OUTSTANDING_FILE_LIST_NAME = "OutstandingFileDetails.xml";


        string m_UpdateFolderPath = null;
        string m_ApplicationRunPath = null;
        bool m_Stop = false;
        bool m_WaitingForClose = false;
        bool m_MakeOutstandingFileList;
        public bool UpdatePending { get; private set; }    //Used to determine if updates are due to be applied.
        string m_OutstandingFilePath;
        string m_OutstandingFileSeperator;
        private List<HandleUpdateProgressMessage> m_ProgressDelegates;

        GetFileDelegate m_GetFileCall = null;

        bool m_UpdateFilesOutstanding;
        #endregion

        #region Constructors/Deconstructor
        public AutoUpdate(string pApplicationPath, string pUpdateFolder)
        {
            InitAutoUpdate(pApplicationPath, pUpdateFolder, true);
        }

        public AutoUpdate(string pApplicationPath, string pUpdateFolder, bool ForcePromptUpdateAvailable)
        {
            InitAutoUpdate(pApplicationPath, pUpdateFolder, ForcePromptUpdateAvailable);
        }


        private void InitAutoUpdate(string pApplicationPath, string pUpdateFolder, bool ForcePromptUpdateAvailable = true)
        {
            Running = false;
            m_MakeOutstandingFileList = false;
            m_ProgressDelegates = new List<HandleUpdateProgressMessage>();

            m_ApplicationRunPath = pApplicationPath;
            m_UpdateFolderPath = Path.Combine(pApplicationPath, pUpdateFolder);
            CreateUpdatesDirectory();

            m_GetFileCall = null;

            m_UpdateFilesOutstanding = ForcePromptUpdateAvailable;
        }

        ~AutoUpdate()
        {
        }

        #endregion

        #region public properties/methods

        public GetFileDelegate GetFileCallback
        {
            get { return m_GetFileCall; }
            set { m_GetFileCall = value; }
        }

        //Delete all temp files that may cause false updates
        public void ResetDownload()
        {
            ResetDownload(m_UpdateFolderPath);
        }

        private void ResetDownload(string pUpdateFolder)
        {
            if (File.Exists(pUpdateFolder + "\\" + SERVER_FILE_LIST_NAME))
            {
                File.Delete(pUpdateFolder + "\\" + SERVER_FILE_LIST_NAME);
            }
            if (File.Exists(pUpdateFolder + "\\" + RESULTANT_FILE_LIST_NAME))
            {
                File.Delete(pUpdateFolder + "\\" + RESULTANT_FILE_LIST_NAME);
            }
            if (File.Exists(pUpdateFolder + "\\" + DOWNLOADED_FILE_LIST_NAME))
            {
                File.Delete(pUpdateFolder + "\\" + DOWNLOADED_FILE_LIST_NAME);
            }
        }

        private void CreateUpdatesDirectory()
        {
            if (!Directory.Exists(m_UpdateFolderPath))
            {
                Directory.CreateDirectory(m_UpdateFolderPath);
            }
        }

        public List<EXEFileVersionDetails> GenerateEXEInfo(string pPath)
        {
            List<EXEFileVersionDetails> lstEXEFileVersionDetails;

            string sBaseDir = pPath.Substring(0, pPath.LastIndexOf("\\") + 1);

            lstEXEFileVersionDetails = new List<EXEFileVersionDetails>();

            CreateEXEDetailsObject(Assembly.LoadFile(pPath), lstEXEFileVersionDetails, sBaseDir);

            return lstEXEFileVersionDetails;
        }

        private EXEFileVersionDetails CreateEXEDetailsObject(Assembly pCurrentAssembly, List<EXEFileVersionDetails> pAddedObjects, string pBaseDir)
        {
            bool bSkip;
            EXEFileVersionDetails efvdEXEDetails;

            efvdEXEDetails = new EXEFileVersionDetails();

            efvdEXEDetails.VersionNumber = new VersionNumber(pCurrentAssembly.GetName().Version);
            efvdEXEDetails.FileName = pCurrentAssembly.Location;
            efvdEXEDetails.Dependencies = new List<EXEFileVersionDetails>();

            foreach (AssemblyName anName in pCurrentAssembly.GetReferencedAssemblies())
            {
                bSkip = false;

                foreach (var ignore in IGNORED_ASSEMBLIES) {
                    if (anName.Name.ToUpper().StartsWith(ignore.ToUpper()))
                    {
                        bSkip = true;
                    }
                }

                if (!bSkip)
                {
                    Assembly asmDependency = null;

                    try
                    {
                        asmDependency = Assembly.LoadFile(pBaseDir + anName.Name + ".dll");
                    }
                    catch (Exception eLoadFailed)
                    {
                    }

                    if (asmDependency == null)
                    {
                        asmDependency = Assembly.Load(anName);
                    }

                    EXEFileVersionDetails efvdDependency = CreateEXEDetailsObject(asmDependency, pAddedObjects, pBaseDir);

                    if (pAddedObjects.FindIndex(delegate(EXEFileVersionDetails efvdItem)
                                                        {
                                                            return efvdItem.Name == efvdDependency.Name;
                                                        }) == -1)
                    {
                        efvdEXEDetails.Dependencies.Add(efvdDependency);
                        pAddedObjects.Add(efvdDependency);
                    }                
                }            
            }

            if (pAddedObjects.FindIndex(delegate(EXEFileVersionDetails efvdItem) { return efvdItem.Name == efvdEXEDetails.Name; }) == -1)
            {
                pAddedObjects.Add(efvdEXEDetails);
            }

            return efvdEXEDetails;
        }

        public bool Running { get; private set; }

        public void AddProgressDelegate(HandleUpdateProgressMessage pProgressDelegate)
        {
            m_ProgressDelegates.Add(pProgressDelegate);
        }

        public void StopProcess()
        {
            m_Stop = true;
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.Stopping, "Stopping", 0);
        }

        public void MakeOutstandingFileList(string pFilePath, string pFileSeperator)
        {
            m_MakeOutstandingFileList = true;
            m_OutstandingFilePath = pFilePath;
            m_OutstandingFileSeperator = pFileSeperator;
        }

        //Checks if any patches are waiting to be applied
        public bool UpdateRequired()
        {
            if (UpdatePending)
            {
                return true;
            }

            CreateUpdatesDirectory();

            //Update the local file list if outstanding files are installed. can be applied only from http updates
            var localFileList = LoadFileVersionList(Path.Combine(m_UpdateFolderPath, LOCAL_FILE_LIST_NAME));
            RemoveDuplicates(localFileList);
            SaveFileVersionList(localFileList, Path.Combine(m_UpdateFolderPath, LOCAL_FILE_LIST_NAME));

            if (localFileList.OutstandingFiles.Count == 0)
            {

                FileVersionList serverFileList = GetServerFileVersionList(true, true, SERVER_FILE_LIST_NAME, Path.Combine(m_UpdateFolderPath, SERVER_FILE_LIST_NAME + ".svrtmp"));
                FileVersionList resultantFileList = GetResultantFileVersionList(localFileList, serverFileList, true, Path.Combine(m_UpdateFolderPath, RESULTANT_FILE_LIST_NAME + ".svrtmp"), localFileList.OutstandingFiles);

                //Something needs updating
                if (resultantFileList.DataFileVersionList.Count > 0 || resultantFileList.EXEFileVersionList.Count > 0 || resultantFileList.GeneralFileVersionList.Count > 0 || resultantFileList.LinkedUpdateFileList.Count > 0)
                {
                    UpdatePending = true;
                }
            }
            else 
            {
                UpdatePending = true;
            }

            if (UpdatePending)
            {
                return true;
            }

            UpdatePending = HasUpdateFilesPending();
            return UpdatePending;
        }

        private bool HasUpdateFilesPending()
        {
            var files = Directory.GetFiles(m_UpdateFolderPath);
            if (files.Length == 0)
            {
                return false;
            }

            return files.FirstOrDefault(x =>
            {
                var extention = Path.GetExtension(x).ToLower();
                return extention != ".lck" && extention != ".lcknfo" && extention != ".run" && !x.EndsWith(LOCAL_FILE_LIST_NAME, StringComparison.CurrentCultureIgnoreCase);
            }) != null;
        }

        public void RunAutoUpdate()
        {
            if (Running)
            {
                return;
            }

            Running = true;
            m_Stop = false;
            var ts = new Thread(UpdateInstall);
            ts.Start();
        }

        #endregion

        #region private methods
        private void UpdateInstall()
        {
            //Locate any outstanding changed files ready for updates.
            //This is a list of changes files that were not saved, most likely due to the files not being availble
            //Load them into the FileVersionList.OutstandingFiles
            //The next stage will attempt to add them again
            var localFileList = LoadFileVersionList(Path.Combine(m_UpdateFolderPath, LOCAL_FILE_LIST_NAME));

            if (localFileList.OutstandingFiles.Count == 0)
            {
                SetOutStandingFromPendingUpdateFiles(localFileList, true);
            }
            else
            {
                RemoveMissingOutstandingFiles(localFileList.OutstandingFiles);
            }
            
            //Update the primary applications files
            if (RecursiveUpdate(m_UpdateFolderPath, SERVER_FILE_LIST_NAME, localFileList, m_ApplicationRunPath, string.Empty, true, localFileList.OutstandingFiles) && !m_Stop)
            {
                if (m_MakeOutstandingFileList)
                {
                    if (localFileList.OutstandingFiles.Count > 0)  //If there are outstanding updates, create the list and make sure 
                    {
                        //Write a file containing a list of updates and mark them as being outstanding
                        CreateOutstandingFileListAndUpdateVersions(localFileList, m_OutstandingFilePath, m_OutstandingFileSeperator);
                    }
                }
                else if (localFileList.OutstandingFiles.Count > 0 || m_UpdateFilesOutstanding)
                {
                    m_WaitingForClose = true;
                }
            }

            SaveFileVersionList(localFileList, Path.Combine(m_UpdateFolderPath, LOCAL_FILE_LIST_NAME));

            Running = false;

            if (!m_Stop && m_WaitingForClose)
            {
                UpdateDelegates(MessageType.Progress, UpdateProcessStage.WaitingForRestart, "Waiting For Restart", 100);
            }
            else
            {
                var message = "Finished";
                if (m_Stop)
                {
                    message = "Stopped";
                }
                else
                {
                    ResetDownload(m_UpdateFolderPath);
                }

                UpdateDelegates(MessageType.Progress, UpdateProcessStage.Finished, message, 100);
            }
        }

        //Check whether any files marked for update can be removed from the outstanding list
        private void RemoveMissingOutstandingFiles(List<OutstandingFileDetails> outstandingFiles)
        {
            outstandingFiles?.RemoveAll(r => !File.Exists(Path.Combine(m_UpdateFolderPath, r.FileDetails.Name)));
        }

       
        //Returns true if operation was successful
        //The operation may fail if stopped by the user or a network error occurs.
        private bool RecursiveUpdate(string pUpdateFolderPath, string pServerFileListName, FileVersionList pLocalFileList, string pApplicationRunFolderPath, string pServerFilesFolder, bool pIsPrimary, List<OutstandingFileDetails> pOutstandingFiles)
        {
            CreateUpdatesDirectory();

            //Can be stopped by the user
            if (m_Stop)
            {
                return false;
            }
            //Retrieve list of available updates
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingMasterList, "Downloading Master List From Server", 0);

            var serverFileList = GetServerFileVersionList(false, false, pServerFileListName, Path.Combine(pUpdateFolderPath, SERVER_FILE_LIST_NAME));

            if (m_Stop)
            {
                return false;
            }
            
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ComparingLists, "Comparing Lists", 0);

            // Compare that list to the files already downloaded for updating
            FileVersionList resultantDownloadList = GetResultantFileVersionList(pLocalFileList, serverFileList, false, Path.Combine(pUpdateFolderPath, RESULTANT_FILE_LIST_NAME), pOutstandingFiles);

            if (m_Stop)
            {
                return false;
            }

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingUpdates, "Downloading Updates", 0);

            //Download updates
            FileVersionList downloadedFileList = DownloadNewFiles(resultantDownloadList, pUpdateFolderPath + "\\" + DOWNLOADED_FILE_LIST_NAME, pUpdateFolderPath + "\\" + RESULTANT_FILE_LIST_NAME, pUpdateFolderPath, pServerFilesFolder);
            
            if (m_Stop)
            {
                return false;
            }

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ApplyingUpdates, "Applying Updates", 0);

            //Install the updates for this point in the chain
            //Old server versions will be overridden by new server versions
            UpdateFiles(pLocalFileList, downloadedFileList, pUpdateFolderPath, pApplicationRunFolderPath, Path.Combine(pUpdateFolderPath, DOWNLOADED_FILE_LIST_NAME), pServerFileListName, pIsPrimary, pOutstandingFiles, pServerFilesFolder);

            return !m_Stop;
        }

        private static FileVersionList LoadFileVersionList(string pFilepath)
        {
            FileVersionList fvlLocalFiles = null;

            if (File.Exists(pFilepath))
            {
                using (FileStream fsReader = File.OpenRead(pFilepath))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(FileVersionList));
                        fvlLocalFiles = (FileVersionList)serializer.Deserialize(fsReader);
                    }
                    catch
                    {
                        // Closed first: the open read stream would keep the delete from running.
                        fsReader.Close();
                        File.Delete(pFilepath);
                        fvlLocalFiles = null;
                        //The file may be corrupt or in use
                    }
                }
            }

            return fvlLocalFiles ?? new FileVersionList
            {
                GeneralFileVersionList = new List<FileVersionDetails>(),
                EXEFileVersionList = new List<EXEFileVersionDetails>(),
                DataFileVersionList = new List<DataFileVersionDetails>(),
                LinkedUpdateFileList = new List<LinkedUpdateFileVersionDetails>()
            };
        }

        private static void SaveFileVersionList(FileVersionList fileVersionList, string filepath)
        {
            using (System.IO.StreamWriter swWriter = new System.IO.StreamWriter(File.Create(filepath)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FileVersionList));
                serializer.Serialize(swWriter, fileVersionList);
                swWriter.Close();
            }
        }

  
        //Updates the delegates with the current progress of the updates
        private void UpdateDelegates(MessageType pMessageType, UpdateProcessStage pUpdateProcessStage, string pMessage, int pProgress)
        {
            foreach (var du in m_ProgressDelegates)
            {
                du(pMessageType, pUpdateProcessStage, pMessage, pProgress);
            }
        }

        //This function retrieves the list of files available on the server
        //The pForceDownload parameter forces an update to the file list
        //The pCleanUp Parameter deletes the file list upon completion of the function
        //pServerFilename:      The file name of the list of files on the server
        //pLocalSaveFilePath:   The place to save the file list to be locked for updating
        private FileVersionList GetServerFileVersionList(bool pForceDownload, bool pCleanUp, string pServerFilename, string pLocalSaveFilePath)
        {
            FileVersionList fvlServer = new FileVersionList();
            fvlServer.DataFileVersionList = new List<DataFileVersionDetails>();
            fvlServer.EXEFileVersionList = new List<EXEFileVersionDetails>();
            fvlServer.GeneralFileVersionList = new List<FileVersionDetails>();
            fvlServer.LinkedUpdateFileList = new List<LinkedUpdateFileVersionDetails>();
            bool bFileExists = false;

            //Download file version details file
            if (pForceDownload || !File.Exists(pLocalSaveFilePath))
            {    //check to see if the file is already downloaded.
                UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingMasterList, "Downloading Master List", 10);
                GetFile(pServerFilename, pLocalSaveFilePath);
                if (File.Exists(pLocalSaveFilePath))
                {
                    bFileExists = true;
                }
            }
            else             //it exists already. so building from the update directory
            {
                bFileExists = true;
            }
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingMasterList, "Downloading Master List", 90);

            if (bFileExists)
            {
                //The downloaded file list will be overwritten by the updated one if one occurs in the main application
                var fvlNewServerFileList = LoadFileVersionList(pLocalSaveFilePath);
                if (!fvlNewServerFileList.BeingUpdated)
                {    //if the list contains this flag, the server updater is still updating the files, so wait until this flag is removed
                    fvlNewServerFileList.GeneralFileVersionList?.RemoveAll(x => !IsWithinApplicationFolders(x));
                    fvlNewServerFileList.DataFileVersionList?.RemoveAll(x => !IsWithinApplicationFolders(x));
                    fvlNewServerFileList.EXEFileVersionList?.RemoveAll(x => !IsWithinApplicationFolders(x));
                    fvlNewServerFileList.LinkedUpdateFileList?.RemoveAll(x => !IsWithinApplicationFolders(x));
                    fvlServer = fvlNewServerFileList;
                }

                if (pCleanUp)
                {
                    File.Delete(pLocalSaveFilePath);
                }
            }

            return fvlServer;
        }

        //Checks that a listed file resolves to a location inside the application and update folders
        private bool IsWithinApplicationFolders(IFileVersionDetails fileDetails)
        {
            if (fileDetails == null || string.IsNullOrEmpty(fileDetails.Name))
            {
                return false;
            }

            var destinationFolder = fileDetails.DestinationFolder ?? string.Empty;
            return StaysInsideFolder(m_ApplicationRunPath, destinationFolder)
                && StaysInsideFolder(m_ApplicationRunPath, destinationFolder + Path.DirectorySeparatorChar + fileDetails.Name)
                && StaysInsideFolder(m_UpdateFolderPath, fileDetails.Name);
        }

        private static bool StaysInsideFolder(string baseFolder, string relativePath)
        {
            try
            {
                var baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var full = Path.GetFullPath(baseFull + relativePath);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(full + Path.DirectorySeparatorChar, baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void addOutstandingToResultantList(FileVersionList resultantList, FileVersionType listType, IEnumerable<IFileVersionDetails> localList, IEnumerable<IFileVersionDetails> serverList)
        {
            foreach (var outstandingFile in getGetOutstandingFiles(localList, serverList))
            {
                switch (listType)
                {
                    case FileVersionType.File:
                        AddFileVersionDetailsToResultantList(resultantList, outstandingFile);
                        break;
                    case FileVersionType.Data:
                        AddDataFileVersionDetailsToResultantList(resultantList, outstandingFile);
                        break;
                    case FileVersionType.Exe:
                        AddEXEFileVersionDetailsToResultantList(resultantList, outstandingFile);
                        break;
                    case FileVersionType.Link:
                        AddLinkedUpdateFileVersionDetailsToResultantList(resultantList, outstandingFile);
                        break;
                }
            }

        }
        private IEnumerable<IFileVersionDetails> getGetOutstandingFiles(IEnumerable<IFileVersionDetails> localList, IEnumerable<IFileVersionDetails> serverList)
        {
            List<IFileVersionDetails> outstandingFiles = new List<IFileVersionDetails>();
            if (serverList == null)
            {
                return outstandingFiles;
            }
            else if (localList == null || !localList.Any())
            {
                return serverList;
            }

            foreach (var file in serverList)
            {
                var localFile = localList.FirstOrDefault(x => x.Matches(file));
                //No local file, or if local file version is less than server version, then it's outstanding
                if (localFile == null || !LocalFileExists(localFile))
                {
                    outstandingFiles.Add(file);
                }
                else
                {
                    if (localFile.VersionNumber.CompareTo(file.VersionNumber) < 0)
                    {
                        outstandingFiles.Add(file);
                    }
                }
            }

            return outstandingFiles;
        }

        //This function uses the list of files available on the server and the files already downloaded to determine
        //what exaclty needs to be downloaded.
        //The following files are downloaded:
        //  Server version > Local version
        //This same server version is also download if there is a differnce in format between Client/Server
        //Files alredy downloaded are saved to the update folder
        //If the pTemp flag is passed, no save of the list is file is done.
        private FileVersionList GetResultantFileVersionList(FileVersionList localFileVersionList, FileVersionList serverFileVersionList, bool pTemp, string pLocalSavePath, List<OutstandingFileDetails> pOutstandingFiles)
        {
            FileVersionList resultantList = new FileVersionList();
            resultantList.GeneralFileVersionList = new List<FileVersionDetails>();
            resultantList.DataFileVersionList = new List<DataFileVersionDetails>();
            resultantList.EXEFileVersionList = new List<EXEFileVersionDetails>();
            resultantList.LinkedUpdateFileList = new List<LinkedUpdateFileVersionDetails>();

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ComparingLists, "Comparing Lists", 5);

            //Load Previous Versions of the resultant file if one exists
            if (!pTemp && File.Exists(pLocalSavePath))
            {
                resultantList = LoadFileVersionList(pLocalSavePath);
                return resultantList;
            }

            //Each GeneralFileVersionDetails instance contains the server file ?version? which the local file must be equal to or above. The local file
            //versions are then added to the list.
            //For each file in the server list
            addOutstandingToResultantList(resultantList, FileVersionType.File, localFileVersionList.GeneralFileVersionList, serverFileVersionList.GeneralFileVersionList);
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ComparingLists, "Comparing Lists", 25);

            //Using the GeneralFileVersionDetails data into DataFileVersionDetails 
            addOutstandingToResultantList(resultantList, FileVersionType.Data, localFileVersionList.DataFileVersionList, serverFileVersionList.DataFileVersionList);
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ComparingLists, "Comparing Lists", 50);
    
            addOutstandingToResultantList(resultantList, FileVersionType.Exe, localFileVersionList.EXEFileVersionList, serverFileVersionList.EXEFileVersionList);
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ComparingLists, "Comparing Lists", 75);

            addOutstandingToResultantList(resultantList, FileVersionType.Link, localFileVersionList.LinkedUpdateFileList, serverFileVersionList.LinkedUpdateFileList);
            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ComparingLists, "Comparing Lists", 100);

            if (!pTemp)
            {    //save this latest version list to the update folder
                SaveFileVersionList(resultantList, pLocalSavePath);
            }

            return resultantList;
        }

        private void AddFileVersionDetailsToResultantList(FileVersionList pResultantList, IFileVersionDetails file)
        {
            var fileDetails = pResultantList.GeneralFileVersionList.FirstOrDefault(x => x.Matches(file));
            if (fileDetails == null)
            {    //if the server file already exists in this resultant list then don't add it
                pResultantList.GeneralFileVersionList.Add((FileVersionDetails) file.Clone() );
            }
        }

        private void AddDataFileVersionDetailsToResultantList(FileVersionList pResultantList, IFileVersionDetails file)
        {
            var dataDetails = pResultantList.DataFileVersionList.FirstOrDefault(x => x.Matches(file));
            if (dataDetails == null)
            {    //if the server file already exists in this resultant list then don't add it
                pResultantList.DataFileVersionList.Add((DataFileVersionDetails) file.Clone());
            }
        }

        private void AddEXEFileVersionDetailsToResultantList(FileVersionList pResultantList, IFileVersionDetails file)
        {
            var eXEDetails = pResultantList.EXEFileVersionList.FirstOrDefault(x => x.Matches(file));
            if (eXEDetails == null)
            {    //if the server file already exists in this resultant list then don't add it
                pResultantList.EXEFileVersionList.Add((EXEFileVersionDetails) file.Clone());
            }
        }

        private void AddLinkedUpdateFileVersionDetailsToResultantList(FileVersionList pResultantList, IFileVersionDetails file)
        {
            var linkedDetails = pResultantList.LinkedUpdateFileList.FirstOrDefault(x => x.Matches(file));
            if (linkedDetails == null)
            {    //if the server file already exists in this resultant list then don't add it
                pResultantList.LinkedUpdateFileList.Add((LinkedUpdateFileVersionDetails) file.Clone());
            }
        }

        private bool ExistsInOutstandingFileList(FileVersionDetails pFileDetails, List<OutstandingFileDetails> pOutstandingFiles)
        {
            bool bExists = false;

            var pFileType = pFileDetails.GetType();
            
            foreach (OutstandingFileDetails ofd in pOutstandingFiles)
            {
                if (ofd.FileDetails.GetType() == pFileType)
                {
                    if (pFileDetails.Name == ofd.FileDetails.Name && pFileDetails.DestinationFolder == ofd.FileDetails.DestinationFolder && pFileDetails.VersionNumber.CompareTo(ofd.FileDetails.VersionNumber) == 0)
                    {
                        bExists = true;
                        break;
                    }
                }
            }

            return bExists;
        }

        //This function pulls all required files off the server for updating
        private FileVersionList DownloadNewFiles(FileVersionList pResultantFileList, string pDownloadedListLocalSavePath, string pResultantListLocalSavePath, string pUpdateFolderPath, string pServerFilesFolder)
        {
            FileVersionList downloadedFileList = new FileVersionList();
            downloadedFileList.GeneralFileVersionList = new List<FileVersionDetails>();
            downloadedFileList.DataFileVersionList = new List<DataFileVersionDetails>();
            downloadedFileList.EXEFileVersionList = new List<EXEFileVersionDetails>();
            downloadedFileList.LinkedUpdateFileList = new List<LinkedUpdateFileVersionDetails>();

            //check if download file exists to pick up where a previous run left off.
            if (File.Exists(pDownloadedListLocalSavePath))
            {
                downloadedFileList = LoadFileVersionList(pDownloadedListLocalSavePath);
            }

            //Download number of generic updates
            //Download number of apps updates
            //Download size of files to be downloaded::> Size of all downloaded files. 
            //Create a list of files downloaded from the un-updated pResultantFileList list, which is used to remove the items downloaded.

            int resultantListCount = pResultantFileList.GeneralFileVersionList.Count +
                pResultantFileList.DataFileVersionList.Count +
                pResultantFileList.EXEFileVersionList.Count +
                pResultantFileList.LinkedUpdateFileList.Count;

            int iProgress = 0;
            int iProgressMultiplyer = 100;

            if (resultantListCount > 0)
            {
                iProgressMultiplyer = (int)(100 / (float)resultantListCount);
            }
            else 
            {
                iProgress = 1;
            }


            UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingUpdates, "Downloading Updates", iProgress * iProgressMultiplyer);


            // Download generic files
            // General
            //Retrieve a list of the files downloaded, if any are present,
            //From the list of files to be downloaded delete them and the related entries (no download required)
            List<FileVersionDetails> lstFileItemsToRemove = new List<FileVersionDetails>();
            foreach (FileVersionDetails fvdResultant in pResultantFileList.GeneralFileVersionList)
            {    //Continuously updates the list of downloading files to show progress to the user
                if (m_Stop)
                {
                    break;
                }

                //Download File
                GetFile(pServerFilesFolder + fvdResultant.Name, pUpdateFolderPath + "\\" + fvdResultant.Name);

                fvdResultant.FileName = pUpdateFolderPath + "\\" + fvdResultant.Name;
                downloadedFileList.GeneralFileVersionList.Add((FileVersionDetails) fvdResultant.Clone() );
                lstFileItemsToRemove.Add(fvdResultant);
                iProgress++;
                UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingUpdates, "Downloading Updates", iProgress * iProgressMultiplyer);
            }
            // Remove files from list regardless whether they were successfully downloaded.
            foreach (FileVersionDetails fvd in lstFileItemsToRemove)
            {
                pResultantFileList.GeneralFileVersionList.Remove(fvd);
            }


            // Data
            List<DataFileVersionDetails> lstDataItemsToRemove = new List<DataFileVersionDetails>();
            foreach (DataFileVersionDetails dfvdResultant in pResultantFileList.DataFileVersionList)
            {
                if (m_Stop)
                {
                    break;
                }

                //Download File
                GetFile(pServerFilesFolder + dfvdResultant.Name, pUpdateFolderPath + "\\" + dfvdResultant.Name);

                dfvdResultant.FileName = pUpdateFolderPath + "\\" + dfvdResultant.Name;
                downloadedFileList.DataFileVersionList.Add((DataFileVersionDetails) dfvdResultant.Clone());
                lstDataItemsToRemove.Add(dfvdResultant);
                iProgress++;
                UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingUpdates, "Downloading Updates", iProgress * iProgressMultiplyer);
            }
            // Remove files from list regardless whether they were successfully downloaded.
            foreach (DataFileVersionDetails dfvd in lstDataItemsToRemove)
            {
                pResultantFileList.DataFileVersionList.Remove(dfvd);
            }

            // Executables
            List<EXEFileVersionDetails> lstEXEItemsToRemove = new List<EXEFileVersionDetails>();
            foreach (EXEFileVersionDetails efvdResultant in pResultantFileList.EXEFileVersionList)
            {
                if (m_Stop)
                {
                    break;
                }

                //Download Name
                GetFile(pServerFilesFolder + efvdResultant.Name, pUpdateFolderPath + "\\" + efvdResultant.Name);

                efvdResultant.FileName = pUpdateFolderPath + "\\" + efvdResultant.Name;
                downloadedFileList.EXEFileVersionList.Add((EXEFileVersionDetails) efvdResultant.Clone() );
                lstEXEItemsToRemove.Add(efvdResultant);
                iProgress++;
                UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingUpdates, "Downloading Updates", iProgress * iProgressMultiplyer);
            }
            // Remove files from list regardless whether they were successfully downloaded.
            foreach (EXEFileVersionDetails efvd in lstEXEItemsToRemove)
            {
                pResultantFileList.EXEFileVersionList.Remove(efvd);
            }

            // LinkedUpdates
            List<LinkedUpdateFileVersionDetails> lstLinkedItemsToRemove = new List<LinkedUpdateFileVersionDetails>();
            foreach (LinkedUpdateFileVersionDetails lufvdResultant in pResultantFileList.LinkedUpdateFileList)
            {
                if (m_Stop)
                {
                    break;
                }

                //Linked update files are not downloaded now as they are recursive in the update cycle as they are in separate application folders.
                //They will have their own "ServerFileDetails.xml" files
                lufvdResultant.FileName = pUpdateFolderPath + "\\" + lufvdResultant.Name;
                downloadedFileList.LinkedUpdateFileList.Add((LinkedUpdateFileVersionDetails) lufvdResultant.Clone() );
                lstLinkedItemsToRemove.Add(lufvdResultant);
                iProgress++;
                UpdateDelegates(MessageType.Progress, UpdateProcessStage.DownloadingUpdates, "Downloading Updates", iProgress * iProgressMultiplyer);
            }
            // Remove files from list regardless whether they were successfully downloaded.
            foreach (LinkedUpdateFileVersionDetails lufvd in lstLinkedItemsToRemove)
            {
                pResultantFileList.LinkedUpdateFileList.Remove(lufvd);
            }

            // Save Local List
            SaveFileVersionList(downloadedFileList, pDownloadedListLocalSavePath);

            // Save Resultant List (holds record of files to be downloaded)
            SaveFileVersionList(pResultantFileList, pResultantListLocalSavePath);

            return downloadedFileList;
        }

        //This function handles updating the files on the local machine after all the updates have been downloaded
        //After an update has been installed, the local file list is saved
        private void UpdateFiles(FileVersionList pLocalFileVersionList, FileVersionList pDownloadedFileVersionList, string pUpdateFolderPath, string pApplicationRunFolderPath, string pDownloadedFileVersionListLocalSavePath, string pServerFileListName, bool pIsPrimary, List<OutstandingFileDetails> pOutstandingFiles, string pServerFilesFolder)
        {
            var fvlServer = GetServerFileVersionList(true, true, pServerFileListName, Path.Combine(pUpdateFolderPath, "ServerFileDetails.xml.tmp"));
    
            if (!m_Stop)
            {
                GetResultantFileVersionList(pLocalFileVersionList, fvlServer, true, string.Empty, pOutstandingFiles); 
            }

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ApplyingUpdates, "Applying Updates", 5);

            UpdateGenericFiles(pDownloadedFileVersionList, pLocalFileVersionList, pApplicationRunFolderPath, pIsPrimary);

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ApplyingUpdates, "Applying Updates", 25);

            UpdateDataFiles(pDownloadedFileVersionList, pLocalFileVersionList, pApplicationRunFolderPath, pIsPrimary, pOutstandingFiles);

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ApplyingUpdates, "Applying Updates", 60);

            UpdateExeFiles(pDownloadedFileVersionList, pLocalFileVersionList, pApplicationRunFolderPath, pIsPrimary, pOutstandingFiles);

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ApplyingUpdates, "Applying Updates", 85);

            UpdateLinkedFiles(pDownloadedFileVersionList, pLocalFileVersionList, pApplicationRunFolderPath, pUpdateFolderPath, pServerFilesFolder, pOutstandingFiles);

            UpdateDelegates(MessageType.Progress, UpdateProcessStage.ApplyingUpdates, "Applying Updates", 95);


            SaveFileVersionList(pDownloadedFileVersionList, pDownloadedFileVersionListLocalSavePath);
            //Save file to update folder which holds the last updated files as well as the resultant list which contains the files remaining to be downloaded still
        }


        //This function handles the process of installing the updates in pDownloadList in generic files
        private void UpdateGenericFiles(FileVersionList pDownloadedFiles, FileVersionList pLocalFileList, string pBaseDirectory, bool pIsPrimary) {
            var deleteFileList = new List<FileVersionDetails>();

            foreach (var fvdFile in pDownloadedFiles.GeneralFileVersionList)
            {
                if (m_Stop)
                {
                    break;
                }

                if (!File.Exists(fvdFile.FileName))
                {
                    continue;
                }

                try
                {
                    var localfileIndex = pLocalFileList.GeneralFileVersionList.FindIndex(r => string.Compare(r.Name, fvdFile.Name, true) == 0);

                    string copyToFile = string.Empty;
                    if (pIsPrimary)
                    {
                        copyToFile = GetLocalFilename(fvdFile, pBaseDirectory);
                    }
                    else
                    {
                        copyToFile = Path.Combine(pBaseDirectory, fvdFile.Name);
                    }

                    CopyFile(fvdFile.FileName, copyToFile);
                    File.Delete(fvdFile.FileName);
                    fvdFile.FileName = copyToFile;

                    if (localfileIndex == -1)
                    {
                        pLocalFileList.GeneralFileVersionList.Add(fvdFile);
                    }
                    else
                    {
                        pLocalFileList.GeneralFileVersionList[localfileIndex].VersionNumber = fvdFile.VersionNumber;
                        pLocalFileList.GeneralFileVersionList[localfileIndex].FileName = copyToFile;
                    }

                    deleteFileList.Add(fvdFile);
                }
                catch (IOException)
                {
                    m_Stop = true;
                }
            }

            //Remove files that are not required to be downloaded again
            foreach (var fvd in deleteFileList)
            {
                pDownloadedFiles.GeneralFileVersionList.Remove(fvd);
            }
        }

        private void UpdateDataFiles(FileVersionList pDownloadedFiles, FileVersionList pLocalFileList, string pBaseDirectory, bool pIsPrimary, List<OutstandingFileDetails> pOutstandingFiles)
        {
            var deleteFileList = new List<DataFileVersionDetails>();
            foreach (var dfvdFile in pDownloadedFiles.DataFileVersionList)
            {
                if (m_Stop)
                {
                    break;
                }

                if (!File.Exists(dfvdFile.FileName))
                {
                    continue;
                }

                var localfile = pLocalFileList.DataFileVersionList.FirstOrDefault(x => x.Matches(dfvdFile));
                var rootFolder = m_ApplicationRunPath;
                
                try
                {
                    if (localfile == null)
                    {
                        //If file is new, and is being downloaded on a primary app that is not created, install the file in the current application folder
                        rootFolder = pBaseDirectory;
                    }

                    var copyToFile = Path.Combine(pBaseDirectory, dfvdFile.Name);
                    if (pIsPrimary)
                    {
                        copyToFile = GetLocalFilename(dfvdFile, rootFolder);
                    }

                    CopyFile(dfvdFile.FileName, copyToFile);
                    File.Delete(dfvdFile.FileName);
                    dfvdFile.FileName = copyToFile;

                    if (localfile == null)
                    {
                        pLocalFileList.DataFileVersionList.Add(dfvdFile);
                    }
                    else
                    {
                        localfile.FileName = copyToFile;
                        localfile.VersionNumber = dfvdFile.VersionNumber;
                        localfile.FormatVersionNumber = dfvdFile.FormatVersionNumber;
                    }

                    deleteFileList.Add(dfvdFile);
                }
                catch (IOException)
                {
                    m_Stop = true;
                }                
            }

            //Remove files that are not required to be downloaded again
            foreach (var dfvd in deleteFileList)
            {
                pDownloadedFiles.DataFileVersionList.Remove(dfvd);
            }
        }

        //If the destination folder is created, then do not install in the application folder, install in the 
        //application folder at the end of update process (i.e. Requires form to be closed), put the file in the update folder in a folder that is the same as the files name
        //Then upating is performed recurisively (as it is being downloaded into a different directory to the root. The same as linked update files) but copied to assembly file path
        private void UpdateExeFiles(FileVersionList pDownloadedFiles, FileVersionList pLocalFileList, string pBaseDirectory, bool pIsPrimary, List<OutstandingFileDetails> pOutstandingFiles)
        {
            var deleteFileList = new List<EXEFileVersionDetails>();
            foreach (var efvdFile in pDownloadedFiles.EXEFileVersionList)
            {
                if (m_Stop)
                {
                    break;
                }

                if (!File.Exists(efvdFile.FileName))
                {
                    continue;
                }

                var localfileIndex = pLocalFileList.EXEFileVersionList.FindIndex(r => r.Name.Equals(efvdFile.Name, StringComparison.CurrentCultureIgnoreCase));
                var rootFolder = m_ApplicationRunPath;
                if(localfileIndex == -1)
                {
                    //The application being copied directly to is currently running, the directory to copy to needs to be set when copying to file.
                    rootFolder = pBaseDirectory;
                }

                var updatedFileSource = efvdFile.FileName;
                if (pIsPrimary)
                {
                    var updatedFileDest = GetLocalFilename(efvdFile, rootFolder);
                    efvdFile.FileName = updatedFileDest;
                    AddOutstandingOnce(pOutstandingFiles, updatedFileSource, efvdFile);
                }
                else
                {
                    var copyToFile = pBaseDirectory + Path.DirectorySeparatorChar + efvdFile.Name;
                    try
                    {
                        CopyFile(efvdFile.FileName, copyToFile);
                        File.Delete(efvdFile.FileName);
                    }
                    catch (IOException)
                    {
                        //The exe file has failed to be installed because it is currently being used
                        //Update the source file that will be installed on completion to the msi folder
                        efvdFile.FileName = copyToFile;
                        AddOutstandingOnce(pOutstandingFiles, updatedFileSource, efvdFile);
                    }

                    efvdFile.FileName = copyToFile;
                    if (localfileIndex == -1)
                    {
                        pLocalFileList.EXEFileVersionList.Add(efvdFile);
                    }
                    else
                    {
                        pLocalFileList.EXEFileVersionList[localfileIndex].VersionNumber = efvdFile.VersionNumber;
                        pLocalFileList.EXEFileVersionList[localfileIndex].FileName = copyToFile;
                    }
                }

                deleteFileList.Add(efvdFile);
            }

            
            //Remove files that are not required to be downloaded again
            foreach (var efvd in deleteFileList)
            {
                pDownloadedFiles.EXEFileVersionList.Remove(efvd);
            }
        }

        //Update links to the current application.
        //These can be other versions of the current application
        private void UpdateLinkedFiles(FileVersionList pDownloadedFiles, FileVersionList pLocalFileList, string pApplicationRunFolderPath, string pUpdateFolderPath, string pServerFilesFolder, List<OutstandingFileDetails> pOutstandingFiles)
        {
            var deleteFileList = new List<LinkedUpdateFileVersionDetails>();
            foreach (var lufvdFile in pDownloadedFiles.LinkedUpdateFileList)
            {
                if (m_Stop)
                {
                    break;
                }

                var runFolder = pApplicationRunFolderPath + lufvdFile.DestinationFolder;
                var serverListFile = runFolder + @"\ServerFileDetails.xml";

                var updateFolder = pUpdateFolderPath + @"\" + GetLinkedFileFolder(lufvdFile, true);
                
                var linkedFileVersionDetails = LoadFileVersionList(serverListFile);
                linkedFileVersionDetails.BeingUpdated = true;
                SaveFileVersionList(linkedFileVersionDetails, serverListFile);
                //Update the linked folder, do not save the server file list as update folder does not hold the linked files.
                //Update directly to application folders, not to the update folder as the other linked files are not guaranteed to be finished at this time.
                if (RecursiveUpdate(updateFolder, lufvdFile.Name, linkedFileVersionDetails, pApplicationRunFolderPath + lufvdFile.DestinationFolder, pServerFilesFolder + lufvdFile.ServerFolderPath, false, pOutstandingFiles))
                {
                    //The update was successful, update the local versions to match downloaded versions
                    //find the file in the known local list, if it's not there, add it, if it is there, update the version number
                    var localfileIndex = pLocalFileList.LinkedUpdateFileList.FindIndex(r => string.Compare(r.Name, lufvdFile.Name, true) == 0);
                    if (localfileIndex == -1)
                    {
                        pLocalFileList.LinkedUpdateFileList.Add(lufvdFile);
                    }
                    else
                    {
                        pLocalFileList.LinkedUpdateFileList[localfileIndex].VersionNumber = lufvdFile.VersionNumber;
                        pLocalFileList.LinkedUpdateFileList[localfileIndex].FormatVersionNumber = lufvdFile.FormatVersionNumber;
                    }

                    linkedFileVersionDetails.BeingUpdated = false;
                    ResetDownload(updateFolder);

                    deleteFileList.Add(lufvdFile);
                }
                SaveFileVersionList(linkedFileVersionDetails, serverListFile);                           
            }

            //Remove files that are not required to be downloaded again
            foreach (var lufvd in deleteFileList)
            {
                pDownloadedFiles.LinkedUpdateFileList.Remove(lufvd);
            }
        }

        //Add the exe to the outstanding list only if it is not already there
        private static void AddOutstandingOnce(List<OutstandingFileDetails> pOutstandingFiles, string pSource, FileVersionDetails pFile)
        {
            if (pOutstandingFiles.FindIndex(r => r.FileDetails.Name == pFile.Name) == -1)
            {
                pOutstandingFiles.Add(new OutstandingFileDetails(pSource, pFile));
            }
        }

        //Either mark a list of files that need updating as outstanding or return a list of the Files that exist in the source, case where no list is available
        private void SetOutStandingFromPendingUpdateFiles(FileVersionList pLocalFileList, bool isPrimary)
        {
            if (pLocalFileList == null)
            {
                return;
            }

            if (pLocalFileList.OutstandingFiles == null)
            {
                pLocalFileList.OutstandingFiles = new List<OutstandingFileDetails>();
            }

            foreach (var file in pLocalFileList.GeneralFileVersionList)
            {
                SetOutStanding(file, pLocalFileList.OutstandingFiles, isPrimary);
            }

            foreach (var file in pLocalFileList.DataFileVersionList)
            {
                SetOutStanding(file, pLocalFileList.OutstandingFiles, isPrimary);
            }

            foreach (var file in pLocalFileList.EXEFileVersionList)
            {
                SetOutStanding(file, pLocalFileList.OutstandingFiles, isPrimary);
            }
        }

        private void SetOutStanding(FileVersionDetails fileDetails, ICollection<OutstandingFileDetails> outstandingList, bool isPrimary)
        {
            var sourceCopytoFile = Path.Combine(m_UpdateFolderPath, fileDetails.Name);
            if (!File.Exists(sourceCopytoFile))
            {
                return;
            }

            if (isPrimary)
            {
                fileDetails.FileName = m_ApplicationRunPath + fileDetails.DestinationFolder + "\\" + fileDetails.Name;
            }
            else
            {
                fileDetails.FileName = Path.Combine(m_ApplicationRunPath, fileDetails.Name);
            }

            outstandingList.Add(new OutstandingFileDetails(sourceCopytoFile, fileDetails));
        }

        private void CreateOutstandingFileListAndUpdateVersions(FileVersionList pLocalFileList, string pOutstandingFilePath, string pOutstandingFileSeperator)
        {
            if (pLocalFileList == null || string.IsNullOrEmpty(pOutstandingFilePath))
            {
                return;
            }

            System.IO.TextWriter tw = new System.IO.StreamWriter(pOutstandingFilePath, false);
            ProcessOutstandingFileList(pLocalFileList, pOutstandingFileSeperator, tw);

            tw.Flush();
            tw.Close();

            //Clear the outstanding flag from the local file list
            pLocalFileList.OutstandingFiles = new List<OutstandingFileDetails>();
        }

        private static void ProcessOutstandingFileList(FileVersionList pLocalFileList, string pOutstandingFileSeperator, System.IO.TextWriter pOutstandingFile)
        {
            foreach (var ofdFile in pLocalFileList.OutstandingFiles)
            {
                //Write the file information to the file for copy
                pOutstandingFile.WriteLine(ofdFile.OldFilePath + pOutstandingFileSeperator + ofdFile.FileDetails.FileName);

                var fileType = ofdFile.FileDetails.GetType();

                //To ensure that the next time the app is opened, that the outstanding files are not shown as requiring update, update their entries/insert in the file list
                if (fileType == typeof(DataFileVersionDetails))
                {
                    var dfvdFile = (DataFileVersionDetails)ofdFile.FileDetails;
                    var localfileIndex = pLocalFileList.DataFileVersionList.FindIndex(r =>
                                                        string.Compare(r.Name, dfvdFile.Name, StringComparison.OrdinalIgnoreCase) == 0);

                    if (localfileIndex == -1)
                    {
                        pLocalFileList.DataFileVersionList.Add(dfvdFile);
                    }
                    else
                    {
                        pLocalFileList.DataFileVersionList[localfileIndex].VersionNumber = dfvdFile.VersionNumber;
                        pLocalFileList.DataFileVersionList[localfileIndex].FormatVersionNumber = dfvdFile.FormatVersionNumber;
                    }
                }
                else if (fileType == typeof(EXEFileVersionDetails))
                {
                    var efvdFile = (EXEFileVersionDetails)ofdFile.FileDetails;
                    var localfileIndex = pLocalFileList.EXEFileVersionList.FindIndex(r =>
                                                        string.Compare(r.Name, efvdFile.Name, StringComparison.OrdinalIgnoreCase) == 0);

                    if (localfileIndex == -1)
                    {
                        pLocalFileList.EXEFileVersionList.Add(efvdFile);
                    }
                    else
                    {
                        pLocalFileList.EXEFileVersionList[localfileIndex].VersionNumber = efvdFile.VersionNumber;
                    }
                }
            }
        }

        //Gets the name of the directory on the updater root to store files for linked updates, which are first downloaded to this location, then copied to their 
        // destination folder when updating.
        //pLinkedFileDetails:   File that is being updated
        //pCreateIfNotExists:   Create the folder if it doesn't exist
        private string GetLinkedFileFolder(IFileVersionDetails pLinkedFileDetails, bool pCreateIfNotExists)
        {
            string sFolderName = pLinkedFileDetails.Name.Substring(0, pLinkedFileDetails.Name.IndexOf(".", StringComparison.Ordinal));                      // avoid ".Updates.LinkedUpdate.zip
            if (pCreateIfNotExists && !Directory.Exists(Path.Combine(m_UpdateFolderPath, sFolderName)))
            {
                Directory.CreateDirectory(Path.Combine(m_UpdateFolderPath, sFolderName));
            }
            return sFolderName;
        }

        //Copies a file from one location to another, but will wait for the file to be released 
        private static void CopyFile(string pSourcePath, string pDestinationPath)
        {
            bool bSuccess = false;
            int iCounter = 0;
            string sErrorMessages = string.Empty;

            while (!bSuccess && iCounter < 5)
            {
                try
                {
                    // Paths are joined with "\\", which is not a separator on every platform.
                    string folderName = Path.GetDirectoryName(pDestinationPath.Replace('\\', Path.DirectorySeparatorChar));

                    if (!string.IsNullOrEmpty(folderName) && !Directory.Exists(folderName))
                    {
                        Directory.CreateDirectory(folderName);
                    }

                    File.Copy(pSourcePath, pDestinationPath, true);
                    bSuccess = true;
                }
                catch (IOException ioex)
                {
                    sErrorMessages = sErrorMessages + ioex.Message + "\n\n";
                    iCounter++;
                    Thread.Sleep(100);
                }
            }

            if (!bSuccess)
            {
                throw new IOException(sErrorMessages);
            }
        }

        private static void RemoveDuplicates(FileVersionList pLocalFileVersionList)
        {
            var duplicatedFilesForRemoval = new List<FileVersionDetails>();
            var duplicatedFilesForAdd = new List<FileVersionDetails>();

            foreach (var file in pLocalFileVersionList.GeneralFileVersionList)
            {
                
                var duplicatedFiles = pLocalFileVersionList.GeneralFileVersionList.FindAll(r => string.Compare(r.Name, file.Name, StringComparison.OrdinalIgnoreCase) == 0);
                if (duplicatedFiles.Count <= 1)
                {
                    continue;
                }

                FileVersionDetails latestFile = (FileVersionDetails)file.Clone();

                //Locate the latest version
                foreach (var d in duplicatedFiles)
                {
                    if (d.VersionNumber.CompareTo(latestFile.VersionNumber) >0)
                    {
                        latestFile = (FileVersionDetails)d.Clone();
                    }

                    duplicatedFilesForRemoval.Add(d);
                }

                var located = duplicatedFilesForAdd.FindIndex(r => string.Compare(r.Name, latestFile.Name, StringComparison.OrdinalIgnoreCase) == 0);
                if (located == -1)
                {
                    duplicatedFilesForAdd.Add(latestFile);
                }                
            }

            foreach (var file in duplicatedFilesForRemoval)
            {
                pLocalFileVersionList.GeneralFileVersionList.Remove(file);
            }

            foreach (var file in duplicatedFilesForAdd)
            {
                pLocalFileVersionList.GeneralFileVersionList.Add(file);
            }
        }

        private static string GetLocalFilename(IFileVersionDetails fileDetails, string rootFolder)
        {
            if (string.IsNullOrWhiteSpace(rootFolder))
            {
                throw new ArgumentNullException("rootFolder");
            }

            if (fileDetails == null)
            {
                throw new ArgumentNullException("fileDetails");
            }

            if (string.IsNullOrWhiteSpace(fileDetails.DestinationFolder))
            {
                return rootFolder + Path.DirectorySeparatorChar + fileDetails.Name;
            }

            return rootFolder + Path.DirectorySeparatorChar + fileDetails.DestinationFolder + Path.DirectorySeparatorChar + fileDetails.Name;
        }


        private void GetFile(string pFilename, string pDestinationPath)
        {
            if (m_GetFileCall != null)
            {
                m_GetFileCall(pFilename, pDestinationPath);
            }
            else
            {
                UpdateDelegates(MessageType.Error, UpdateProcessStage.Stopping, "Error while attempting to download Files: No suitable get file callback was found to use.", 0);
                StopProcess();
            }
        }
        #endregion

        #region External Api for unit tests
        public static FileVersionList loadFileVersionList(string pFilepath)
        {
            return LoadFileVersionList(pFilepath);
        }
        #endregion

        private bool LocalFileExists(IFileVersionDetails fileDetails)
        {
            return File.Exists(m_ApplicationRunPath + fileDetails.DestinationFolder + Path.DirectorySeparatorChar + fileDetails.Name);
        }
    }
}
