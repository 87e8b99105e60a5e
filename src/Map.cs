/*
 * Builds a map reference whose ID is normalized to the numbered Lang form before the display name
 * is looked up.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Map
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("numID")]
        public string NumID { get; set; }
        [XmlIgnore]
        public string Name { get; set; }
        [XmlAttribute("Spawn")]
        public string Spawn { get; set; }

        public Map(string id, Lang lang)
        {
            ID = id;

            // IDs that already start with a digit are kept. "north_america" is rewritten directly,
            // and any other name takes the first Lang map ID that contains it. First throws if
            // nothing matches, and an empty ID throws at this check.
            if (!char.IsDigit(ID, 0))
            {
                if (ID == "north_america")
                    ID = "44_north_america";
                else
                    ID = lang.Lang_Maps.First(x => x.ID.Contains(ID)).ID;
            }

            Name = WRAExtensions.GetMapName(lang, ID);
        }

        public Map()
        { }
    }
}
