/*
 * Records per-vehicle combat figures. Hit and damage totals are doubles, yes/no outcomes are
 * booleans, and the object also holds damage received and lists of crew and module critical hits.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class PlayerAction
    {
        [XmlAttribute("crits")]
        public double Crits { get; set; }
        [XmlAttribute("hits")]
        public double Hits { get; set; }
        [XmlAttribute("hits_he")]
        public double Hits_HE { get; set; }
        [XmlAttribute("pens")]
        public double Penetrations { get; set; }
        [XmlAttribute("d_dealt")]
        public double DMG_Dealt { get; set; }
        [XmlAttribute("d_assist_spot")]
        public double DMG_Assisted_Spotted { get; set; }
        [XmlAttribute("d_assist_track")]
        public double DMG_Assisted_Tracked { get; set; }
        /// <summary>
        /// The XML attribute names differ from the property names here: kills holds the Destroyed
        /// flag and spots holds the Spotted flag. Files store these as true or false, not as
        /// counts.
        /// </summary>
        [XmlAttribute("kills")]
        public bool Destroyed { get; set; }
        [XmlAttribute("damaged")]
        public bool Damaged { get; set; }
        [XmlAttribute("spots")]
        public bool Spotted { get; set; }
        [XmlAttribute("assists")]
        public bool Assisted { get; set; }
        [XmlAttribute("fire")]
        public bool SetOnFire { get; set; }
        public DamageIn DamageIn { get; set; }

        /// <summary>
        /// Each crit list serializes as a child element with one CritItem per entry. An empty list
        /// still writes an empty element.
        /// </summary>
        private List<CritItem> _KilledCrewMembers = new List<CritItem>();
        public List<CritItem> KilledCrewMembers
        {
            get { return _KilledCrewMembers; }
            set { _KilledCrewMembers = value; }
        }

        private List<CritItem> _DamagedModules = new List<CritItem>();
        public List<CritItem> DamagedModules
        {
            get { return _DamagedModules; }
            set { _DamagedModules = value; }
        }

        private List<CritItem> _DestroyedModules = new List<CritItem>();
        public List<CritItem> DestroyedModules
        {
            get { return _DestroyedModules; }
            set { _DestroyedModules = value; }
        }


        /// <summary>
        /// The constructor replaces the initializer lists and creates DamageIn, so a deserialized
        /// instance whose file lacks those elements still has non-null members.
        /// </summary>
        public PlayerAction()
        {
            this.KilledCrewMembers = new List<CritItem>();
            this.DamagedModules = new List<CritItem>();
            this.DestroyedModules = new List<CritItem>();
            this.DamageIn = new DamageIn();
        }
    }
}
