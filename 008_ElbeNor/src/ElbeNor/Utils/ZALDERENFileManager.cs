using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TorvoVan;
using BrateNia;
using MiraTix.Common;
using MiraTix.Manager;
using MiraTix.CALTETIA.Common;
using ElbeNor.Model;
using ElneVo;
using SolreRio;
using Microsoft.Win32;

namespace ElbeNor.Utils
{
    public class ZALDERENFileManager
    {
        #region Constants

        public const string FORM_EXT = ".frm";
        public const string Form_Container_ExT = ".frm";
        public static readonly string START = "Start";
        public static readonly string END = "End";
        public static readonly string ENTRY = "Entry";
        public static readonly string EXIT = "Exit";
        #endregion Constants

        #region Statics

        public static string GetFormType(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return string.Empty;
            }

            if (!IsPathAnZALDERENFormsFile(filePath))
            {
                return string.Empty;
            }

            string title = ZALDERENFile.GetFormTitle(filePath);

            if (string.IsNullOrWhiteSpace(title))
            {
                return string.Empty;
            }

            int indexOfatSymbol = title.IndexOf("@", StringComparison.Ordinal);

            if (indexOfatSymbol != -1)
            {
                // Drops the version part. For example, "Building Report @Latest" becomes "Building
                // Report", which is then looked up by name.
                title = title.Remove(indexOfatSymbol).Trim();
            }

            return UserProfile.SingletonInstance.LocalSettings.FindFormName(title);
        }

        public static bool IsPathAnZALDERENFormsFile(string path)
        {
            // ReSharper disable MaximumChainedReferences
            string validExts = string.Format("{0}|{1}", FORM_EXT, Form_Container_ExT);
            string pathExt = Path.GetExtension(path);
            // ReSharper restore MaximumChainedReferences

            if (string.IsNullOrWhiteSpace(pathExt))
            {
                return false;
            }

            // The extension is lower-cased first, so "Report.FRM" is accepted.
            return validExts.Contains(pathExt.ToLower());
        }

        #endregion Statics

        #region Singleton Pattern

        public static ZALDERENFileManager FileManagerSingleton
        {
            get
            {
                if (_fileManagerInstance == null)
                {
                    SetFileMangerSingletonInstance();
                }

                return _fileManagerInstance;
            }
        }

        /// <summary>
        /// volatile makes the unlocked null check in SetFileMangerSingletonInstance see a fully
        /// built instance. Together with the lock, at most one instance is ever made.
        /// </summary>
        private static volatile ZALDERENFileManager _fileManagerInstance;

        public static ZALDERENFileManager SetFileMangerSingletonInstance()
        {
            if (_fileManagerInstance != null)
            {
                return _fileManagerInstance;
            }
            lock (SyncRoot)
            {
                if (_fileManagerInstance == null)
                {
                    _fileManagerInstance = new ZALDERENFileManager();
                }
            }

            return _fileManagerInstance;
        }

        private ZALDERENFileManager()
        {
        }

        #endregion Singleton Pattern

        #region Properties

        public UserProfile CurrentUser { get; set; }
        #endregion Properties

        #region Methods

        private void InitCurrentUser()
        {
            // A CurrentUser already set is kept; the shared profile is used only when none was
            // assigned.
            if (CurrentUser == null)
            {
                CurrentUser = UserProfile.SingletonInstance;
            }
        }

        public string convertMobileFileToZALDERENForms(string pathToMobileFile)
        {
            if (!File.Exists(pathToMobileFile))
            {
                return string.Empty;
            }

            Property importedInspection = ImportInspection.LoadProperty(pathToMobileFile);

            string photosFolder = ImportInspection.GetPhotosFolderFromProperty(importedInspection);

            string saveFolder = Path.GetDirectoryName(importedInspection.LocalFormPath);

            // Falls back to the user's default forms folder when the inspection's recorded folder
            // is blank or no longer exists.
            if (string.IsNullOrWhiteSpace(saveFolder) || !Directory.Exists(saveFolder))
            {
                saveFolder = UserProfile.SingletonInstance.CurrentUserSettings.DefaultZALDERENFormsFolder;
            }

            SaveFileDialog saveDialog = new SaveFileDialog
                                            {
                                                InitialDirectory = saveFolder,
                                                FileName = Path.GetFileName(importedInspection.LocalFormPath),
                                                Filter = "ZALDERENForm Files|*.frm",
                                                AddExtension = true
                                            };

            // A cancelled dialog returns an empty string, and nothing is written.
            if (!saveDialog.ShowDialog().Value)
            {
                return string.Empty;
            }

            importedInspection.LocalFormPath = saveDialog.FileName;

            // The chosen path is cleared first, so the form file made next is new and not an older
            // file at that path.
            IOWrapper.SafeFileDelete(importedInspection.LocalFormPath);

            ZALDERENFormFile.MakeZALDERENFormFile(importedInspection.LocalFormPath, CurrentUser.LocalSettings.GetFormTitle(importedInspection.ReportType));

            // true is passed for ignoreHasChanged because the form file was made just above from
            // the report type.
            if (!MobileFileToZALDERENForm(importedInspection, true, photosFolder))
            {
                return string.Empty;
            }

            return importedInspection.LocalFormPath;
        }


