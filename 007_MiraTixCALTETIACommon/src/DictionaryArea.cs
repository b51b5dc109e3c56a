using System;
using System.Collections.Generic;

namespace MiraTix.CALTETIA.Common
{
    /// <summary>
    /// Pairs the Area Types with allowable Items
    /// </summary>
    [Serializable]
    public class DictionaryAreaType : IComparable
    {
        string _Type;
        List<string> _Areas;

        public DictionaryAreaType()
        {
            this._Type = String.Empty;
            this._Areas = new List<string>();
        }

        public DictionaryAreaType(string pAreaType)
        {
            this._Type = pAreaType;
            this._Areas = new List<string>();
        }
        public override string ToString()
        {
            return _Type;
        }
        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        public List<string> Areas
        {
            get { return _Areas; }
            set { _Areas = value; }
        }

        /// <summary>
        /// Used for assigning the Items from the data file
        /// </summary>
        /// <param name="pFileLine">A line from the items.csv In
        /// the format of AreaType[*],Item1[*],.....ItemX</param>
        public void FromFileLine(string pFileLine)
        {
            this.Type = pFileLine;
        }

        public int CompareTo(object obj)
        {
            // This throws on a non-DictionaryAreaType argument, and on a null _Type.
            DictionaryAreaType da = (DictionaryAreaType)obj;
            return this._Type.CompareTo(da.Type);
        }
    }

    /// <summary>
    /// Pairs the Areas with the allowable items
    /// </summary>
    [Serializable()]
    public class AreaItems : IComparable, ICloneable
    {
        private const string ALL = "ALL";
        string _Area;
        List<string> _Items;
        bool _AllItems;

        public AreaItems()
        {
            _Area = String.Empty;
            _Items = new List<string>();
            _AllItems = false;
        }

        public string AreaType
        {
            get { return _Area; }
            set { _Area = value; }
        }

        public List<string> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        public bool AllItems
        {
            get { return _AllItems; }
            set { _AllItems = value; }
        }

        /// <summary>
        /// This reproduces the file notation. For example, Area "Kitchen" with items [Sink, Oven]
        /// gives "Kitchen~Sink~Oven".
        /// </summary>
        public override string ToString()
        {
            string returnString = this.AreaType;
            foreach (string appendStringFor in this.Items)
            {
                returnString += "~" + appendStringFor;
            }
            return returnString;
        }

        /// <summary>
        /// Determines if the string value at [*]FormatLocation has the
        /// notation to load all areas. This always occurs when there is no
        /// assignment symbol used (~).
        /// </summary>
        /// <param name="pValue">The string of the line being read</param>
        /// <returns>True: all areas | False: assignment notation not found</returns>
        public bool AssignAll(string pValue)
        {
            if (pValue.IndexOf('~') == -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Load area types that have been specified
        /// </summary>
        /// <param name="pValue"></param>
        /// <param name="pItems"></param>
        public void LoadAreaItems(string pValue, List<DictionaryCategoryNew> pItems)
        {
            int assignmentIndex = pValue.IndexOf('~');
            if (assignmentIndex > -1)
            {
                this.AreaType = pValue.Substring(0, assignmentIndex);

                string[] tmp = pValue.Substring(assignmentIndex + 1).Split('~');
                for (int k = 0; k < tmp.Length; k++)
                {
                    if (tmp[k].ToUpper() == ALL)
                    {
                        // associate all items with the area type
                        this.Items = AssignAllItems(this.AreaType, pItems);
                        this.AllItems = true;
                        return;
                    }
                    this.Items.Add(tmp[k]);
                }
            }
            else
            {
                // assign all items
                this.Items = AssignAllItems(pValue, pItems);
                this.AllItems = true;
            }
        }

        /// <summary>
        /// Keeps the items whose associated area types include this area (ignoring case) and the
        /// items flagged for all areas. Each item is added at most once. This also sets AreaType as
        /// a side effect.
        /// </summary>
        public List<string> AssignAllItems(string pAreaType, List<DictionaryCategoryNew> pItems)
        {
            this.AreaType = pAreaType;
             List<string> tmpItemList = new List<string>();
            for (int j = 0; j < pItems.Count; j++)
            {

                if (pItems[j].AssociatedAreaTypes.FindIndex(dArea => dArea.ToUpper() == pAreaType.ToUpper()) != -1) 
                {
                    tmpItemList.Add(pItems[j].ItemName);
                }
                else if(pItems[j].AllAreas)
                {
                    tmpItemList.Add(pItems[j].ItemName);    
                }
                    
            }
            tmpItemList.TrimExcess();
            return tmpItemList;
        }

        public int CompareTo(object obj)
        {
            AreaItems ai = (AreaItems)obj;
            return this._Area.CompareTo(ai.AreaType);
        }

        /// <summary>
        /// This is a shallow copy, so the clone shares the same Items list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone() as AreaItems;
        }
    }
}
