/*
 * Describes a vehicle: its identifiers, names that are not written to XML, nation, class and tier
 * info, and per-vehicle action figures. The constructor creates Nation, Info and PlayerAction so
 * they are not null even when a file omits them.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Tank
    {
        [XmlAttribute("UniqueID")]
        public string VehicleID { get; set; }
        [XmlAttribute("TankID")]
        public string ID { get; set; }
        [XmlAttribute("numID")]
        public string NumID { get; set; }
        [XmlIgnore]
        public string Name_Tank { get; set; }
        [XmlIgnore]
        public string Name_Tank_Short { get; set; }
        public Nation Nation { get; set; }
        public TankInfo Info { get; set; }
        public PlayerAction PlayerAction { get; set; }
        
        public Tank()
        {
            this.Nation = new Nation();
            this.Info = new TankInfo();
            this.PlayerAction = new PlayerAction();
        }
    }
}
