using System;
using System.Collections.Generic;

namespace BrateNia
{
    /// <summary>
    /// A form container: the form fields, the attachment headers, and the file info metadata.
    /// </summary>
    public interface IADLFile : IDisposable
    {
        string FilePath { get; set; }
        string FormTitle { get; set; }
        Dictionary<string, string> FormFields { get; set; }
        List<ZALDERENFileAttachmentHeader> Attachments { get; }
        ZALDERENFileInfo Info { get; }

        void Load();
        void Save();

        bool AddAttachment(string filePath, string AssociatedFieldName);
        void AddAttachment(ZALDERENFileAttachmentHeader attachment);
        /// <summary>
        /// Callers should check this before calling AddAttachment.
        /// </summary>
        bool SupportsAttachments();
    }

    /// <summary>
    /// Interface for all ZALDEREN file attachments. Not necessary for implementers. 
    /// </summary>
    public interface IADLFileAttachment : IDisposable
    {
        /// <summary>
        /// Common bytes method for getting the raw data for the attachment.
        /// </summary>
        byte[] Data { get; }
        /// <summary>
        /// Load from a byte stream.
        /// </summary>
        /// <param name="pFileSection">The entire file section containing the file</param>
        void Load(byte[] pFileSection);

        /// <summary>
        /// Returns the encoded format of this object for serialisation.
        /// </summary>
        /// <returns></returns>
        byte[] Save();

        /// <summary>
        /// The size of the attachment data, which is used when writing the position and length
        /// entries.
        /// </summary>
        long Length();
    }
}
