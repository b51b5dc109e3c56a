/*
 * Models a category that owns description items and features, and saves it either to XML (through
 * the All* lists) or to a text block with brace markers. The All* lists keep items flagged
 * Deleted, so a save and reload keeps the deletions. Descriptions and Features return only the
 * items that are not deleted. FromFileFormat reads the name line, then a {Descriptions} block of
 * DictionaryItem lines, then a {Features} block. Each feature line gives only a title, which is
 * looked up in a global feature list and cloned. Categories sort by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class DictionaryCategory : IComparable
    {
        /// <summary>
        /// Both lists stay null after the parameterless constructor until a setter or
        /// FromFileFormat assigns them.
        /// </summary>
        private List<DictionaryItem> _Descriptions = null;
        private List<DictionaryItemFeature> _Features = null;
        private string _categoryName;

        public DictionaryCategory() { }
        public DictionaryCategory(string categoryName)
        {
            _categoryName = categoryName;
            _Descriptions = new List<DictionaryItem>();
            _Features = new List<DictionaryItemFeature>();
        }

        #region Properties
        [XmlAttribute("name")]
        public string CategoryName
        {
            get { return _categoryName; }
            set { _categoryName = value; }
        }
        [XmlElement("description")]
        public List<DictionaryItem> AllDescriptions
        {
            get { return _Descriptions; }
            set { _Descriptions = value; }
        }
        [XmlIgnore]
        public List<DictionaryItem> Descriptions
        {
            get
            {
                if (_Descriptions != null)
                {
                    // FindAll builds a new list on each call, so adding to or removing from the
                    // result does not change the category, but the items in it are shared.
                    return _Descriptions.FindAll(diItem => diItem.Deleted == false);
                }
                return new List<DictionaryItem>();
            }
        }
        [XmlElement("feature")]       
        public List<DictionaryItemFeature> AllFeatures
        {
            get { return _Features; }
            set { _Features = value; }
        }        
        [XmlIgnore]
        public List<DictionaryItemFeature> Features
        {
            get
            {
                if (_Features != null)
                {
                    return _Features.FindAll(difItem => difItem.Deleted == false);
                }
                return new List<DictionaryItemFeature>();
            }
        }
        #endregion Properties

        public override string ToString()
        {
            return _categoryName;
        }

        /// <summary>
        /// For a category "Roof" with a live description "Tiles" and a deleted feature "Gutter",
        /// the output is "Roof", "{Descriptions}", "Tiles|False", "{/Descriptions}", "{Features}",
        /// "Gutter|True", "{/Features}", each line ending in CRLF. Feature conditions are not
        /// written; FromFileFormat recovers them from the global features.
        /// </summary>
        public string ToFileFormat()
        {
            string strisToReturn = string.Empty;
            
            strisToReturn += CategoryName + "\r\n";
            strisToReturn += "{Descriptions}\r\n";
            foreach (DictionaryItem dcItem in AllDescriptions)
            {
                strisToReturn += dcItem.ToFileLine() + "\r\n";
            }
            strisToReturn += "{/Descriptions}\r\n";
            strisToReturn += "{Features}\r\n";
            foreach (DictionaryItemFeature dcFeat in AllFeatures)
            {
                strisToReturn += dcFeat.Title + "|" + dcFeat.Deleted.ToString() + "\r\n";
            }
            strisToReturn += "{/Features}\r\n";

            return strisToReturn;
        }

        /// <summary>
        /// Reads from the reader's current position and expects the exact layout that ToFileFormat
        /// writes. Parsed items are appended to any existing lists rather than replacing them. A
        /// missing block marker throws Exception.
        /// </summary>
        public void FromFileFormat(System.IO.TextReader pFileData, List<DictionaryItemFeature> pGlobalFeatures)
        {
            CategoryName = pFileData.ReadLine();
            
            string strLine = pFileData.ReadLine();
            if (strLine.StartsWith("{Descriptions}"))
            {
                strLine = pFileData.ReadLine();
                if (AllDescriptions == null)
                {
                    AllDescriptions = new List<DictionaryItem>();
                }
                
                while (!strLine.StartsWith("{/Descriptions}"))
                {
                    DictionaryItem dcItem = new DictionaryItem();
                    dcItem.FromFileLine(strLine);
                    AllDescriptions.Add(dcItem);
                    
                    strLine = pFileData.ReadLine();
                }
                
                // The {Features} marker must come on the line right after {/Descriptions}.
                string strFeaturesLine = pFileData.ReadLine();
                if (strFeaturesLine.StartsWith("{Features}"))
                {
                    strFeaturesLine = pFileData.ReadLine();
                    if (AllFeatures == null)
                    {
                        AllFeatures = new List<DictionaryItemFeature>();
                    }
                    while (!strFeaturesLine.StartsWith("{/Features}"))
                    {
                        string strFeatDeleted = string.Empty;
                        // The title and flag are split at the first bar: "Gutter|True" gives
                        // "Gutter" and "True". A line with no bar keeps the Deleted value of the
                        // global feature.
                        if (strFeaturesLine.IndexOf("|") > -1)
                        {
                            strFeatDeleted = strFeaturesLine.Remove(0, strFeaturesLine.IndexOf("|")+1);
                            strFeaturesLine = strFeaturesLine.Substring(0, strFeaturesLine.IndexOf("|"));
                        }
                        // Each title must exist in pGlobalFeatures; otherwise Find returns null
                        // and the Clone call throws NullReferenceException. The clone shares the
                        // global feature's condition list but gets its own Deleted flag.
                        DictionaryItemFeature tempFeat = pGlobalFeatures.Find(difItem => difItem.Title == strFeaturesLine).Clone();
                        if (strFeatDeleted != string.Empty)
                        {
                            // Convert.ToBoolean accepts "True" or "False" in any case and throws
                            // FormatException for other text.
                            tempFeat.Deleted = Convert.ToBoolean(strFeatDeleted);
                        }
                        AllFeatures.Add(tempFeat);
                        
                        strFeaturesLine = pFileData.ReadLine();
                    }                  
                }
                else
                {
                    throw new Exception("DictionaryCategory Features FileString is not in a correct format.");
                }                
            }
            else
            {
                throw new Exception("DictionaryCategory Descriptions FileString is not in a correct format.");
            }
        }

        #region IComparable Members

        /// <summary>
        /// Compares names with the culture-aware string.CompareTo; obj must be a DictionaryCategory
        /// or the cast throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            DictionaryCategory tempObj = (DictionaryCategory)obj;

            return this._categoryName.CompareTo(tempObj.CategoryName);
        }

        #endregion
    }
}
