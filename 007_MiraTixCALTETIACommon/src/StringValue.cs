using System;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    /// <summary>
    /// Holds information about the state of the string value it pertains to
    /// </summary>
    public class StringValue
    {
        /// <summary>
        /// A string field with change tracking, used for every editable report value.
        /// </summary>
        string _dataValue;

        string _fieldValue;
        /// <summary>
        /// The ESC character, which is stripped from every assigned value.
        /// </summary>
        static string ESCAPE = ((char)27).ToString();

        /// <summary>
        /// -1 means unknown. It is persisted as hasChanged, and HasChanged treats it as changed.
        /// </summary>
        int _hasChanged = -1;

        /// <summary>
        /// Retrieves or sets the value of the string for this class
        /// </summary>
        [XmlAttribute("value")]
        public string Value 
        {
            set
            {
                

                if (value != null)
                {
                    value = value.Replace(StringValue.ESCAPE, string.Empty);
                }
               
                this._dataValue = value;
            }
            get
            {
               
                return this._dataValue; 
            }
        }

        /// <summary>
        /// Retrieve or sets the string data type as a FIELD string in FileMaker
        /// </summary>
        [XmlAttribute("fieldVal")]
        public string FieldValue
        {
            set { this._fieldValue = value; }
            get { return this._fieldValue; }
        }

        [XmlAttribute("hasChanged")]
        public int intChanged
        {
            get { return this._hasChanged; }
            set { this._hasChanged = value; }
        }

        /// <summary>
        /// Indicates whether the _dataValue has been changed
        /// </summary>
        [XmlIgnore]
        public bool HasChanged
        {
            set
            {
                if (value == true) { this._hasChanged = 1; }
                else { this._hasChanged = 0; }
            }
            // Both -1 and 1 read as true, so only an explicit 0 means unchanged.
            get { return (this._hasChanged == -1 || this._hasChanged == 1) ? true : false; }
        }
        
        public override string ToString()
        {
            return this._dataValue;
        }
    }
}
