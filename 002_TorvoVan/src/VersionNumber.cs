/*
 * Holds a three-part version that can be built from numbers, a System.Version or text. It
 * serializes to XML as three attributes and orders by major, then minor, then build.
 */
using System;
using System.Xml.Serialization;

namespace TorvoVan
{
    [XmlRoot("VersionNumber")]
    public class VersionNumber : IComparable
    {
        private int m_MajorVersion;
        private int m_MinorVersion;
        private int m_BuildNumber;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor, and all three parts start at 0.
        /// </summary>
        public VersionNumber()
        { }

        public VersionNumber(int pMajorVersion, int pMinorVersion, int pBuildNumber)
        {
            m_MajorVersion = pMajorVersion;
            m_MinorVersion = pMinorVersion;
            m_BuildNumber = pBuildNumber;
        }

        /// <summary>
        /// System.Version reports Build as -1 when only two parts were given, and that value is
        /// kept.
        /// </summary>
        public VersionNumber(Version version) : this(version.Major, version.Minor, version.Build) { }

        public VersionNumber(string version)
        {
            // An empty or "Latest" value, matched without regard to case, becomes 999.9.9 and
            // sorts above any version with a major part below 999.
            if (String.IsNullOrWhiteSpace(version) || version.Equals("Latest", StringComparison.CurrentCultureIgnoreCase))
            {
                this.m_MajorVersion = 999;
                this.m_MinorVersion = 9;
                this.m_BuildNumber = 9;
            }
            else
            {
                // Missing parts stay 0 and TryParse sets unparsable ones to 0, so "2.5" gives
                // 2.5.0 and "2.x.7" gives 2.0.7.
                string[] versionParts = version.Split('.');
                Int32.TryParse(versionParts[0], out m_MajorVersion);

                if (versionParts.Length > 1) Int32.TryParse(versionParts[1], out m_MinorVersion);
                if (versionParts.Length > 2) Int32.TryParse(versionParts[2], out m_BuildNumber);
            }
        }

        [XmlAttribute("MajorVersion")]
        public int MajorVersion
        {
            get { return m_MajorVersion; }
            set { m_MajorVersion = value; }
        }

        [XmlAttribute("MinorVersion")]
        public int MinorVersion
        {
            get { return m_MinorVersion; }
            set { m_MinorVersion = value; }
        }

        [XmlAttribute("BuildNumber")]
        public int BuildNumber
        {
            get { return m_BuildNumber; }
            set { m_BuildNumber = value; }
        }

        public override String ToString()
        {
            return m_MajorVersion.ToString() + "." + m_MinorVersion.ToString() + "." + m_BuildNumber;
        }

        public int CompareTo(object obj)
        {
            // An object that is not a VersionNumber makes the cast throw.
            return CompareTo((VersionNumber) obj);
        }

        public int CompareTo(VersionNumber pVersionNumber)
        {
            // Only the sign counts, and the first unequal part decides it: 2.5.0 against 2.3.9
            // gives 5 - 3 = 2.
            int l_Compare = m_MajorVersion - pVersionNumber.MajorVersion;
            if (l_Compare == 0)
            {
                l_Compare = m_MinorVersion - pVersionNumber.MinorVersion;
            }
            if (l_Compare == 0)
            {
                l_Compare = m_BuildNumber - pVersionNumber.BuildNumber;
            }

            return l_Compare;
        }
    }
}
