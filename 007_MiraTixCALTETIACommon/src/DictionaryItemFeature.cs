/*
 * Extends DictionaryItem into a feature that carries its own condition items. In the text format a
 * feature is its "Title|Deleted" line followed by a {Conditions} block. Conditions hides deleted
 * entries, while AllConditions holds all of them for XML and file output. Clone copies the title
 * and flag but shares the condition list, which lets DictionaryCategory give each category its own
 * Deleted value for a globally defined feature.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class DictionaryItemFeature : DictionaryItem
    {
        private List<DictionaryItem> _Conditions = null;

        public DictionaryItemFeature()
            : base()
        {
            _Conditions = new List<DictionaryItem>();
        }
        public DictionaryItemFeature(string title)
            : base(title)
        {
            _Conditions = new List<DictionaryItem>();
        }
        /// <summary>
        /// The list is stored as passed and may be null; Conditions then returns an empty list.
        /// </summary>
        public DictionaryItemFeature(string title, List<DictionaryItem> conditions)
            : base(title)
        {
            _Conditions = conditions;
        }

        #region Properties
        [XmlElement("condition")]
        public List<DictionaryItem> AllConditions
        {
            get { return _Conditions; }
            set { _Conditions = value; }
        }
        [XmlIgnore]
        public List<DictionaryItem> Conditions
        {
            get
            {
                if (_Conditions != null)
                {
                    return _Conditions.FindAll(diItem => diItem.Deleted == false);
                }
                return new List<DictionaryItem>();
            }
        }
        #endregion Properties


        /// <summary>
        /// Returns the distinct values ordered by each value's last occurrence. For [a, b, a]:
        /// start with [a, b, a]; testing a leaves [b, a], testing b leaves [a, b], testing a again
        /// leaves [b, a]. A null input returns null, and an empty list is returned as the same
        /// instance.
        /// </summary>
        private List<string> removeDuplicates(List<string> Items)
        {
            if (Items == null)
            {
                return null;
            }
            if (Items.Count > 0)
            {
                List<string> tempItems = new List<string>();
                tempItems.AddRange(Items);

                foreach (string testVal in Items)
                {
                    tempItems.RemoveAll(delegate(string compareVal)
                    {
                        return compareVal == testVal;
                    });
                    tempItems.Add(testVal);
                }

                return tempItems;
            }
            else
            {
                return Items;
            }
        }

        public string ToFileFormat()
        {
            string strisToReturn = string.Empty;

            // The header line comes from the base DictionaryItem.ToFileLine, so the feature reads
            // back with FromFileLine.
            strisToReturn += ToFileLine() + "\r\n";
            strisToReturn += "{Conditions}\r\n";
            foreach (DictionaryItem dcItem in AllConditions)
            {
                strisToReturn += dcItem.ToFileLine() + "\r\n";
            }
            strisToReturn += "{/Conditions}\r\n";

            return strisToReturn;
        }

        public DictionaryItemFeature Clone()
        {
            DictionaryItemFeature retFeature = new DictionaryItemFeature();
            retFeature.Title = Title;
            retFeature.Deleted = Deleted;
            // The list is assigned by reference, so conditions added or flagged through the clone
            // also change the original.
            retFeature.AllConditions = AllConditions;

            return retFeature;
        }

        /// <summary>
        /// Reads from the feature's own line onward and appends conditions until {/Conditions}.
        /// Throws Exception if the second line is not {Conditions}.
        /// </summary>
        public void FromFileFormat(System.IO.TextReader pFile)
        {
            FromFileLine(pFile.ReadLine());

            string strLine = pFile.ReadLine();
            if (strLine.StartsWith("{Conditions}"))
            {
                strLine = pFile.ReadLine();
                if (AllConditions == null)
                {
                    AllConditions = new List<DictionaryItem>();
                }

                while (!strLine.StartsWith("{/Conditions}"))
                {
                    DictionaryItem dcItem = new DictionaryItem();
                    dcItem.FromFileLine(strLine);
                    AllConditions.Add(dcItem);

                    strLine = pFile.ReadLine();
                }
            }
            else
            {
                throw new Exception("DictionaryItemFeature FileString is not in a correct format.");
            }
        }
    }
}
