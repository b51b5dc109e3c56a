/*
 * Describes a dictionary word by its singular and plural forms and the areas it applies to, and
 * stores it as one bar-separated text line. The first field holds the name and plural joined by
 * SPLITCHAR, plus an optional user flag: "<user=d>" for deleted or "<user=>" for modified. The
 * remaining fields are AreaItems entries, and an all-areas field collapses the list to one "All"
 * entry. UserModified and UserDeleted map onto the base IsModified and IsDeleted. Clone returns a
 * copy with its own AreaItems list of cloned entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace MiraTix.CALTETIA.Common
{
    [Serializable]
    public class DictionaryItemNew : DictionaryWord, IComparable, ICloneable
    {
        private const string USER_DELETE_FLAG = "<user=d>";
        private const string USER_MODIFY_FLAG = "<user=";
        private const string ALL = "ALL";
        /// <summary>
        /// SetPlural cuts at the first SPLITCHAR, so this character must not appear inside a name
        /// or plural.
        /// </summary>
        private const Char SPLITCHAR = (Char)30;

        public enum ItemType
        {
            Description, //Formally known as Inpsection
            Attribute,   //Formally known as Attr
            Condition,
        }

        #region Variables
        private string _Plural;
        private List<AreaItems> _AssociatedAreaItems = new List<AreaItems>();
        private bool _AllAreas = false;
        #endregion Variables

        public DictionaryItemNew()
        {
            this.Name = string.Empty;
            _Plural = string.Empty;
            _AssociatedAreaItems = new List<AreaItems>();
            _AllAreas = false;
            this.UserModified = false;
            this.UserDeleted = false;
        }

        public DictionaryItemNew(string pName)
        {
            this.Name = pName;
            _Plural = string.Empty;
            _AssociatedAreaItems = new List<AreaItems>();
            _AllAreas = false;
            this.UserModified = false;
            this.UserDeleted = false;
        }

        public DictionaryItemNew(string pName, string pPlural)
        {
            this.Name = pName;
            _Plural = pPlural;
            _AssociatedAreaItems = new List<AreaItems>();
            _AllAreas = false;
            this.UserModified = false;
            this.UserDeleted = false;
        }

        /// <summary>
        /// Unlike the other constructors, this one does not set _Plural, so Plural stays null.
        /// ToFileLine then writes nothing after SPLITCHAR.
        /// </summary>
        public DictionaryItemNew(string pName, List<AreaItems> pAreaItems, bool pAllAreas, bool pModified, bool pDeleted)
        {
            this.Name = pName;
            _AssociatedAreaItems = pAreaItems;
            _AllAreas = pAllAreas;
            this.UserModified = pModified;
            this.UserDeleted = pDeleted;
        }

        #region Properties
        public string Plural
        {
            get { return _Plural; }
            set { _Plural = value; }
        }

        public List<AreaItems> AssociatedAreaItems
        {
            get { return _AssociatedAreaItems; }
            set { _AssociatedAreaItems = value; }
        }

        public bool AllAreas
        {
            get { return _AllAreas; }
            set { _AllAreas = value; }
        }

        public bool UserModified
        {
            get { return IsModified; }
            set { IsModified = value; }
        }

        public bool UserDeleted
        {
            get { return IsDeleted; }
            set { IsDeleted = value; }
        }

        #endregion Properties

        public override string ToString()
        {
            return base.Name;
        }

        #region Misc. methods
        /// <summary>
        /// Takes a Name and splits out the singular and plural versions.
        /// If the SPLITCHAR is not found then the singular version is also assigned to the plural.  The singular
        /// version is returned without the plural version on it.  If there is no plural version then return the singular version.
        /// </summary>
        /// <param name="pString"></param>
        /// <returns></returns>
        private string SetPlural(string pString)
        {
            // "Box" + SPLITCHAR + "Boxes" sets Plural "Boxes" and returns "Box". "Box" + SPLITCHAR
            // sets Plural "Box". Plain "Box" also sets Plural "Box". Remove drops everything from
            // the split character to the end.
            int index = pString.IndexOf(SPLITCHAR);

            if (index > -1)
            {
                //Found a split char, set the plural version
                Plural = pString.Substring(index + 1);
                //Remove the plural version and the split char
                pString = pString.Remove(index, Plural.Length + 1);
                //If there is no plural version, put the singular version back
                if (Plural.Length == 0)
                {
                    Plural = pString;
                }
            }
            else
            {
                //No plural version found, set the plural to be
                //the same as the singular version
                Plural = pString;
            }

            return pString;
        }

        /// <summary>
        /// Takes in a line from a file and parses it into a DictionaryItemNew.
        /// File lines are formated as:
        ///     Name<SPLITCHAR>Plural|AreaType~SubTypes|AreaType~SubTypes ...
        /// </summary>
        /// <param name="pAreas"></param>
        /// <param name="pFileLine"></param>
        /// <param name="pItems"></param>
        public void FromFileLine(string pFileLine, List<DictionaryAreaType> pAreas, List<DictionaryCategoryNew> pItems)
        {
            string[] fileStrings = pFileLine.Split('|');

            // "<user=" appears in both flags, so the delete flag must be tested first; otherwise a
            // deleted word would be read as merely modified.
            if (fileStrings[0].IndexOf(USER_MODIFY_FLAG) > -1)
            {
                if (fileStrings[0].IndexOf(USER_DELETE_FLAG) > -1)
                {
                    Name = SetPlural(fileStrings[0].Replace(USER_DELETE_FLAG, string.Empty));
                    UserDeleted = true;
                }
                else
                {
                    // The modified flag in the file is "<user=>", which is the prefix closed by
                    // ">".
                    Name = SetPlural(fileStrings[0].Replace(USER_MODIFY_FLAG + ">", string.Empty));
                    UserModified = true;
                }
            }
            else
            {
                Name = SetPlural(fileStrings[0]);
            }
            // Each later field becomes an AreaItems appended to the existing list. As soon as
            // AssignAll returns true for a field, the list is replaced by a single All/All entry,
            // AllAreas is set, and the remaining fields are not read.
            for (int i = 1; i < fileStrings.Length; i++)
            {
                AreaItems ai = new AreaItems();
                if (ai.AssignAll(fileStrings[i]))
                {
                    List<AreaItems> AreaItemsArray = new List<AreaItems>();
                    AreaItems ai2 = new AreaItems();
                    ai2.AreaType = "All";
                    ai2.Items.Add("All");
                    ai2.AllItems = true;
                    AreaItemsArray.Add(ai2);
                    AreaItemsArray.TrimExcess();
                    AllAreas = true;
                    AssociatedAreaItems = AreaItemsArray;
                    return;
                }
                ai.LoadAreaItems(fileStrings[i], pItems);
                AssociatedAreaItems.Add(ai);
            }
        }

        /// <summary>
        /// Converts the DictionaryItemNew into a single line to be stored in a file.
        /// </summary>
        /// <returns></returns>
        public string ToFileLine()
        {
            // Name "Box", plural "Boxes", modified, with no areas gives "Box" + SPLITCHAR +
            // "Boxes<user=>|". An empty area list still gets one trailing bar.
            string FileLine = string.Empty;
            FileLine += Name;
            FileLine += SPLITCHAR + Plural;
            if (UserDeleted)
            {
                FileLine += USER_DELETE_FLAG;
            }
            else if (UserModified)
            {
                FileLine += USER_MODIFY_FLAG + ">";
            }

            if (AssociatedAreaItems.Count > 0)
            {
                for (int i = 0; i < AssociatedAreaItems.Count; i++)
                {
                    FileLine += "|";
                    // An all-areas item writes "All" and stops, so any areas after that entry are
                    // not saved.
                    if (AllAreas || AssociatedAreaItems[i].AreaType.ToUpper() == ALL)
                    {
                        FileLine += "All";
                        break;
                    }
                    else if (AssociatedAreaItems[i].AllItems || AssociatedAreaItems[i].Items[0].ToUpper() == ALL)
                    {
                        FileLine += AssociatedAreaItems[i].AreaType;
                        FileLine += "~All";
                    }
                    else
                    {
                        FileLine += AssociatedAreaItems[i].ToString();
                    }
                }
            }
            else
            {
                FileLine += "|";
            }

            return FileLine;
        }
        #endregion Misc. methods

        #region IComparable Members

        public int CompareTo(object obj)
        {
            DictionaryItemNew tempObj = (DictionaryItemNew)obj;

            // Culture-aware comparison of Name; obj must be a DictionaryItemNew.
            return this.Name.CompareTo(tempObj.Name);
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies the fields shallowly, so the list is rebuilt from cloned
            // entries; after that, editing the copy's areas does not reach the original.
            DictionaryItemNew retDicItem = (this.MemberwiseClone() as DictionaryItemNew);
            List<AreaItems> retAreaItems = new List<AreaItems>();

            for (int i = 0; i < AssociatedAreaItems.Count; i++)
            {
                AreaItems item = (AreaItems)AssociatedAreaItems[i].Clone();
                retAreaItems.Add(item);
            }

            retDicItem.AssociatedAreaItems = retAreaItems;

            return retDicItem;
        }

        #endregion
    }
}
