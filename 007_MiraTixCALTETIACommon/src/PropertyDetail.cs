/*
 * PropertyDetail is one extra named field of a Property, read from a propertyDetail element. Its
 * name, edit flag, maximum length and type are attributes, its current value is a StringValue
 * child element, and its choices are repeated input elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class PropertyDetail
    {
        
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute("allowEdit")]
        public bool AllowEdit
        {
            get;
            set;
        }

        [XmlAttribute("maxLength")]
        public int MaxLength
        {
            get;
            set;
        }

        [XmlAttribute("type")]
        public int Type
        {
            get;
            set;
        }

        /// <summary>
        /// The value of the property display detail.
        /// </summary>
        [XmlElement("value")]
        public StringValue Value { get; set; }

        /// <summary>
        /// List of possible display options
        /// </summary>
        [XmlElement("input")]
        public List<string> Inputs { get; set; }


    
    }
}