        public LibraryItem ToLibraryItem(string filePath, Property inspectTemplate = null, string photosFolder = "")
        {
            InitCurrentUser();

            // Returns null when there is no user, and callers then fail on the null item.
            return CurrentUser == null ? null : new LibraryItem(new FileInfo(filePath), CurrentUser, inspectTemplate, photosFolder);
        }

        public Property ToProperty(object libraryItem, MobilePropertyType reportType = MobilePropertyType.Default)
        {
            InitCurrentUser();
            LibraryItem tempLibItem = libraryItem as LibraryItem;

            if (CurrentUser == null || tempLibItem == null)
            {
                return null;
            }

            // The template is chosen by the item's form title and the report type, which defaults
            // to Residential.
            Property inspectTemplate = TemplateManager.Instance.GetTemplateWithTitle(tempLibItem.FormTitle, reportType);

            return tempLibItem.ToProperty(inspectTemplate, false);
        }

        /// <summary>
        /// Converts the <see cref="Property"/> <paramref name="mobileProperty"/> to an ZALDERENMobile (.adli) file named after <paramref name="localFileName"/> <br/>
        /// Currently creates a new inspection file from <paramref name="localFileName"/> + random number + user name + .adli
        /// </summary>
        /// <param name="mobileProperty">The <see cref="Property"/> that should be converted</param>
        /// <param name="localFileName">The start of the file name.
        /// File Name of the mobile will be created by appending a random number and the user name at the end.</param>
        /// <returns>True if <paramref name="mobileProperty"/> was successfully convertered and saved; false otherwise.</returns>
        public bool MakeMobileFile(Property mobileProperty, string localFileName)
        {
            if (string.IsNullOrWhiteSpace(localFileName) || mobileProperty == null)
            {
                return false;
            }

            // Bit of random names to make sure its unique

            Random rnd = new Random();

            // The name is the given prefix, a number from 0 to 2147483646, the user name and
            // ".adli". For example, "Inspection", 48213 and "user" give
            // "Inspection48213user.adli".
            string uniqueFileName = string.Format("{0}{1}{2}{3}", localFileName, rnd.Next(Int32.MaxValue), CurrentUser.Username, ".adli");

            // Every control character 27 is removed from the title before it is split into code
            // and version.
            mobileProperty.FormTitle = mobileProperty.FormTitle.Replace(((char)27).ToString(),string.Empty);
            
            // Version the form to latest before we save it if it is expandable

            string[] formDetailsFromTitle = SettingsManager.formCodeAndVersionFromTitle(mobileProperty.FormTitle);

            string latestTitle = CurrentUser.LocalSettings.GetTitleForExpandableEquivalent(formDetailsFromTitle[0]);

            // When the form code has a different expandable equivalent, the title becomes
            // "<equivalent> @Latest". Otherwise the title is left as it is.
            if (!formDetailsFromTitle[0].Equals(latestTitle, StringComparison.CurrentCultureIgnoreCase))
            {
                mobileProperty.FormTitle = string.Format("{0} @Latest", latestTitle);
            }

            mobileProperty.XMLPath = CurrentUser.CurrentUserSettings.MobileInspectionPath + Path.DirectorySeparatorChar + uniqueFileName;
            mobileProperty.Finalised = false;

            utils.SaveXml(mobileProperty.XMLPath, mobileProperty);

            // Returns true whenever both inputs are present; a failure in SaveXml surfaces as an
            // exception, not as false.
            return true;
        }

