/*
 * Declares an interface with read-only string properties and members to get and set string values
 * by key, return a string dictionary, copy values from another instance, load from a path or a
 * string, and produce a summary, a serialised string or stream output.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using TorvoVan;
using MiteNor.ZALDERENForms;
using EldeZa;

namespace BrateNia
{
    public interface IADLFileInfo
    {
        String FilePath { get; }
        String FormName { get; }
        String FormTitle { get; }
        String FormVersion { get; }
        String BodyCoordinates { get; }
        /// <summary>
        /// Typed as String rather than a number, so callers must parse it before doing arithmetic.
        /// </summary>
        String TotalNumberofAttachments { get; }
        String Images { get; }
        String WordDocs { get; }
        String PDFs { get; }
        String Forms { get; }
        String Signatures { get; }
        String GetValueForKey(String key);
        Dictionary<String, String> GetValueStore();
        void SetValueForKey(String key, String value);
        void SetValuesFromInfo(IADLFileInfo info);
        void LoadInfoFromFile(String filePath);
        void LoadFileInfoWithString(String fileInfoSection);
        String SummariseFileInfo();
        void OutputFileToStream(Stream stream);
        String Serialise();
    }
}
