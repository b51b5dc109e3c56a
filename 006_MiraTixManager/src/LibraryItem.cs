/*
 * Represents one inspection form file in the Library and caches details read from its fields. The
 * file constructor opens the form through a LibraryItemFileManager. ReadFromForm then fills the
 * cached properties, using the field-name associations held in the current user's local settings.
 * Afterwards the Address, TenantName and OwnerName setters write back to the form. Save pushes the
 * status flags into their fields with WriteToForm before saving the file. ToProperty and
 * FromProperty move values between the form and a Property report; each StringValue's FieldValue
 * names the form field it maps to. An item built by the parameterless constructor has no form
 * manager and keeps IsSerializing set until a caller clears it, so its setters only update the
 * cached values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BrateNia;
using MiraTix.CALTETIA.Common;
using TorvoVan;

namespace MiraTix.Manager
{
    /// <summary>
    /// One inspection of the Library: its form file and the details read from the form's fields
    /// through the field associations. Serialised with the Library; the form-backed setters write
    /// to the form only once IsSerializing is false.
    /// </summary>
    public class LibraryItem : IComparable<LibraryItem>, IComparable
    {
        public enum enumActionRequestType { Lessor, Tenant, Agent }
        public enum enumZALDERENSource { Unknown, Demonstration, LocalOnlineLicence, LocalTrialLicense, Mobile }
        public enum enumMobileFileTask { NoTask, Uploading, UpLoaded }

        /// <summary>
        /// True flags are written as this text and false ones as an empty string; IsYes accepts a
        /// wider set of spellings when reading.
        /// </summary>
        private const string YES = "Yes";

        /// <summary>
        /// Null when the file did not exist at construction or the item came from the parameterless
        /// constructor. Each form method checks it or runs only after a check.
        /// </summary>
        private LibraryItemFileManager _file;
        private string _address = string.Empty;
        private string _tenantName = string.Empty;
        private string _ownerName = string.Empty;
        private string _fileFullName = string.Empty;

        #region Constructors

        /// <summary>
        /// XmlSerializer uses this constructor, so IsSerializing starts true and the form-backed
        /// setters do not try to write while properties are restored.
        /// </summary>
        public LibraryItem()
        {
            IsSerializing = true;
            OldFileFullName = MobileFileName = StartingInspectionFilepath = LastRoutineFilePath = ExitPendingFilePath = string.Empty;
            FormTitle = FormType = Group = EmailStatus = SourceProduct = ClientNum = PhotosFolder = string.Empty;
        }

        public LibraryItem(FileInfo file, UserProfile user) : this(file, user, null, string.Empty)
        {
        }

        /// <summary>
        /// Reads the form at file. The template is the report this item is filled from, and
        /// photosFolder the folder of its photos.
        /// </summary>
        public LibraryItem(FileInfo file, UserProfile user, Property template, string photosFolder) : this()
        {
            CurrentUser = user;
            _fileFullName = file.FullName;
            PhotosFolder = photosFolder ?? string.Empty;
            Template = template;
            // For a missing file, no manager is created: FileLength stays 0 and both dates stay
            // DateTime.MinValue.
            if (file.Exists)
            {
                FileLength = file.Length;
                // Both dates start at the file's last write time; ReadFromForm replaces them when
                // the form holds parseable dates.
                InspectionDate = NextInspectionDate = file.LastWriteTime;
                _file = new LibraryItemFileManager(file.FullName, user == null ? null : user.FileUtils);
                ReadFromForm();
            }
            // This is cleared only after ReadFromForm, so only later assignments to the setters
            // write to the form.
            IsSerializing = false;
        }

        #endregion

        #region Properties

        public string FileFullName
        {
            get { return _fileFullName; }
            set
            {
                _fileFullName = value ?? string.Empty;
                // Renaming points the manager at the new path, so the next Save writes there.
                // While serialising, only the stored name changes.
                if (_file != null && !IsSerializing) _file.Filename = _fileFullName;
            }
        }

        [XmlIgnore]
        public string FileName { get { return Path.GetFileName(FileFullName); } }

        public string OldFileFullName { get; set; }
        public long FileLength { get; set; }
        public string FormTitle { get; set; }
        public string FormType { get; set; }
        public string Group { get; set; }
        public string EmailStatus { get; set; }
        public string SourceProduct { get; set; }
        public string ClientNum { get; set; }
        public DateTime InspectionDate { get; set; }
        public DateTime NextInspectionDate { get; set; }
        public bool IsMobile { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsMissing { get; set; }
        public bool IsPending { get; set; }
        public bool IsFinalised { get; set; }
        public bool IsScheduled { get; set; }
        public string MobileFileName { get; set; }
        public enumMobileFileTask MobileFileTask { get; set; }
        public enumZALDERENSource ZALDERENSource { get; set; }
        public string StartingInspectionFilepath { get; set; }
        public string LastRoutineFilePath { get; set; }
        public string ExitPendingFilePath { get; set; }

        /// <summary>
        /// The setter splits the text on commas before parsing it into property address lines. For
        /// example, "1 Main St, Town" gives "1 Main St" and " Town". The lines are written to the
        /// form only when CanWriteForm holds.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                _address = value ?? string.Empty;
                if (CanWriteForm)
                    AddressType.SetAddressLines(this, AddressType.Type.Property, AddressType.ParseAddress(_address.Split(','), string.Empty, FormTitle, false));
            }
        }

        public string TenantName
        {
            get { return _tenantName; }
            set
            {
                _tenantName = value ?? string.Empty;
                // Written only to the first field of the chosen alternative, and only if the form
                // already holds that field, because SetValue is called with addIfMissing false.
                SetAssociatedValue(FieldAssociations.ZALDERENFieldType.TenantName, _tenantName);
            }
        }

        public string OwnerName
        {
            get { return _ownerName; }
            set
            {
                _ownerName = value ?? string.Empty;
                SetAssociatedValue(FieldAssociations.ZALDERENFieldType.OwnerName, _ownerName);
            }
        }

        /// <summary>Set while the item is read from the Library's XML.</summary>
        [XmlIgnore]
        public bool IsSerializing { get; set; }

        /// <summary>Set while a report is being filled into the item before it is saved.</summary>
        [XmlIgnore]
        public bool IsInPreviewMode { get; set; }

        [XmlIgnore]
        public UserProfile CurrentUser { get; set; }

        [XmlIgnore]
        public Property Template { get; set; }

        [XmlIgnore]
        public string PhotosFolder { get; set; }

        /// <summary>
        /// Writing needs a restored item, an open form and a user whose associations name the
        /// fields.
        /// </summary>
        private bool CanWriteForm { get { return !IsSerializing && _file != null && CurrentUser != null; } }

        private FieldAssociations Associations
        {
            // Null when there is no user or no local settings. ReadFromForm then stops after the
            // title and form type, and the associated setters write nothing.
            get { return CurrentUser == null || CurrentUser.LocalSettings == null ? null : CurrentUser.LocalSettings.FieldNames; }
        }

        #endregion

        #region Form fields

        /// <summary>
        /// Checks the current path on disk, not whether a form manager was opened.
        /// </summary>
        public bool Exists()
        {
            return File.Exists(FileFullName);
        }

        /// <summary>
        /// The form's fields for the given kind: the first alternative of its association
        /// ("a|b1,b2": a, or b1 and b2) whose fields all stand in the form; where none does, the
        /// first alternative, so that a writer adds its fields. Without an association, fieldLines
        /// is returned.
        /// </summary>
        public string[] GetProperFieldName(string[] fieldLines, FieldAssociations.ZALDERENFieldType fieldType)
        {
            string names = AssociationFor(fieldType);
            // SetAssociatedValue and ReadLines pass null for fieldLines, so a kind with no
            // association, or an item with no form, gives them null.
            if (string.IsNullOrWhiteSpace(names) || _file == null)
            {
                return fieldLines;
            }
            Dictionary<string, string> fields = _file.FormFields;
            // Each association entry is split on commas and trimmed. If the entries are "Addr" and
            // "Street, Town", the alternatives are [Addr] and [Street, Town].
            List<string[]> alternatives = TorvoVan.Utils.ConvertXMLSafeStringToListOfString(names).Select(a => a.Split(',').Select(l => l.Trim()).ToArray()).ToList();
            // In the example, a form holding Street and Town but not Addr returns [Street, Town];
            // a form holding none of them returns [Addr]. An empty list of alternatives falls back
            // to fieldLines.
            return alternatives.FirstOrDefault(lines => lines.All(fields.ContainsKey)) ?? alternatives.FirstOrDefault() ?? fieldLines;
        }

        /// <summary>
        /// Sets a form field; a field the form lacks is added only when addIfMissing is set.
        /// </summary>
        public void SetValue(string fieldName, string value, bool addIfMissing)
        {
            if (_file == null || string.IsNullOrWhiteSpace(fieldName))
            {
                return;
            }
            Dictionary<string, string> fields = _file.FormFields;
            // With addIfMissing false, only fields already in FormFields are updated; a null value
            // is stored as an empty string.
            if (addIfMissing || fields.ContainsKey(fieldName))
            {
                fields[fieldName] = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Only these fifteen kinds map to an association string; any other kind gets null, which
        /// callers treat as having no association.
        /// </summary>
        private string AssociationFor(FieldAssociations.ZALDERENFieldType fieldType)
        {
            FieldAssociations a = Associations;
            if (a == null) return null;
            switch (fieldType)
            {
                case FieldAssociations.ZALDERENFieldType.PropertyAddress: return a.AddressFieldNames;
                case FieldAssociations.ZALDERENFieldType.PropertyPCode: return a.AddressPCodeFieldNames;
                case FieldAssociations.ZALDERENFieldType.OwnerName: return a.OwnerNameFieldNames;
                case FieldAssociations.ZALDERENFieldType.OwnerPhone: return a.OwnerPhoneNames;
                case FieldAssociations.ZALDERENFieldType.OwnerAddress: return a.OwnerAddressNames;
                case FieldAssociations.ZALDERENFieldType.OwnerPCode: return a.OwnerPCodeFieldNames;
                case FieldAssociations.ZALDERENFieldType.TenantName: return a.TenantNameFieldNames;
                case FieldAssociations.ZALDERENFieldType.TenantPhone: return a.TenantPhoneNames;
                case FieldAssociations.ZALDERENFieldType.TenantAddress: return a.TenantAddressNames;
                case FieldAssociations.ZALDERENFieldType.TenantPCode: return a.TenantPCodeFieldNames;
                case FieldAssociations.ZALDERENFieldType.InspectionDate: return a.InspectionDateFieldNames;
                case FieldAssociations.ZALDERENFieldType.InspectionDateStart: return a.InspectionTimeFromFieldNames;
                case FieldAssociations.ZALDERENFieldType.InspectionDateEnd: return a.InspectionTimeToFieldNames;
                case FieldAssociations.ZALDERENFieldType.KeyNo: return a.KeyNoFieldNames;
                case FieldAssociations.ZALDERENFieldType.DateSigning: return a.DateSigningFieldNames;
                default: return null;
            }
        }

        private void SetAssociatedValue(FieldAssociations.ZALDERENFieldType fieldType, string value)
        {
            if (!CanWriteForm) return;
            string[] lines = GetProperFieldName(null, fieldType);
            // With a multi-line alternative such as [Street, Town], the whole value goes into
            // Street only.
            if (lines != null) SetValue(lines[0], value, false);
        }

        /// <summary>The value of the first association field that the form holds.</summary>
        private string ReadAssociated(string names)
        {
            // Reached only from ReadFromForm, which runs only after a form manager exists. It
            // returns empty when none of the named fields is present.
            Dictionary<string, string> fields = _file.FormFields;
            string name = TorvoVan.Utils.ConvertXMLSafeStringToListOfString(names ?? string.Empty).FirstOrDefault(fields.ContainsKey);
            return name == null ? string.Empty : fields[name];
        }

        private string ReadLines(FieldAssociations.ZALDERENFieldType fieldType)
        {
            string[] lines = GetProperFieldName(null, fieldType);
            if (lines == null) return string.Empty;
            // Present, non-blank values are trimmed and joined with ", ". For example, Street " 1
            // Main St " and Town "" give "1 Main St".
            return string.Join(", ", lines.Where(_file.FormFields.ContainsKey).Select(l => _file.FormFields[l]).Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()));
        }

        private static bool IsYes(string value)
        {
            // The check ignores case and surrounding spaces, so "Y" and " TRUE " count as yes,
            // while "No", an empty string and null do not.
            return new[] { "yes", "true", "1", "x", "y" }.Contains((value ?? string.Empty).Trim().ToLowerInvariant());
        }

        private static DateTime ReadDate(string value, DateTime otherwise)
        {
            DateTime date;
            // Parsing uses the current culture; text that fails to parse keeps the fallback date.
            return DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : otherwise;
        }

        private void ReadFromForm()
        {
            FormTitle = _file.FormTitle ?? string.Empty;
            string[] codeAndVersion = SettingsManager.formCodeAndVersionFromTitle(FormTitle);
            // A title that yields no code and version leaves FormType empty.
            FormType = codeAndVersion == null ? string.Empty : codeAndVersion[0];
            if (CurrentUser != null && CurrentUser.LocalSettings != null && CurrentUser.LocalSettings.FormDefinitions != null)
            {
                string name = CurrentUser.LocalSettings.FindFormName(FormType);
                // A matching form definition replaces the code with its form name; otherwise the
                // code stays.
                if (!string.IsNullOrWhiteSpace(name)) FormType = name;
            }
            FieldAssociations a = Associations;
            if (a == null) return;
            // Backing fields are set directly so that reading does not trigger the setters' writes
            // back into the form.
            _address = ReadLines(FieldAssociations.ZALDERENFieldType.PropertyAddress);
            _tenantName = ReadAssociated(a.TenantNameFieldNames);
            _ownerName = ReadAssociated(a.OwnerNameFieldNames);
            InspectionDate = ReadDate(ReadAssociated(a.InspectionDateFieldNames), InspectionDate);
            // When the next-date field is missing or unparseable, NextInspectionDate takes the
            // InspectionDate just read.
            NextInspectionDate = ReadDate(ReadAssociated(a.NextInspectionDateFieldNames), InspectionDate);
            IsMobile = IsYes(ReadAssociated(a.MobileFieldNames));
            IsCompleted = IsYes(ReadAssociated(a.CompletedFieldNames));
            IsFinalised = IsYes(ReadAssociated(a.FinalisedFieldNames));
            IsScheduled = IsYes(ReadAssociated(a.ScheduledFieldNames));
            Group = ReadAssociated(a.GroupFieldNames);
            SourceProduct = ReadAssociated(a.SourceProductFieldNames);
            ClientNum = ReadAssociated(a.ClientNumFieldNames);
            enumZALDERENSource source;
            // Parsing ignores case; text that does not parse leaves ZALDERENSource unchanged.
            if (Enum.TryParse(ReadAssociated(a.ZALDERENSourceFieldNames), true, out source)) ZALDERENSource = source;
        }

        /// <summary>
        /// Only these six details are pushed back on save. The address, names, dates, group and
        /// scheduled flag reach the form only through their setters or FromProperty.
        /// </summary>
        private void WriteToForm()
        {
            FieldAssociations a = Associations;
            if (a == null) return;
            WriteAssociated(a.MobileFieldNames, IsMobile ? YES : string.Empty);
            WriteAssociated(a.CompletedFieldNames, IsCompleted ? YES : string.Empty);
            WriteAssociated(a.FinalisedFieldNames, IsFinalised ? YES : string.Empty);
            WriteAssociated(a.ZALDERENSourceFieldNames, ZALDERENSource.ToString());
            WriteAssociated(a.SourceProductFieldNames, SourceProduct);
            WriteAssociated(a.ClientNumFieldNames, ClientNum);
        }

        /// <summary>Writes the first association field that the form holds, else adds the first.</summary>
        private void WriteAssociated(string names, string value)
        {
            List<string> alternatives = TorvoVan.Utils.ConvertXMLSafeStringToListOfString(names ?? string.Empty);
            // When no named field is present, the first alternative is added to the form; an empty
            // association writes nothing.
            string name = alternatives.FirstOrDefault(_file.FormFields.ContainsKey) ?? alternatives.FirstOrDefault();
            if (name != null) _file.FormFields[name] = value ?? string.Empty;
        }

        #endregion

        #region Reports

        /// <summary>
        /// Fills the report from the form: each value whose FieldValue names a form field takes
        /// that field's value; with includeImages the form's images are written to the photos
        /// folder and listed on the item of their field.
        /// </summary>
        public Property ToProperty(Property template, bool includeImages)
        {
            if (template == null || _file == null)
            {
                // Without a form the template comes back untouched, including a null template.
                return template;
            }
            Dictionary<string, string> fields = _file.FormFields;
            foreach (StringValue value in ValuesOf(template))
            {
                string field;
                // Values whose field the form lacks keep the template's text. Matched values have
                // HasChanged cleared, so a later FromProperty without ignoreHasChanged does not
                // write them straight back.
                if (!string.IsNullOrWhiteSpace(value.FieldValue) && fields.TryGetValue(value.FieldValue, out field))
                {
                    value.Value = field;
                    value.HasChanged = false;
                }
            }
            template.FormTitle = FormTitle;
            template.LocalFormPath = FileFullName;
            if (includeImages && !string.IsNullOrWhiteSpace(PhotosFolder))
            {
                Directory.CreateDirectory(PhotosFolder);
                // Images are skipped when no item has a value whose FieldValue equals the image's
                // associated field, or when they carry no attachment.
                foreach (ZALDERENFileAttachmentHeader image in _file.Images.ToList())
                {
                    ItemRecord item = ItemsOf(template).FirstOrDefault(i => i.Values != null && i.Values.Any(v => v.FieldValue == image.AssociatedField));
                    if (item == null || image.Attachment == null) continue;
                    // Only the file name part is kept, so every photo lands in PhotosFolder. Two
                    // images with the same name overwrite each other, and an existing file of that
                    // name is replaced.
                    string path = Path.Combine(PhotosFolder, Path.GetFileName(image.OriginalFileName ?? image.Filename));
                    File.WriteAllBytes(path, image.Attachment.Data);
                    item.ImageFiles.Add(path);
                }
            }
            return template;
        }

        /// <summary>
        /// Writes the report into the form: every value that has changed (or all of them with
        /// ignoreHasChanged), and with includeImages the photos of each item as image attachments
        /// of its first field.
        /// </summary>
        public void FromProperty(Property property, bool hasValidLicense, bool includeImages, bool ignoreHasChanged)
        {
            if (property == null || _file == null)
            {
                return;
            }
            // Changed values are written with addIfMissing true, so fields the form lacks are
            // created.
            foreach (StringValue value in ValuesOf(property).Where(v => !string.IsNullOrWhiteSpace(v.FieldValue) && (ignoreHasChanged || v.HasChanged)))
            {
                SetValue(value.FieldValue, value.Value, true);
            }
            if (includeImages)
            {
                foreach (ItemRecord item in ItemsOf(property).Where(i => i.Values != null && i.Values.Any(v => !string.IsNullOrWhiteSpace(v.FieldValue))))
                {
                    // All photos of an item attach to the first of its values that names a field.
                    string field = item.Values.First(v => !string.IsNullOrWhiteSpace(v.FieldValue)).FieldValue;
                    foreach (string image in item.ImageFiles.Where(File.Exists))
                    {
                        // An attachment with the same field and file path is not added again, so
                        // repeated calls do not duplicate images.
                        if (!_file.Images.Any(x => x.AssociatedField == field && x.Filename == image))
                            _file.AddImageAttachment(image, field);
                    }
                }
            }
            IsFinalised = property.Finalised;
            // Without a valid licence the source is marked as a trial; the next Save writes it to
            // the form through WriteToForm.
            if (!hasValidLicense) ZALDERENSource = enumZALDERENSource.LocalTrialLicense;
            // The cached details are re-read from the fields just written.
            ReadFromForm();
        }

        private static IEnumerable<ItemRecord> ItemsOf(Property property)
        {
            // Rooms that are null and item lists that are null are skipped rather than failing.
            return (property.Rooms ?? new List<Room>()).Where(r => r.Items != null).SelectMany(r => r.Items);
        }

        private static IEnumerable<StringValue> ValuesOf(Property property)
        {
            var values = new List<StringValue>
            {
                property.PropertyCode, property.InspectionDate, property.Address, property.Postcode, property.KeyNo,
                property.DateSigning, property.InpsectionTimeFrom, property.InpsectionTimeTo, property.EntryConditions
            };
            foreach (Person person in new[] { property.Tenant, property.Owner }.Where(p => p != null))
                values.AddRange(new[] { person.Code, person.Name, person.Phone, person.Address });
            if (property.Comments != null) values.AddRange(property.Comments.Select(c => c.Value));
            if (property.MeterReadings != null) values.AddRange(property.MeterReadings.SelectMany(m => new[] { m.Value, m.Location }));
            foreach (ItemRecord item in ItemsOf(property))
            {
                values.Add(item.DisplayName);
                if (item.Values != null) values.AddRange(item.Values);
            }
            // Null entries, such as an unset tenant code, are dropped, so callers can read
            // FieldValue without checking.
            return values.Where(v => v != null);
        }

        /// <summary>The title with the latest version: "code @Latest".</summary>
        public void SetFormTitleToLatest()
        {
            string[] codeAndVersion = SettingsManager.formCodeAndVersionFromTitle(FormTitle);
            if (codeAndVersion == null) return;
            // The version part is dropped and the latest-version suffix is appended to the code. A
            // title that does not parse stays unchanged.
            FormTitle = codeAndVersion[0] + SettingsManager.FORM_LATEST_VERSION_SUFFIX;
            if (_file != null) _file.FormTitle = FormTitle;
        }

        /// <summary>
        /// Turns the form into the report of another template (start, end, entry or exit): the
        /// form takes the template's title and keeps the fields the template shares.
        /// </summary>
        public void ConvertReportType(string propertyTemplate, string templatesFolder, SettingsManager settings)
        {
            // Null arguments become empty strings. A missing template or an item without a form
            // makes the call do nothing.
            string templatePath = Path.Combine(templatesFolder ?? string.Empty, propertyTemplate ?? string.Empty);
            if (_file == null || !File.Exists(templatePath))
            {
                return;
            }
            Property template = utils.LoadXml<Property>(templatePath);
            // A template without a title keeps the current one.
            FormTitle = template.FormTitle ?? FormTitle;
            _file.FormTitle = FormTitle;
            string[] codeAndVersion = SettingsManager.formCodeAndVersionFromTitle(FormTitle);
            if (codeAndVersion != null)
                FormType = settings == null ? codeAndVersion[0] : (settings.FindFormName(codeAndVersion[0]) ?? codeAndVersion[0]);
            // Saving also runs WriteToForm, so the flags are stored along with the new title.
            Save();
        }

        public bool HasStartComments()
        {
            return CommentFields(true).Any(HasValue);
        }

        public bool HasEndComments()
        {
            return CommentFields(false).Any(HasValue);
        }

        /// <summary>Copies each comment of the start report onto the same place of the end report.</summary>
        public void SaveStartCommentsToEnd()
        {
            List<string> start = CommentFields(true), end = CommentFields(false);
            // Fields are paired by position and the extra ones are ignored. With three start and
            // two end comment fields, only the first two are copied. A start field absent from the
            // form copies an empty string.
            for (int i = 0; i < Math.Min(start.Count, end.Count); i++)
            {
                SetValue(end[i], _file.FormFields.ContainsKey(start[i]) ? _file.FormFields[start[i]] : string.Empty, true);
            }
            Save();
        }

        private bool HasValue(string field)
        {
            string value;
            return _file.FormFields.TryGetValue(field, out value) && !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// The comment fields of the form's start or end template, in template order; none where
        /// the form has no start and end templates.
        /// </summary>
        private List<string> CommentFields(bool start)
        {
            var result = new List<string>();
            // Without a form or user settings there are no comment fields, so the HasStartComments
            // and HasEndComments checks are false.
            if (_file == null || CurrentUser == null || CurrentUser.LocalSettings == null) return result;
            FormDefinition definition = CurrentUser.LocalSettings.FormDefinitions == null ? null
                : CurrentUser.LocalSettings.FormDefinitions.FirstOrDefault(d => string.Equals(d.FormName, FormType, StringComparison.CurrentCultureIgnoreCase));
            if (definition == null || !definition.HasStartAndEndPropertyTemplates) return result;
            string templatePath = Path.Combine(CurrentUser.LocalSettings.CurrentLocalSettings.LocalTemplatesFolder ?? string.Empty,
                start ? definition.StartPropertyTemplateName : definition.EndPropertyTemplateName);
            if (!File.Exists(templatePath)) return result;
            Property template = utils.LoadXml<Property>(templatePath);
            foreach (ItemRecord item in ItemsOf(template))
            {
                for (int i = 0; i < (item.Values == null ? 0 : item.Values.Count); i++)
                {
                    // A template read back from XML has an empty input list, never null, so its
                    // comment columns are known by their type.
                    PropertyFormatColumn column = template.PropertyFormatColumns != null && i < template.PropertyFormatColumns.Count ? template.PropertyFormatColumns[i] : null;
                    bool isComment = column != null && (column.ColumnType == PropertyFormatColumn.FormatColumnType.TextComment || column.isComment());
                    if (isComment && !string.IsNullOrWhiteSpace(item.Values[i].FieldValue)) result.Add(item.Values[i].FieldValue);
                }
            }
            return result;
        }

        #endregion

        #region Save and compare

        public void Save()
        {
            Exception error;
            // The error is discarded; callers that need to know about a failure use the overload.
            Save(out error);
        }

        public void Save(out Exception error)
        {
            error = null;
            if (_file == null)
            {
                // Without a form manager, nothing is written and the caller gets a
                // FileNotFoundException through error.
                error = new FileNotFoundException("The inspection has no form file", FileFullName);
                return;
            }
            // The flags are written into the fields before the file is saved, so the saved file
            // includes them.
            WriteToForm();
            _file.Save(out error);
            // The stored length is refreshed only after a successful save.
            if (error == null && File.Exists(FileFullName))
            {
                FileLength = new FileInfo(FileFullName).Length;
            }
        }

        /// <summary>Orders by inspection date, then address, then file, ignoring case.</summary>
        public int CompareTo(LibraryItem other)
        {
            // A null item sorts before any item.
            if (other == null) return 1;
            int result = InspectionDate.CompareTo(other.InspectionDate);
            if (result == 0) result = string.Compare(Address, other.Address, StringComparison.CurrentCultureIgnoreCase);
            if (result == 0) result = string.Compare(FileFullName, other.FileFullName, StringComparison.CurrentCultureIgnoreCase);
            return result;
        }

        public int CompareTo(object obj)
        {
            // An object that is not a LibraryItem is treated like null and compares as greater.
            return CompareTo(obj as LibraryItem);
        }

        public override string ToString()
        {
            return Address;
        }

        #endregion
    }
}
