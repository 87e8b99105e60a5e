/*
 * Holds one achievement earned in a battle. Only ID, numID, Count and numVal are written to XML;
 * Name is filled from a Lang table when the language-aware constructor builds the object.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Achievement
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("numID")]
        public double NumericalID { get; set; }
        [XmlIgnore]
        public string Name { get; set; }
        [XmlAttribute("Count")]
        public double Count { get; set; }
        [XmlAttribute("numVal")]
        public double NumericalValue { get; set; }

        /// <summary>
        /// Count starts at 1 here. The Lang-based constructor does not set it, so it stays at 0
        /// there.
        /// </summary>
        public Achievement()
        {
            this.Count = 1;
        }

        public Achievement(string id_num, Lang lang)
        {
            // Matching compares the language entry's numerical ID as a string. The list is scanned
            // twice, once by Any and once by First.
            if (lang.Lang_Achievements.Any(x => x.ID_Numerical == id_num))
            {
                Lang_Achievement lang_Achievement = lang.Lang_Achievements.First(x => x.ID_Numerical == id_num);

                this.ID = lang_Achievement.ID;
                this.NumericalID = Convert.ToDouble(id_num);

                if (string.IsNullOrEmpty(lang_Achievement.Name))
                {
                    this.Name = lang_Achievement.ID;
                    WRALog.WriteError("No name found for Achievement ID(" + id_num + ")");
                }
                else
                    this.Name = lang_Achievement.Name;
            }
            else
            {
                // When no entry matches, NumericalID stays 0 and the ID becomes the shared unknown
                // marker.
                WRALog.WriteError("Cannot find Achievement ID(" + id_num + ")");

                this.ID = WRAStatic.Unknown;
                this.Name = "<<unknown>>";
            }
        }
    }
}
