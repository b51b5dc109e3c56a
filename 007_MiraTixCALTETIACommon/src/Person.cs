/*
 * Person holds the contact details of a Property's tenant or owner as StringValue child elements.
 * Property.validFormat calls its validFormat, which requires only a name.
 */
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class Person
    {
        StringValue _PersonCode;
        StringValue _PersonName;
        StringValue _PersonPhone;
        StringValue _PersonAddress;
        StringValue _PersonPCode;

        [XmlElement("code")]
        public StringValue Code
        {
            get { return _PersonCode; }
            set { _PersonCode = value; }
        }

        [XmlElement("name")]
        public StringValue Name
        {
            get { return _PersonName; }
            set { _PersonName = value; }
        }

        [XmlElement("phone")]
        public StringValue Phone
        {
            get { return _PersonPhone; }
            set { _PersonPhone = value; }
        }

        [XmlElement("address")]
        public StringValue Address
        {
            get { return _PersonAddress; }
            set { _PersonAddress = value; }
        }

        [XmlElement("postcode")]
        public StringValue PCode
        {
            get { return _PersonPCode; }
            set { _PersonPCode = value; }
        }

        public override string ToString()
        {
            // Reads _PersonName.Value directly, so this needs a name element; even when
            // validFormat is true the inner Value may still be null.
            return _PersonName.Value;
        }

        /// <summary>
        /// Ensures the file has valid formmat
        /// </summary>
        /// <returns></returns>
        public bool validFormat()
        {
            // Code, phone, address and postcode may all be absent and the person still passes.
            if (_PersonName == null ) 
            { 
                return false; 
            }
            return true;
        }
    }
}
