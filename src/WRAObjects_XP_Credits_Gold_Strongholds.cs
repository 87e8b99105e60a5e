/*
 * Describes the economic results of one battle. XP has Free and Crew XPType breakdowns and
 * per-crew-member XP, alongside Credits, Gold and StrongholdResource, each a set of numeric
 * components saved as XML attributes. Every type keeps event bonuses as a list of EventBonusItem
 * key/value pairs, since XmlSerializer does not serialize dictionary types. Only Credits computes
 * anything: its six-argument constructor derives Profit from four of its inputs, and every other
 * value is stored as given.
 */
namespace WRA
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    public class XP
    {
        public List<XPCrewMember> CrewMembers { get { return _CrewMembers; } set { _CrewMembers = value; } }
        /// <summary>
        /// This is a List of EventBonusItem pairs, not a Dictionary. XmlSerializer writes each pair
        /// as an EventBonusItem element with Key and Value child elements.
        /// </summary>
        public List<EventBonusItem> EventBonusDictionary { get { return _EventBonusDictionary; } set { _EventBonusDictionary = value; } }

        [XmlAttribute("Base")]
        public double Base { get; set; }
        [XmlAttribute("Total")]
        public double Total { get; set; }
        [XmlAttribute("Event")]
        public double Event { get; set; }
        [XmlAttribute("Achiev")]
        public double Achievement { get; set; }
        [XmlAttribute("shBonus")]
        public double StrongholdBonus { get; set; }
        [XmlAttribute("shMod")]
        public double StrongholdBonusModifier { get; set; }
        [XmlAttribute("Penalty")]
        public double Penalty { get; set; }
        [XmlAttribute("Mod")]
        public double Modifier { get; set; }
        [XmlAttribute("PremMod")]
        public double PremiumModifier { get; set; }
        [XmlAttribute("RecruitMod")]
        public double RecruitModifier { get; set; }
        [XmlAttribute("PlatoonMod")]
        public double PlatoonModifier { get; set; }
        [XmlAttribute("PremTank")]
        public double PremiumVehicle { get; set; }
        [XmlAttribute("PremTankMod")]
        public double PremiumVehicleModifier { get; set; }
        [XmlAttribute("pReserve")]
        public double PersonalReserve { get; set; }
        [XmlAttribute("pReserveMod")]
        public double PersonalReserveModifier { get; set; }
        [XmlAttribute("Platoon")]
        public double Platoon { get; set; }

        /// <summary>
        /// Free and Crew are separate XPType breakdowns, created empty by both constructors so they
        /// exist after construction. Being untagged, they serialize as child elements.
        /// </summary>
        public XPType Free { get; set; }
        public XPType Crew { get; set; }

        private List<XPCrewMember> _CrewMembers = new List<XPCrewMember>();
        private List<EventBonusItem> _EventBonusDictionary = new List<EventBonusItem>();

        /// <summary>
        /// Sets only the two modifiers. Every other figure, including Base and Total, starts at 0
        /// and must be filled afterwards.
        /// </summary>
        public XP(double _Modifier, double _PremiumModifier)
        {
            Modifier = _Modifier;
            PremiumModifier = _PremiumModifier;
            CrewMembers = new List<XPCrewMember>();
            Free = new XPType();
            Crew = new XPType();
            EventBonusDictionary = new List<EventBonusItem>();
        }
        public XP()
        {
            CrewMembers = new List<XPCrewMember>();
            Free = new XPType();
            Crew = new XPType();
            EventBonusDictionary = new List<EventBonusItem>();
        }
    }

    [Serializable]
    public class EventBonusItem
    {
        public string Key { get; set; }
        public double Value { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to recreate items when reading
        /// XML back.
        /// </summary>
        public EventBonusItem() { }
        public EventBonusItem(string key, double value)
        {
            Key = key;
            Value = value;
        }
    }

    [Serializable]
    public class XPCrewMember
    {
        [XmlAttribute("id")]
        public string ID { get; set; }
        [XmlAttribute("xp")]
        public double XP { get; set; }
        public XPCrewMember() { }
        /// <summary>
        /// Each crew member is written as one element carrying id and xp attributes.
        /// </summary>
        public XPCrewMember(string id, double xp)
        {
            ID = id;
            this.XP = xp;
        }
    }

    /// <summary>
    /// Uses the same attribute strings as the matching XP fields but has no modifier, premium,
    /// recruit or premium-vehicle fields.
    /// </summary>
    [Serializable]
    public class XPType
    {
        public List<EventBonusItem> EventBonusDictionary { get { return _EventBonusDictionary; } set { _EventBonusDictionary = value; } }

        [XmlAttribute("Base")]
        public double Base { get; set; }
        [XmlAttribute("Total")]
        public double Total { get; set; }
        [XmlAttribute("Event")]
        public double Event { get; set; }
        [XmlAttribute("Achiev")]
        public double Achievement { get; set; }
        [XmlAttribute("Penalty")]
        public double Penalty { get; set; }
        [XmlAttribute("shBonus")]
        public double StrongholdBonus { get; set; }
        [XmlAttribute("shMod")]
        public double StrongholdBonusModifier { get; set; }
        [XmlAttribute("pReserve")]
        public double PersonalReserve { get; set; }
        [XmlAttribute("pReserveMod")]
        public double PersonalReserveModifier { get; set; }
        [XmlAttribute("Platoon")]
        public double Platoon { get; set; }

        private List<EventBonusItem> _EventBonusDictionary = new List<EventBonusItem>();

        public XPType()
        {
            EventBonusDictionary = new List<EventBonusItem>();
        }
    }

    [Serializable]
    public class Credits
    {
        public List<EventBonusItem> EventBonusDictionary { get { return _EventBonusDictionary; } set { _EventBonusDictionary = value; } }

        [XmlAttribute("Profit")]
        public double Profit { get; set; }
        [XmlAttribute("Mod")]
        public double Modifier { get; set; }
        [XmlAttribute("Base")]
        public double Base { get; set; }
        [XmlAttribute("Penalty")]
        public double Penalty { get; set; }
        [XmlAttribute("ContIn")]
        public double ContributionIn { get; set; }
        [XmlAttribute("ContOut")]
        public double ContributionOut { get; set; }
        [XmlAttribute("aRepair")]
        public double AutoRepair { get; set; }
        [XmlAttribute("aLoad")]
        public double AutoLoad { get; set; }
        [XmlAttribute("aEquip")]
        public double AutoEquip { get; set; }
        [XmlAttribute("shBonus")]
        public double StrongholdBonus { get; set; }
        [XmlAttribute("PremMod")]
        public double PremiumModifier { get; set; }
        [XmlAttribute("Event")]
        public double Event { get; set; }
        [XmlAttribute("Achiev")]
        public double Achievement { get; set; }

        [XmlAttribute("toDraw")]
        public double ToDraw { get; set; }
        [XmlAttribute("pReserve")]
        public double PersonalReserve { get; set; }
        [XmlAttribute("pReserveMod")]
        public double PersonalReserveModifier { get; set; }
        [XmlAttribute("shBonusMod")]
        public double StrongholdBonusModifier { get; set; }

        private List<EventBonusItem> _EventBonusDictionary = new List<EventBonusItem>();

        /// <summary>
        /// Profit is the sum Base + Penalty + AutoRepair + AutoLoad, taken once here: with 30000,
        /// -2000, -5000 and -1000 it is 22000. AutoEquip and PremiumModifier are stored but not
        /// added. Later changes to any property do not update Profit. Penalty and the costs are
        /// added as passed, so their sign must already say whether they reduce the income.
        /// </summary>
        public Credits(double _Base, double _Penalty, double _Repair, double _AutoLoad, double _AutoEquip, double _PremiumModifier)
        {
            Base = _Base;
            Penalty = _Penalty;
            AutoRepair = _Repair;
            AutoLoad = _AutoLoad;
            AutoEquip = _AutoEquip;
            PremiumModifier = _PremiumModifier;
            Profit = Base + Penalty + AutoRepair + AutoLoad;
        }
        /// <summary>
        /// Leaves every figure at 0. EventBonusDictionary still exists from its field initializer.
        /// </summary>
        public Credits() { }
    }

    /// <summary>
    /// Gold and StrongholdResource have no explicit constructor. The implicit parameterless one
    /// leaves all numbers at 0 and the event list empty, and it is what XmlSerializer uses when
    /// reading.
    /// </summary>
    [Serializable]
    public class Gold
    {
        public List<EventBonusItem> EventBonusDictionary { get { return _EventBonusDictionary; } set { _EventBonusDictionary = value; } }

        [XmlAttribute("Profit")]
        public double Profit { get; set; }
        [XmlAttribute("Base")]
        public double Base { get; set; }
        [XmlAttribute("aLoad")]
        public double AutoLoad { get; set; }
        [XmlAttribute("aEquip")]
        public double AutoEquip { get; set; }
        [XmlAttribute("Event")]
        public double Event { get; set; }

        private List<EventBonusItem> _EventBonusDictionary = new List<EventBonusItem>();
    }

    /// <summary>
    /// Total is stored, not derived from Base and the bonus fields. The attribute string for Event
    /// is lowercase event, unlike Event in the other types. XML names are case-sensitive, so that
    /// exact spelling is what existing files hold.
    /// </summary>
    [Serializable]
    public class StrongholdResource
    {
        public List<EventBonusItem> EventBonusDictionary { get { return _EventBonusDictionary; } set { _EventBonusDictionary = value; } }

        [XmlAttribute("Total")]
        public double Total { get; set; }
        [XmlAttribute("Base")]
        public double Base { get; set; }
        [XmlAttribute("shBonus")]
        public double StrongholdBonus { get; set; }
        [XmlAttribute("shMod")]
        public double StrongholdBonusModifier { get; set; }
        [XmlAttribute("event")]
        public double Event { get; set; }

        private List<EventBonusItem> _EventBonusDictionary = new List<EventBonusItem>();
    }
}
