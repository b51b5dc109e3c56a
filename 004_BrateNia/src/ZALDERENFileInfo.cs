using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace BrateNia
{
    /// <summary>
    /// Metadata is held as string key/value pairs. Each property below reads and writes one key,
    /// and the key text is what is written to the file.
    /// </summary>
    public class ZALDERENFileInfo : IADLFileInfo
    {
        public const string ZALDERENFileInfoHeader = "#### ZALDEREN Header Separator ####";
        public const string FileInfoCoord_Flag = "File Info Coordinates";

        /// <summary>
        /// Shared by reference through GetValueStore and SetValuesFromInfo, so changes made through
        /// one instance are seen by every holder of the dictionary.
        /// </summary>
        internal Dictionary<string, string> _valueStore;

        #region Public Properties

        public string FilePath {get; internal set;}

        const string _FormName = "Form Name";
        [Alias(_FormName)]
        public string FormName { 
            get {
                return GetValueForKey(_FormName);
            }
            set {
                SetValueForKey(_FormName, value);
            }
        }

        const string _FormTitle = "Form Title";
        [Alias(_FormTitle)]
        public string FormTitle { 
            get {
                return GetValueForKey(_FormTitle);
            }
            set {
                SetValueForKey(_FormTitle, value);
            }
        }

        const string _FormVersion = "Form Version";
        [Alias(_FormVersion)]
        public string FormVersion {
            get {
                return GetValueForKey(_FormVersion);
            }
            set {
                SetValueForKey(_FormVersion, value);
            }
        }

        const string _BodyCoord = "Body Coordinates";
        [Alias(_BodyCoord)]
        public string BodyCoordinates {
            get {
                return GetValueForKey(_BodyCoord);
            }
            internal set {
                SetValueForKey(_BodyCoord, value);
            }
        }

        const string _AttachCount = "Attachments";
        [Alias(_AttachCount)]
        public string TotalNumberofAttachments {
            get {
                return GetValueForKey(_AttachCount);
            }
            set {
                SetValueForKey(_AttachCount, value);
            }
        }

        const string _Images = "Images";
        [Alias(_Images)]
        public string Images {
            get {
                return GetValueForKey(_Images);
            }
            internal set {
                SetValueForKey(_Images, value);
            }
        }

        const string _WordDocs = "Word Docs";
        [Alias(_WordDocs)]
        public string WordDocs {
            get {
                return GetValueForKey(_WordDocs);
            }
            internal set {
                SetValueForKey(_WordDocs, value);
            }
        }

        const string _PDFs = "PDFs";
        [Alias(_PDFs)]
        public string PDFs {
            get {
                return GetValueForKey(_PDFs);
            }
            internal set {
                SetValueForKey(_PDFs, value);
            }
        }

        const string _Forms = "Forms";
        [Alias(_Forms)]
        public string Forms {
            get {
                return GetValueForKey(_Forms);
            }
            internal set {
                SetValueForKey(_Forms, value);
            }
        }

        const string _Signatures = "Signatures";
        [Alias(_Signatures)]
        public string Signatures {
            get {
                return GetValueForKey(_Signatures);
            }
            internal set {
                SetValueForKey(_Signatures, value);
            }
        }
        #endregion

        #region Constructors

        public ZALDERENFileInfo(string filePath) : this()
        {
            LoadInfoFromFile(filePath);
        }

        public ZALDERENFileInfo()
        {
            // Attachments is set to empty here so the key always exists and is always written out,
            // even when nothing is attached.
            _valueStore = new Dictionary<string, string>();
            TotalNumberofAttachments = string.Empty;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the internal Dictionary as its return value. Can then be set using SetValuesFromDictionary() method.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string,string> GetValueStore()
        {
            // Returns the live dictionary, not a copy, so callers that change it change this
            // object.
            return _valueStore;
        }

        /// <summary>
        /// Using the ZALDERENFile interface sets the internal values from those in the ZALDEREN file interface. This is currently used 
        /// when passing information into a form where we already have a container file.
        /// </summary>
        /// <param name="info"></param>
        public void SetValuesFromInfo(IADLFileInfo info)
        {
            // Replaces the store with the other object's dictionary rather than copying it. When
            // the source is a ZALDERENFileInfo, both objects then share one dictionary.
            _valueStore = info.GetValueStore();
        }

        /// <summary>
        /// A blank or unknown key gives an empty string, never null, so callers can append to the
        /// result directly.
        /// </summary>
        public string GetValueForKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            if (_valueStore.ContainsKey(key))
            {
                return _valueStore[key];
            }

            return string.Empty;
        }

        /// <summary>
        /// Blank keys are ignored, because they could not be written as a parseable "key = value"
        /// line.
        /// </summary>
        public void SetValueForKey(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            if (!_valueStore.ContainsKey(key))
            {
                _valueStore.Add(key, value);
                return;
            }

            _valueStore[key] = value;
        }

        public void SetBodyCoordinates(long start, long length)
        {
            // Stored as "start|length", for example "120|4500".
            BodyCoordinates = string.Format("{0}|{1}", start, length);
        }

        public void AppendImageInfo(string fileName, string description, string fieldName, long startPos, long length)
        {
            AppendAttachmentInfo(_Images, fileName, description, fieldName, startPos, length);
        }

        /// <summary>
        /// Signature entries hold three fields (field|start|length) and end with "||". Image and
        /// attachment entries hold five. A value that contains '|' would shift these fields.
        /// </summary>
        public void AppendSignatureInfo(string fieldName, long startPos, long length)
        {
            Signatures += string.Format("{0}|{1}|{2}||", fieldName, startPos, length);
        }

        /// <summary>
        /// A null header, or an attachment type with no matching key (including Signature), is
        /// dropped silently because the key stays empty.
        /// </summary>
        public void AppendAttachmentInfo(ZALDERENFileAttachmentHeader header, long startPos, long length)
        {
            if (header == null)
            {
                return;
            }

            string key = string.Empty;
            
            switch (header.TypeOfAttachment)
	        {
                case ZALDERENFileAttachmentHeader.AttachmentType.Image:
                    key = _Images;
                    break;
                case ZALDERENFileAttachmentHeader.AttachmentType.WordDoc:
                    key = _WordDocs;
                    break;
                case ZALDERENFileAttachmentHeader.AttachmentType.PDF:
                    key = _PDFs;
                    break;
                case ZALDERENFileAttachmentHeader.AttachmentType.ZALDERENForm:
                    key = _Forms;
                    break;
	            default:
                    break;
	        }

            AppendAttachmentInfo(key, header.Filename, header.Description, header.AssociatedField, startPos, length);
        }

        public void AppendAttachmentInfo(string key, string fileName, string description, string fieldName, long startPos, long length)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            // Entries are appended to one string, and each ends with "||". For example,
            // "a.png|Logo|Field1|300|42||".
            // An empty description is written as a space, since "||" ends an entry.
            string val = string.Format("{0}|{1}|{2}|{3}|{4}||", fileName, string.IsNullOrEmpty(description) ? " " : description, fieldName, startPos, length);
            string attachments = GetValueForKey(key);
            SetValueForKey(key, attachments + val);
        }

        /// <summary>
        /// Takes the file path and determines where the file info section of the ZALDEREN file is and then extracts the text.
        /// The file info section consists of key=value separated by carriage returns. The values are loaded into the internal
        /// values store.
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadInfoFromFile(string filePath)
        {
            FilePath = filePath;

            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            // The footer must be the very last line of the file. OutputFileInfo writes it with no
            // trailing newline, so it stays last unless something is appended later.
            string lastLine = File.ReadLines(filePath).Last().Trim();
            if (!lastLine.StartsWith(FileInfoCoord_Flag, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            // Takes the text after the first '=' in the footer "File Info Coordinates =
            // start|length".
            string[] coord = lastLine.Substring(lastLine.IndexOf('=') + 1).Split('|');
            if (coord.Length != 2)
            {
                return;
            }

            long startPos;
            long.TryParse(coord[0], out startPos);
            int length;
            // A length that fails to parse becomes 0 and stops the load below.
            int.TryParse(coord[1], out length);

            if (length <= 0)
            {
                return;
            }

            using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The stored start is 1-based because OutputFileToStream passes Position + 1, so
                // one is subtracted here to get the byte offset.
                fs.Seek(startPos - 1, SeekOrigin.Begin);
                byte[] data = new byte[length];
                fs.Read(data, 0, length);
                fs.Close();

                // With ISO-8859-1, each byte maps to one character, so the byte length in the
                // footer is also the character length.
                string fileInfoSection = Utils.ByteArrayToString(data);

                LoadFileInfoWithString(fileInfoSection);
            }
        }

        /// <summary>
        /// Takes the file info section of an ZALDERENFile and parses the values into the internal values dictionary
        /// </summary>
        /// <param name="fileInfoSection"></param>
        public void LoadFileInfoWithString(string fileInfoSection)
        {
            char[] splitCharacters = { '=' };
            //Load the file info (comes from ZALDERENFile object)
            if (string.IsNullOrWhiteSpace(fileInfoSection))
            {
                return;
            }

            //Format of file info is key, followed by "=", followed by = value on each line. We extract the key name and value and pop them in the
            //probably misnamed _valueStore
            int ind = fileInfoSection.IndexOf("\r\n");
            int strStart = 0;
            // Only lines ending in "\r\n" are parsed, and a final unterminated line is ignored.
            // SummariseFileInfo ends every line with "\r\n", so its own output parses in full.
            while (ind != -1 && ind < fileInfoSection.Length)
            {
                // The line is split on the first '=' only, so values may contain '='. Keys and
                // values are trimmed on both write and read.
                string[] kp = fileInfoSection.Substring(strStart, ind - strStart).Split(splitCharacters, 2);
                if (kp.Length == 2)
                {
                    // A repeated key overwrites the earlier value, so the last occurrence wins.
                    SetValueForKey(kp[0].Trim(), kp[1].Trim());
                }
                strStart = ind + "\r\n".Length;
                if (strStart >= fileInfoSection.Length)
                {
                    break;
                }
                ind = fileInfoSection.IndexOf("\r\n", strStart);
            }
        }

        public string SummariseFileInfo()
        {
            StringBuilder sb = new StringBuilder();

            foreach(string key in _valueStore.Keys)
            {
                // There is no escaping. A value containing a line break would be split into
                // separate lines when it is read back.
                sb.Append(string.Format("{0} = {1}\r\n", key, _valueStore[key]));
            }

            return sb.ToString();
        }

        public string FileInfoFooterAsString(long startPos, long length)
        {
            return string.Format("{0} = {1}|{2}", FileInfoCoord_Flag, startPos, length);
        }

        /// <summary>
        /// bytePos is the 1-based file position where the returned bytes will start. The footer
        /// records where the info text begins and its length. The separator lines are not counted
        /// in that length.
        /// </summary>
        public byte[] OutputFileInfo(long bytePos = 0)
        {
            string fileInfoString = SummariseFileInfo();

            List<byte> fileBytes = new List<byte>();

            fileBytes.AddRange(Utils.StringToByteArray(ZALDERENFileInfoHeader + "\r\n"));
            // The header plus "\r\n" is 37 bytes. If bytePos starts at 101, the info text is
            // recorded as starting at 138, which is offset 137 from zero.
            bytePos += fileBytes.Count;

            byte[] fBytes = Utils.StringToByteArray(fileInfoString);
            fileBytes.AddRange(fBytes); //These are file info bytes
            fileBytes.AddRange(Utils.StringToByteArray("#### ZALDEREN Attachment Separator ####\r\n"));

            // The footer comes last and has no newline, which LoadInfoFromFile depends on when it
            // reads the final line.
            fBytes = Utils.StringToByteArray(FileInfoFooterAsString(bytePos, fBytes.Length));
            fileBytes.AddRange(fBytes);

            return fileBytes.ToArray();
        }

        public void OutputFileToStream(Stream stream)
        {
            if (stream == null)
            {
                return;
            }

            // Adds 1 to make the position 1-based, to match the Seek(startPos - 1) in
            // LoadInfoFromFile.
            byte[] fileBytes = OutputFileInfo(stream.Position + 1);
 
            stream.Write(fileBytes, 0, fileBytes.Length);
        }

        public string Serialise()
        {
            return SummariseFileInfo();
        }
        #endregion
    }
}
