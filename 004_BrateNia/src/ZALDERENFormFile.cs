using System;
using System.Collections.Generic;
using System.IO;
using EldeZa;

namespace BrateNia
{
    /// <summary>
    /// The plain form file (.frm): the header line, then the encrypted body. It holds no
    /// attachments; LibraryItemFileManager converts it to a ZALDERENAttachmentFile for those.
    /// </summary>
    public class ZALDERENFormFile : ZALDERENFormFileBase
    {
        private const string NL = "\r\n";

        public ZALDERENFormFile()
        {
            Attachments = new List<ZALDERENFileAttachmentHeader>();
        }

        public ZALDERENFormFile(string filePath) : base(filePath)
        {
            Attachments = new List<ZALDERENFileAttachmentHeader>();
            Load();
        }

        /// <summary>
        /// A new form with the given title; nothing is read from the path.
        /// </summary>
        public ZALDERENFormFile(string filePath, bool isNew, string formTitle) : base(filePath)
        {
            Attachments = new List<ZALDERENFileAttachmentHeader>();
            FormTitle = formTitle;
            if (!isNew)
            {
                Load();
            }
        }

        /// <summary>
        /// Loads the body without its header line.
        /// </summary>
        public void LoadBody(byte[] body, bool encrypted)
        {
            LoadBody(encrypted ? FileEncryption.Decrypt(body) : Utils.ByteArrayToString(body));
        }

        public override void Load()
        {
            LoadBody(File.ReadAllBytes(FilePath));
            Info = new ZALDERENFileInfo(FilePath);
        }

        public override void Save()
        {
            using (FileStream file = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                byte[] header = Utils.StringToByteArray(AdlformfileHeader + NL);
                file.Write(header, 0, header.Length);
                byte[] body = SaveBody();
                file.Write(body, 0, body.Length);
            }
        }

        public override bool AddAttachment(string filePath, string associatedFieldName)
        {
            throw new NotSupportedException("A form file holds no attachments: convert it to an attachment file first.");
        }

        public override void AddAttachment(ZALDERENFileAttachmentHeader attachment)
        {
            throw new NotSupportedException("A form file holds no attachments: convert it to an attachment file first.");
        }

        public override bool SupportsAttachments()
        {
            return false;
        }

        public override void Dispose()
        {
            _isDisposed = true;
        }

        /// <summary>
        /// The first line of the decrypted body.
        /// </summary>
        public static string GetFormTitle(string filePath)
        {
            using (StringReader reader = new StringReader(Utils.GetZALDERENFormData(filePath)))
            {
                return reader.ReadLine() ?? string.Empty;
            }
        }

        /// <summary>
        /// Creates an empty form file with the given title.
        /// </summary>
        public static void MakeZALDERENFormFile(string filePath, string formTitle)
        {
            using (ZALDERENFormFile formFile = new ZALDERENFormFile(filePath, true, formTitle))
            {
                formFile.Save();
            }
        }
    }
}