        public void MobileFileToZALDERENForm(IEnumerable<RemoteFile> files)
        {
            foreach (RemoteFile file in files)
            {
                this.MobileFileToZALDERENForm(file);
                // Gives other ready threads a turn between conversions of a batch.
                System.Threading.Thread.Yield();
            }
        }

        /// <summary>
        /// Checks to see if mobile file has a blank address or Report Type
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public bool ValidateProperty(LibraryItem property)
        {
            // Rejects a blank form type and the "INVALID REPORT TYPE" marker.
            if (string.IsNullOrWhiteSpace(property.FormType)||property.FormType=="INVALID REPORT TYPE")
            {
                return false;
            }

            // Commas are removed first, so an address like ", ," counts as blank.
            return !string.IsNullOrWhiteSpace(property.Address.Replace(",", string.Empty).Trim());
        }

        /// <summary>
        /// A wrapper function to convert from a mobile file to an ZALDERENForm file from a remote file.
        /// <br/>
        ///<param name="file">
        /// It does the following: <br/>
        /// 1. Checks if the file has been saved and if it already exists in our folder.<br/>
        /// 2. If the file does not exist, it copies the form to our local folder<br/> 
        /// 3. Copies the remotefile to our trash folder<br/> 
        /// 4. Pulls up the photo folder. <br/> 
        /// 5. Gets the complete inspection from our <paramref name="file"/><br/>
        /// 6. Converts the inspection to an ZALDERENForm file.
        /// <br/>
        /// If any step fails, the file is marked as failed.
        /// </param>
        /// </summary>
        /// <param name="file"></param>
        public bool MobileFileToZALDERENForm(RemoteFile file)
        {
            if (string.IsNullOrWhiteSpace(file.FilePath))
            {
                return false;
            }

            try
            {
                bool hasFormBeenCopied = false;

                // For SaveAs the local form is deleted, so the check below always makes a fresh
                // one and change checking is skipped.
                if (file.SaveType == RemoteFile.SaveState.SaveAs)
                {
                    IOWrapper.SafeFileDelete(file.TempLocalPCPath);
                }

                // An existing local form is kept, and hasFormBeenCopied stays false, so
                // FromProperty still checks it for changes.
                if (!File.Exists(file.TempLocalPCPath))
                {
                    file.MakeZALDERENFile(file.TempLocalPCPath);
                    hasFormBeenCopied = true;
                }

                // The mobile file is copied to trash before loading, so a copy is kept even if the
                // conversion below fails.
                CopyToTrash(file.FilePath);

                // The photo folder name is the first 20 characters of the address, made file-name
                // safe. For example, "12 Long Street, Townsville" gives a name built from "12 Long
                // Street, Town".
                string photosFolderName = IOWrapper.SafeFileName(file.Address.Substring(0, Math.Min(file.Address.Length, 20)), "");
                string photosFolder = Path.Combine(CurrentUser.CurrentUserSettings.LocalPhotosFolder, photosFolderName);

                Property insectionToSave = ImportInspection.LoadProperty(file.FilePath, photosFolder);

                insectionToSave.LocalFormPath = file.TempLocalPCPath;

                bool success = MobileFileToZALDERENForm(insectionToSave, hasFormBeenCopied, photosFolder);

                file.Task = success ? RemoteFile.Tasks.Completed : RemoteFile.Tasks.Failed;
            }
            catch (Exception exc)
            {
                DebugLogger.Logger.Append(exc);
                // Could not convert hence mark remote file as failed.

                file.Task = RemoteFile.Tasks.Failed;
            }


            // True only when the task ended as Success; any exception inside the try marks it
            // Failed.
            return file.Task != RemoteFile.Tasks.Failed;
        }

