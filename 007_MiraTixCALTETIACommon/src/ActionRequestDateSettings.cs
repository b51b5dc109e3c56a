/*
 * Stores a date offset made of days, weeks and months, serialized as XML attributes, and shifts a
 * given date forward or back by that offset.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    [XmlRoot("ActionRequestDateSettings")]
    public class ActionRequestDateSettings
    {
        private Int32 m_Days;
        private Int32 m_Weeks;
        private Int32 m_Months;

        public ActionRequestDateSettings()
        {
        }

        public ActionRequestDateSettings(Int32 pDays, Int32 pWeeks, Int32 pMonths)
        {
            m_Days = pDays;
            m_Weeks = pWeeks;
            m_Months = pMonths;
        }
        ~ActionRequestDateSettings()
        {
        }

        [XmlAttribute("Days")]
        public Int32 Days
        {
            get { return m_Days; }
            set { m_Days = value; }
        }

        [XmlAttribute("Weeks")]
        public Int32 Weeks
        {
            get { return m_Weeks; }
            set { m_Weeks = value; }
        }

        [XmlAttribute("Months")]
        public Int32 Months
        {
            get { return m_Months; }
            set { m_Months = value; }
        }


        public DateTime IncrementDateTime(DateTime pOriginal)
        {
            // Months are applied first, then the days plus seven per week; with 1 month, 2 weeks
            // and 3 days the date moves one calendar month and then 17 days.
            return pOriginal.AddMonths(m_Months).AddDays(m_Days + (m_Weeks * 7));
        }
        public DateTime DecrementDateTime(DateTime pOriginal)
        {
            // Months are again subtracted before days, so decrementing an incremented date need
            // not give back the original: with 1 month, 31 January goes to the end of February and
            // back to the 28th or 29th of January.
            return pOriginal.AddMonths(-m_Months).AddDays(-(m_Days + (m_Weeks * 7)));
        }
    }
}
