/*
 * Describes an executable file as an XML-serializable record whose dependencies are other
 * executables of the same type, which forms a tree. Both constructors start with an empty list,
 * and Clone copies that tree recursively.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using TorvoVan;

namespace DalriRen
{
    [XmlRootAttribute("EXEFileVersionDetails")]
    public class EXEFileVersionDetails : FileVersionDetails
    {
        private List<EXEFileVersionDetails> m_Dependencies;

        public EXEFileVersionDetails()
        {
            m_Dependencies = new List<EXEFileVersionDetails>(); 
        }

        public EXEFileVersionDetails(string pFileName, 
                                     VersionNumber pVersionNumber,
                                     string pDestinationFolder) 
            : base(pFileName, pVersionNumber, pDestinationFolder)
        {
            m_Dependencies = new List<EXEFileVersionDetails>();
        }

        /// <summary>
        /// With XmlElement on a list, XmlSerializer writes each dependency as its own Dependencies
        /// element, with no wrapping element.
        /// </summary>
        [XmlElement("Dependencies")]
        public List<EXEFileVersionDetails> Dependencies
        {
            get { return m_Dependencies; }
            set { m_Dependencies = value; }
        }

        public override object Clone()
        {
            EXEFileVersionDetails efvdRetVal = new EXEFileVersionDetails(FileName,
                                                                         VersionNumber,
                                                                         DestinationFolder);
            // Each dependency is cloned by its own Clone, so nested dependencies are copied to any
            // depth.
            Dependencies.ForEach((efvdItem) => efvdRetVal.Dependencies.Add((EXEFileVersionDetails)efvdItem.Clone()));

            return efvdRetVal;
        }
    }
}
