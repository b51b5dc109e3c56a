using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TorvoVan;

namespace BrateNia
{
    /// <summary>
    ///     This is an ZALDERENForms Attachment File. It contains a normal ZALDERENFile and zero or more attachments which can
    ///     themselves be stored as either images jpegs or gifs, Microsoft Word documents, PDF documents and signature images
    ///     as well as any combination including none of those sections. <para />
    ///     The Structure is as follows:<para />
    ///     <list type="table">
    ///         <listheader>
    ///             <term>Item</term>
    ///             <description>Size</description>
    ///         </listheader>
    ///         <item>
    ///             <term>File Format</term>
    ///             <description>25 Bytes</description>
    ///         </item>
    ///         <item>
    ///             <term>\r\n</term>
    ///             <description>2 bytes</description>
    ///         </item>
    ///         <item>
    ///             <term>ZALDEREN File</term>
    ///             <description>variable</description>
    ///         </item>
    ///         <item>
    ///             <term>Attachment 1</term>
    ///             <description>variable</description>
    ///         </item>
    ///         <item>
    ///             <term>Seperator Header(&lt;HEADER&gt;ADLFORM DATA...&lt;/HEADER&gt;)</term>
    ///             <description>variable</description>
    ///         </item>
    ///         <item>
    ///             <term>Attachment 2</term>
    ///             <description>variable</description>
    ///         </item>
    ///     </list>
    /// </summary>
    public class ZALDERENAttachmentFile : ZALDERENFile, IADLFile, IDisposable
    {
        /// <summary>
        /// ISO-8859-1 maps each byte 0-255 to exactly one char and back, so binary attachment data
        /// survives a round trip through a string. Changing this encoding would corrupt the bytes.
        /// </summary>
        public const string EncodingType = "ISO8859-1";

        public const string AdlattachmentfileHeader = "ZALDEREN Attachment File";
        public const string AdlattachmentfileHeaderNew = "#### ZALDEREN FORM BODY V2 ####";
        public const string AdlattachmentfileSepNew = "#### ZALDEREN Attachment Separator ####";
        public const string AdlattachmentfileBeginSep = "#### ZALDEREN ATTACHMENTS V2 ####";

        public const string Nl = "\r\n";

        private ZALDERENFormFile _mFormFile; //The File that the Forms have been filled in on.
        private List<ZALDERENFileAttachmentHeader> _mAttachments; //Any Attachments this file must also hold for the master

        private byte[] _attachmentSectionFlag = { 255, 255, 255, 255, 255, 255 };
        private byte[] _attachmentSectionReplacePattern = { 255, 255, 255, 255, 255, 0 };
        private byte[] _attachmentSectionOriginalPattern = { 255, 255, 255, 255, 255 };

        #region Constructor / Properties

        /// <summary>
        ///     This default ZALDEREN Attachment File construtor opens or creates and ZALDEREN Form
        ///     Attachment file either completed or for filling in.
        /// </summary>
        /// <param name="pFilename">The Filename of the ZALDEREN File to be read from or saved to</param>
        public ZALDERENAttachmentFile(string pFilename) : base(pFilename)
        {
            Info = new ZALDERENFileInfo(pFilename);
            Load();
        }

        /// <summary>
        /// Builds an Attachment File for a form file.
        /// </summary>
        /// <param name="pFormFile">The Form file to build the container from</param>
        public ZALDERENAttachmentFile(ZALDERENFormFile pFormFile) : base(pFormFile.FilePath)
        {
            _mAttachments = new List<ZALDERENFileAttachmentHeader>();
            _mFormFile = pFormFile;
            Info = pFormFile.Info ?? new ZALDERENFileInfo();
        }

        /// <summary>
        ///     This Property holds the main body of the file.
        /// </summary>
        public ZALDERENFormFile FormFile {
            get { return _mFormFile; }
            set { _mFormFile = value; }
        }

        /// <summary>
        ///     This property holds the attachments of the file.
        /// </summary>
        public List<ZALDERENFileAttachmentHeader> Attachments {
            get { return _mAttachments; }
            set { _mAttachments = value; }
        }

        #endregion

        #region load from file

