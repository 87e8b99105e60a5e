using System;
using System.Xml.Serialization;

namespace WRA
{
    /// <summary>
    /// A damaged or destroyed module or a killed crew member. Name is not saved; UpdateLang
    /// refills it. The Details window lists these without a display path, so ToString gives Name.
    /// </summary>
    [Serializable()]
    public class CritItem
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlIgnore]
        public string Name { get; set; }

        public CritItem() { }
        public CritItem(string id)
        {
            this.ID = id;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
