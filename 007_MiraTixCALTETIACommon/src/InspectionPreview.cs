/*
 * Holds the summary data of one inspection file for IProperty: address, report type, date, paths,
 * finalised flag and photo count. Name falls back to FileName when unset or whitespace. FileName
 * is the text after the last '/' in FilePath: a path with no '/' yields the whole path, and an
 * empty or whitespace path yields an empty string.
 */
using System;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class InspectionPreview : IProperty
    {
        private string photoCount = string.Empty;

        #region IProperty Members
        public string Address { get; set; }
                
        private string _name = String.Empty;
        /// <summary>
        /// Name defaults to filename
        /// </summary>
        public string Name { get { if (string.IsNullOrWhiteSpace(_name)) return FileName; else return _name; } set { _name = value; } }
        
        public string ReportType { get; set; }
        
        public string Date { get; set; }
        
        public string FilePath { get; set; }

        public virtual string LocalPCFilePath { get; set; }

        public bool IsFinalised { get; set; }

        #region Misc Members
        
        /// <summary>
        /// FilePath.SubString(FilePath.LastIndexOf("/")+1)
        /// </summary>
        public string FileName
        { get { if (string.IsNullOrWhiteSpace(FilePath)) return String.Empty; else return FilePath.Substring(FilePath.LastIndexOf("/") + 1); } }
        
        public string PhotoCount { get { return photoCount; } set { photoCount = value; } }
        #endregion Misc Members
        #endregion IProperty Members
    }
}
