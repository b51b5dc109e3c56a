/*
 * Wraps one form file on disk and defines two XML-serializable settings classes.
 * LibraryItemFileManager holds a path and a file object: the object is loaded on first use through
 * ZALDERENFile.LoadFile, or built in memory by the three-argument constructor. Its info is copied
 * into a separate info object on Load and copied back on Save. Saving and adding images first swap
 * the held object for a ZALDERENAttachmentFile when the loaded one cannot hold attachments.
 * FieldAssociations and FormDefinition are plain property bags read from and written to XML
 * attributes, and FormDefinition carries its list settings as single XML-safe strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using TorvoVan;
using BrateNia;
using File = TorvoVan.FileFunctions;

namespace MiraTix.Manager
{
    #region Library Item File Manager Class
    
    /// <summary>
    /// Owns the file object it creates or loads and disposes it in Dispose; _fileObject and
    /// _fileInfo are the state shared by every member below.
    /// </summary>
    public class LibraryItemFileManager : IDisposable
    {
        /// <summary>
        /// Set at the end of Dispose(bool) so that a second Dispose call returns at once.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Null after the two-argument constructor until Load runs;
        /// ConvertFileObjectToContainerFileIfNeeded may later replace it with a different object.
        /// </summary>
        private IADLFile _fileObject;
        private string _filename; // Full path.
        /// <summary>
        /// Filled from the file object's info on Load and pushed back into the file object by Save;
        /// edits made here reach disk only through Save.
        /// </summary>
        private RealEstateZALDERENFileInfo _fileInfo;

        /// <summary>
        /// Get/Set the file information object.
        /// </summary>
        public RealEstateZALDERENFileInfo FileInfo
        {
            get
            {
                // Created on first read when nothing set it, so a caller always gets an object,
                // but an empty one if Load has not run yet.
                return _fileInfo ?? (_fileInfo = new RealEstateZALDERENFileInfo());
            }
            set
            {
                _fileInfo = value;
            }
        }

        #region Constructors

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="pFilename">The filename of the ZALDEREN_Form_File.</param>
        /// <param name="pFileFunctions">The FileFunctions.</param>
        public LibraryItemFileManager(string pFilename, File pFileFunctions)
        {
            // Leaves the file object null so that the first read of FormFields, FormTitle or
            // Images, or a Save, loads it from _filename.
            _filename = pFilename;
            _fileObject = null;
        }

        public LibraryItemFileManager(string pFilename, string pFormTitle, File pFileFunctions)
        {
            _filename = pFilename;
            // Builds a new in-memory form file for the given path and title instead of reading the
            // path, so nothing is loaded from disk here.
            _fileObject = new ZALDERENFormFile(_filename, true, pFormTitle);
        }
        #endregion

        #region ZALDEREN Form File Methods

        /// <summary>
        /// Load the ZALDEREN_Form_File properties.
        /// </summary>
        public void Load()
        {
            try
            {
                // On success the loaded object replaces whatever _fileObject held before.
                _fileObject = ZALDERENFile.LoadFile(_filename);
            }
            catch (UnauthorizedAccessException)
            {
                // Access failures are rethrown unchanged so callers can tell a permission problem
                // from a bad file format.
                throw;
            }
            catch (System.IO.IOException)
            {
                // I/O failures, such as a missing or locked file, are also rethrown unchanged
                // rather than wrapped.
                throw;
            }
            catch (Exception exc)
            {
                // Any other failure is treated as a format problem: it is logged, then rethrown
                // wrapped with the original kept as the inner exception.
                Log.Print(exc);
                throw new Exception("File is not a Valid ZALDERENForm File and cannot be loaded.", exc);
            }

            // Re-load the file info.
            _fileInfo = new RealEstateZALDERENFileInfo(_fileObject.Info);
        }

        /// <summary>
        /// Save the ZALDEREN_Form_File.
        /// </summary>
        public void Save()
        {
            // Failures are only logged here; the caller of this overload gets no error back.
            Exception error;
            this.Save(out error);
        }

        /// <summary>
        /// Save the ZALDEREN_Form_File.
        /// </summary>
        /// <param name="error">The error.</param>
        public void Save(out Exception error)
        {
            // Null on return means the save succeeded.
            error = null;
            try
            {
                // Runs before the info copy because it may replace _fileObject; copying afterwards
                // puts the values into the object that is actually saved. It also loads the file
                // if nothing is loaded yet.
                this.ConvertFileObjectToContainerFileIfNeeded();
                _fileObject.Info.SetValuesFromInfo(_fileInfo);
                _fileObject.Save();
            }
            catch (Exception ex)
            {
                Log.Print(ex);;
                // Every exception, including the wrapped one from Load, comes back through error
                // instead of being thrown.
                error = ex;
            }
        }

        /// <summary>
        /// Get/Set the filename for the file (full path).
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            set
            {
                // Also moves the held file object's path, so the next Save writes to the new
                // location. The setter does not load, so a file object must already exist.
                _filename = value;
                _fileObject.FilePath = _filename;
            }
        }

        /// <summary>
        /// Get/Set the file form fields.
        /// </summary>
        public Dictionary<string, string> FormFields
        {
            get
            {
                // First access loads from disk; a failure inside Load throws out of this getter.
                if (_fileObject == null) { Load(); }
                return _fileObject == null ? null : _fileObject.FormFields;
            }
            set
            {
                // Loads first so the assignment goes into the file object read from disk and not
                // into nothing.
                if (_fileObject == null) { Load(); }
                if (_fileObject != null)
                    _fileObject.FormFields = value;
            }
        }

        /// <summary>
        /// Get/Set the form title (e.g. 'Entry Condition Report').
        /// </summary>
        public string FormTitle
        {
            get
            {
                if (_fileObject == null)
                {
                    // Same lazy load as FormFields, so reading the title alone is enough to read
                    // the whole file.
                    Load();
                }
                return _fileObject == null ? null : _fileObject.FormTitle;
            }
            set
            {
                if (_fileObject == null)
                {
                    Load();
                }
                if (_fileObject != null)
                    _fileObject.FormTitle = value;
            }
        }

        /// <summary>
        /// Filters the file's attachments down to images. The query is deferred, so it runs when
        /// enumerated, against the object that _fileObject held when the getter ran.
        /// </summary>
        public IEnumerable<ZALDERENFileAttachmentHeader> Images
        {
            get
            {
                if (_fileObject == null)
                {
                    // Loads on first use like the other properties; the null result after this
                    // covers a load that leaves no object.
                    Load();
                }
                if (_fileObject == null)
                {
                    return null;
                }
                return from x in _fileObject.Attachments where x.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.Image select x;
            }
        }

        /// <summary>
        /// Adds an image file from disk and ties it to a form field; failures are logged and not
        /// thrown, so the caller cannot tell whether the image was added.
        /// </summary>
        public void AddImageAttachment(string filePath, string associatedFieldName)
        {
            // Only an attachment-capable object accepts attachments, so the conversion (and a load
            // if needed) comes before the add.
            this.ConvertFileObjectToContainerFileIfNeeded();
            try
            {
                // A false return is logged as a file-not-found exception naming the path.
                if (!_fileObject.AddAttachment(filePath, associatedFieldName))
                {
                    Log.Print(new System.IO.FileNotFoundException("Could not find the image file: " + filePath));
                }
            }
            catch (Exception exc)
            {
                Log.Print(exc);
            }
        }

        /// <summary>
        /// Copy an image from another ZALDERENFormFile (like if copying a form from one PC to another).
        /// </summary>
        /// <param name="imageAttachment"></param>
        public void CopyImageAttachment(ZALDERENFileAttachmentHeader imageAttachment, string toAssociatedFieldName)
        {
            // Conversion first, as in AddImageAttachment, so the duplicate check and the add both
            // use the attachment-capable object.
            this.ConvertFileObjectToContainerFileIfNeeded();
            // An attachment with the same Filename and the same target field, both compared
            // case-insensitively with the current culture, counts as a duplicate and nothing is
            // added. Example: "Kitchen.JPG" for field "photo1" matches an existing "kitchen.jpg"
            // on "Photo1".
            if (_fileObject?.Attachments.FirstOrDefault(x => x.Filename.Equals(imageAttachment.Filename, StringComparison.CurrentCultureIgnoreCase) && x.AssociatedField.Equals(toAssociatedFieldName, StringComparison.CurrentCultureIgnoreCase)) != null)
            {
                return;
            }
            // Copies each shown header value from the source except the field, which becomes
            // toAssociatedFieldName, so one image can be attached under a different field.
            var newImage = new ZALDERENFileAttachmentHeader
            {
                AssociatedField = toAssociatedFieldName, 
                Attachment = imageAttachment.Attachment, 
                Description = imageAttachment.Description, 
                Filename = imageAttachment.Filename, 
                OriginalDirectory = imageAttachment.OriginalDirectory, 
                OriginalFileName = imageAttachment.OriginalFileName, 
                TypeOfAttachment = imageAttachment.TypeOfAttachment
            };
            try
            {
                _fileObject?.AddAttachment(newImage);
            }
            catch (Exception exc)
            {
                // The failure is logged with the image name, target field and inner exception, and
                // nothing is rethrown.
                Log.Print(new Exception($"Could not copy the image file: {newImage.Filename} to field: {newImage.AssociatedField}", exc));
            }
        }
        #endregion

        #region Private Helper Methods.

        /// <summary>
        /// Called by Save, AddImageAttachment and CopyImageAttachment; after it returns,
        /// _fileObject is loaded and reports that it supports attachments, or has been rebuilt as
        /// an attachment file.
        /// </summary>
        private void ConvertFileObjectToContainerFileIfNeeded()
        {
            // Files that cannot hold attachments are rebuilt as a ZALDERENAttachmentFile from the
            // current form file, and that new object replaces _fileObject. Anything still holding
            // the old object, such as an Images query built earlier, keeps reading the old one.
            if (_fileObject == null) { Load(); }
            // Objects that already hold attachments are kept as they are, so repeated calls do no
            // further work.
            if (_fileObject.SupportsAttachments()) { return; }
            // Create a new ZALDERENAttachmentFile, converting from the ZALDERENFormFile.
            _fileObject = new ZALDERENAttachmentFile(_fileObject as ZALDERENFormFile);
        }
        #endregion

        #region Dispose Methods

        /// <summary>
        /// Disposes.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the file object; SuppressFinalize tells the runtime this
            // instance needs no finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool isDisposing)
        {
            // Does work only for an explicit dispose, and only once; later calls return here.
            if (!isDisposing || _isDisposed) { return; }
            // Get rid of managed resources.
            _filename = null;
            if (_fileObject != null)
            {
                // The file object is disposed and cleared, so after disposal both it and _filename
                // are null.
                _fileObject.Dispose();
                _fileObject = null;
            }

            _isDisposed = true;
        }
        #endregion
    }

    #endregion
    /// <summary>
    /// This class is for mapping field names as specified in a field definition xml file
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot("FieldAssociations")]
    public class FieldAssociations
    {
        #region Enumerations
        /// <summary>
        /// Default is 0 and the others follow in declaration order, so PropertyAddress is 1 and
        /// DateSigning is 15; inserting a member shifts the numbers of every member after it.
        /// </summary>
        public enum ZALDERENFieldType
        {
            Default = 0,

            PropertyAddress,
            
            PropertyPCode,
            
            OwnerName,
            
            OwnerPhone,
            
            OwnerAddress,
            
            OwnerPCode,
            
            TenantName,
            
            TenantPhone,
            
            TenantAddress,
            
            TenantPCode,
            
            InspectionDate,

            InspectionDateStart,
            
            InspectionDateEnd,
            
            KeyNo,
            
            DateSigning
        };

        #endregion Enumerations
        #region Data
        #region private Data
        //Field Name Members
        private string m_OwnerName = null;
        /// <summary>
        /// Each field stays null when its XML attribute is absent, and XmlSerializer does not write
        /// an attribute for a null string.
        /// </summary>
        private string m_TenantName = null;
        private string m_Address = null;
        private string m_InspectionDate = null;
        private string m_NextInspectionDate = null;
        private string m_Mobile = null;
        private string m_Completed = null;
        private string m_HasActions = null;
        private string m_ZALDERENSource = null;
        private string m_LastInspectionDate = null;
        private string m_AddressPCode = null;
        private string m_TenantPhone = null;
        private string m_TenantAddress = null;
        private string m_TenantPCode = null;
        private string m_OwnerPhone = null;
        private string m_OwnerAddress = null;
        private string m_OwnerPCode = null;
        private string m_InspectionTimeFrom = null;
        private string m_InspectionTimeTo = null;
        private string m_PropertyCode = null;
        private string m_OwnerCode = null;
        private string m_TenantCode = null;
        private string m_Scheduled = null;
        private string m_Finalised = null;
        private string m_EVR = null;
        private string m_OutputFilePath = null;
        private string m_AutoPDFFilePath = null;
        private string m_Group = null;
        private string m_KeyNo = null;
        private string _DateSigning = null;
        private string _sourceProduct = null;
        private string _agentNameFieldNames = null;
        private string _clientNumFieldNames = null;
        #endregion private Data
        #endregion Data
        #region Methods
        #region Constructor /destructor
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before it
        /// fills the properties.
        /// </summary>
        public FieldAssociations() { }
        ~FieldAssociations() { }
        #endregion Constructor Destructor
        #endregion Methods

        #region Propeties
        #region XML Public Propeties
        /// <summary>
        /// Gets or sets m_OwnerName
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("OwnerName")]
        public string OwnerNameFieldNames
        {
            // The XML attribute name, not the property name, defines the file format: attribute
            // "OwnerName" feeds OwnerNameFieldNames, so renaming the property keeps existing files
            // readable but changing the attribute string does not.
            get { return m_OwnerName; }
            set { m_OwnerName = value; }
        }

        /// <summary>
        /// Gets or sets m_TenantName
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TenantName")]
        public string TenantNameFieldNames
        {
            get { return m_TenantName; }
            set { m_TenantName = value; }
        }

        /// <summary>
        /// Gets or sets m_Address
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Address")]
        public string AddressFieldNames
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        /// <summary>
        /// Gets or sets m_InspectionDate
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("InspectionDate")]
        public string InspectionDateFieldNames
        {
            get { return m_InspectionDate; }
            set { m_InspectionDate = value; }
        }

        /// <summary>
        /// Gets or sets m_NextInspectionDate
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("NextInspectionDate")]
        public string NextInspectionDateFieldNames
        {
            get { return m_NextInspectionDate; }
            set { m_NextInspectionDate = value; }
        }

        /// <summary>
        /// Gets or sets m_Mobile
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Mobile")]
        public string MobileFieldNames
        {
            get { return m_Mobile; }
            set { m_Mobile = value; }
        }

        /// <summary>
        /// Gets or sets m_Completed
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Completed")]
        public string CompletedFieldNames
        {
            get { return m_Completed; }
            set { m_Completed = value; }
        }

        /// <summary>
        /// Gets or sets m_HasActions
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("HasActions")]
        public string HasActionsFieldNames
        {
            get { return m_HasActions; }
            set { m_HasActions = value; }
        }

        /// <summary>
        /// Gets or sets m_ZALDERENSource
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ZALDERENSource")]
        public string ZALDERENSourceFieldNames
        {
            get { return m_ZALDERENSource; }
            set { m_ZALDERENSource = value; }
        }

        /// <summary>
        /// Gets or sets m_LastInspectionDate
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("LastInspectionDate")]
        public string LastInspectionDateFieldNames
        {
            get { return m_LastInspectionDate; }
            set { m_LastInspectionDate = value; }
        }

        /// <summary>
        /// Gets or sets m_AddressPCode.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("AddressPCode")]
        public string AddressPCodeFieldNames
        {
            get { return m_AddressPCode; }
            set { m_AddressPCode = value; }
        }


        /// <summary>
        /// Gets or sets m_TenantPhone.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TenantPhone")]
        public string TenantPhoneNames
        {
            // The property name lacks "Field", but the XML attribute is "TenantPhone"; only the
            // attribute string matters to stored files.
            get { return m_TenantPhone; }
            set { m_TenantPhone = value; }
        }


        /// <summary>
        /// Gets or sets m_TenantAddress.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TenantAddress")]
        public string TenantAddressNames
        {
            get { return m_TenantAddress; }
            set { m_TenantAddress = value; }
        }


        /// <summary>
        /// Gets or sets m_TenantPCode.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TenantPCode")]
        public string TenantPCodeFieldNames
        {
            get { return m_TenantPCode; }
            set { m_TenantPCode = value; }
        }


        /// <summary>
        /// Gets or sets m_OwnerPhone.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("OwnerPhone")]
        public string OwnerPhoneNames
        {
            get { return m_OwnerPhone; }
            set { m_OwnerPhone = value; }
        }


        /// <summary>
        /// Gets or sets m_OwnerAddress
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("OwnerAddress")]
        public string OwnerAddressNames
        {
            get { return m_OwnerAddress; }
            set { m_OwnerAddress = value; }
        }


        /// <summary>
        /// Gets or sets m_OwnerPCode.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("OwnerPCode")]
        public string OwnerPCodeFieldNames
        {
            get { return m_OwnerPCode; }
            set { m_OwnerPCode = value; }
        }

        /// <summary>
        /// Gets or sets m_InspectionTimeFrom
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("InspectionTimeFrom")]
        public string InspectionTimeFromFieldNames
        {
            get { return m_InspectionTimeFrom; }
            set { m_InspectionTimeFrom = value; }
        }

        /// <summary>
        /// Gets or sets m_InspectionTimeTo
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("InspectionTimeTo")]
        public string InspectionTimeToFieldNames
        {
            get { return m_InspectionTimeTo; }
            set { m_InspectionTimeTo = value; }
        }

        /// <summary>
        /// Gets or sets m_PropertyCode
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("PropertyCode")]
        public string PropertyCodeFieldNames
        {
            get { return m_PropertyCode; }
            set { m_PropertyCode = value; }
        }

        /// <summary>
        /// Gets or sets m_OwnerCode
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("OwnerCode")]
        public string OwnerCodeFieldNames
        {
            get { return m_OwnerCode; }
            set { m_OwnerCode = value; }
        }

        /// <summary>
        /// Gets or sets m_TenantCode
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TenantCode")]
        public string TenantCodeFieldNames
        {
            get { return m_TenantCode; }
            set { m_TenantCode = value; }
        }

        /// <summary>
        /// Gets or sets m_Scheduled
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Scheduled")]
        public string ScheduledFieldNames
        {
            get { return m_Scheduled; }
            set { m_Scheduled = value; }
        }

        /// <summary>
        /// Gets or sets m_Finalised
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Finalised")]
        public string FinalisedFieldNames
        {
            get { return m_Finalised; }
            set { m_Finalised = value; }
        }

        /// <summary>
        /// The XML attribute "EventResult" is stored in m_EVR.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("EventResult")]
        public string EventResultFieldNames
        {
            get { return m_EVR; }
            set { m_EVR = value; }
        }

        [System.Xml.Serialization.XmlAttribute("OutputFilePath")]
        public string OutputFilePathFieldNames
        {
            get { return m_OutputFilePath; }
            set { m_OutputFilePath = value; }
        }

        [System.Xml.Serialization.XmlAttribute("AutoPDFFilePath")]
        public string AutoPDFFilePathFieldNames
        {
            get { return m_AutoPDFFilePath; }
            set { m_AutoPDFFilePath = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Group")]
        public string GroupFieldNames
        {
            get { return m_Group; }
            set { m_Group = value; }
        }
        [System.Xml.Serialization.XmlAttribute("KeyNo")]
        public string KeyNoFieldNames
        {
            get { return m_KeyNo; }
            set { m_KeyNo = value; }
        }
        /// <summary>
        /// The field uses a leading underscore unlike its neighbours; the XML attribute is
        /// "DateSigning".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("DateSigning")]
        public string DateSigningFieldNames
        {
            get { return _DateSigning; }
            set { _DateSigning = value; }
        }

        /// <summary>
        /// Gets or sets _sourceProduct
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("SourceProduct")]
        public string SourceProductFieldNames
        {
            // Same pattern as the others: the XML attribute "SourceProduct" maps to this property.
            get { return _sourceProduct; }
            set { _sourceProduct = value; }
        }

        /// <summary>
        /// Gets or sets _agentNameFieldNames
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("AgentName")]
        public string AgentNameFieldNames
        {
            get { return _agentNameFieldNames; }
            set { _agentNameFieldNames = value; }
        }

        /// <summary>
        /// Gets or sets _clientNumFieldNames
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ClientNum")]
        public string ClientNumFieldNames
        {
            get { return _clientNumFieldNames; }
            set { _clientNumFieldNames = value; }
        }
        #endregion XML Public Propeties
        #endregion Properties
    }
    /// <summary>
    /// This class is for specifying the settings that are only found in the Form Definition XML file
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot("FormDefinition")]
    public class FormDefinition
    {
        #region Enumerations
        /// <summary>
        /// Entry is 0, Exit 1 and Routine 2. XmlSerializer writes enum values by member name, so
        /// renaming a member makes older XML fail to read.
        /// </summary>
        public enum ReportType
        {
            Entry,
            Exit,
            Routine
        };

        /// <summary>
        /// Also written to XML by member name, so these names are part of the stored format.
        /// </summary>
        public enum State
        {
            QLD,
            NSW,
            VIC,
            ACT,
            SA,
            NT,
            TAS,
            WA
        };
        #endregion Enumerations
        #region Constants

        /// <summary>
        /// Public constant text that other code can compare against.
        /// </summary>
        public const string INVALID_REPORT_TYPE = "INVALID REPORT TYPE";

        #endregion Constants
        #region Data
        #region private Data
        /// <summary>
        /// These defaults apply when an attribute is missing from the XML: not expandable, report
        /// type Entry, state QLD and all flags false.
        /// </summary>
        private bool m_IsExpandable = false;
        private string m_ExpandableEquivalent = null; // filename of the equivalent compact form
        private string m_Header = null;
        private ReportType m_ReportType = ReportType.Entry;
        private State m_State = State.QLD;
        private string m_FormName = null;
        private bool m_HasStartAndEndPropertyTemplates = false;
        private string m_StartPropertyTemplateName = null;
        private string m_EndPropertyTemplateName = null;
        private string m_DefaultPropertyTemplateName = null;
        private bool m_TicksAndCrosses = false;
        private bool m_HasPostCodeField = false;
        /// <summary>
        /// Both constructors create this list empty, so TitleMatches is never null unless a caller
        /// or the XML setter replaces it.
        /// </summary>
        private List<string> m_TitleMatches = null;
        /// <summary>
        /// Not set by either constructor, so OtherNames stays null until it is assigned or read
        /// from XML.
        /// </summary>
        private List<string> _otherNames;
        #endregion private Data
        #endregion Data

        #region Methods
        #region Constructor /destructor
        public FormDefinition() 
        {
            // An empty list here means the parameterless construction used by XmlSerializer still
            // yields a usable TitleMatches.
            m_TitleMatches = new List<string>();
        }

        public FormDefinition(string pFormName)
        {
            // Sets only the form name; every other setting keeps its field default.
            m_FormName = pFormName;
            m_TitleMatches = new List<string>();
        }
        ~FormDefinition()
        {
        }
        #endregion Constructor Destructor
        #endregion Methods

        #region Properties
        #region XML Public Properties
        /// <summary>
        /// Gets or sets m_IsExpandable
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("IsExpandable")]
        public bool IsExpandable
        {
            get { return m_IsExpandable; }
            set { m_IsExpandable = value; }
        }

        [System.Xml.Serialization.XmlAttribute("ExpandableEquivalent")]
        public string ExpandableEquivalent
        {
            get { return m_ExpandableEquivalent; }
            set { m_ExpandableEquivalent = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Header")]
        public string Header
        {
            get { return m_Header; }
            set { m_Header = value; }
        }
        /// <summary>
        /// Gets or sets m_ReportType
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ReportType")]
        public ReportType FormReportType
        {
            get { return m_ReportType; }
            set { m_ReportType = value; }
        }

        [System.Xml.Serialization.XmlAttribute("State")]
        public State StateUsedIn
        {
            get { return m_State; }
            set { m_State = value; }
        }

        [System.Xml.Serialization.XmlAttribute("FormName")]
        public string FormName
        {
            get { return m_FormName; }
            set { m_FormName = value; }
        }

        [System.Xml.Serialization.XmlAttribute("HasStartAndEndPropertyTemplates")]
        public bool HasStartAndEndPropertyTemplates
        {
            get { return m_HasStartAndEndPropertyTemplates; }
            set { m_HasStartAndEndPropertyTemplates = value;}
        }

        [System.Xml.Serialization.XmlAttribute("StartPropertyTemplateName")]
        public string StartPropertyTemplateName
        {
            get { return m_StartPropertyTemplateName; }
            set {m_StartPropertyTemplateName = value;}
        }

        [System.Xml.Serialization.XmlAttribute("EndPropertyTemplateName")]
        public string EndPropertyTemplateName
        {
            get { return m_EndPropertyTemplateName; }
            set { m_EndPropertyTemplateName = value; }
        }

        [System.Xml.Serialization.XmlAttribute("DefaultPropertyTemplateName")]
        public string DefaultPropertyTemplateName
        {
            get { return m_DefaultPropertyTemplateName; }
            set { m_DefaultPropertyTemplateName = value; }
        }

        [System.Xml.Serialization.XmlAttribute("TicksAndCrosses")]
        public bool TicksAndCrosses
        {
            get { return m_TicksAndCrosses; }
            set { m_TicksAndCrosses = value; }
        }
        /// <summary>
        /// Gets or sets m_HasPostCodeField
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("HasPostCodeField")]
        public bool HasPostCodeField
        {
            get { return m_HasPostCodeField; }
            set { m_HasPostCodeField = value; }
        }

        /// <summary>
        /// Gets or sets TitleMatches serialized as a string in XMLSafe format for saving or retrieving in XML
        /// NOTE: this is to be used only by XML Code, and not by normal software code (use TitleMatches below)
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TitleMatches")]
        public string TitleMatchesXMLOnlyDONTUSE
        {
            // The XML attribute is the whole list turned into one string by TorvoVan.Utils;
            // reading it back builds a new list that replaces m_TitleMatches.
            get { return TorvoVan.Utils.ConvertListOfStringToXMLSafeString(m_TitleMatches); }
            set { m_TitleMatches = TorvoVan.Utils.ConvertXMLSafeStringToListOfString(value); }
        }

        /// <summary>
        /// Gets or sets OtherNames serialized as a string in XMLSafe format for saving or retrieving in XML
        /// NOTE: this is to be used only by XML Code, and not by normal software code (use OtherNames below)
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("OtherNames")]
        public string OtherNamesXMLOnlyDONTUSE
        {
            // Same conversion as TitleMatchesXMLOnlyDONTUSE, for the other-names list.
            get { return TorvoVan.Utils.ConvertListOfStringToXMLSafeString(_otherNames); }
            set { _otherNames = TorvoVan.Utils.ConvertXMLSafeStringToListOfString(value); }
        }
        #endregion XML Public Properties

        #region Non XML Public Properties
        /// <summary>
        /// Gets or sets other names.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> OtherNames
        {
            // XmlIgnore keeps the list itself out of the XML; it returns the same list that
            // OtherNamesXMLOnlyDONTUSE serializes, so changes made through it appear in the next
            // save.
            get { return _otherNames; }
            set { _otherNames = value; }
        }

        /// <summary>
        /// Gets or sets m_TitleMatches
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> TitleMatches
        {
            // Shares its list with TitleMatchesXMLOnlyDONTUSE, so additions here are written as
            // part of that attribute string.
            get { return m_TitleMatches; }
            set { m_TitleMatches = value; }
        }
        #endregion Non XML Public Properties
        #endregion Properties
    }
}
