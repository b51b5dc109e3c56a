/*
 * Represents an inspection file moving between this PC and a mobile device. It extends
 * InspectionPreview with a local save path, a transfer task state, selection and remote-existence
 * flags, and change notifications. Setting LocalPCFilePath also fills a blank TempLocalPCPath,
 * turning the "[Created on Device]" marker into an Untitled .frm path in the user's default forms
 * folder. ShouldPromptForSave uses TempLocalPCPath, SaveType, IsLive and the file system to choose
 * between Save As and updating in place. Static helpers write, read and delete lists of pending
 * downloads as PendingDownloads.xml with DataContractSerializer.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ComponentModel;

using BrateNia;
using System.Windows;

using MiraTix.Manager;
using MiraTix.CALTETIA.Common;
using ElbeNor.Utils;


namespace ElbeNor.Model {

    [Serializable]
	public class RemoteFile : InspectionPreview, ISerializable, IComparable, INotifyPropertyChanged {
		#region Members

		/// <summary>
		/// Saves the list of downloaded files not yet saved.
		/// </summary>
		public const string DOWNLOAD_FILE = "PendingDownloads.xml";
        /// <summary>
        /// Stored in LocalPCFilePath as a marker in place of a real path. IsCreatedOnDevice matches
        /// it ignoring case, but setIfBlankTempLocalPathFromString matches it exactly.
        /// </summary>
        public const string CREATED_ON_DEVICE = "[Created on Device]";

		#region Constants

        public const string TempLocalPCPathPropertyName = "TempLocalPCPath";
		private string _tempLocalPCPath;
        /// <summary>
        /// This determines where the file will be saved on the computer. 
        /// </summary>
        public string TempLocalPCPath {
			// Raises PropertyChanged only when the value actually changes.
			get { return _tempLocalPCPath; }
			set {
				if(_tempLocalPCPath == value)
					return;
				_tempLocalPCPath = value;
				NotifyPropertyChanged(TempLocalPCPathPropertyName);
			}
		}

        /// <summary>
        /// Setting this value will also set the TempLocalPCPath.
        /// </summary>
        public sealed override string LocalPCFilePath {
            get { return base.LocalPCFilePath; }
            // The base value is stored first, then TempLocalPCPath is filled only while it is
            // blank. Later changes to LocalPCFilePath therefore do not move an existing
            // TempLocalPCPath.
            set {
                base.LocalPCFilePath = value;
                setIfBlankTempLocalPathFromString(value);
            }
        }

        /// <summary>
        /// If TempLocalPCPath is null, this method will set it internally from File path
        /// </summary>
        /// <param name="path">A file path to set.</param>
        private void setIfBlankTempLocalPathFromString(string path) {
            // An empty or whitespace-only path counts as blank here.
            if(!String.IsNullOrWhiteSpace(TempLocalPCPath))
                return;

            if(CREATED_ON_DEVICE.Equals(path)) {
                string formsFolder = UserProfile.SingletonInstance.CurrentUserSettings.DefaultZALDERENFormsFolder;
                // Example: with a forms folder of C:\Forms, the path becomes C:\Forms\ followed by
                // the name that GetUniqueFileName returns for "Untitled" and ".frm" in that
                // folder.
                path = string.Format(@"{0}\{1}", formsFolder, Tools.GetUniqueFileName("Untitled", ".frm", formsFolder));
            }
			TempLocalPCPath = path;
		}

		public const string TaskPropertyName = "Task";
		private Tasks _task;
		public Tasks Task {
			get { return _task; }
			set {
				if(_task == value)
					return;
				_task = value;
				NotifyPropertyChanged(TaskPropertyName);
			}
		}

		/// <summary>
		/// Values are written by GetObjectData and read back as int by the serialization
		/// constructor. Reordering or inserting members changes what stored numbers mean.
		/// </summary>
		public enum Tasks {
			Nothing,
			SendToDevice,
			SendingToDevice,
			SentToDevice,
			DeleteRemoteFile,
			Removing,
			RemoteFileRemoved,
			RetrieveFromDevice,
			ReceivingFromDevice,
			ReceivedFromDevice,
			Failed,
			InValid,
			InsertAddress,
			LoadingFile,
			Completed,

		};

        private bool _existsOnRemote;
        /// <summary>
        /// After SendToDevice or SendingToDevice is run this should be set to true.
        /// </summary>
        public bool ExistsOnRemote {
            get { return _existsOnRemote; }
            // Unlike TempLocalPCPath and Task, this setter notifies even when the value is
            // unchanged.
            set {
                _existsOnRemote = value;
                NotifyPropertyChanged("ExistsOnRemote");
            }
        }

        private bool _isSelected;
        public bool IsSelected {
            get { return _isSelected; }
            // Notifies on every assignment, including a repeat of the same value.
            set {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        #endregion


        #endregion

        #region Constructors

        public RemoteFile() {
            this.PropertyType = default(MobilePropertyType);
            // PhotoCount starts empty rather than null; the IProperty constructor overwrites it
            // only for InspectionPreview sources.
            this.PhotoCount = string.Empty;
        }

        public RemoteFile(IProperty ip)
            : this() {
            this.Name = ip.Name;
            // Assigned through the override, so TempLocalPCPath is derived from this value,
            // including the device-created marker case.
            this.LocalPCFilePath = ip.LocalPCFilePath;
            this.Address = ip.Address;
            this.Date = ip.Date;
            this.IsFinalised = ip.IsFinalised;
            this.ReportType = ip.ReportType;
            this.FilePath = ip.FilePath;
            InspectionPreview ip2 = ip as InspectionPreview;
            if(ip2 != null) {
                this.PhotoCount = ip2.PhotoCount;
            }
        }


        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        #endregion

        #region Operators

        /// <summary>
        /// Lets a Property be used wherever a RemoteFile is expected. Each conversion builds a new
        /// RemoteFile through the IProperty constructor.
        /// </summary>
        public static implicit operator RemoteFile(Property file) {
            return new RemoteFile(file);
        }

        #endregion

        #region Methods

        public void MakeZALDERENFile(string sFilePath) {
            // A blank path or a missing user profile returns without doing anything. Any exception
            // while building the form file is logged and not rethrown.
            if (String.IsNullOrWhiteSpace(sFilePath)) { return; }
            try {
                UserProfile up = UserProfile.SingletonInstance;
                if (up == null) { return; }
                string title = up.LocalSettings.GetFormTitle(this.ReportType);
                ZALDERENFormFile.MakeZALDERENFormFile(sFilePath, title);
                // Reached only after the form file was made, so TempLocalPCPath never points at a
                // file that failed to be created here.
                TempLocalPCPath = sFilePath;
            } catch (Exception ext) {
                ElneVo.DebugLogger.Logger.Append(ext);
            }
        }

        /// <summary>
        /// Determines if a file needs a Save As or update the original location.
        /// </summary>
        /// <returns></returns>
        public bool ShouldPromptForSave() {
            // Path.GetFileName returns null for a null path, so a null TempLocalPCPath makes the
            // method return false.
            string oldFilePath = Path.GetFileName(this.TempLocalPCPath);
            // Example: TempLocalPCPath "C:\Forms\Untitled3.frm" returns true because of the name
            // prefix, even if SaveType is UpdateOriginal, IsLive is true and the file exists.
            return (oldFilePath != null
                    && (this.SaveType == RemoteFile.SaveState.SaveAs
                        || !IsLive
                        || oldFilePath.StartsWith("Untitled", StringComparison.CurrentCultureIgnoreCase)
                        || !File.Exists(this.TempLocalPCPath)));
        }

		#endregion

		#region Save State

		public enum SaveState {
			None,
			UpdateOriginal,
			SaveAs,
		};
		/// <summary>
		/// Defaults to None, which does not by itself trigger a prompt in ShouldPromptForSave.
		/// </summary>
		public SaveState SaveType { get; set; }

        #endregion

        #region Serialization

        /// <summary>
        /// Hides the base member with new. The keys written here must match those read by the
        /// serialization constructor below.
        /// </summary>
        new public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Address", this.Address);
            info.AddValue("Date", this.Date);
            info.AddValue("ReportType", this.ReportType);
            info.AddValue("PropertyType", this.PropertyType);
            info.AddValue("LocalPath", LocalPCFilePath);
            info.AddValue("FilePath", this.FilePath);
            info.AddValue(TaskPropertyName, Task);
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one. Enum values are read as int
        /// and cast, and LocalPCFilePath goes through the override, so TempLocalPCPath is filled
        /// from it.
        /// </summary>
        public RemoteFile(SerializationInfo info, StreamingContext ctxt) {
            this.Address = (String)info.GetValue("Address", typeof(string));
            this.Date = (string)info.GetValue("Date", typeof(string));
            this.ReportType = (string)info.GetValue("ReportType", typeof(string));
            this.PropertyType = (MobilePropertyType)info.GetValue("PropertyType", typeof(int));
            LocalPCFilePath = (string)info.GetValue("LocalPath", typeof(string));
            this.FilePath = (string)info.GetValue("FilePath", typeof(string));

            Task = (Tasks)info.GetValue(TaskPropertyName, typeof(int));
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Orders by local path, then by address, then by report type, each ignoring case. For
        /// example, two files with the same path and the addresses "a St" and "B St" sort "a St"
        /// first.
        /// </summary>
        public int CompareTo(object obj) {
            RemoteFile sec = obj as RemoteFile;
            int comp = 0;

            comp = String.Compare(this.LocalPCFilePath, sec.LocalPCFilePath, true);
            if (comp != 0)
                return comp;

            comp = String.Compare(this.Address, sec.Address, true);
            if (comp != 0)
                return comp;

            comp = String.Compare(this.ReportType, sec.ReportType, true);
            return comp;
        }

        #endregion

        #region Static Methods

        public static readonly string RemoteFileDataFormat = "RemoteFile Data";

        /// <summary>
        /// Save a list of RemoteFiles to a file.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="pendingDownloads"></param>
        public static void SavePendingDownloads(string folderPath, List<RemoteFile> pendingDownloads) {
            if (string.IsNullOrWhiteSpace(folderPath)) return;

            // FileMode.Create overwrites any existing list. A blank folder path above skips
            // writing entirely.
            using (var fs = File.Open(Path.Combine(folderPath, DOWNLOAD_FILE), FileMode.Create)) {
                // Declares MobilePropertyType and Tasks as known types so the list's enum members
                // can be written and read; LoadPendingDownloads uses the same set.
                var serializer = new DataContractSerializer(typeof(List<RemoteFile>), new[] { typeof(MobilePropertyType), typeof(Tasks) });
                serializer.WriteObject(fs, pendingDownloads);
                fs.Close();
            }
        }

        /// <summary>
        /// Reads list of pending downloads, which are stored inside the download cache folder
        /// </summary>
        /// <param name="folderPath">The root folder to find the list.</param>
        /// <returns>Returns null if there is an error, or the list of downloads.</returns>
        public static List<RemoteFile> LoadPendingDownloads(string folderPath) {
            List<RemoteFile> list = null;
            if (string.IsNullOrWhiteSpace(folderPath)) return null;
            string pendingdownloadsfile = Path.Combine(folderPath, DOWNLOAD_FILE);
            // A blank folder or an absent file returns null. Errors from opening or reading the
            // file are not caught here.
            if (!File.Exists(pendingdownloadsfile)) return null;

            using (var fs = File.Open(pendingdownloadsfile, FileMode.Open)) {
                var serializer = new DataContractSerializer(typeof(List<RemoteFile>), new[] { typeof(MobilePropertyType), typeof(Tasks) });
                list = (List<RemoteFile>)serializer.ReadObject(fs);
                fs.Close();
            }

            return list;
        }

        /// <summary>
        /// If PendingDownloads file exists, delete.
        /// </summary>
        /// <param name="folderPath"></param>
        public static void DeletePendingDownloadFile(string folderPath) {
            if (string.IsNullOrWhiteSpace(folderPath)) return;

            string pendingdownloadsfile = Path.Combine(folderPath, DOWNLOAD_FILE);
            if (!File.Exists(pendingdownloadsfile)) return;

            try {
                // Delete failures are logged and not rethrown, so a caller cannot tell from the
                // call alone whether the file is gone.
                File.Delete(pendingdownloadsfile);
            } catch(Exception ex) {
                ElneVo.DebugLogger.Logger.Append(ex);
            }
        }
        #endregion

        #region Helper Properties
        /// <summary>
        /// Determines if the PropertyType is Live or Backup.
        /// </summary>
        public MobilePropertyType PropertyType { get; set; }

        /// <summary>
        /// Identifies if the device has already returned the Save File or not.
        /// </summary>
        public bool IsLive { get; set; }
        #endregion

        #region Helper Properties - IsCreatedOnDevice
        /// <summary>
        /// This determines if the file is a new file, not existing on the device.
        /// </summary>
        public bool IsCreatedOnDevice {
            get { return String.Equals(CREATED_ON_DEVICE, LocalPCFilePath, StringComparison.CurrentCultureIgnoreCase); }
        }
        #endregion
    }
}
