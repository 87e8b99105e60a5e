/*
 * Holds one mission with its ID, a display name that is not written to XML, a count item and a
 * list of property items. The constructor makes sure Count and Properties are not null on a new
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Mission
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlIgnore]
        public string Name { get; set; }
        public MissionPropertyItem Count { get; set; }

        private List<MissionPropertyItem> _Properties = new List<MissionPropertyItem>();
        public List<MissionPropertyItem> Properties
        {
            get { return _Properties; }
            set { _Properties = value; }
        }

        public Mission()
        {
            this.Count = new MissionPropertyItem();
            this.Properties = new List<MissionPropertyItem>();
        }
    }
}
