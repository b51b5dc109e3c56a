using System;

namespace BrateNia
{
    /// <summary>
    /// The raw bytes of one attachment held in a form file.
    /// </summary>
    public class ZALDERENFileAttachment : IADLFileAttachment
    {
        public byte[] Data { get; set; }

        public void Load(byte[] pFileSection)
        {
            Data = pFileSection;
        }

        public byte[] Save()
        {
            return Data;
        }

        public long Length()
        {
            return Data == null ? 0 : Data.Length;
        }

        public void Dispose()
        {
            Data = null;
        }
    }

    /// <summary>
    /// An image or signature attachment.
    /// </summary>
    public class ZALDERENFileImageAttachment : ZALDERENFileAttachment
    {
    }
}
