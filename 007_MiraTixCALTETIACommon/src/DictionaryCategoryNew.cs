/*
 * Pairs an item name with the names of the area types it applies to, and stores the pair as one
 * text line of the form "Name|Type1~Type2". If the type list is just ALL, reading expands it to
 * every type in the supplied DictionaryAreaType list and sets AllAreas. That flag makes ToFileLine
 * write ALL again instead of the expanded list. Items sort by name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    [Serializable]
    public class DictionaryCategoryNew : IComparable
    {   
        private const string ALL = "ALL";

        #region Variables
        private string _ItemName = string.Empty;
        private List<string> _AssociatedAreaTypes = null;
        private bool _AllAreas = false;
        #endregion Variables

        public DictionaryCategoryNew()
        {
            _ItemName = string.Empty;
            _AssociatedAreaTypes = new List<string>();
            _AllAreas = false;
        }

        public DictionaryCategoryNew(string itemName)
        {
            _ItemName = itemName;
            _AssociatedAreaTypes = new List<string>();
            _AllAreas = false;
        }

        #region Properties

        public string ItemName
        {
            get { return _ItemName; }
            set { _ItemName = value; }
        }

        public List<string> AssociatedAreaTypes
        {
            get { return _AssociatedAreaTypes; }
            set { _AssociatedAreaTypes = value; }
        }

        public bool AllAreas
        {
            get { return _AllAreas; }
            set { _AllAreas = value; }
        }
        #endregion Properties

        public override string ToString()
        {
            return _ItemName;
        }


        /// <summary>
        /// "Kitchen|Bench~Sink" gives ItemName "Kitchen" and the types Bench and Sink, while
        /// "Kitchen|all" adds every type in pAreas and sets AllAreas. Only the first bar splits the
        /// line. A line with no bar makes Substring throw ArgumentOutOfRangeException. Types are
        /// appended to any already in the list.
        /// </summary>
        public void FromFileLine(string pFileLine, List<DictionaryAreaType> pAreas)
        {
            int index = 0;
            index = pFileLine.IndexOf("|");
            ItemName = pFileLine.Substring(0, index);


            string[] allSubTypes = pFileLine.Substring(index + 1).Split('~');
            // ALL is only recognised when it is the single entry, so "Bench~ALL" is stored as two
            // literal types.
            if (allSubTypes.Length > 1)
            {
                for (int i = 0; i < allSubTypes.Length; i++)
                {
                    AssociatedAreaTypes.Add(allSubTypes[i]);                
                }
            }
            else
            {
                // The comparison uppercases first, so "all" and "All" also match.
                if (allSubTypes[0].ToUpper() == ALL)
                {
                    foreach (DictionaryAreaType zoneType in pAreas)
                    {
                        AssociatedAreaTypes.Add(zoneType.Type);
                    }
                    _AllAreas = true;
                }
                else
                {
                    AssociatedAreaTypes.Add(allSubTypes[0]);
                }
            }

            AssociatedAreaTypes.TrimExcess();
        }

        public string ToFileLine()
        {
            string FileLine = string.Empty;

            FileLine += ItemName;
            FileLine += "|";

            // With AllAreas set, the expanded type list is never written, so a reload expands it
            // again from the current area list.
            if (_AllAreas)
            {
                return FileLine + ALL;
            }

            for (int i = 0; i < AssociatedAreaTypes.Count; i++)
            {
                if(i != 0)
                {
                    FileLine += "~";
                }
                // Writing stops at the first entry whose text is ALL, so [Bench, All, Sink]
                // becomes "Name|Bench~All" and Sink is dropped.
                if (AssociatedAreaTypes[i].ToUpper() == ALL)
                {
                    //We hit All, don't set any more
                    FileLine += AssociatedAreaTypes[i];
                    break;
                }
                else
                {
                    //Set the next zone
                    FileLine += AssociatedAreaTypes[i];
                }    
            }

            return FileLine;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            DictionaryCategoryNew tempObj = (DictionaryCategoryNew)obj;

            return this._ItemName.CompareTo(tempObj.ItemName);
        }

        #endregion

    }
}
