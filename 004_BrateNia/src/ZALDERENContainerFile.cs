/*
 * Wraps a form kept in a FileStore entry. Opening a path asks the store for a working directory,
 * and the last segment of that directory becomes the form id that every later store call uses.
 * Load reads the info string, then the encrypted body (a title line followed by name=value
 * fields), then builds attachment headers from the info's per-type sections. Adding an attachment
 * copies the file into the store under that id. Save rebuilds the info sections from the current
 * attachment list, hands the body and info to the store and, once the store reports success,
 * closes the entry; Dispose also closes the entry and clears the object's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EldeZa;
using MiteNor.ZALDERENForms;

namespace BrateNia {
    public class ZALDERENContainerFile : ZALDERENFormFileBase {
        private FileStore _store;
        /// <summary>
        /// Last path segment of the working directory. Close blanks it, and Save refuses to run
        /// while it is blank.
        /// </summary>
        private string _formId;
        private string _workingDir;


        public ZALDERENContainerFile() {
            Init();
            Load();
        }

        public ZALDERENContainerFile(string filePath)
            : base(filePath) {
            Init();
            Load();
        }

        /// <summary>
        /// Title and info are copied before Load. When the path is not blank, LoadInfo replaces
        /// Info and LoadBody resets FormTitle from the stored body, so the copies only survive for
        /// a blank path.
        /// </summary>
        private ZALDERENContainerFile(ZALDERENFormFile formFile)
            : base(formFile.FilePath) {
            Init();
            FormTitle = formFile.FormTitle;
            Info = formFile.Info;
            Load();
        }

        /// <summary>
        /// Must run before Load, because Load uses _store and LoadBody uses Encoding.
        /// </summary>
        private void Init() {
            // ISO-8859-1 keeps every encrypted byte in SerialiseBody's text on any system.
            Encoding = System.Text.Encoding.GetEncoding(FileEncryption.EncodingName);
            // Info is never null before Load runs, so its sections can be read even when the path
            // is blank.
            Info = new ZALDERENFileInfo();
            _store = new FileStore();
        }

        public sealed override void Load() {
            // The store is asked for a working directory before the blank-path check. With no
            // path, the form id comes from whatever LoadFile returns, and loading stops there.
            SetWorkingDirandFormId(FilePath);
            if (string.IsNullOrWhiteSpace(FilePath)) {
                return;
            }
            // Info has to be loaded first, because LoadAttachmentsFromInfo builds the attachment
            // list from its sections.
            LoadInfo();
            loadBody();
            LoadAttachmentsFromInfo();
        }


        #region "Attachments"
        public override bool AddAttachment(string filePath, string associatedField) {
            if (string.IsNullOrWhiteSpace(filePath)) {
                throw new ArgumentNullException(nameof(filePath), "the file path can not be null or blank");
            }
            if (!File.Exists(filePath)) {
                throw new FileNotFoundException("No file found", filePath);
            }
            if (Attachments == null) Attachments = new List<ZALDERENFileAttachmentHeader>();
            var type = ZALDERENFileAttachmentHeader.GetTypeFromExtension(Path.GetExtension(filePath));

            // The store copies the file under this form id. A blank name means it failed: the
            // method returns false and adds no header.
            var attachedFileName = _store.AddAttachment(_formId, filePath);

            if (string.IsNullOrWhiteSpace(attachedFileName)) return false;

            // Filename keeps the full string the store returned. The header overload keeps only
            // its file-name part.
            var attachment = new ZALDERENFileAttachmentHeader() {
                Filename = attachedFileName,
                AssociatedField = associatedField,
                TypeOfAttachment = type,
                OriginalFileName = Path.GetFileName(filePath),
                OriginalDirectory = Path.GetDirectoryName(filePath)
            };

            Attachments.Add(attachment);
            return true;
        }

        /// <summary>
        /// Adds this header object itself and rewrites its Filename. The header needs either a file
        /// that exists at Filename or in-memory Data; with neither, it throws before anything
        /// changes.
        /// </summary>
        public override void AddAttachment(ZALDERENFileAttachmentHeader attachment) {
            if (Attachments == null) Attachments = new List<ZALDERENFileAttachmentHeader>();

            var filePath = attachment.Filename;
            var extension = Path.GetExtension(filePath);
            bool isTempFile = false;
            
            // Without a file on disk, the data is written to a temporary path that keeps the
            // original extension. For example, a missing "scan.jpg" becomes a temp file ending
            // ".jpg", so the store receives the same file type.
            if (!File.Exists(filePath)) {
                //check we have an attachment attached already.
                if (attachment.Attachment?.Data == null) {
                    throw new Exception($"No Attachment Data found could not attach {filePath}");
                }

                //create a temporary file and rename it to have the existing extension.
                filePath = Path.ChangeExtension(Path.GetTempFileName(), extension);

                //write the data to the temporary file.
                File.WriteAllBytes(filePath, attachment.Attachment.Data);
                isTempFile = true;
            }

            var attachedFileName = _store.AddAttachment(_formId, filePath);

            // A failed store copy throws instead of returning false, so the header is not added.
            if (string.IsNullOrWhiteSpace(attachedFileName)) {
                throw new Exception($"Could not attach {filePath}");
            }
            attachment.Filename = Path.GetFileName(attachedFileName);
            Attachments.Add(attachment);

            //if there was a temp file - delete it.
            if (isTempFile) {
                File.Delete(filePath);
            }
        }

        public override bool SupportsAttachments() {
            return true;
        }
        #endregion

        /// <summary>
        /// Each byte of SaveBody becomes exactly one character under the encoding set in Init, so
        /// the text is the same length as the bytes.
        /// </summary>
        public override string SerialiseBody() {
            return Encoding.GetString(SaveBody());
        }

        /// <summary>
        /// After Dispose the form id is already blank, so the first check is the one that throws,
        /// not the disposed check.
        /// </summary>
        public override void Save() {
            if (string.IsNullOrWhiteSpace(_formId)) {
                throw new Exception("Can not save a closed ZALDEREN Container File");
            }
            if (_isDisposed) {
                throw new ObjectDisposedException("ZALDERENContainerFile", "Can not save a disposed object");
            }
            // Must come before Info.Serialise so the saved info lists the current attachments.
            SetFormInfo();
            // The store entry is closed only when SaveFile returns true. After that _formId is
            // blank and a second Save throws. A failure or exception leaves the entry open, so
            // Save can be tried again; an exception goes on to the caller.
            if (_store.SaveFile(_formId, SerialiseBody(), Info.Serialise(), FilePath)) {
                Close();
            }
        }

        public override void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool isDisposing) {
            if (!isDisposing || _isDisposed) return;

            // CleanUp closes the store entry and nulls the fields, so any later use sees an empty,
            // closed file.
            CleanUp();
        }

        /// <summary>
        /// For example, a working directory ending in "forms\A1" gives the id "A1". A directory
        /// string ending in a separator gives a blank id, and Save then refuses to run.
        /// </summary>
        private void SetWorkingDirandFormId(string savedFilePath) {
            //open the save file.
            _workingDir = _store.LoadFile(savedFilePath);
            _formId = Path.GetFileName(_workingDir);
        }


        private void LoadInfo() {
            // Info is replaced, not merged, each time this runs.
            var infoString = _store.GetFormInfo(_formId);
            Info = new ZALDERENFileInfo();
            Info.LoadFileInfoWithString(infoString);
        }

        private void loadBody() {
            string formContent = _store.GetFormContent(_formId);
            LoadBody(formContent);
        }

        /// <summary>
        /// Returns at once once the id is blank, so repeated Close or Dispose calls do nothing.
        /// Errors from CloseFile are swallowed, and the id is still cleared.
        /// </summary>
        private void Close() {
            if (string.IsNullOrWhiteSpace(_formId)) {
                return;
            }
            try {
                _store?.CloseFile(_formId);
            } catch {
                //doesnt matter
            }
            _formId = string.Empty;
            _workingDir = string.Empty;
        }

        /// <summary>
        /// Reads the FormTitle and ZALDERENFormFields from an encrypted string
        /// </summary>
        /// <param name="encryptedText">DES Encrypted and B64 encoded text</param>
        public override void LoadBody(string encryptedText) {
            // Existing fields are dropped before parsing, so the body always replaces them.
            FormFields.Clear();
            using (var textReader = new StringReader(FileEncryption.Decrypt(encryptedText, Encoding))) {
                // The first decrypted line is always the title, even when it contains '='.
                FormTitle = textReader.ReadLine();

                while (textReader.Peek() != -1) {
                    string readCommand = textReader.ReadLine();
                    if (readCommand == null)
                        continue;
                    // Splits only at the first '='. For example, "Name = A=B" gives key "Name" and
                    // value "A=B". Lines with no '=' are skipped.
                    string[] splitCommand = readCommand.Split(new[] { '=' }, 2);
                    if (splitCommand.Length > 1) {
                        //our version - windows returns only a \n as a newline, we want a windows newline so search for either.
                        splitCommand[1] = splitCommand[1].Replace("\r", string.Empty).Replace("\n", string.Empty);
                        splitCommand[0] = splitCommand[0].Trim();
                        splitCommand[1] = splitCommand[1].Trim();
                        // When a key appears twice, the first value is kept and later ones are
                        // ignored.
                        if (!FormFields.ContainsKey(splitCommand[0])) {
                            FormFields.Add(splitCommand[0], splitCommand[1]);
                        }
                    }
                }
            }
        }

        private void CleanUp() {
            // Close runs first because it needs _store, which is nulled on the next line.
            Close();
            _store = null;
            Attachments = null;
            Info = null;
            FormFields = null;
            FormTitle = string.Empty;
            FilePath = string.Empty;
        }

        /// <summary>
        /// Appends rather than replaces, in the order images, PDFs, signatures, Word documents,
        /// forms. SetFormInfo writes the sections in the same order.
        /// </summary>
        private void LoadAttachmentsFromInfo() {
            if (Info == null) {
                return;
            }
            if (Attachments == null) {
                Attachments = new List<ZALDERENFileAttachmentHeader>();
            }
            Attachments.AddRange(LoadAttachmentsFromInfoSection(Info.Images, ZALDERENFileAttachmentHeader.AttachmentType.Image));
            Attachments.AddRange(LoadAttachmentsFromInfoSection(Info.PDFs, ZALDERENFileAttachmentHeader.AttachmentType.PDF));
            Attachments.AddRange(LoadAttachmentsFromInfoSection(Info.Signatures, ZALDERENFileAttachmentHeader.AttachmentType.Signature));
            Attachments.AddRange(LoadAttachmentsFromInfoSection(Info.WordDocs, ZALDERENFileAttachmentHeader.AttachmentType.WordDoc));
            Attachments.AddRange(LoadAttachmentsFromInfoSection(Info.Forms, ZALDERENFileAttachmentHeader.AttachmentType.ZALDERENForm));
        }


        /// <summary>
        /// A section is a count, then "||", then entries separated by "||"; the count is skipped.
        /// For example, "2||a.jpg|d|F1||b.jpg|e|F2" yields "a.jpg|d|F1" and then "b.jpg|e|F2". A
        /// section of "0||" sets start equal to the length, so the loop never runs.
        /// </summary>
        private IEnumerable<ZALDERENFileAttachmentHeader> LoadAttachmentsFromInfoSection(string attachmentSection, ZALDERENFileAttachmentHeader.AttachmentType attachmentType) {
            var returnValues = new List<ZALDERENFileAttachmentHeader>();

            if (string.IsNullOrWhiteSpace(attachmentSection)) {
                return returnValues;
            }

            var detailStart = attachmentSection.IndexOf("||", StringComparison.Ordinal);
            if (detailStart == -1) {
                return returnValues;
            }
            var start = detailStart + "||".Length;

            while (start < attachmentSection.Length) {

                var stop = attachmentSection.IndexOf("||", start, StringComparison.Ordinal);
                //dont split on the last tray.
                if (stop == -1) stop = attachmentSection.Length;


                var attachment = LoadAttachment(attachmentSection.Substring(start, stop - start), attachmentType);
                if (attachment != null)
                    returnValues.Add(attachment);

                start = (stop + "||".Length);
            }
            return returnValues;
        }

        /// <summary>
        /// Entry fields are filename, description, associated field, then an optional original name
        /// and directory. An entry with fewer than three fields or a blank filename gives null and
        /// is skipped.
        /// </summary>
        private ZALDERENFileAttachmentHeader LoadAttachment(string attachmentInfo, ZALDERENFileAttachmentHeader.AttachmentType attachmentType) {
            var coords = attachmentInfo.Split('|');
            if (coords.Length < 3 || string.IsNullOrWhiteSpace(coords[0])) {
                return null;
            }

            ZALDERENFileAttachment attachmentBase = null;

            // The attachment object stays empty here; no data is read, and the header only names
            // the file kept in the store.
            attachmentBase = attachmentType == ZALDERENFileAttachmentHeader.AttachmentType.Image ? new ZALDERENFileImageAttachment() : new ZALDERENFileAttachment();

           
            var newAttachment = new ZALDERENFileAttachmentHeader {
                TypeOfAttachment = attachmentType,
                Filename = coords[0],
                Description = coords[1].Trim(),
                AssociatedField = coords[2],
                Attachment = attachmentBase
            };
            if (coords.Length > 3) {
                newAttachment.OriginalFileName = coords[3];
            }

            if (coords.Length > 4) {
                newAttachment.OriginalDirectory = coords[4];
            }

            return newAttachment;
        }

        private void SetFormInfo() {
            if (Info == null) Info = new ZALDERENFileInfo();
            Info.Images = SetInfoStringForType(ZALDERENFileAttachmentHeader.AttachmentType.Image);
            Info.PDFs = SetInfoStringForType(ZALDERENFileAttachmentHeader.AttachmentType.PDF);
            Info.Signatures = SetInfoStringForType(ZALDERENFileAttachmentHeader.AttachmentType.Signature);
            Info.WordDocs = SetInfoStringForType(ZALDERENFileAttachmentHeader.AttachmentType.WordDoc);
            Info.Forms = SetInfoStringForType(ZALDERENFileAttachmentHeader.AttachmentType.ZALDERENForm);
            Info.TotalNumberofAttachments = SetTotalAttachmentCount();
        }

        private string SetInfoStringForType(ZALDERENFileAttachmentHeader.AttachmentType type) {
            if (Attachments == null) {
                return "0||";
            }
            var attachments = Attachments.Where(x => x.TypeOfAttachment == type).ToList();
            // Gives the count, "||", and the headers joined by "||". For example, two images give
            // "2||h1||h2" and none give "0||". Reading the file back relies on each header's
            // ToString producing the pipe layout that LoadAttachment parses.
            return attachments.Count() + "||" + string.Join("||", attachments);
        }

        private string SetTotalAttachmentCount() {

            if (Attachments == null) {
                return "0";
            }

            // Signatures are left out of the total. For example, three images and two signatures
            // give "3".
            return (Attachments.Count - Attachments.Count(x => x.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.Signature)).ToString();
        }

        /// <summary>
        /// A null argument gives a new empty container, and an existing container is returned as
        /// the same object. Any other file is rebuilt: fields are set after construction, so
        /// nothing is reloaded, and each attachment goes through the header overload, which copies
        /// it into the store and throws if both its file and its data are missing.
        /// </summary>
        public static ZALDERENContainerFile ConvertFromIADLFile(IADLFile zalderenFile) {
            if (zalderenFile == null) {
                return new ZALDERENContainerFile();
            }
            var container = zalderenFile as ZALDERENContainerFile;
            if (container != null) {
                return container;
            }

            var converted = new ZALDERENContainerFile {
                FilePath = zalderenFile.FilePath,
                FormFields = zalderenFile.FormFields,
                FormTitle = zalderenFile.FormTitle
            };

            if (zalderenFile.Attachments == null) {
                return converted;
            }
            foreach (var attachment in zalderenFile.Attachments) {
                converted.AddAttachment(attachment);
            }
            return converted;
        }

        public static string GetFormName(string filePath) {
            // A missing file gives an empty string. Otherwise the whole file is opened,
            // attachments included, and disposing it closes the store entry again.
            if (!File.Exists(filePath)) {
                return string.Empty;
            }
            string result;
            using (ZALDERENContainerFile file = new ZALDERENContainerFile(filePath)) {
                result = file.Info.FormName;
            }
            return result;
        }
    }
}
