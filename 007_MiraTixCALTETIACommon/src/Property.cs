/*
 * Property is the XML root "property" of one inspection record: XmlSerializer attributes map the
 * header fields, the tenant and owner, rooms with their items, comments, meter readings, format
 * columns and extra details. validFormat checks the required parts before use, calling
 * Person.validFormat for the tenant and Room.validFormat for each room. The CanAdd methods total
 * action requests of one kind across every item in every room against a fixed limit. The IProperty
 * members are XmlIgnore aliases over the same fields, and two static loaders pass a path or XML
 * text on to utils.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    #region Property
    [XmlRoot("property")]
    public class Property : IProperty
    {
        public const string MIRATIX_RUNNING_FILENAME = "MiraTix_Running.inf";
        public const string MIRATIX_MANAGER_SYNC_RUNNING_FILENAME = "Sync_Running.inf";
        public const string FILE_EXT = ".adli";

        /// <summary>
        /// The limit applies to each action kind separately: each CanAdd method sums a single kind
        /// across all rooms and compares that sum with this value.
        /// </summary>
        public const int MAX_NO_OF_ACTION_REQUEST_ENTRIES = 20; //form limit

        #region variables
        /// <summary>
        /// Values are numbered 0 to 7; both constructors start a property at NoPermissions, the
        /// last value.
        /// </summary>
        public enum EditPermissions { TenantOnly = 0, LessorOnly = 1, AgentOnly = 2, AgentAndComment = 3, TenantAndComment = 4, LessorAndComment = 5, All = 6, NoPermissions = 7}

        private List<PropertyFormatColumn> _FormatColumn;
        private EditPermissions m_ItemEditingPermissions;

        StringValue _PropertyCode;
        StringValue _Address;
        StringValue _Postcode;
        bool _finalised;

        StringValue _KeyNo;
        StringValue _DateSigning;
        /// <summary>
        /// KeyNo, DateSigning and the two inspection times are set by neither constructor, so they
        /// stay null until assigned or read from XML.
        /// </summary>
        StringValue _InpsectionTimeFrom;
        StringValue _InpsectionTimeTo;


        string _InspectionType;
        string _InspectionImageFile;
        StringValue _InspectionDate;
        StringValue _EntryConditions;
        string _FormTitle;

        string _DictionaryFile;
        Person _Tenant;
        Person _Owner;

        List<Room> _Rooms;
        List<Comment> _Comments;
        List<MeterReading> _MeterReadings;

        /// <summary>
        /// Both paths are exposed only through XmlIgnore properties, so the serializer neither
        /// reads them from nor writes them to the XML.
        /// </summary>
        string _xmlPath;
        string _formPath;

        /// <summary>
        /// Left null by both constructors, unlike the other lists.
        /// </summary>
        List<PropertyDetail> _propertyDetails;
        #endregion variables

        /// <summary>
        /// Creates every list empty except PropertyDetails and sets no header fields, so a fresh
        /// Property fails validFormat until address, inspection type, date, dictionary file, tenant
        /// and at least one format column are supplied.
        /// </summary>
        public Property()
        {
            _Rooms = new List<Room>();
            _Comments = new List<Comment>();
            _MeterReadings = new List<MeterReading>();
            _FormatColumn = new List<PropertyFormatColumn>();
            _finalised = false;
            this.m_ItemEditingPermissions = EditPermissions.NoPermissions;
        }

        /// <summary>
        /// Keeps the list and Person references exactly as passed, with no copying, and wraps each
        /// header string in a new StringValue. Its Value setter removes ESC characters (char 27),
        /// so those fields are stored without them, while InspectionType, InspectionImageFile,
        /// DictionaryFile and FormType are stored unchanged.
        /// </summary>
        public Property(List<PropertyFormatColumn> FormatColumn,
                        string PropertyCode,
                        string Address,
                        string Postcode,
                        string InspectionType,
                        string InspectionImageFile,
                        string InspectionDate,
                        string EntryConditions,
                        string DictionaryFile,
                        Person Tenant,
                        Person Owner,
                        List<Room> Rooms,
                        List<Comment> Comments,
                        List<MeterReading> MeterReadings,
                        string FormType)
        {
            _FormatColumn = FormatColumn;
            _PropertyCode = new StringValue { Value = PropertyCode };
            _Address = new StringValue { Value = Address };
            _Postcode = new StringValue { Value = Postcode };

            _InspectionType = InspectionType;
            _InspectionImageFile = InspectionImageFile;
            _InspectionDate = new StringValue { Value = InspectionDate };
            _EntryConditions = new StringValue { Value = EntryConditions };

            _DictionaryFile = DictionaryFile;
            _Tenant = Tenant;
            _Owner = Owner;
            _Rooms = Rooms;
            _Comments = Comments;
            _MeterReadings = MeterReadings;
            // The FormType argument becomes FormTitle.
            _FormTitle = FormType;
            _finalised = false;
            this.m_ItemEditingPermissions = EditPermissions.NoPermissions;
        }

        #region properties

        [XmlAttribute("finalised")]
        public bool Finalised
        {
            get { return _finalised; }
            set { _finalised = value; }
        }

        [XmlAttribute("type")]
        public string InspectionType
        {
            get { return _InspectionType; }
            set { _InspectionType = value; }
        }

        [XmlAttribute("icon")]
        public string InspectionImageFile
        {
            get { return _InspectionImageFile; }
            set { _InspectionImageFile = value; }
        }
        [XmlAttribute("FormTitle")]
        public string FormTitle
        {
            get { return _FormTitle; }
            set { _FormTitle = value; }
        }
            
        [XmlAttribute("dictionary")]
        public string DictionaryFile
        {
            get { return _DictionaryFile; }
            set { _DictionaryFile = value; }
        }

        /// <summary>
        /// The local path of the property Form The files are
        /// tansferred to this directory at start up.
        /// </summary>
        [XmlAttribute("localFormPath")]
        public string LocalFormPath
        {
            get { return _formPath; }
            set { _formPath = value; }
        }

        [XmlElement("code")]
        public StringValue PropertyCode
        {
            get { return _PropertyCode; }
            set { _PropertyCode = value; }
        }

        [XmlElement("date")]
        public StringValue InspectionDate
        {
            get { return _InspectionDate; }
            set { _InspectionDate = value; }
        }

        [XmlElement("address")]
        public StringValue Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        [XmlElement("postcode")]
        public StringValue Postcode
        {
            get { return _Postcode; }
            set { _Postcode = value; }
        }

        [XmlElement("KeyNo")]
        public StringValue KeyNo
        {
            get { return _KeyNo; }
            set { _KeyNo = value; }
        }

        [XmlElement("DateSigning")]
        public StringValue DateSigning
        {
            get { return _DateSigning; }
            set { _DateSigning = value; }
        }

        [XmlElement("InspectionTimeFrom")]
        public StringValue InpsectionTimeFrom
        {
            get { return _InpsectionTimeFrom; }
            set { _InpsectionTimeFrom = value; }
        }

        [XmlElement("InspectionTimeTo")]
        public StringValue InpsectionTimeTo
        {
            get { return _InpsectionTimeTo; }
            set { _InpsectionTimeTo = value; }
        }

        [XmlElement("entry")]
        public StringValue EntryConditions
        {
            get { return _EntryConditions; }
            set { _EntryConditions = value; }
        }

        /// <summary>
        /// Like the other lists here, XmlElement writes each entry as a repeated columnFormat
        /// element directly under property, with no wrapping element.
        /// </summary>
        [XmlElement("columnFormat")]
        public List<PropertyFormatColumn> PropertyFormatColumns
        {
            get { return _FormatColumn; }
            set { _FormatColumn = value; }
        }

        [XmlElement("comment")]
        public List<Comment> Comments
        {
            get { return _Comments; }
            set { _Comments = value; }
        }

        [XmlElement("meter")]
        public List<MeterReading> MeterReadings
        {
            get { return _MeterReadings; }
            set { _MeterReadings = value; }
        }

        /// <summary>
        /// Additional Property details
        /// </summary>
        [XmlElement("propertyDetail")]
        public List<PropertyDetail> PropertyDetails
        {
            get { return _propertyDetails; }
            set { _propertyDetails = value; }
        }

        [XmlElement("tenant")]
        public Person Tenant
        {
            get { return _Tenant; }
            set { _Tenant = value; }
        }

        [XmlElement("owner")]
        public Person Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        [XmlElement("room")]
        public List<Room> Rooms
        {
            get { return _Rooms; }
            set { _Rooms = value; }
        }


        /// <summary>
        /// The editing permissions of the items rows. 
        /// </summary>
        [XmlElement("EditPermissions")]
        public EditPermissions ItemEditingPermissions
        {
            get { return this.m_ItemEditingPermissions; }
            set { this.m_ItemEditingPermissions = value; }
        }

        /// <summary>
        /// The file path of the xml file. The property owns this value.
        /// </summary>
        [XmlIgnore]
        public string XMLPath
        {
            set { _xmlPath = value; }
            get { return _xmlPath; }
        }
        #endregion properties

        /// <summary>
        /// Ensures the property file has valid content
        /// </summary>
        /// <returns></returns>
        public bool validFormat()
        {
            // 3 checks - property object doesn't exist
            if (_FormatColumn == null || _Address == null || _InspectionType == null || _InspectionDate == null || _DictionaryFile == null || _Tenant == null || _Rooms == null) { return false; }
            // 2 & 3 checks - property doesn't have any items
            if (_FormatColumn.Count == 0 || !_Tenant.validFormat()) { return false; }

            // Reaching this line means the header fields, at least one format column and a named
            // tenant are present. All returns true for an empty list, so a property with no rooms
            // passes; otherwise every room needs a name and at least one item. Owner, postcode and
            // property code are never checked.
            return _Rooms.All(rm => rm.validFormat());
        }

        public override string ToString()
        {
            // Returns the inspection type text, which can be null on a property built with the
            // default constructor.
            return _InspectionType;
        }

        /// <summary>
        /// Checks if there is enough room to inset the ActionRequests in the forms.
        /// </summary>
        /// <param name="pActionRequestType"></param>
        /// <param name="pActionType"></param>
        /// <returns></returns>
        public bool CanAddActionRequest(ItemRecord.ActionRequestType pActionRequestType, out string pActionType)
        {
            // Starts false, so a request kind outside the three cases is reported as not addable.
            bool lCanAdd = false;
            // Set before the switch so the caller always receives a label: TenantAction gives
            // "Tenant", LessorAction "Lessor", AgentAction "Agent".
            pActionType = pActionRequestType.ToString().Replace("Action", "");
            switch (pActionRequestType)
            {
                case ItemRecord.ActionRequestType.AgentAction:
                    lCanAdd = CanAddAgentActionRequest();
                    break;
                case ItemRecord.ActionRequestType.TenantAction:
                    lCanAdd = CanAddTenantActionRequest();
                    break;
                case ItemRecord.ActionRequestType.LessorAction:
                    lCanAdd = CanAddLessorActionRequest();
                    break;
            }
            return lCanAdd;
        }

        /// <summary>
        /// This counts the existing lessor requests across all rooms and items. Because the test is
        /// &lt;, 20 existing requests returns false, so the total cannot pass 20. Null item
        /// lists or a null Rooms list will throw.
        /// </summary>
        public bool CanAddLessorActionRequest()
        {
            // An item adds its ActionRequests.Count only when its lessor list is non-null and
            // HasActions is true; the room paired in by SelectMany is not used in the sum. For
            // example, items holding 12 and 7 requests give 19, so one more may be added.
            int lActionRequests = Rooms.SelectMany(rRoom => rRoom.Items, (rRoom, irItem) => new { Rm = rRoom, Itm = irItem }).Where(w => w.Itm.LessorActions != null && w.Itm.LessorActions.HasActions).Select(w => w.Itm.LessorActions.ActionRequests.Count).Sum();
            return lActionRequests < MAX_NO_OF_ACTION_REQUEST_ENTRIES;
        }

        public bool CanAddTenantActionRequest()
        {
            // Same count as the lessor check but over TenantActions only; lessor and agent
            // requests never count toward this total, so each kind can reach the limit on its own.
            int lActionRequests = Rooms.SelectMany(rRoom => rRoom.Items, (rRoom, irItem) => new { Rm = rRoom, Itm = irItem }).Where(w => w.Itm.TenantActions != null && w.Itm.TenantActions.HasActions).Select(w => w.Itm.TenantActions.ActionRequests.Count).Sum();
            return lActionRequests < MAX_NO_OF_ACTION_REQUEST_ENTRIES;
        }

        public bool CanAddAgentActionRequest()
        {
            // Same count again over AgentActions; the result depends only on agent requests.
            int lActionRequests = Rooms.SelectMany(rRoom => rRoom.Items, (rRoom, irItem) => new { Rm = rRoom, Itm = irItem }).Where(w => w.Itm.AgentActions != null && w.Itm.AgentActions.HasActions).Select(w => w.Itm.AgentActions.ActionRequests.Count).Sum();
            return lActionRequests < MAX_NO_OF_ACTION_REQUEST_ENTRIES;
        }


        /// <summary>
        /// Maps the inspection type text to a number by case-insensitive substring tests. Null or
        /// blank gives 0, text containing "start" gives 1, otherwise text containing "end" gives 2,
        /// and anything else 0. Because "start" is tested first, "Start/End" gives 1, while
        /// "Weekend" contains "end" and gives 2.
        /// </summary>
        public int getPropType()
        {
            if(string.IsNullOrWhiteSpace(ReportType))
                return 0;
            if (ReportType.ToLower().Contains("start"))
                return 1;
            else if (ReportType.ToLower().Contains("end"))
                return 2;

            return 0;
        }

        #region IProperty Implementation
        [XmlIgnore]
        String IProperty.Address { set { Address.Value = value; } get { return Address.Value; } }
        [XmlIgnore]
        public String Name { set { } get { return String.Empty; } }
        [XmlIgnore]
        public String ReportType { set { InspectionType = value; } get { return InspectionType; } }
        [XmlIgnore]
        public String Date { set { InspectionDate.Value = value; } get { return InspectionDate.Value; } }
        [XmlIgnore]
        public String FilePath { get { return XMLPath; } set { XMLPath = value; } }
        [XmlIgnore]
        public String LocalPCFilePath { get { return LocalFormPath; } set { LocalFormPath = value; } }
        [XmlIgnore]
        public bool IsFinalised { get { return Finalised; } set { Finalised = value; } }
        [XmlIgnore]
        public string FileName { get { return FilePath.Substring(FilePath.LastIndexOf("/", StringComparison.Ordinal) + 1); } }
        #endregion IProperty Implementation

        public static Property LoadPropertyFromXmlFile(string filePath)
        {
            // Both loaders hand the work to utils; validFormat is not called here.
            return utils.LoadPropertyFromFile(filePath);
        }

        public static Property LoadPropertyFromXmlContent(string content)
        {
            return utils.LoadXmlFromString<Property>(content);
        }
    }
    #endregion
}
