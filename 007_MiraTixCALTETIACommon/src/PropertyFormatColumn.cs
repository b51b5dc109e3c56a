using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    /// <summary>
    /// One condition column of the report form. A null input list marks it as a free-text comment
    /// column.
    /// </summary>
    public class PropertyFormatColumn
    {
        string _name;
        string _imageFile;
        int _width;
        List<string> _inputCollection;
        FormatColumnType m_ColumnType;
        float _X;
        float _Y;

        /// <summary>
        /// The name of the Property format column
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The image file of the column
        /// </summary>
        [XmlAttribute("icon")]
        public string IconFile
        {
            get { return _imageFile; }
            set { _imageFile = value; }
        }

        /// <summary>
        /// The type of the column, note the old forms don't have this in their
        /// .adli file so the choice you make when the column is added on the
        /// reporting screen takes precedence
        /// </summary>
        [XmlAttribute("ColumnType")]
        public FormatColumnType ColumnType
        {
            get { return m_ColumnType; }
            set { m_ColumnType = value; }
        }

        /// <summary>
        /// The items which make up the combobox with the property format
        /// </summary>
        [XmlElement("input")]
        public List<string> Inputs
        {
            get { return _inputCollection; }
            set { _inputCollection = value; }
        }

        /// <summary>
        /// The incicates whether the current input is a comment or not
        /// </summary>
        /// <returns>TRUE: is a comment type column</returns>
        public bool isComment()
        {
            return (_inputCollection == null);
        }

        /// <summary>
        /// Gets the next input according to the current one.
        /// </summary>
        /// <returns></returns>
        public string getNextInput(string currentInput)
        {
            if (!isComment() && _inputCollection.Count > 0)
            {
                int currIndex = 0;
                for (int i = 0; i < _inputCollection.Count; i++)
                {
                    if (_inputCollection[i].Equals(currentInput))
                    {
                        currIndex = i;
                        break;
                    }
                }
                currIndex = (currIndex + 1) % _inputCollection.Count;   // move to the next index

                return _inputCollection[currIndex];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The width of the Format Column in the Inspection Report.
        /// </summary>
        [XmlIgnore]
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// The column header text location in the Inspection Report.
        /// </summary>
        [XmlIgnore]
        public float X
        {
            get { return _X; }
            set { _X = value; }
        }

        /// <summary>
        /// The column header text location in the Inspection Report.
        /// </summary>
        [XmlIgnore]
        public float Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        /// <summary>
        /// This is the type of format column this is, only used in the rare instance
        /// the person creates a form with accidently &lt; comment$ or a space before or
        /// after &lt; comment$
        /// </summary>
        public enum FormatColumnType { ToggleValue = 0, TextComment = 1, ActionList = 2, Camera = 3, Legend = 4, Number = 5 }
    }
}
