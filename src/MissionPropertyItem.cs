using System;
using System.Xml.Serialization;

namespace WRA
{
    /// <summary>
    /// One mission value before and after the battle. Name is not saved; UpdateLang refills it.
    /// </summary>
    [Serializable()]
    public class MissionPropertyItem
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlIgnore]
        public string Name { get; set; }
        [XmlAttribute("Before")]
        public double Before { get; set; }
        [XmlAttribute("After")]
        public double After { get; set; }
        [XmlAttribute("Delta")]
        public double Delta { get; set; }

        public MissionPropertyItem() { }
        public MissionPropertyItem(string id)
        {
            this.ID = id;
        }
    }
}
