/*
 * Holds a comment for XML serialization: the name is written as the "name" attribute and the
 * StringValue as the "value" element, and ToString shows only the name.
 */
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class Comment
    {
        private string _Name;
        private StringValue _Value;

        public Comment()
        { }

        [XmlAttribute("name")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        [XmlElement("value")]
        public StringValue Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public override string ToString()
        {
            return _Name;
        }

    }
}
