using System;
using System.Xml.Serialization;

namespace WRA
{
    /// <summary>
    /// The same type serves the lang file (Lang_PersonalMissions) and the replay's player, so Name
    /// and Conditions are saved. CopyPersonalMissionInfo copies every string property, which
    /// therefore needs a public setter.
    /// </summary>
    [Serializable()]
    public class PersonalMission
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("SecondaryID")]
        public string SecondaryID { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Short")]
        public string Short { get; set; }
        [XmlAttribute("RewardName")]
        public string RewardName { get; set; }
        [XmlAttribute("IsImproved")]
        public bool IsImproved { get; set; }
        public PersonalMissionItem Primary { get; set; }
        public PersonalMissionItem Secondary { get; set; }

        public PersonalMission()
        {
            this.Primary = new PersonalMissionItem();
            this.Secondary = new PersonalMissionItem();
        }
    }

    [Serializable()]
    public class PersonalMissionItem
    {
        [XmlAttribute("Done")]
        public bool Done { get; set; }
        public string Conditions { get; set; }

        public PersonalMissionItem()
        {
            this.Conditions = "";
        }
    }
}
