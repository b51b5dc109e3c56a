/*
 * Holds one user's preferences as an XmlSerializer-friendly object, with the XmlElement names
 * fixing the element names written to and read from the settings file. The constructor supplies
 * the values that any element absent from a loaded file keeps, while DefaultSettings builds a
 * fuller starting set, including the nested settings objects, for a user with no usable settings
 * file. The folder helpers build paths under a user settings folder, create them on disk, and in
 * the mobile inspections case copy the application's own folder tree into the user's folder so the
 * copies can be edited separately.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MiraTix.CALTETIA.Common;
using ElneVo;

#endregion

namespace MiraTix.Manager
{
    /// <summary>
    /// This class stores the basic user settings, and is designed to be serialized.
    /// </summary>
    [XmlRoot("UserSettings")]
    public class UserSettings
    {
        /// <summary>
        /// The two folder names carry a leading backslash because they are appended by plain string
        /// concatenation, e.g. "C:\Users\A" + "\Import" gives "C:\Users\A\Import"; IMAGES_FOLDER
        /// has none because it goes through Path.Combine.
        /// </summary>
        private const string MOBILE_INSPECTIONS_FOLDER_NAME = "\\MobileInspections";
        private const string IMPORT_FOLDER_NAME = "\\Import";
        private const string IMAGES_FOLDER = "Photos";

        /// <summary>
        /// Recomputed from Paths.SharedDirectory on every read rather than cached.
        /// </summary>
        public static string DefaultPhotosFolder =>
            Path.Combine(Paths.SharedDirectory, IMAGES_FOLDER);


        /// <summary>
        /// Backing field for LocalPhotosFolder; a blank value means "use DefaultPhotosFolder".
        /// </summary>
        private string _LocalPhotosFolder;

        /// <summary>
        /// XmlSerializer runs this parameterless constructor before applying the elements it finds,
        /// so these assignments are what a loaded object keeps for any element missing from the
        /// file. The nested Dictionary, Display, Library and MobileDevice settings are not set here
        /// and stay null unless the file or DefaultSettings supplies them.
        /// </summary>
        public UserSettings()
        {
            //Create Empty Filepaths for Forms. By default, a user does not have any Form Valuations, they need to manually create them.
            FormFilePaths = new List<string>();
            ActionRequestDateSettings = new ActionRequestDateSettings(0, 0, 2); //two month default
            MobileInspectionPath = string.Empty;
            MessagingSystemSettings = SettingsMessagingSystem.DefaultSettings;
            NextInspectionDateSettings = new ActionRequestDateSettings(0, 0, 3); //three months for next inspections
            FirstRun = true;
            ImportFolder = string.Empty;
            _LocalPhotosFolder = string.Empty;
            ColumnSettings = new ColumnSettings();
            NoteActions = true;
            ShowTips = true;
            ArchiveDateSettings = new ActionRequestDateSettings(0, 0, 6); //six months for archiving
            // A default-constructed DateTime, equal to DateTime.MinValue.
            LastAutoArchiveRun = new DateTime();
            DoNotShowMonitorPrompt = true;
            DoNotPromptCommentImport = false;
            LastSelectedNode = string.Empty;
            NoColourCoding = false;
        }

        [XmlElement("DictionarySettings")]
        public SettingsDictionary DictionarySettings { get; set; }

        [XmlElement("DisplaySettings")]
        public SettingsDisplay DisplaySettings { get; set; }

        [XmlElement("LibrarySettings")]
        public SettingsLibrary LibrarySettings { get; set; }

        [XmlElement("MobileDeviceSettings")]
        public SettingsMobileDevice MobileDeviceSettings { get; set; }

        [XmlElement("DefaultZALDERENFormsFolder")]
        public string DefaultZALDERENFormsFolder { get; set; }

        [XmlElement("NextInspectionDateSettings")]
        public ActionRequestDateSettings NextInspectionDateSettings { get; set; }

        [XmlElement("ActionRequestDateSettings")]
        public ActionRequestDateSettings ActionRequestDateSettings { get; set; }

        [XmlElement("MobileInspectionPath")]
        public string MobileInspectionPath { get; set; }

        [XmlElement("MessagingSystemSettings")]
        public SettingsMessagingSystem MessagingSystemSettings { get; set; }

        [XmlElement("ImportFolder")]
        public string ImportFolder { get; set; }

        [XmlElement("LocalPhotosFolder")]
        public string LocalPhotosFolder
        {
            // Reading the property replaces a blank value with DefaultPhotosFolder and stores it.
            // Serialization reads the property too, so a saved file always holds a non-blank
            // photos path.
            get
            {
                if (string.IsNullOrWhiteSpace(_LocalPhotosFolder))
                {
                    _LocalPhotosFolder = DefaultPhotosFolder;
                }
                return _LocalPhotosFolder;
            }
            set { _LocalPhotosFolder = value; }
        }

        [XmlElement("ColumnSettings")]
        public ColumnSettings ColumnSettings { get; set; }

        [XmlElement("NoteActions")]
        public bool NoteActions { get; set; }

        [XmlElement("ShowTips")]
        public bool ShowTips { get; set; }

        [XmlElement("FirstRun")]
        public bool FirstRun { get; set; }

        [XmlElement("LastAutoArchiveRunDate")]
        public DateTime LastAutoArchiveRun { get; set; }

        [XmlElement("ArchiveDateSettings")]
        public ActionRequestDateSettings ArchiveDateSettings { get; set; }

        [XmlElement("DoNotShowMonitorPrompt")]
        public bool DoNotShowMonitorPrompt { get; set; }

        [XmlElement("DoNotPromptCommentImport")]
        public bool DoNotPromptCommentImport { get; set; }

        [XmlElement("LoggingDirectory")]
        public string LoggingDirectory { get; set; }

        [XmlElement("LogLevel")]
        public LogLevel LogLevel { get; set; }

        [XmlElement("LastSelectedNode")]
        public string LastSelectedNode { get; set; }

        [XmlElement("NoColourCoding")]
        public bool NoColourCoding { get; set; }

        [XmlElement("StartManagerOnLogIn")]
        public bool StartManagerOnLogIn { get; set; }

        [XmlElement("LiteTheme")]
        public string LiteTheme { get; set; } = null;

        [XmlElement("LastRegoUsed")]
        public string LastRegoUsed { get; set; }

        /// <summary>
        /// These three have no XmlElement attribute, but as public read/write properties
        /// XmlSerializer still writes and reads them under their own names.
        /// </summary>
        public bool usesWindowsMobile { get; set; }
        public string pairedClientName { get; set; }
        public string TCPPortNum { get; set; }
        

        /// <summary>
        /// Not saved; after a load this holds only the empty list the constructor created.
        /// </summary>
        [XmlIgnore]
        public List<string> FormFilePaths { get; set; }

        /// <summary>
        /// Builds a new object on every access: the constructor's values apply first, then these
        /// overrides. ShowTips ends up false here although the constructor sets it true, and
        /// members not listed, such as FirstRun or the six-month ArchiveDateSettings, keep their
        /// constructor values.
        /// </summary>
        public static UserSettings DefaultSettings => new UserSettings
        {
            ActionRequestDateSettings = new ActionRequestDateSettings(0, 0, 2), //two month default
            DefaultZALDERENFormsFolder = string.Empty,
            MobileInspectionPath =  string.Empty,
            FormFilePaths = new List<string>(),
            NoteActions = true,
            ShowTips = false,
            DoNotShowMonitorPrompt = true,
            DoNotPromptCommentImport = false,
            LastSelectedNode = string.Empty,
            NoColourCoding = false,
            DictionarySettings = SettingsDictionary.DefaultSettings,
            DisplaySettings = SettingsDisplay.DefaultSettings,
            LibrarySettings = SettingsLibrary.DefaultSettings,
            MobileDeviceSettings = SettingsMobileDevice.DefaultSettings,
            MessagingSystemSettings = SettingsMessagingSystem.DefaultSettings,
            LoggingDirectory = string.Empty,
            LogLevel = LogLevel.None
        };

        /// <summary>
        /// Sets the path to where we import third party files - typically supported comments/actions files and ZALDEREN action files.
        /// </summary>
        /// <param name="pUserSettingsFolder"></param>
        public void SetDefaultImportFolder(string pUserSettingsFolder)
        {
            // With "C:\Users\A" as the argument, the folder checked, created and stored is
            // "C:\Users\A\Import".
            if (!Directory.Exists(pUserSettingsFolder + IMPORT_FOLDER_NAME))
            {
                Directory.CreateDirectory(pUserSettingsFolder + IMPORT_FOLDER_NAME);
            }

            ImportFolder = pUserSettingsFolder + IMPORT_FOLDER_NAME;
        }

        public void InitialisePhotosFolder()
        {
            // Reading LocalPhotosFolder fills in the shared default first, so with no folder set
            // this creates the shared photos folder.
            if (!Directory.Exists(LocalPhotosFolder))
            {
                Directory.CreateDirectory(LocalPhotosFolder);
            }
        }

        /// <summary>
        /// This is used to copy the base Mobile Inspections folder from the application folder into the user's settings folder,
        /// where the user can modify the copied files without affecting the originals.
        /// </summary>
        public void CreateMobileInspectionsFolder(string pUserSettingsFolder, string pAppStartupPath)
        {
            // An existing, present copy is kept as it is; its contents are not refreshed from the
            // application folder.
            if (MobileInspectionPath != string.Empty && Directory.Exists(MobileInspectionPath))
            {
                return;
            }

            //Create the folder
            if (!Directory.Exists(pUserSettingsFolder + MOBILE_INSPECTIONS_FOLDER_NAME))
            {
                Directory.CreateDirectory(pUserSettingsFolder + MOBILE_INSPECTIONS_FOLDER_NAME);
            }

            // Copies the application's MobileInspections tree into the user's copy, overwriting
            // files with the same names.
            RecursiveCopy(pAppStartupPath + MOBILE_INSPECTIONS_FOLDER_NAME,
                pUserSettingsFolder + MOBILE_INSPECTIONS_FOLDER_NAME);

            // Set even when the application folder is missing, since RecursiveCopy then returns at
            // once and leaves the user's folder empty.
            MobileInspectionPath = pUserSettingsFolder + MOBILE_INSPECTIONS_FOLDER_NAME;
        }

        //Copies the contents of the source directory into the destination directory, overwriting existing files.
        //For example copying from "C:\Temp" to "D:\Test" will copy the contents of Temp into "D:\Test"
        private static void RecursiveCopy(string originalDirectory, string destinationDirectory)
        {
            //Nothing to copy
            if (!Directory.Exists(originalDirectory))
            {
                // A missing source copies nothing and throws nothing.
                return;
            }

            //Recursively Run on Folders
            string[] findFoldersInOriginal = Directory.GetDirectories(originalDirectory);
            foreach (string subfolder in findFoldersInOriginal)
            {
                // Keeps the last path segment with its leading backslash, e.g.
                // "C:\App\MobileInspections\Forms" becomes "\Forms", which is then appended to the
                // destination path.
                string foldername = subfolder.Remove(0, subfolder.LastIndexOf("\\", StringComparison.Ordinal));

                if (!Directory.Exists(destinationDirectory + foldername))
                {
                    Directory.CreateDirectory(destinationDirectory + foldername);
                }

                // Depth-first: each subfolder's whole tree is copied before this folder's own
                // files.
                RecursiveCopy(subfolder, destinationDirectory + foldername);
            }

            //Perform the Copy Operation on Files
            string[] findFilesInOriginal = Directory.GetFiles(originalDirectory, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string filename in findFilesInOriginal)
            {
                string name = filename.Remove(0, filename.LastIndexOf("\\", StringComparison.Ordinal));
                // The third argument lets File.Copy overwrite an existing file at the destination
                // instead of throwing.
                File.Copy(filename, destinationDirectory + name, true);
            }
        }
    }
}
