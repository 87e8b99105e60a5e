/*
 * Holds a vehicle class ID and tier for XML. The language-aware constructor also resolves
 * ClassName from Lang, which stays null when XmlSerializer uses the parameterless constructor.
 */
using System;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class TankInfo
    {
        [XmlAttribute("Class_ID")]
        public string ClassID { get; set; }
        [XmlIgnore]
        public string ClassName { get; set; }
        [XmlAttribute("Tier")]
        public double Tier { get; set; }

        public TankInfo(string id, double tier, Lang lang)
        {
            this.ClassID = id;
            this.ClassName = WRAExtensions.GetTankClassName(lang, id);
            this.Tier = tier;
        }

        public TankInfo()
        { }
    }
}