        /// <summary>
        ///     This Loads the ZALDERENForm File from a specific path - the file is decrypted as its loaded.
        /// </summary>
        public sealed override void Load() {
            LoadInfoFromFile(FilePath); //load the form title and info.
                                        //although attachments come at the end of a file - we can use the file information
                                        //to read only the required amount of the file as and when we need it.
            if (LoadFileContainingFileInfo(Info)) {
                return;
            }

            //we do not have file information
            using (var file = new FileStream(FilePath, FileMode.Open)) {
                var fcont = new byte[file.Length];
                file.Read(fcont, 0, fcont.Length);
                file.Close();
                var converter = Encoding.GetEncoding(EncodingType); //use Codepage encoding instead
                var temp = converter.GetString(fcont, 0, fcont.Length);

                // The header is the text up to the first CRLF. The file must contain a CRLF, or
                // IndexOf returns -1 and Substring throws.
                var header = temp.Substring(0, temp.IndexOf(Nl, StringComparison.Ordinal));
                if (header == AdlattachmentfileHeader)
                {
                    // The + 2 also removes the CRLF itself, so the remaining text starts at the
                    // body.
                    temp = temp.Remove(0,temp.IndexOf(Nl, StringComparison.Ordinal) + 2);
                    fcont = converter.GetBytes(temp);
                    LoadFromByteArray(fcont);
                }
                else if (header == AdlattachmentfileHeaderNew)
                {
                    temp = temp.Remove(0, temp.IndexOf(Nl, StringComparison.Ordinal) + 2);
                    //first two new lined.
                    if (temp.IndexOf(AdlattachmentfileBeginSep, StringComparison.Ordinal) == -1)
                    {
                        //old garbage
                        fcont = converter.GetBytes(temp);
                        LoadFromByteArray(fcont);
                    }
                    else
                    {
                        LoadFromString(temp, converter);
                    }
                }
                else
                {
                    throw new Exception("The File you are attempting to load is not a valid ZALDERENForms Attachment File and cannot be loaded.");
                }
            }
        }

        public bool LoadFileContainingFileInfo(ZALDERENFileInfo info) {
            // A blank TotalNumberofAttachments means the info carries no coordinates. Returning
            // false makes Load fall back to reading and parsing the whole file.
            if (string.IsNullOrWhiteSpace(info?.TotalNumberofAttachments)) return false;
            Exception loadingError;

            var fileStream = new FileStream(FilePath, FileMode.Open);
            LoadBodyFromFileInfo(info, fileStream, out loadingError);
            if (loadingError != null) {
                fileStream.Close();
                return false;
            }

            _mAttachments = new List<ZALDERENFileAttachmentHeader>();
            LoadAttachmentsFromInfo(info.Images, ZALDERENFileAttachmentHeader.AttachmentType.Image, fileStream, out loadingError);
            if (loadingError != null) {
                fileStream.Close();
                return false;
            }
            // The type-specific loaders run in a fixed order: images, Word documents, PDFs, forms,
            // then signatures.
            fileStream.Position = 0;

            LoadAttachmentsFromInfo(info.WordDocs, ZALDERENFileAttachmentHeader.AttachmentType.WordDoc, fileStream, out loadingError);
            fileStream.Position = 0;

            LoadAttachmentsFromInfo(info.PDFs, ZALDERENFileAttachmentHeader.AttachmentType.PDF, fileStream, out loadingError);
            fileStream.Position = 0;

            LoadAttachmentsFromInfo(info.Forms, ZALDERENFileAttachmentHeader.AttachmentType.ZALDERENForm, fileStream, out loadingError);

            LoadSignatures(info, fileStream, out loadingError);

            fileStream.Close();
            return true;
        }

