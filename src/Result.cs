/*
 * Stores a result ID and reason ID for XML, with Name looked up from Lang by the constructor.
 * Reason is not persisted, and the constructor does not set it.
 */
using System;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Result
    {
        [XmlIgnore]
        public string Name { get; set; }
        [XmlIgnore]
        public string Reason { get; set; }
        [XmlAttribute("ReasonID")]
        public string ReasonID { get; set; }
        [XmlAttribute("ID")]
        public string ID { get; set; }

        public Result(string id, Lang lang)
        {
            ID = id;
            Name = WRAExtensions.GetResultName(lang, id);
        }

        public Result()
        { }
    }
}
