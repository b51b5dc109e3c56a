/*
 * Reads and writes form content as a title line followed by key = value lines. LoadBody parses
 * text into FormTitle and FormFields. Byte input is first converted with Utils. Text that begins
 * with the header constant is first passed through EldeZa.FileEncryption.DecryptZALDERENFile.
 * SaveBody writes the title and fields back as text and returns what EldeZa.FileEncryption.Encrypt
 * gives for it. SerialiseBody puts the header line in front of those bytes and decodes the whole
 * with Encoding. Derived classes supply the attachment handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TorvoVan;
using MiteNor.ZALDERENForms;

namespace BrateNia
{
    public abstract class ZALDERENFormFileBase : ZALDERENFile, IADLFile
    {
        public const string AdlformfileHeader = "ZALDERENForm File";
        private const string NL = "\r\n";

        public string FormTitle { get; set; }
        public Dictionary<string, string> FormFields { get; set; }

        public List<ZALDERENFileAttachmentHeader> Attachments { get; protected set; }

        public Encoding Encoding { get; set; }

        protected ZALDERENFormFileBase()
        {
            FormFields = new Dictionary<string, string>();
            // ASCII is the default, and both constructors set the same defaults; SaveBody and
            // SerialiseBody use this value to convert between text and bytes.
            Encoding = Encoding.ASCII;
        }

        protected ZALDERENFormFileBase(string filePath) : base(filePath)
        {
            FormFields = new Dictionary<string, string>();
            Encoding = Encoding.ASCII;
        }

        public virtual void LoadBody(byte[] fileContents)
        {
            string formContents = Utils.ByteArrayToString(fileContents);
            LoadBody(formContents);
        }

        public virtual void LoadBody(string formContent)
        {
            // Clearing first makes a reload replace the old fields rather than merge with them.
            FormFields.Clear();

            if (formContent.StartsWith(AdlformfileHeader))
            {
                Byte[] formFileBytes = Utils.StringToByteArray(formContent);

                formContent = EldeZa.FileEncryption.DecryptZALDERENFile(formFileBytes);
            }

            using (StringReader reader = new StringReader(formContent))
            {
                // The first line is always taken as the title, even if it contains '='.
                FormTitle = reader.ReadLine();

                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    if (line != null)
                    {
                        // The limit of 2 splits at the first '=' only, so "a = b=c" gives key "a"
                        // and value "b=c" after trimming; lines with no '=' are skipped.
                        string[] kvpPair = line.Split(new[] {'='}, 2);

                        if (kvpPair.Length > 1)
                        {
                            //Trim CR\LF
                            kvpPair[1] = kvpPair[1].Replace("\r", string.Empty).Replace("\n", string.Empty);

                            kvpPair[0] = kvpPair[0].Trim();
                            kvpPair[1] = kvpPair[1].Trim();

                            // When a key repeats, the first value is kept and later ones are
                            // dropped.
                            if (!FormFields.ContainsKey(kvpPair[0]))
                            {
                                FormFields.Add(kvpPair[0], kvpPair[1]);
                            }
                        }
                    }
                }
            }
        }

        public virtual string SerialiseBody()
        {
            List<byte> formContent = new List<byte>();

            // The header line's bytes come first, followed by the bytes from SaveBody.
            formContent.AddRange(Utils.StringToByteArray($"{AdlformfileHeader}{NL}"));
            formContent.AddRange(SaveBody());

            return Encoding.GetString(formContent.ToArray());
        }

        public virtual byte[] SaveBody()
        {
            StringBuilder formContent = new StringBuilder();

            formContent.AppendLine(FormTitle);

            foreach (KeyValuePair<string, string> kvp in FormFields.Select(kvpPair => new {kvpPair, value = kvpPair.Value ?? string.Empty}).
                                                                    Select(@t => @t.kvpPair))
            {
                // Written with spaces around '='; the trimming in LoadBody reads the line back as
                // the same key and value.
                formContent.AppendLine($"{kvp.Key} = {kvp.Value}");
            }

            // This last line holds only a space and has no '=', so LoadBody skips it on reading.
            formContent.AppendLine(" ");

            return EldeZa.FileEncryption.Encrypt(formContent.ToString(), Encoding);
        }

        public abstract bool AddAttachment(string filePath, string associatedFieldName);
        public abstract void AddAttachment(ZALDERENFileAttachmentHeader attachment);
        public abstract bool SupportsAttachments();
    }
}
