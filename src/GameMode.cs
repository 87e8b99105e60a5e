/*
 * Pairs a game mode ID, the only part written to XML, with a display name looked up from a Lang
 * instance by the constructor.
 */
using System;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class GameMode
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlIgnore]
        public string Name { get; set; }

        public GameMode()
        { }

        public GameMode(string id, Lang lang)
        {
            ID = id;
            Name = WRAExtensions.GetGameModeName(lang, id);
        }
    }
}