        /// <summary>
        /// Reads the body section information from a fileInfo Object and loads the body from the relevant section in the file stream.
        /// </summary>
        /// <param name="info">The ZALDERENFileInfo header</param>
        /// <param name="fileStream">the Input file stream</param>
        /// <param name="error">Used to report a problem on failure the exception can be returned here.</param>
        private void LoadBodyFromFileInfo(ZALDERENFileInfo info, Stream fileStream, out Exception error)
        {
            _mFormFile = new ZALDERENFormFile();
            error = null;
            if (string.IsNullOrWhiteSpace(info?.BodyCoordinates))
            {
                error = new ArgumentNullException("info", "ZALDERENFileInfo is null or has no body coordinates");
                return;
            }

            long pos = 0;
            var len = 0;
            var start = info.BodyCoordinates.Split('|');
            if (start.Length != 2)
            {
                error = new FormatException("body coordinates in wrong format");
                return;
            }
            // A failed parse leaves 0. A pos of 0 fails IsSectionInStream and a len of 0 is
            // rejected below.
            long.TryParse(start[0], out pos);
            int.TryParse(start[1], out len);

            if (len == 0)
            {
                error = new Exception("body has no length");
                return;
            }

            if (!IsSectionInStream(fileStream, pos, len))
            {
                error = new FormatException("body coordinates lie outside the file");
                return;
            }

            try
            {
                var buffer = new byte[len];

                // pos is 1-based, so the section's first byte sits at offset pos - 1.
                fileStream.Seek((pos - 1), SeekOrigin.Begin);
                fileStream.Read(buffer, 0, buffer.Length);
                _mFormFile.LoadBody(buffer,true);
            }
            catch (Exception e)
            {
                error = e;
            }

        }

