/*
 * Reads and writes one attachment section of a form file: a text header naming the attachment's
 * type and names, followed by its payload. Save writes either all five names or only the
 * associated field, and Load tells the two apart by the number of '|'-separated parts, six or two.
 * Load picks the attachment class from the parsed type and gives it the bytes after the header.
 * Dispose releases that attachment.
 */
using System;
using System.IO;
using System.Text;

namespace BrateNia
{
    /// <summary>
    /// Describes one attachment of a form file and holds its data. Saved as a header line
    /// &lt;HEADER&gt;ADLFORM DATA|type|names&lt;/HEADER&gt; and CRLF, followed by the raw payload.
    /// </summary>
    public class ZALDERENFileAttachmentHeader : IDisposable
    {
        public enum AttachmentType { Image, WordDoc, PDF, ZALDERENForm, Signature }

        private const string HeaderStart = "<HEADER>ADLFORM DATA|";
        private const string HeaderEnd = "</HEADER>\r\n";

        public string Filename { get; set; }
        public string Description { get; set; }
        public string AssociatedField { get; set; }
        public string OriginalFileName { get; set; }
        public string OriginalDirectory { get; set; }
        public AttachmentType TypeOfAttachment { get; set; }
        public ZALDERENFileAttachment Attachment { get; set; }

        public static AttachmentType GetTypeFromExtension(string extension)
        {
            // Case and a leading dot are ignored, and null counts as empty. So ".PDF" gives PDF
            // and "Docx" gives WordDoc, while null or any unlisted extension gives Image.
            // Signature is never returned here.
            switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "doc":
                case "docx":
                case "rtf":
                    return AttachmentType.WordDoc;
                case "pdf":
                    return AttachmentType.PDF;
                case "frm":
                case "frmx":
                    return AttachmentType.ZALDERENForm;
                default:
                    return AttachmentType.Image;
            }
        }

        public void Load(byte[] section)
        {
            // The bytes become a string so the header can be searched as text. The string overload
            // turns the payload back into bytes with the attachment file's encoding.
            Load(Utils.ByteArrayToString(section), Encoding.GetEncoding(ZALDERENAttachmentFile.EncodingType));
        }

        /// <summary>
        /// A section that does not start with the header leaves Attachment null.
        /// </summary>
        public void Load(string section, Encoding converter)
        {
            int end = section == null ? -1 : section.IndexOf(HeaderEnd, StringComparison.Ordinal);
            // A null section, one with no header end, or one that does not start with the header
            // is left alone, so every property keeps its earlier value.
            if (end == -1 || !section.StartsWith(HeaderStart, StringComparison.Ordinal))
            {
                return;
            }
            // Takes the text between the two markers: "<HEADER>ADLFORM DATA|PDF|Total</HEADER>"
            // plus CRLF gives the parts "PDF" and "Total".
            string[] parts = section.Substring(HeaderStart.Length, end - HeaderStart.Length).Split('|');
            AttachmentType type;
            // The first part must name an AttachmentType; otherwise nothing at all is set.
            if (!Enum.TryParse(parts[0], out type))
            {
                return;
            }
            TypeOfAttachment = type;
            // Six parts come from Save(true) and two from Save(false). With any other count, only
            // the type and the attachment are set. The names must hold no '|' for the count to
            // match.
            if (parts.Length == 6)
            {
                Filename = parts[1];
                Description = parts[2];
                AssociatedField = parts[3];
                OriginalFileName = parts[4];
                OriginalDirectory = parts[5];
            }
            else if (parts.Length == 2)
            {
                // The short layout carries only the associated field, so the original file name
                // and directory keep whatever they held before.
                Filename = string.Empty;
                Description = string.Empty;
                AssociatedField = parts[1];
            }
            // Image and Signature get the image subclass; every other type gets the plain one.
            Attachment = type == AttachmentType.Image || type == AttachmentType.Signature ? new ZALDERENFileImageAttachment() : new ZALDERENFileAttachment();
            Attachment.Load(converter.GetBytes(section.Substring(end + HeaderEnd.Length)));
        }

        /// <summary>
        /// The header followed by the raw payload; the payload is the last Attachment.Length() bytes.
        /// </summary>
        public byte[] Save(bool includeNames)
        {
            // With no data there is nothing to write, and the caller gets null rather than an
            // empty array.
            if (Attachment == null || Attachment.Data == null)
            {
                return null;
            }
            // This choice fixes the part count Load later sees: five names plus the type give six
            // parts, and one name gives two.
            string names = includeNames
                ? string.Join("|", Filename, Description, AssociatedField, OriginalFileName, OriginalDirectory)
                : AssociatedField;
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] header = Utils.StringToByteArray(HeaderStart + TypeOfAttachment + "|" + names + HeaderEnd);
                stream.Write(header, 0, header.Length);
                stream.Write(Attachment.Data, 0, Attachment.Data.Length);
                return stream.ToArray();
            }
        }

        public override string ToString()
        {
            // An empty or null Description is written as a single space; other null names join as
            // empty text.
            return string.Join("|", Filename, string.IsNullOrEmpty(Description) ? " " : Description, AssociatedField, OriginalFileName, OriginalDirectory);
        }

        public void Dispose()
        {
            // A second call finds Attachment null and does nothing.
            if (Attachment != null)
            {
                Attachment.Dispose();
                Attachment = null;
            }
        }
    }
}
