/*
 * XML-serializable records describe versioned files for an update process, with a root list that
 * groups them by kind. FileVersionDetails holds a file path, a version and a destination folder,
 * and derives a short Name from the path. Its comparisons split in two: CompareVersions orders by
 * version, while CompareTo orders by Name. FileVersionList holds a BeingUpdated flag and five
 * lists (general, data, executable, linked-update and outstanding files), which XmlSerializer
 * reads and writes through the public properties. LinkedUpdateFileVersionDetails adds an update
 * file name and a server folder path to the data-file record, and OutstandingFileDetails pairs an
 * earlier path with a file record.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

using TorvoVan;

namespace DalriRen
{
    /* ===================================================================
     * | FileVersionDetails Class
     * ===================================================================
     */
    [XmlRoot("FileVersionDetails")]
    public class FileVersionDetails : IFileVersionDetails, IComparable, ICloneable
    {
        #region Member Variables

        private VersionNumber _versionNumber;
        /// <summary>
        /// m_Name is never serialized itself; it is kept in step with m_FileName by the FileName
        /// setter.
        /// </summary>
        private string m_DestinationFolder = null;
        private string m_FileName = null;
        private string m_Name = null;
        #endregion


        #region Constructors
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it gives a default instance a
        /// VersionNumber so CompareVersions has something to compare.
        /// </summary>
        public FileVersionDetails()
        {
            VersionNumber = new VersionNumber();
        }

        public FileVersionDetails(string pFileName, VersionNumber pVersionNumber, string pDestinationFolder)
        {

            // Assigning through the property rather than the field makes the FileName setter fill
            // in Name as well.
            FileName = pFileName;
            VersionNumber = pVersionNumber;
            DestinationFolder = pDestinationFolder;
        }
        #endregion

        #region Serialisation Properties
        [XmlElement("VersionNumber")]
        public VersionNumber VersionNumber
        {
            get
            {
                return _versionNumber;
            }

            set
            {
                _versionNumber = value;
            }
        }
        [XmlElement("DestinationFolder")]
        public string DestinationFolder
        {
            get
            {
                return m_DestinationFolder;
            }

            set
            {
                m_DestinationFolder = value;
            }
        }
        [XmlElement("FileName")]
        public string FileName
        {
            get
            {
                return m_FileName;
            }

            set
            {
                // Name keeps only the last path segment, so "C:\App\data.xml" gives "data.xml". A
                // null value leaves Name at whatever it held before.
                m_FileName = value;
                if (m_FileName != null)
                {
                    m_Name = Path.GetFileName(m_FileName);
                }
            }
        }
        /// <summary>
        /// Name has no setter and is not written to XML; on load it is rebuilt when the serializer
        /// sets FileName.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get
            {
                return m_Name;
            }

        }

        #endregion

        #region Methods
        /// <summary>
        /// Looks only at VersionNumber and returns VersionNumber.CompareTo's result unchanged, so
        /// the sign follows that method. A null argument throws.
        /// </summary>
        public int CompareVersions(FileVersionDetails pFileVersionDetails)
        {

            int FileComp;


            FileComp = VersionNumber.CompareTo(pFileVersionDetails.VersionNumber);


            return FileComp;
        }
        #endregion




        #region IComparable Members

        /// <summary>
        /// The IComparable ordering is by file name, not by version. An object of another type
        /// fails the cast, and a null object fails when its Name is read.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((FileVersionDetails)obj);
        }

        public int CompareTo(FileVersionDetails pFileVersionDetails)
        {
            // Culture-sensitive string comparison, so a sort puts "a.dll" before "b.dll". Two
            // entries with the same file name in different folders compare equal. The call throws
            // if this instance's m_Name is null.
            return m_Name.CompareTo(pFileVersionDetails.Name);

        }
        #endregion





        #region ICloneable Members

        /// <summary>
        /// Virtual so that subclasses can return their own type. Rebuilding through the constructor
        /// recomputes Name from FileName.
        /// </summary>
        public virtual object Clone()
        {
            return new FileVersionDetails(FileName, VersionNumber, DestinationFolder);
        }
        #endregion
    }

    /* ===================================================================
     * | FileVersionList Class
     * ===================================================================
     */
    [XmlRoot("FileVersionList")]
    public class FileVersionList
    {

        #region Member Variables
        private bool m_BeingUpdated;
        private List<FileVersionDetails> m_FileVersionList;
        private List<DataFileVersionDetails> m_DataFileVersionList;
        private List<EXEFileVersionDetails> m_EXEFileVersionList;
        private List<LinkedUpdateFileVersionDetails> m_LinkedUpdateFileList;
        private List<OutstandingFileDetails> m_OutstandingFiles;
        #endregion

        #region Constructors and Destructors
        public FileVersionList()
        {
            // Every list starts empty, so callers can add to a new instance without null checks
            // and the serializer writes it with no entries.
            m_FileVersionList = new List<FileVersionDetails>();
            m_DataFileVersionList = new List<DataFileVersionDetails>();
            m_EXEFileVersionList = new List<EXEFileVersionDetails>();
            m_LinkedUpdateFileList = new List<LinkedUpdateFileVersionDetails>();
            m_OutstandingFiles = new List<OutstandingFileDetails>();
            m_BeingUpdated = false;

        }

        ~FileVersionList()
        {
        }

        #endregion

        #region Properties


        [XmlElement("BeingUpdated")]
        public bool BeingUpdated
        {
            get { return m_BeingUpdated; }
            set { m_BeingUpdated = value; }
        }


        /// <summary>
        /// XmlElement on a List makes the serializer write each item as a repeated FileVersions
        /// element directly under the root, with no wrapper element. The other list properties
        /// follow the same pattern under their own names.
        /// </summary>
        [XmlElement("FileVersions")]
        public List<FileVersionDetails> GeneralFileVersionList
        {
            get { return m_FileVersionList; }
            set { m_FileVersionList = value; }
        }

        [XmlElement("DataFileVersions")]
        public List<DataFileVersionDetails> DataFileVersionList
        {
            get { return m_DataFileVersionList; }
            set { m_DataFileVersionList = value; }
        }

        [XmlElement("EXEFileVersions")]
        public List<EXEFileVersionDetails> EXEFileVersionList
        {
            get { return m_EXEFileVersionList; }
            set { m_EXEFileVersionList = value; }
        }

        [XmlElement("LinkedUpdateFiles")]
        public List<LinkedUpdateFileVersionDetails> LinkedUpdateFileList
        {
            get { return m_LinkedUpdateFileList; }
            set { m_LinkedUpdateFileList = value; }
        }

        [XmlElement("OutstandingFiles")]
        public List<OutstandingFileDetails> OutstandingFiles
        {
            get { return m_OutstandingFiles; }
            set { m_OutstandingFiles = value; }
        }
        #endregion



    }

    /* ===================================================================
     * | LinkedUpdateFileVersionDetails Class
     * ===================================================================
     */
    [XmlRoot("LinkedUpdateFileVersionDetails")]
    public class LinkedUpdateFileVersionDetails : DataFileVersionDetails
    {

        #region Member Variables
        private string m_UpdateFileName = null;
        private string m_ServerFolderPath = null;
        #endregion

        #region Constructors and Destructors
        public LinkedUpdateFileVersionDetails()
        {
            // Here the two fields start as empty strings. The other constructor stores whatever it
            // is given, including null.
            m_UpdateFileName = String.Empty;
            m_ServerFolderPath = String.Empty;
        }

        public LinkedUpdateFileVersionDetails(string pFileName, VersionNumber pVersionNumber, VersionNumber pFormatVersionNumber, string pEXEName, VersionNumber pEXEMinVersionNumber, string pDestinationFolder, string pUpdateFileName, string pServerFolderPath)
            : base( pFileName,  pVersionNumber,  pFormatVersionNumber,  pEXEName,  pEXEMinVersionNumber, pDestinationFolder)
        {
            m_UpdateFileName = pUpdateFileName;
            m_ServerFolderPath = pServerFolderPath;

        }

        ~LinkedUpdateFileVersionDetails()
        {
        }

        #endregion



        [XmlElement("UpdateFileName")]
        public String UpdateFileName
        {
            get { return m_UpdateFileName; }
            // Public get and set are what let XmlSerializer round-trip the value; UpdateFileName
            // and ServerFolderPath are written under their own element names.
            set { m_UpdateFileName = value; }
        }

        [XmlElement("ServerFolderPath")]
        public String ServerFolderPath
        {
            get { return m_ServerFolderPath; }
            set { m_ServerFolderPath = value; }
        }


        /// <summary>
        /// Overriding keeps a Clone called through a base reference from dropping UpdateFileName
        /// and ServerFolderPath or returning the base type.
        /// </summary>
        public override object Clone()
        {
            return new LinkedUpdateFileVersionDetails(FileName, VersionNumber, FormatVersionNumber, EXEName, EXEMinVersionNumber, DestinationFolder, UpdateFileName, ServerFolderPath);
        }


    }
    /* ===================================================================
     * | OutstandingFileDetails Class 
     * | This class is used to store information about files that where not able to be moved 
     * | into the data folder because either the file is in use or the drive letter the file 
     * | was on is mapped to a different share 
     * ===================================================================
     */
    [XmlRoot("OutstandingFileDetails")]
    public class OutstandingFileDetails
    {

        #region Member Variables
        private string m_OldFilePath;
        private FileVersionDetails m_FileDetails;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Parameterless constructor for XmlSerializer; both fields stay null until they are set.
        /// </summary>
        public OutstandingFileDetails()
        {

        }

        public OutstandingFileDetails(string pOldFilePath, FileVersionDetails pFileDetails)
        {
            m_OldFilePath = pOldFilePath;
            m_FileDetails = pFileDetails;
        }

        ~OutstandingFileDetails()
        {
        }
        #endregion

        [XmlElement("OldFilePath")]
        public string OldFilePath
        {
            get { return m_OldFilePath; }
            set { m_OldFilePath = value; }
        }

        /// <summary>
        /// The file record is written as a nested FileDetails element that holds its own
        /// VersionNumber, DestinationFolder and FileName children.
        /// </summary>
        [XmlElement("FileDetails")]
        public FileVersionDetails FileDetails
        {

            get { return m_FileDetails; }
            set { m_FileDetails = value; }

        }



    }
}