        /// <summary>
        /// Checks that a section given by a 1-based position and a length lies within the stream.
        /// </summary>
        private static bool IsSectionInStream(Stream stream, long pos, int len)
        {
            // Positions are 1-based. The check keeps every byte from pos - 1 to pos - 1 + len - 1
            // inside the stream. Example: Length 100 and len 10 allow pos 1 to 91. The comparison
            // subtracts rather than adding pos and len, so a huge parsed pos cannot overflow.
            return pos >= 1 && len > 0 && pos - 1 <= stream.Length - len;
        }
        //load attachments
        private void LoadAttachmentsFromInfo(string attachmentInfo, ZALDERENFileAttachmentHeader.AttachmentType ofAttachType, Stream fileStream, out Exception error)
        {
            error = null;
            if (_mAttachments == null) _mAttachments = new List<ZALDERENFileAttachmentHeader>();
            if (string.IsNullOrWhiteSpace(attachmentInfo))
            {
                error = new ArgumentNullException("attachmentInfo", "No attachment info found for type: " + ofAttachType);
                return;
            }
            try
            {
                // The info string has the form "count||entry||entry||". The text before the first
                // "||" is the count written by SaveAttachments and is skipped.
                var detailStart = attachmentInfo.IndexOf("||", StringComparison.Ordinal);
                if (detailStart == -1)return;

                var start = detailStart + "||".Length;

                detailStart = attachmentInfo.IndexOf("||", start, StringComparison.Ordinal);

                // Only entries followed by "||" are read. Any text after the last "||" is ignored.
                while (detailStart != -1 && detailStart < attachmentInfo.Length)
                {
                    long pos;
                    int len;
                    var coords = attachmentInfo.Substring(start, detailStart - start).Split('|');

                    // An attachment entry is filename|description|field|pos|len. Entries with
                    // another field count are skipped silently rather than reported.
                    if (coords.Length == 5)
                    {
                        long.TryParse(coords[3], out pos);
                        int.TryParse(coords[4], out len);

                        if (len != 0 && IsSectionInStream(fileStream, pos, len))
                        {
                            // The relative offset always lands on absolute byte pos - 1, whatever
                            // the current position is. Example: pos 101 with Position 40 seeks 60
                            // forward to byte 100.
                            fileStream.Seek(pos - fileStream.Position - 1, SeekOrigin.Current);
                            var buffer = new byte[len];

                            fileStream.Read(buffer, 0, buffer.Length);

                            ZALDERENFileAttachment attachmentBase = null;

                            // Only images get the image attachment class. Word documents, PDFs and
                            // forms use the plain attachment.
                            attachmentBase = ofAttachType == ZALDERENFileAttachmentHeader.AttachmentType.Image ? new ZALDERENFileImageAttachment() : new ZALDERENFileAttachment();

                            attachmentBase.Load(buffer);

                            var newAttachment = new ZALDERENFileAttachmentHeader {
                                TypeOfAttachment = ofAttachType,
                                Filename = coords[0],
                                Description = coords[1].Trim(),
                                AssociatedField = coords[2],
                                Attachment = attachmentBase
                            };

                            if (newAttachment.Attachment != null) _mAttachments.Add(newAttachment);
                        }
                    }

                    start = detailStart + "||".Length;
                    if (start >= attachmentInfo.Length) break;
                    detailStart = attachmentInfo.IndexOf("||", start, StringComparison.Ordinal);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
        }
        //load signatures
        private void LoadSignatures(ZALDERENFileInfo info, Stream fileStream, out Exception error)
        {
            error = null;
            if (_mAttachments == null) _mAttachments = new List<ZALDERENFileAttachmentHeader>();
            if (info == null)
            {
                error = new ArgumentNullException("info", "ZALDERENFileInfo is null");
                return;
            }

            if (string.IsNullOrWhiteSpace(info.Signatures)) return;

            try
            {
                var sigInfo = info.Signatures;
                var detailStart = sigInfo.IndexOf("||", StringComparison.Ordinal);
                if (detailStart == -1)return;
                var start = detailStart + "||".Length;
                detailStart = sigInfo.IndexOf("||", start, StringComparison.Ordinal);
                fileStream.Position = 0;
                while (detailStart != -1 && detailStart < sigInfo.Length)
                {
                    var coords = sigInfo.Substring(start, detailStart - start).Split('|');

                    // A signature entry is field|pos|len. It has no file name or description.
                    if (coords.Length == 3)
                    {
                        long pos;
                        int len;
                        long.TryParse(coords[1], out pos);
                        int.TryParse(coords[2], out len);

                        if (len != 0 && IsSectionInStream(fileStream, pos, len))
                        {
                            fileStream.Seek(pos - fileStream.Position - 1, SeekOrigin.Current);
                            var buffer = new byte[len];

                            fileStream.Read(buffer, 0, buffer.Length);

                            var sig = new ZALDERENFileImageAttachment();

                            sig.Load(buffer);

                            var newAttachment = new ZALDERENFileAttachmentHeader {
                                TypeOfAttachment =
                                    ZALDERENFileAttachmentHeader.AttachmentType.Signature,
                                Filename = string.Empty,
                                Description = string.Empty,
                                AssociatedField = coords[0],
                                Attachment = sig
                            };

                            if (newAttachment.Attachment != null) _mAttachments.Add(newAttachment);
                        }
                    }

                    start = detailStart + "||".Length;
                    if (start >= sigInfo.Length) break;
                    detailStart = sigInfo.IndexOf("||", start, StringComparison.Ordinal);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
        }
        #endregion

        #region Load from Strings or byte Arrays
        /// <summary>
        ///     Attempts to Load the Attachment File from the passed String.
        /// </summary>
        /// <remarks>
        ///     This is useful in situations where you cannot directly access the underlying file
        ///     system  - e.g. accessing a  database and loading the string containing the file directly.
        /// </remarks>
        /// <param name="filebody">The byte Array input</param>
        /// <param name="converter">The encoding converter to use</param>        
        public void LoadFromString(string filebody, Encoding converter) {
            if (converter == null) {
                converter = Encoding.GetEncoding(EncodingType);
            }
            _mAttachments = new List<ZALDERENFileAttachmentHeader>();
            _mFormFile = new ZALDERENFormFile(); //The File that the Forms have been filled in on.
            var index = filebody.IndexOf(AdlattachmentfileBeginSep);
            // Everything before the attachments separator is the body. A converter other than
            // ISO-8859-1 may not give back the original bytes. The string must contain the
            // separator, or index is -1 and Substring throws.
            var bodytext = converter.GetBytes(filebody.Substring(0, index)); //ISO-8859-1 preserves the binary info in the string. 

            _mFormFile.LoadBody(bodytext,true);

            filebody = filebody.Substring(index);

            // The + 2 skips the CRLF that SaveAttachments writes after the begin separator.
            filebody = filebody.Remove(0, AdlattachmentfileBeginSep.Length + 2);

            if (string.IsNullOrWhiteSpace(filebody)) {
                return;
            }

            var newindex = 0;

            // Each attachment is followed by a separator, so the first attachment ends at the
            // first separator.
            index = filebody.IndexOf(AdlattachmentfileSepNew); //find index of first attachment
            if (index == -1) {
                return;
            }

            //first attachment is easy - right after file.
            var footer = new ZALDERENFileAttachmentHeader();
            footer.Load(filebody.Substring(0, index), converter);
            if (footer.Attachment != null)
                _mAttachments.Add(footer);

            //separator is now after attachment
            newindex = index;

            // The loop ends when newindex reaches the end of the text. Text after the final
            // separator is also passed to Load, and any piece whose Attachment stays null is
            // dropped.
            while (newindex != -1 && newindex != filebody.Length)
            {
                index = filebody.IndexOf(AdlattachmentfileSepNew, newindex + 1);
                if (index == -1)
                    index = filebody.Length;

                footer = new ZALDERENFileAttachmentHeader();

                footer.Load(
                    filebody.Substring(newindex + AdlattachmentfileSepNew.Length,
                        index - newindex - AdlattachmentfileSepNew.Length), converter);
                if (footer.Attachment != null)
                    _mAttachments.Add(footer);
                newindex = index;
            }
        }

        /// <summary>
        ///   loads an entire bodytext from a byte array. Converts the body and attachments within the byte Array to the correct formats.
        /// </summary>
        /// <param name="pFileBody">The Bodytext to be parsed</param>
        public void LoadFromByteArray(byte[] pFileBody) {
            _mAttachments = new List<ZALDERENFileAttachmentHeader>();
            _mFormFile = new ZALDERENFormFile(); //The File that the Forms have been filled in on.

            // The six-0xFF flag marks section boundaries. The first piece is the body and every
            // later piece is one attachment.
            var spl = Utils.SplitByteArrayOnFlag(pFileBody, _attachmentSectionFlag); //split the file into an atttachment section.


            for (var i = 0; i < spl.Count; i++) {
                // Patterns are replaced only after splitting, so the replacement cannot create or
                // remove a split point.
                Utils.ReplaceBytePattern(spl[i], _attachmentSectionReplacePattern, _attachmentSectionOriginalPattern); //file over dodgy security system
                if (i == 0)
                {
                    _mFormFile.LoadBody(spl[i].ToArray(), true);
                }
                else
                {
                    var footer = new ZALDERENFileAttachmentHeader();
                    footer.Load(spl[i].ToArray());
                    // Every piece is added here, without the null Attachment check the other
                    // loaders make.
                    _mAttachments.Add(footer);
                }
            }
        }
        #endregion

        #region Save to File
        /// <summary>
        /// This Saves the file to where it was read from - its local member called "Filepath"
        /// </summary>
        public override void Save() {
            Log.Print($"Save the file: {FilePath}");
            if (Info == null) Info = new ZALDERENFileInfo();
            //i save anything as its new format.

            using (var file = new FileStream(FilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None)) {
                // Save always writes the V2 header, whatever format the file was loaded from.
                var encoding = Utils.StringToByteArray(AdlattachmentfileHeaderNew + Nl);
                file.Write(encoding, 0, encoding.Length);

                var body = _mFormFile.SaveBody();
                // The body coordinates are recorded before the body is written, so Position + 1 is
                // the 1-based index of the body's first byte. LoadBodyFromFileInfo subtracts the 1
                // again when seeking.
                Info.SetBodyCoordinates(file.Position + 1, (body.Length));
                file.Write(body, 0, body.Length);

                SaveAttachments(file);

                // The info goes last because SaveAttachments fills in the coordinates while it
                // writes. Writing the info earlier would store positions that don't exist yet.
                Info.OutputFileToStream(file); //append the file info on the file

                file.Flush();
                file.Close();
            }
        }

        private void SaveAttachments(Stream stream) {
            if (stream == null) return;
            // The CRLF after this separator is what LoadFromString strips with its + 2.
            var sepString = Utils.StringToByteArray(AdlattachmentfileBeginSep + Nl);
            stream.Write(sepString, 0, sepString.Length);
            //string version
            sepString = Utils.StringToByteArray(AdlattachmentfileSepNew);

            //string section
            Info.Images = _mAttachments.FindAll(
                at => at.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.Image).Count +
                "||";

            Info.WordDocs = _mAttachments.FindAll(
                at => at.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.WordDoc).Count +
                "||";

            Info.PDFs = _mAttachments.FindAll(
                at => at.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.PDF).Count +
                "||";

            Info.Forms = _mAttachments.FindAll(
                at => at.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.ZALDERENForm).Count +
                "||";

            var signatures = _mAttachments.FindAll(
                at => at.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.Signature).Count;
            Info.Signatures = signatures +
                              "||";
            // Signatures are left out of this total. A non-blank total is what makes
            // LoadFileContainingFileInfo take the coordinate path instead of the full parse.
            Info.TotalNumberofAttachments = (_mAttachments.Count - signatures).ToString();

            Log.Print(string.Format("Writing {0} Attachments", _mAttachments.Count));
            //get the file
            foreach (var attachment in _mAttachments) {
                // Attachments missing a field, file name or data are not written, but they are
                // still included in the counts above.
                if (attachment.AssociatedField == null || attachment.Attachment == null || attachment.Filename == null)
                    continue;
                var data = attachment.Save(attachment.TypeOfAttachment != ZALDERENFileAttachmentHeader.AttachmentType.Signature);
                if (data == null) continue;
                var length = attachment.Attachment.Length();
                // data is the attachment header followed by the payload, and the payload is
                // assumed to be its last length bytes. The stored position is 1-based. Example:
                // Position 500, data 620 bytes and length 600 give 500 + 20 + 1 = 521.
                var dataStart = 1 + stream.Position + (data.Length - length);

                if (attachment.TypeOfAttachment == ZALDERENFileAttachmentHeader.AttachmentType.Signature)
                    Info.AppendSignatureInfo(attachment.AssociatedField,dataStart, length);
                else
                    Info.AppendAttachmentInfo(attachment, dataStart, length);

                stream.Write(data, 0, data.Length);
                // A separator follows every attachment, including the last one.
                stream.Write(sepString, 0, sepString.Length);
            }
        }
        #endregion

        #region Dispose

        public override void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected void Dispose(bool isDisposing) {
            // Repeat calls return early once _isDisposed is set.
            if (!isDisposing || _isDisposed) return;

            //delete the arrays
            _attachmentSectionFlag = null;
            _attachmentSectionOriginalPattern = null;
            _attachmentSectionReplacePattern = null;

            if (_mAttachments != null) {
                foreach (var attachment in _mAttachments) {
                    attachment.Dispose();
                }
                _mAttachments.Clear();
                _mAttachments = null;
            }


            if (_mFormFile != null) {
                _mFormFile.Dispose();
                _mFormFile = null;
            }
            _isDisposed = true;
        }
        #endregion

        public string FormTitle {
            get { return FormFile != null ? FormFile.FormTitle : string.Empty; }
            set {
                if (FormFile != null) FormFile.FormTitle = value;
            }
        }

        public Dictionary<string, string> FormFields {
            get { return FormFile?.FormFields; }
            set {
                if (FormFile != null) FormFile.FormFields = value;
            }
        }


        /// <summary>
        /// The whole file is read into memory now. Filename keeps the full source path. The method
        /// returns true or throws.
        /// </summary>
        public bool AddAttachment(string filePath, string associatedField) {
            if (string.IsNullOrWhiteSpace(filePath)) {
                throw new ArgumentNullException(nameof(filePath), "the file path can not be null or blank");
            }
            if (!File.Exists(filePath)) {
                throw new FileNotFoundException("No file found", filePath);
            }
            if (Attachments == null) Attachments = new List<ZALDERENFileAttachmentHeader>();
            var type = ZALDERENFileAttachmentHeader.GetTypeFromExtension(Path.GetExtension(filePath));

            var attachment = new ZALDERENFileAttachmentHeader() {
                Filename = filePath,
                AssociatedField = associatedField,
                TypeOfAttachment = type,
                OriginalFileName = Path.GetFileName(filePath),
                OriginalDirectory = Path.GetDirectoryName(filePath)
            };
            var data = File.ReadAllBytes(filePath);
            attachment.Attachment = type == ZALDERENFileAttachmentHeader.AttachmentType.Image ?
                                        new ZALDERENFileImageAttachment { Data = data } :
                                        new ZALDERENFileAttachment { Data = data };
            Attachments.Add(attachment);
            
            return true;
        }

        public void AddAttachment(ZALDERENFileAttachmentHeader attachment) {
            if (Attachments == null) Attachments = new List<ZALDERENFileAttachmentHeader>();
            // A header already in the list, as judged by List.Contains, is not added twice.
            if (Attachments.Contains(attachment)) {
                return;
            }

            Attachments.Add(attachment);
        }

        public bool SupportsAttachments() {
            return true;
        }
    }
}
