using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    /// <summary>
    /// A serializable list of sync log entries.
    /// </summary>
    [XmlRoot("Logging")]
    public class Logging
    {
        public const string SUCESSFUL = "Completed Sucessfully";
        private List<LoggingItem> m_Items;
        /// <summary>
        /// The log items to save. The class that control the log
        /// has limited control over the items list.
        /// </summary>
        [XmlElement("Items")]
        public List<LoggingItem> Items
        {
            get { return m_Items; }
            set  { m_Items = value; }
        }

        public Logging()
        {
            m_Items = new List<LoggingItem>();
        }

        /// <summary>
        /// Gets the index of the last item.
        /// </summary>
        [XmlIgnore]
        public int LastIndex
        {
            // This is -1 when the list is empty, so it is not a valid index until an item has been
            // added.
            get { return m_Items.Count - 1; }
        }


        public void AddItem(LoggingItem pLI)
        {
            this.m_Items.Add(pLI);
        }

        /// <summary>
        /// Updates the end time and status code of a SYNC LOG EVENT.
        /// </summary>
        /// <param name="pIndex"></param>
        /// <param name="pEndTime"></param>
        /// <param name="pStatus"></param>
        public void UpdateItem(int pIndex, DateTime pEndTime, string pStatus)
        {
            try
            {
                this.m_Items[pIndex].EndDateTime = pEndTime;
                this.m_Items[pIndex].Status = pStatus;
            }
            catch { }
        }

        public void ClearLogItems()
        {
            this.m_Items.Clear();
        }
    }
}
