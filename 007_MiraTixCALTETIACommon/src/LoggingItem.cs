/*
 * Holds one record of a task: its name, location, start and end times, and status. The public
 * properties are serialized by XmlSerializer as attributes of a single element. Nothing ties the
 * fields together, so callers may set them in any order.
 */
using System;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class LoggingItem
    {
        private string m_Task;
        private string m_Location;
        private DateTime m_SDateTime;
        private DateTime m_EDateTime;
        private string m_Status;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create instances when reading.
        /// Strings start empty rather than null.
        /// </summary>
        public LoggingItem()
        {
            m_Task = string.Empty;
            m_Location = string.Empty;
            // new DateTime() equals DateTime.MinValue (0001-01-01 00:00:00), which stands in for a
            // time not yet set.
            m_SDateTime = new DateTime();
            m_EDateTime = new DateTime();
            m_Status = string.Empty;
        }

        /// <summary>
        /// Only the start is known here; end time and status keep their defaults until set through
        /// the properties.
        /// </summary>
        public LoggingItem(string ptask, string pLocation, DateTime pDateTime)
        {
            m_Task = ptask;
            m_Location = pLocation;
            m_SDateTime = pDateTime;
            m_EDateTime = new DateTime();
            m_Status = string.Empty;
        }
        ~LoggingItem()
        {
        }

        [XmlAttribute("Task")]
        public string Task
        {
            get { return m_Task; }
            set { m_Task = value; }
        }

        [XmlAttribute("Location")]
        public string Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        [XmlAttribute("StartDateTime")]
        public DateTime StartDateTime
        {
            get { return m_SDateTime; }
            set { m_SDateTime = value; }
        }

        [XmlAttribute("EndDateTime")]
        public DateTime EndDateTime
        {
            get { return m_EDateTime; }
            set { m_EDateTime = value; }
        }

        [XmlAttribute("Status")]
        public string Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }
    }
}
