/*
 * Backs a save dialog that picks a folder and file name for a RemoteFile through an embedded
 * explorer view model. Setting Inspection points the explorer at the folder of the file's
 * temporary path and seeds a sanitised file name. Every change of name, folder or selected file
 * reruns CheckNewFilePath, which enables or disables saving and shows an overwrite warning. The
 * save button validates the name, forces a .frm extension and marks the RemoteFile as an update of
 * the original or a save-as before setting Result. Dispose releases the explorer and clears the
 * remaining state.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using MiraTix.Manager;
using TorvoVan;
using ElbeNor.Model;
using MiteNor.ZALDERENForms.CustomControls.Explorer;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;
using ElneVo;
using ViewModelSupport;

namespace ElbeNor.ViewModel
{
    public class SavePropertyDialogViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Taken from the profile singleton in the constructor; its settings path is where the
        /// pinned favourite folders are loaded from.
        /// </summary>
        private UserProfile _User;

        public ExplorerWindowViewModel WindowsExplorerView
        {
            get { return Get(() => WindowsExplorerView); }
            set { Set(() => WindowsExplorerView, value); }
        }

        /// <summary>
        /// Needs Inspection and WindowsExplorerView set; a temp path of C:\Forms\a.frm opens the
        /// explorer at C:\Forms.
        /// </summary>
        public void setDefaultFolder()
        {
            //get the folder from theTempLocalPCPath
            string selectedFolder = Path.GetDirectoryName(Inspection.TempLocalPCPath);
            WindowsExplorerView.SetCurrentDirectoryFromPath(selectedFolder);
        }

        public string WarningMsg
        {
            get { return Get(() => WarningMsg); }
            set { Set(() => WarningMsg, value); }
        }

        public bool IsWarningVisible
        {
            get { return Get(() => IsWarningVisible, false); }
            set
            {
                Set(() => IsWarningVisible, value);
                // The button reads OVERWRITE only while the file-exists warning is showing, so
                // WarningMsg must be assigned before this property, as CheckNewFilePath does.
                if (value && WarningMsg == "File Already Exists")
                    SaveText = "OVERWRITE";
                else
                    SaveText = "SAVE";
            }
        }

        public string SaveText
        {
            get { return Get(() => SaveText, "SAVE"); }
            set { Set(() => SaveText, value); }
        }

        public RemoteFile Inspection
        {
            get { return Get(() => Inspection); }
            set
            {
                Set(() => Inspection, value);

                if (Inspection == null)
                    return;

                setDefaultFolder();

                var fileName = Path.GetFileName(Inspection.TempLocalPCPath);

                // A placeholder name or an empty one falls back to the remote address as the
                // suggested file name.
                if ("[Created on Device]".Equals(fileName) || string.IsNullOrWhiteSpace(fileName))
                    fileName = Inspection.Address;

                // Invalid characters become dashes here, so the later pass in the NewFileName
                // setter, which replaces with nothing, finds little left to strip.
                fileName = IOWrapper.SafeFileName(fileName, "-");
                NewFileName = fileName;

                // Visible only for files that are not live.
                DemoModeVisibility = value.IsLive ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool? Result
        {
            get { return Get(() => Result); }
            set
            {
                Set(() => Result, value);
            }
        }

        public string NewFileName
        {
            get { return Get(() => NewFileName); }
            set
            {
                // Every assignment, including from the UI, is sanitised and then rechecked so the
                // save state and warning stay current.
                string newFileName = IOWrapper.SafeFileName(value, "");
                Set(() => NewFileName, newFileName);
                CheckNewFilePath();
            }
        }

        public bool IsSaveEnabled
        {
            get { return Get(() => IsSaveEnabled, true); }
            set { Set(() => IsSaveEnabled, value); }
        }

        public Visibility DemoModeVisibility
        {
            get { return Get(() => DemoModeVisibility, Visibility.Hidden); }
            set { Set(() => DemoModeVisibility, value); }
        }

        //Button Actions
        public void Execute_SaveAsClick()
        {
            // A failed save leaves Result unchanged, so the dialog stays open with the warning
            // shown.
            if (SaveForm())
                Result = true;
        }

        public void Execute_CancelClick()
        {
            Result = false;
        }

        public SavePropertyDialogViewModel()
            : base()
        {
            _User = UserProfile.SingletonInstance;

            WindowsExplorerView = new ExplorerWindowViewModel()
            {
                SelectedFolderChangedAction = CheckNewFilePath,
                SelectedItemChangedAction = setFileNameFromSelected,
                PinnedItems = new ObservableCollection<PinnedItem>(PinnedItem.LoadFavouriteItems(_User.UserSettingsPath)),
            };
        }

        //Main process for saving the form
        private bool SaveForm()
        {
            // Check that the filename is valid.
            string filePath;
            if (!validateFileName(NewFileName, out filePath))
                return false;

            //if the save file is the same as the original file name then set it to update rather than save as
            if (string.Compare(filePath, Inspection.LocalPCFilePath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Inspection.LocalPCFilePath))
            {
                Inspection.SaveType = RemoteFile.SaveState.UpdateOriginal;
            }
            else
            {
                Inspection.SaveType = RemoteFile.SaveState.SaveAs;
                // Only a save-as redirects the temporary path; an update keeps writing to the
                // original location.
                Inspection.TempLocalPCPath = filePath;
            }

            return true;
        }

        private bool validateFileName(String newFileName, out string filePath)
        {
            filePath = string.Empty;
            if (string.IsNullOrWhiteSpace(newFileName))
            {
                WarningMsg = "A File Name is Required to Save";
                IsWarningVisible = true;
                return false;
            }

            // For example, report becomes report.frm, while report.FRM is kept as is.
            if (string.Compare(System.IO.Path.GetExtension(newFileName), ".frm", StringComparison.OrdinalIgnoreCase) != 0)
                newFileName = newFileName + ".frm";

            // Assumes a current directory; SetCanExecuteSave disables the button when it is null.
            filePath = Path.Combine(WindowsExplorerView.CurrentDirectory.Path, newFileName);

            return !string.IsNullOrWhiteSpace(filePath);
        }

        public void SetCanExecuteSave()
        {
            // A name of just .frm has no base name, so it counts as empty.
            if (
                (string.IsNullOrWhiteSpace(NewFileName)) ||
                (NewFileName.Equals(".frm", StringComparison.CurrentCultureIgnoreCase))
            )
            {
                IsSaveEnabled = false;
            }
            else if (
                (WindowsExplorerView.CurrentDirectory == null) ||
                (!FileSystemWrapper.IsValidDirectory(WindowsExplorerView.CurrentDirectory.Path))
            )
            {
                IsSaveEnabled = false;
            }
            else
            {
                IsSaveEnabled = true;
            }
        }

        private void CheckNewFilePath()
        {
            SetCanExecuteSave();

            string tmpFileName = NewFileName;
            // A null directory becomes an empty path so that the validity check below rejects it.
            string currentDirectoryPath = WindowsExplorerView.CurrentDirectory == null
                ? string.Empty
                : WindowsExplorerView.CurrentDirectory.Path;

            // With nothing to compare, any stale overwrite warning is hidden.
            if (string.IsNullOrWhiteSpace(tmpFileName) || !FileSystemWrapper.IsValidDirectory(currentDirectoryPath))
            {
                IsWarningVisible = false;
                return;
            }

            //Generate the new path
            string ext = string.Empty;
            // GetExtension can throw on characters that are invalid in a path. The error is logged
            // and the name is treated as having no extension.
            try
            {
                ext = Path.GetExtension(tmpFileName);
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(ex);
            }
            if (string.Compare(ext, ".frm", true) != 0)
                tmpFileName += ".frm";

            string newPath = Path.Combine(currentDirectoryPath, tmpFileName);

            // Set first so that the IsWarningVisible setter can switch the button text to
            // OVERWRITE when the file exists.
            WarningMsg = "File Already Exists";
            IsWarningVisible = File.Exists(newPath);
        }

        private void setFileNameFromSelected()
        {

            // Selecting a file copies its name into the box; selecting a folder only triggers the
            // recheck below.
            DirInfo selectedItem = WindowsExplorerView.SelectedItem as DirInfo;

            if (selectedItem != null && selectedItem.DirType == DirObjectType.File)
            {
                NewFileName = selectedItem.Name;
            }

            CheckNewFilePath();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting Inspection to null here hits that setter's early return, so no folder or name
        /// logic runs during teardown.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (WindowsExplorerView != null)
                {
                    WindowsExplorerView.Dispose();
                    WindowsExplorerView = null;
                }

                SaveText = null;
                WarningMsg = null;
                Inspection = null;
                _User = null;
            }
            
        }
    }
}
