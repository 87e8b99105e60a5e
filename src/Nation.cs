/*
 * Stores a nation ID and its looked-up display name. A blank input ID is replaced with the shared
 * unknown marker.
 */
using System;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Nation
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("numID")]
        public string NumID { get; set; }
        [XmlIgnore]
        public string Name { get; set; }

        public Nation(string id, Lang lang)
        {
            ID = !string.IsNullOrWhiteSpace(id) ? id : WRAStatic.Unknown;
            Name = WRAExtensions.GetNationName(lang, id);
        }

        public Nation()
        { }
    }
}