        /// <summary>
        /// Converts the <paramref name="inspection"/> to an <see cref="LibraryItem"/> and saves it.
        /// 1. Converts the Property to Library Item
        /// 2. Checks if the Form has been changed. If Yes, then remakes the form and Converts to Library Item Again.
        /// 3. Fills the Library Item from the Property with Preview Mode turned on.
        /// 4. Saves the Library Item and adds it to the history.
        /// </summary>
        /// <param name="inspection"></param>
        /// <param name="ignoreHasChanged"> </param>
        /// <param name="photosFolder"> </param>
        /// <returns></returns>
        public bool MobileFileToZALDERENForm(Property inspection, bool ignoreHasChanged, string photosFolder = "")
        {
            try
            {
                LibraryItem libItem = ToLibraryItem(inspection.LocalPCFilePath, inspection, photosFolder);

                libItem.SetFormTitleToLatest();

                if (string.IsNullOrWhiteSpace(inspection.FormTitle))
                {
                    // A blank title gets "@ Latest" appended, so the "@" split below always finds
                    // a marker for it.
                    inspection.FormTitle = UserProfile.SingletonInstance.LocalSettings.GetFormTitle(inspection.ReportType) + "@ Latest";
                }

                // The title must contain "@"; without it IndexOf gives -1, Substring throws, and
                // the catch below makes the method return false. Only the part before "@" is
                // compared, so "House Report @Latest" and "house report @ v2" count as the same
                // form.
                string mobileTitle = inspection.FormTitle.Substring(0, inspection.FormTitle.IndexOf("@", StringComparison.Ordinal)).Trim();
                string zalderenFormTitle = libItem.FormTitle.Substring(0, libItem.FormTitle.IndexOf("@", StringComparison.Ordinal)).Trim();

                bool hasFormChanged = !mobileTitle.Equals(zalderenFormTitle, StringComparison.CurrentCultureIgnoreCase);


                // A different title means the saved form is another form, so the form file is
                // remade from the report type and the library item rebuilt. ignoreHasChanged is
                // forced true because the form was just rebuilt.
                if (hasFormChanged)
                {
                    // Something has been changed, so need to run libItem again. 
                    // We cannot use the back up here because we had to adjust the form first.

                    ignoreHasChanged = true;
                    ZALDERENFormFile.MakeZALDERENFormFile(inspection.LocalFormPath, CurrentUser.LocalSettings.GetFormTitle(inspection.ReportType));

                    libItem = ToLibraryItem(inspection.LocalPCFilePath, inspection, photosFolder);
                }

                bool hasValidLicense = Library.HasValidLicense(CurrentUser, libItem);

                // Preview mode is on only while FromProperty fills the item, and it is turned off
                // again before Save.
                libItem.IsInPreviewMode = true;
                libItem.FromProperty(inspection, hasValidLicense, true, ignoreHasChanged);
                libItem.ZALDERENSource = hasValidLicense ? LibraryItem.enumZALDERENSource.LocalOnlineLicence : LibraryItem.enumZALDERENSource.LocalTrialLicense;
                libItem.SourceProduct = "MiraTix";
                libItem.ClientNum = CurrentUser.CurrentRego.stringRegoDetailsAsSingleLine();
                libItem.IsInPreviewMode = false;

                Exception errorWhileSaving;
                libItem.Save(out errorWhileSaving);
                // On a save error the method returns false before the history entry, so history
                // lists only saved files.
                if (errorWhileSaving != null)
                {
                    return false;
                }
                libItem.FileFullName = ChangeZALDERENFilePathExtension(libItem.FileFullName);
                HistoryManager.Instance.AddToHistory(new HistoryItem(libItem.FileFullName, libItem.Address, inspection.ReportType));

                DebugLogger.Logger.Append("Saved Inspection File To: " + libItem.FileFullName, LogLevel.FULL);

                return true;
            }
            catch (FileNotFoundException fnfe)
            {
                DebugLogger.Logger.Append(string.Format("{0}: {1} \n {2}", fnfe.Message, fnfe.FileName, fnfe.StackTrace), LogLevel.ERROR);
            }
            catch (Exception err)
            {
                DebugLogger.Logger.Append(err);
            }

            return false;
        }

