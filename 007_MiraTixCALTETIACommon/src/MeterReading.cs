/*
 * MeterReading is one meter entry of a Property, mapped by XmlSerializer to a name attribute and
 * to value and location child elements that hold StringValue objects; ToString shows only the
 * name.
 */
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class MeterReading
    {
        string _Name;

        [XmlAttribute("name")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        StringValue _ReadingValue;
        [XmlElement("value")]
        public StringValue Value
        {
            get { return _ReadingValue;}
            set { _ReadingValue = value; }
        }

        StringValue _Location;
        [XmlElement("location")]
        public StringValue Location
        {
            get { return _Location; }
            set { _Location = value; }
        }

        public override string ToString()
        {
            return _Name;
        }
    }
}
