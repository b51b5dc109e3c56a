using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    /// <summary>
    /// A room and its inspected items, serialized as a "room" element.
    /// </summary>
    public class Room
    {
        string _Name;
        List<ItemRecord> _Items;

        [XmlAttribute("name")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        [XmlElement("item")]
        public List<ItemRecord> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        public override string ToString()
        {
            return _Name;
        }

        /// <summary>
        /// Ensures the room has all nessisary items and populated correctly
        /// </summary>
        /// <returns></returns>
        public bool validFormat()
        {
            if (_Name == null || _Items == null || _Items.Count == 0) { return false; } // room doesn't exist || room has no items
            return true;
        }
    }
}
