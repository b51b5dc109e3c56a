/*
 * Holds one action request: its text, due date, new and resolved flags, the room and item it
 * concerns, and a list of image file names. The scalar values map to XML attributes and the images
 * to elements. OutStanding is derived from DueDate and Resolved and is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class ActionRequest
    {
        private String m_Action;
        private Boolean m_NewAction;
        private Boolean m_Resolved;
        private DateTime m_DueDate;
        private String m_RoomName;
        private String m_ItemName;

        private List<String> m_ImageFiles;

        public ActionRequest()
        {
            // The image list starts empty rather than null, so callers can add to it at once; the
            // setter can still replace it with any list, null included.
            m_ImageFiles = new List<string>();
        }

        ~ActionRequest()
        {
        }

        [XmlAttribute("ActionText")]
        public String Action
        {
            get { return m_Action; }
            set { m_Action = value; }
        }

        [XmlAttribute("NewAction")]
        public Boolean NewAction
        {
            get { return m_NewAction; }
            set { m_NewAction = value; }
        }

        [XmlAttribute("Resolved")]
        public Boolean Resolved
        {
            get { return m_Resolved; }
            set { m_Resolved = value; }
        }

        [XmlAttribute("DueDate")]
        public DateTime DueDate
        {
            get { return m_DueDate; }
            set { m_DueDate = value; }
        }

        [XmlAttribute("RoomName")]
        public String RoomName
        {
            get { return m_RoomName; }
            set { m_RoomName = value; }
        }

        [XmlAttribute("ItemName")]
        public String ItemName
        {
            get { return m_ItemName; }
            set { m_ItemName = value; }
        }

        /// <summary>
        /// Each string in the list is written as its own ImageFiles element, without a wrapping
        /// parent element.
        /// </summary>
        [XmlElement("ImageFiles")]
        public List<String> ImageFiles
        {
            get { return m_ImageFiles; }
            set { m_ImageFiles = value; }
        }

        /// <summary>
        /// Returns true if action is unresolved and overdue
        /// </summary>
        [XmlIgnore]
        public Boolean OutStanding
        {
            get
            {
                // Only the date part of the due date is compared, so an unresolved action due
                // earlier today is not outstanding, while one due yesterday is.
                if ((DueDate.Date < DateTime.Today) && (!Resolved))
                    return true;
                return false;
            }
        }

    }
}
