using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using MiraTix.CALTETIA.Common;
using System.Windows.Forms;

namespace MiraTix.Manager
{
    /// <summary>
    /// Settings Object created for serialization
    /// </summary>
    [XmlRoot("settings")]
    public class Settings
    {
        /// <summary>
        /// File folder for replication files
        /// </summary>
        private const String _MiraTix_SETUP_FILES = "\\SetupMiraTix";

        /// <summary>
        /// File folder for PDA .NETCFv2 installation files
        /// </summary>
        private const String _NETCFv2_SETUP_FILES = "\\SetupNETCFv2";

        /// <summary>
        /// Folder where MiraTix loads ZALDEREN forms
        /// </summary>
        private const String _LocalTemplatesFolder = "\\MobileTemplates";

        /// <summary>
        /// Folder where MiraTix saves Inspections
        /// </summary>
        private const String _LocalInspectionsFolder = "\\MobileInspections";


        /// <summary>
        /// Constructor
        /// </summary>
        public Settings()
        {
            // Not stored in XML, so after loading it is always a new empty list.
            FormFilePaths = new List<string>();

            // These are the defaults used when the file has no ActionRequestDateSettings element.
            // The other sub-settings stay null unless the file holds them.
            ActionRequestDateSettings = new ActionRequestDateSettings(0, 0, 2);
            // Depreciated is a stored setting. The constructor only gives it a starting value of
            // false.
            Depreciated = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pDefaultZALDERENFormsFolder">Folder where the managed PC looks for original ZALDEREN forms</param>
        public Settings(SettingsDictionary dictSettings, SettingsDisplay dispSettings, SettingsLibrary libSettings, SettingsMobileDevice mobileDeviceSettings, String pDefaultZALDERENFormsFolder, ActionRequestDateSettings pActionRequestDateSettings)
        {
            DisplaySettings = dispSettings;
            DictionarySettings = dictSettings;
            LibrarySettings = libSettings;
            MobileDeviceSettings = mobileDeviceSettings;
            // The value is stored as given and not checked.
            DefaultZALDERENFormsFolder = pDefaultZALDERENFormsFolder;
            FormFilePaths = new List<string>();
            ActionRequestDateSettings = pActionRequestDateSettings;
            Depreciated = false;
        }


        /// <summary>
        /// The DictionarySettings
        /// </summary>
        [XmlElement("dictionarySettings")]
        public SettingsDictionary DictionarySettings
        {
            get;
            set;
        }

        /// <summary>
        /// The DisplaySettings
        /// </summary>
        [XmlElement("displaySettings")]
        public SettingsDisplay DisplaySettings
        {
            get;
            set;
        }

        /// <summary>
        /// The LibrarySettings
        /// </summary>
        [XmlElement("librarySettings")]
        public SettingsLibrary LibrarySettings
        {
            get;
            set;
        }

        /// <summary>
        /// The MobileDeviceSettings
        /// </summary>
        [XmlElement("mobileDeviceSettings")]
        public SettingsMobileDevice MobileDeviceSettings
        {
            get;
            set;
        }



        /// <summary>
        /// Folder where MiraTix_SETUP_FILES are located
        /// </summary>
        [XmlElement("miraTix_SETUP_FILES")]
        public string MiraTix_SETUP_FILES
        {
            get
            {
                return _MiraTix_SETUP_FILES;
            }
        }

        /// <summary>
        /// Folder where NETCFv2_SETUP_FILES are located
        /// </summary>
        [XmlElement("nETCFv2_SETUP_FILES")]
        public string NETCFv2_SETUP_FILES
        {
            get
            {
                return _NETCFv2_SETUP_FILES;
            }
        }

        /// <summary>
        /// Folder where MiraTix loads ZALDEREN forms
        /// </summary>
        [XmlElement("localTemplatesFolder")]
        public string LocalTemplatesFolder
        {
            // The constants start with a backslash so they can be added straight onto a base
            // folder path.
            get
            {
                return _LocalTemplatesFolder;
            }
        }

        /// <summary>
        /// Folder where MiraTix saves Inspections
        /// </summary>
        [XmlElement("localInspectionsFolder")]
        public string LocalInspectionsFolder
        {
            get
            {
                return _LocalInspectionsFolder;
            }
        }

        /// <summary>
        /// Folder where the managed PC looks for original ZALDEREN forms
        /// </summary>
        [XmlElement("DefaultZALDERENFormsFolder")]
        public string DefaultZALDERENFormsFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Without an attribute, this is stored under an element named after the property.
        /// </summary>
        public ActionRequestDateSettings ActionRequestDateSettings
        {
            get;
            set;
        }

        [XmlIgnore]
        public List<string> FormFilePaths
        {
            get;
            set;
        }

        [XmlElement("Depreciated")]
        public bool Depreciated
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Settings Object - Only used for display purposes
    /// </summary>
    public class SettingsDictionary
    {
        /// <summary>
        /// Dictionary Version
        /// </summary>
        private String m_DictionaryVersion;

        /// <summary>
        /// Whether files have been downloaded
        /// </summary>
        private Boolean m_FilesDownloaded;

        /// <summary>
        /// Whether merge has been complete
        /// </summary>
        private Boolean m_MergeComplete;

        /// <summary>
        /// Date that the last update check was performed
        /// </summary>
        private DateTime m_LastCheckDate;

        /// <summary>
        /// Whether the agent should check for Web Updates or not
        /// </summary>
        private Boolean m_CheckForWebUpdates;

        /// <summary>
        /// Whether log errors
        /// </summary>
        private Boolean m_LoggingOn;

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsDictionary()
        {
            // LoggingOn would already be false by default. This line makes the starting state
            // explicit.
            LoggingOn = false;
        }

        /// <summary>
        /// Dictionary Version
        /// </summary>
        [XmlAttribute("DictionaryVersion")]
        public String DictionaryVersion
        {
            get
            {
                // Null and empty both read as "0.0.0", so an empty stored version never reads back
                // as empty.
                if (this.m_DictionaryVersion == null || this.m_DictionaryVersion == String.Empty)
                {
                    return "0.0.0";
                }
                else
                {
                    return this.m_DictionaryVersion;
                }
            }

            set
            {
                this.m_DictionaryVersion = value;
            }
        }

        /// <summary>
        /// Whether files have been downloaded
        /// </summary>
        [XmlAttribute("FilesDownloaded")]
        public Boolean FilesDownloaded
        {
            get
            {
                return this.m_FilesDownloaded;
            }

            set
            {
                this.m_FilesDownloaded = value;
            }
        }

        /// <summary>
        /// Whether merge complete
        /// </summary>
        [XmlAttribute("MergeComplete")]
        public Boolean MergeComplete
        {
            get
            {
                return this.m_MergeComplete;
            }

            set
            {
                this.m_MergeComplete = value;
            }
        }

        /// <summary>
        /// Date last updated
        /// </summary>
        [XmlAttribute("LastCheckDate")]
        public DateTime LastCheckDate
        {
            get
            {
                return this.m_LastCheckDate;
            }

            set
            {
                this.m_LastCheckDate = value;
            }
        }

        /// <summary>
        /// Whether the agent should check for Web updates or not
        /// </summary>
        [XmlAttribute("CheckForWebUpdates")]
        public Boolean CheckForWebUpdates
        {
            get
            {
                return this.m_CheckForWebUpdates;
            }

            set
            {
                this.m_CheckForWebUpdates = value;
            }
        }

        /// <summary>
        /// Whether logging is on
        /// </summary>
        [XmlAttribute("LoggingOn")]
        public Boolean LoggingOn
        {
            get
            {
                return this.m_LoggingOn;
            }

            set
            {
                this.m_LoggingOn = value;
            }
        }

        /// <summary>
        /// Default settings for the object
        /// </summary>
        public static SettingsDictionary DefaultSettings
        {
            // Each call returns a new instance, so changing one result does not change the
            // defaults. LastCheckDate is the earliest possible DateTime, so it compares as earlier
            // than any real check date.
            get
            {
                return new SettingsDictionary() { DictionaryVersion = "0.0.0", FilesDownloaded = true, MergeComplete = true, LastCheckDate = DateTime.MinValue, CheckForWebUpdates = true, LoggingOn = false };
            }
        }
    }
}
