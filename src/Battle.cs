/*
 * Describes one battle's metadata for XML storage. Duration is persisted through a string property
 * because XmlSerializer does not write TimeSpan values usefully.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Battle
    {
        [XmlAttribute("StartTime")]
        public DateTime StartTime { get; set; }
        [XmlIgnore]
        public TimeSpan Duration { get; set; }
        [Browsable(false)]
        [XmlElement(ElementName = "Duration", DataType = "duration")]
        public String TimeSinceLastEventString
        {
            // XmlConvert writes the xs:duration form, so 90 seconds becomes PT1M30S. An empty or
            // missing element reads back as zero.
            get { return XmlConvert.ToString(this.Duration); }
            set { this.Duration = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }
        [XmlAttribute("UniqueID")]
        public string UniqueID { get; set; }
        [XmlAttribute("WinnerTeam")]
        public double WinnerTeam { get; set; }
        [XmlAttribute("EnemyTeam")]
        public string EnemyClan { get; set; }
        [XmlAttribute("TypeID")]
        public string TypeID { get; set; }
        [XmlIgnore]
        public string Type { get; set; }
        [XmlAttribute("tankLock")]
        public bool IsTankLocked { get; set; }
    }
}
