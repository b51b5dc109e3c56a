/*
 * Holds a titled entry with a soft-delete flag. It is saved to XML as two attributes, or to a text
 * line "Title|True". The containing lists keep deleted entries and filter them out when read, and
 * entries sort by title.
 */
using System;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class DictionaryItem : IComparable
    {
        private string _title;
        private bool m_Deleted = false;

        public DictionaryItem() { }
        public DictionaryItem(string title)
        {
            _title = title;
            m_Deleted = false;
        }

        #region Properties

        [XmlAttribute("name")]
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [XmlAttribute("Deleted")]
        public bool Deleted
        {
            get { return m_Deleted; }
            set { m_Deleted = value; }
        }

        #endregion Properties

        public override string ToString()
        {
            return _title;
        }

        public string ToFileLine()
        {
            return Title + "|" + Deleted.ToString();
        }

        /// <summary>
        /// The line must split into exactly two parts, so a title containing a bar gives three
        /// parts and throws Exception. The flag text goes through Convert.ToBoolean.
        /// </summary>
        public void FromFileLine(string pFileLine)
        {
            string[] delim = { "|" };
            string[] lineArray = pFileLine.Split(delim, StringSplitOptions.None);
            if (lineArray.Length == 2)
            {
                Title = lineArray[0];
                Deleted = Convert.ToBoolean(lineArray[1]);
            }
            else
            {
                throw new Exception("DictionaryItem FileString is not in a correct format.");
            }
        }

        #region IComparable Members

        /// <summary>
        /// Culture-aware title comparison; obj must be a DictionaryItem.
        /// </summary>
        public int CompareTo(object obj)
        {
            DictionaryItem tempObj = (DictionaryItem)obj;

            return this._title.CompareTo(tempObj.Title);
        }

        #endregion
    }
}