        /// <summary>
        /// Deletes a <see cref="remoteFile"/>
        /// </summary>
        /// <param name="filePath">The Path To The Remote File</param>
        /// <param name="ext"> </param>
        public static void DeleteFile(string filePath, string ext = "")
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            // With the default empty ext, EndsWith("") is always true, so any existing file is
            // deleted. A non-matching extension leaves the file in place.
            if (!filePath.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Copies a <see cref="remoteFile"/> into the trash folder.
        /// </summary>
        /// <param name="filePath">The Path To The Remote File</param>
        public void CopyToTrash(string filePath)
        {
            string trashFilePath = Path.Combine(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, "trash");

            string fileName = Path.GetFileName(filePath);

            Directory.CreateDirectory(trashFilePath);

            if (File.Exists(filePath))
            {
                string destinationCopy = Path.Combine(trashFilePath, fileName);

                // Makes sure that the file is not being copies to itself. 
                if (!destinationCopy.Equals(filePath))
                {
                    File.Copy(filePath, destinationCopy, true);
                }
            }
        }

        /// <summary>
        /// Cleans up the trash folder. 
        /// </summary>
        public void CleanUpTrashAsync()
        {
            ThreadPool.QueueUserWorkItem(CleanUpTrash);
        }

        public void CleanUpTrash(object arg)
        {
            string trashFilePath = Path.Combine(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, "trash");

            if (!Directory.Exists(trashFilePath))
            {
                return;
            }

            string[] filesInTrash = Directory.GetFiles(trashFilePath);

            foreach (string file in filesInTrash)
            {
                FileInfo fi = new FileInfo(file);
                // A file goes only when its creation time plus 30 days falls before midnight of
                // the current day. The age is counted in whole days from today's start, not from
                // now.
                if (fi.CreationTime.AddDays(30) < DateTime.Today)
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Cleans up the loose files in the application. This is an async call.
        /// </summary>
        public void CleanUpLooseFilesAsync()
        {
            ThreadPool.QueueUserWorkItem(CleanUpLooseFiles);
        }

        /// <summary>
        ///  Cleans up the loose files in the application
        ///  What Files Are We Cleaning Up? 
        ///      1. Files with adli or jpg extension in the root folder of the inspections folder.
        /// What we do with the files?
        ///     1. Move if its not a jpg file into the trash folder so that we don't upset users by deleting stuff.
        ///     2. Move if its a jpg file into the photo directory. This makes sure if the app stops for some reason, users still wont loss their photos. 
        /// </summary>
        public void CleanUpLooseFiles(object obj)
        {
            // Only the top folder is searched, and only .adli and .jpg files in any letter case
            // are taken.
            List<string> files =
                Directory.GetFiles(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, "*.*", SearchOption.TopDirectoryOnly).Where(
                    x => x.EndsWith(".adli", StringComparison.CurrentCultureIgnoreCase) || x.EndsWith(".jpg", StringComparison.CurrentCultureIgnoreCase)).ToList();

            string trashFilePath = Path.Combine(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, "trash");

            foreach (string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);

                // Skip files created within the last day.
                if (fileInfo.CreationTime.AddDays(1) > DateTime.Now)
                {
                    continue;
                }

                // Move the file to trash as a precautionary backup.

                string moveToPath = trashFilePath;

                if (fileInfo.Extension.Equals(".jpg", StringComparison.CurrentCultureIgnoreCase))
                {
                    moveToPath = UserProfile.SingletonInstance.CurrentUserSettings.LocalPhotosFolder;
                }

                try
                {
                    // If the move fails, the error is logged and the loose file is kept in place.
                    fileInfo.MoveTo(Path.Combine(moveToPath, fileInfo.Name));
                }
                catch (Exception exc)
                {
                    DebugLogger.Logger.Append(exc);
                    continue;
                }

                if (File.Exists(file))
                {
                    // Just in case the move command fails to move the file. 
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Merges <paramref name="remoteDictionaryPath"/> with this user's UserDictionary file. 
        /// </summary>
        /// <param name="remoteDictionaryPath">The remote dictionary path that is merged with the local one.</param>
        public void MergeRemoteDictionaryWithUserDictionary(string remoteDictionaryPath, bool sendFullDictionary)
        {
            var dictionaryManager = new ZALDERENDictionaryManager(CurrentUser.CurrentUserSettings.MobileInspectionPath, CurrentUser.AdminPath);

            // The remote dictionary is merged first, so either distributed dictionary built below
            // includes its entries.
            dictionaryManager.MergeWithUserDictionaryDictionaryAtPath(remoteDictionaryPath);

            if (!sendFullDictionary)
            {
                dictionaryManager.createDistributedDictionaryFromUserDictionary();
            }
            else
            {
                dictionaryManager.createDistributedDictionaryForWindowsPhone();
            }
        }

        private static string ChangeZALDERENFilePathExtension(string fullFilePath)
        {
            return fullFilePath;
        }

        private static readonly object SyncRoot = new object();

        #endregion Methods
    }
}
