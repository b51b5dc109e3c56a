/*
 * Describes a versioned data file as an XML-serializable record that adds a format version, an
 * executable's name and that executable's minimum version to what it inherits from
 * FileVersionDetails. XmlSerializer builds instances through the parameterless constructor, while
 * code can supply every value through the full constructor. Clone rebuilds a copy through that
 * full constructor, so the copy keeps this concrete type.
 */
using System;
using System.Xml.Serialization; 
using TorvoVan;
 
namespace DalriRen
{
    [XmlRootAttribute("DataFileVersionDetails")]
    public class DataFileVersionDetails : FileVersionDetails
    {
        private VersionNumber m_FormatVersionNumber; 
        private string m_EXEName;
        private VersionNumber m_EXEMinVersionNumber;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Both version fields start as new
        /// objects, so they are not null before deserialization fills them, while EXEName stays
        /// null until it is set.
        /// </summary>
        public DataFileVersionDetails()
        {
            FormatVersionNumber = new VersionNumber();
            EXEMinVersionNumber = new VersionNumber();
        }

        public DataFileVersionDetails(string pFileName,
                                      VersionNumber pVersionNumber,
                                      VersionNumber pFormatVersionNumber,
                                      string pEXEName,
                                      VersionNumber pEXEMinVersionNumber,
                                      string pDestinationFolder)
            : base(pFileName, pVersionNumber, pDestinationFolder)
        {
            FormatVersionNumber = pFormatVersionNumber;
            EXEName = pEXEName;
            EXEMinVersionNumber = pEXEMinVersionNumber;
        }

        [XmlElement("FormatVersionNumber")]
        public VersionNumber FormatVersionNumber
        {
            get { return m_FormatVersionNumber; }
            set { m_FormatVersionNumber = value; }
        }

        [XmlElement("EXEName")]
        public string EXEName
        {
            get { return m_EXEName; }
            set { m_EXEName = value; }
        }

        [XmlElement("EXEMinVersionNumber")]
        public VersionNumber EXEMinVersionNumber
        {
            get { return m_EXEMinVersionNumber; }
            set { m_EXEMinVersionNumber = value; }
        }

        /// <summary>
        /// Builds a new DataFileVersionDetails from the current values, including the inherited
        /// ones.
        /// </summary>
        public override object Clone()
        {
            return new DataFileVersionDetails(FileName,
                                              VersionNumber,
                                              FormatVersionNumber,
                                              EXEName,
                                              EXEMinVersionNumber,
                                              DestinationFolder);
        }

        /// <summary>
        /// Returns whatever VersionNumber.CompareTo gives for the two format versions; a null
        /// argument throws a NullReferenceException.
        /// </summary>
        public int CompareFormatVersions(DataFileVersionDetails pDataFileVersionDetails)
        {
            return FormatVersionNumber.CompareTo(pDataFileVersionDetails.FormatVersionNumber);
        }
    }
}
