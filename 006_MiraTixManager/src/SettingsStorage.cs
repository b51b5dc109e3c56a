/*
 * Holds the application's settings as plain classes that XmlSerializer can read and write: display
 * options, library folder monitoring, mobile device connection, and user email contacts. Each
 * class maps its public properties to XML attributes or elements. Most classes also have a static
 * DefaultSettings property that builds a new, pre-filled instance on every read. Callers therefore
 * get an independent object they can change without affecting later defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Windows.Forms;
using BrateNia;

namespace MiraTix.Manager
{
	/// <summary>
	/// The constructor sets the date filter off, with 0 days before today and 7 days after.
	/// DateIncrementList stays null until it is assigned or deserialized, so code that reads it
	/// from a constructed instance must handle null.
	/// </summary>
	public class SettingsDisplay
	{
        private int _recentInspectionMax;   // max number of recent inspections allowed to display
        private List<DateValue> _dateLists;
        private bool m_ApplyDateFilter;
        private int m_DefaultNumOfDaysPriorToTodayToDisplay;
        private int m_DefaultNumOfDayAfterTodayToDisplay;

        public SettingsDisplay ()
        {
            m_ApplyDateFilter = false;
            m_DefaultNumOfDaysPriorToTodayToDisplay = 0;
            m_DefaultNumOfDayAfterTodayToDisplay = 7;
        }

		[XmlAttribute("recentInspectionMax")]
		public int RecentInspectionMax 
		{
			get { return _recentInspectionMax; }
			set { _recentInspectionMax = value; }
		}

        [XmlAttribute("ApplyDateFilter")]
        public bool ApplyDateFilter
        {
            get { return m_ApplyDateFilter; }
            set { m_ApplyDateFilter = value; }
        }

        [XmlAttribute("DefaultNumOfDaysPriorToTodayToDisplay")]
        public int DefaultNumOfDaysPriorToTodayToDisplay
        {
            get { return m_DefaultNumOfDaysPriorToTodayToDisplay; }
            set { m_DefaultNumOfDaysPriorToTodayToDisplay = value; }
        }

        [XmlAttribute("DefaultNumOfDayAfterTodayToDisplay")]
        public int DefaultNumOfDayAfterTodayToDisplay
        {
            get { return m_DefaultNumOfDayAfterTodayToDisplay; }
            set { m_DefaultNumOfDayAfterTodayToDisplay = value; }
        }

        /// <summary>
        /// Because this is XmlElement on a list with no XmlArray wrapper, each DateValue is written
        /// as its own repeated dateIncrementList element directly inside the parent element.
        /// </summary>
        [XmlElement("dateIncrementList")]
        public List<DateValue> DateIncrementList
        {
            get { return _dateLists; }
            set { _dateLists = value; }
        }

    
        /// <summary>
        /// Builds a new list of four DateValue entries on every read, each with a label and three
        /// numbers, and sets the display limit to 20. The other values repeat the constructor's
        /// values.
        /// </summary>
        public static SettingsDisplay DefaultSettings
        {
            get
            {
                SettingsDisplay TheCfg = new SettingsDisplay();
                List<DateValue> lists = new List<DateValue>();
                lists.Add(new DateValue("(+ 4 Wks)", 28, 0, 0));
                lists.Add(new DateValue("(+ 6 Mths)", 0, 6, 0));
                lists.Add(new DateValue("(+ 12 Mths)", 0, 12, 0));
                lists.Add(new DateValue("(+ 18 Mths)", 0, 18, 0));

                TheCfg.RecentInspectionMax = 20;
                TheCfg.DateIncrementList = lists;
                TheCfg.ApplyDateFilter = false;
                TheCfg.DefaultNumOfDaysPriorToTodayToDisplay = 0;
                TheCfg.DefaultNumOfDayAfterTodayToDisplay = 7;

                return TheCfg;

            }
        }

	}

    public class SettingsLibrary
    {
        /// <summary>
        /// These three codes are the only titles GetActionRequestFormTitle can return.
        /// </summary>
        private const string LESSOR_ACTION_REQUEST_FORM_HEADER = "AU-ALL-RE-PM-001";
        private const string TENANT_ACTION_REQUEST_FORM_HEADER = "AU-ALL-RE-PM-002";
        private const string AGENT_ACTION_REQUEST_FORM_HEADER = "AU-ALL-RE-PM-003";

        private List<string> _folderMonitorLocationsOld;
		private List<MonitorFolder> _folderMonitorLocations;
        private bool _monitorFolders;

      
		/// <summary>
		/// Two lists are kept under different element names, folderMonitorLocations for plain
		/// strings and folderMonitorLocationsNew for MonitorFolder items. Both are written as flat
		/// sequences of repeated elements with no wrapper.
		/// </summary>
		[XmlElement("folderMonitorLocations")] 
        public List<string> MonitorLocationsOld
		{
			get { return _folderMonitorLocationsOld; }
			set { _folderMonitorLocationsOld = value; }
		}

        [XmlElement("folderMonitorLocationsNew")]
        public List<MonitorFolder> MonitorLocations
        {
            get { return _folderMonitorLocations; }
            set { _folderMonitorLocations = value; }
        }

        [XmlAttribute("monitorFolders")]
        public bool MonitorFolders
		{
			get { return _monitorFolders; }
			set { _monitorFolders = value; }
		}

        /// <summary>
        /// Only MonitorLocations is set to an empty list here. MonitorLocationsOld is left null, so
        /// XmlSerializer writes no folderMonitorLocations elements for a default instance.
        /// </summary>
        public static SettingsLibrary DefaultSettings
		{
			get
			{
                return new SettingsLibrary() { MonitorLocations = new List<MonitorFolder>(), MonitorFolders = false };
			}
		}

        /// <summary>
        /// Maps each of the three known request types to its form code, for example Tenant gives
        /// "AU-ALL-RE-PM-002". Any other value, such as an integer cast to the enum, reaches the
        /// default branch. That branch throws a plain Exception whose message includes the value.
        /// </summary>
        public static string GetActionRequestFormTitle(LibraryItem.enumActionRequestType pActionRequestType)
        {
            string TheFormTitle = string.Empty;
            
            switch (pActionRequestType)
            {
                case LibraryItem.enumActionRequestType.Lessor:
                    TheFormTitle = LESSOR_ACTION_REQUEST_FORM_HEADER;
                    break;
                case LibraryItem.enumActionRequestType.Tenant:
                    TheFormTitle = TENANT_ACTION_REQUEST_FORM_HEADER;
                    break;
                case LibraryItem.enumActionRequestType.Agent:
                    TheFormTitle = AGENT_ACTION_REQUEST_FORM_HEADER;
                    break;
                default:
                    throw new Exception("Cannot get Form Title for Action Request Report Type: " + pActionRequestType.ToString() + ".");
            }

            return TheFormTitle;
        }
	}

    public class SettingsMobileDevice
    {
        /// <summary>
        /// PromptTask is stored in XML as the member name, for example "SaveAs". A field with no
        /// value set holds Overwrite, the first member.
        /// </summary>
        public enum enumTask { Overwrite, SaveAs, Nothing}
        private bool _checkDeviceOnStartUp;
        private bool _PromptFromPDAToPC;
        private enumTask _PromptTask;
        private bool _PDAUpdateAvailable;
        private int m_PortNo;
        private int m_GlobalTimeout;
        private bool m_LogginOn;

        /// <summary>
        /// XmlSerializer calls this parameterless constructor before applying attributes. Any
        /// attribute missing from the XML therefore keeps these values: port 2658, timeout 10000
        /// and logging off. The flags keep false and PromptTask keeps Overwrite.
        /// </summary>
        public SettingsMobileDevice()
        {
            m_PortNo = 2658;
            m_GlobalTimeout = 10000;
            m_LogginOn = false;
        }

        [XmlAttribute("checkDeviceOnStartUp")]
		public bool CheckDeviceOnStartUp 
		{
			get { return _checkDeviceOnStartUp; }
			set { _checkDeviceOnStartUp = value; }
		}

        [XmlAttribute("PromptFromPDAToPC")]
        public bool PromptFromPDAToPC 
		{
			get { return _PromptFromPDAToPC; }
			set { _PromptFromPDAToPC = value; }
		}

        [XmlAttribute("PromptTask")]
        public enumTask PromptTask
        {
            get { return _PromptTask; }
            set { _PromptTask = value; }
        }

        [XmlAttribute("PDAUpdateAvailable")]
        public bool PDAUpdateAvailable
        { 
			get { return _PDAUpdateAvailable; }
			set { _PDAUpdateAvailable = value; }
        }

        [XmlAttribute("PortNo")]
        public int PortNo
        {
            get { return m_PortNo; }
            set { m_PortNo = value; }
        }

        [XmlAttribute("GlobalTimeout")]
        public int GlobalTimeout
        {
            get { return m_GlobalTimeout; }
            set { m_GlobalTimeout = value; }
        }

        [XmlAttribute("LoggingOn")]
        public bool LoggingOn
        {
            get { return m_LogginOn; }
            set { m_LogginOn = value; }
        }


        /// <summary>
        /// This gives GlobalTimeout 5000, not the constructor's 10000, and turns the startup check
        /// and prompt on with SaveAs. A default instance therefore differs from one created with
        /// new or deserialized from XML that lacks those attributes.
        /// </summary>
        public static SettingsMobileDevice DefaultSettings
        {
            get
            {
                return new SettingsMobileDevice()
                {
                    CheckDeviceOnStartUp=true
                    , PromptFromPDAToPC=true
                    , PromptTask= enumTask.SaveAs
                    , PDAUpdateAvailable=false
                    , PortNo=2658
                    , GlobalTimeout=5000
                    , LoggingOn = false
                };
            }
        }
               
    }

    /// <summary>
    /// Serialized with EmailContacts as the root element. The constructor starts both addresses as
    /// empty strings and the list as empty, so they are non-null unless a caller assigns null.
    /// </summary>
    [XmlRoot("EmailContacts")]
    public class UserEmailContacts
    {
        private string m_DefaultMailFrom;
        private string m_DefaultMailTo;
        private List<string> m_Contacts;

        public UserEmailContacts()
        {
            m_DefaultMailFrom = string.Empty;
            m_DefaultMailTo = string.Empty;
            m_Contacts = new List<string>();
        }

        [XmlElement("DefaultMailFrom")]
        public string DefaultMailFrom
        {
            get { return m_DefaultMailFrom; }
            set { m_DefaultMailFrom = value; }
        }

        [XmlElement("DefaultMailTo")]
        public string DefaultMailTo
        {
            get { return m_DefaultMailTo; }
            set { m_DefaultMailTo = value; }
        }

        /// <summary>
        /// Each address is written as its own repeated Contacts element, with no wrapping element
        /// around the list.
        /// </summary>
        [XmlElement("Contacts")]
        public List<string> Contacts
        {
            get { return m_Contacts; }
            set { m_Contacts = value; }
        }       
    }
}
