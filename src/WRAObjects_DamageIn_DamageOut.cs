/*
 * Holds the per-tank damage figures of one replay in two flat records: DamageIn for what the tank
 * received and DamageOut for what it dealt, spotted and assisted. Both are plain property bags
 * with no logic. Every value is a double, so counts such as hits or kills are stored the same way
 * as damage totals and rates. Each property maps to one XML attribute, so an instance serializes
 * as a single element whose attribute names are the short strings given in the attributes.
 */
namespace WRA
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// The attribute strings, not the property names, are what saved XML contains. Renaming a
    /// property is harmless, but changing an attribute string leaves values in existing files
    /// unread, and those properties then load as 0.
    /// </summary>
    [Serializable]
    public class DamageIn
    {
        [XmlAttribute("hp")]
        public double HP { get; set; }
        [XmlAttribute("dmg")]
        public double Damage { get; set; }
        [XmlAttribute("dmgInvis")]
        public double DamageFromInvisbleTanks { get; set; }
        [XmlAttribute("potDmg")]
        public double Potential { get; set; }
        [XmlAttribute("blocked")]
        public double BlockedByArmor { get; set; }
        [XmlAttribute("dmgRating")]
        public double DamageRating { get; set; }
        [XmlAttribute("hits")]
        public double Hits { get; set; }
        [XmlAttribute("hits_he")]
        public double Hits_HE { get; set; }
        [XmlAttribute("pens")]
        public double Penetrations { get; set; }
        [XmlAttribute("nonpens")]
        public double NonPenetrations { get; set; }
        [XmlAttribute("ricochets")]
        public double Ricochets { get; set; }
        /// <summary>
        /// The three rates are stored values. Nothing in this class derives them from Hits,
        /// Penetrations, NonPenetrations or Ricochets, so whatever fills the object has to keep
        /// them consistent.
        /// </summary>
        [XmlAttribute("penrate")]
        public double PenetrationRate { get; set; }
        [XmlAttribute("nonpenrate")]
        public double NonPenetrationRate { get; set; }
        [XmlAttribute("ricochetrate")]
        public double RicochetRate { get; set; }
    }

    /// <summary>
    /// XmlSerializer requires attribute names to be unique within one type, so a new property here
    /// needs an attribute string not yet used in this class. Reusing one that DamageIn has, such as
    /// hits or penrate, is fine because that is a different type.
    /// </summary>
    [Serializable]
    public class DamageOut
    {
        [XmlAttribute("shots")]
        public double Shots { get; set; }
        [XmlAttribute("hits")]
        public double Hits { get; set; }
        [XmlAttribute("hits_he")]
        public double Hits_HE { get; set; }
        [XmlAttribute("pens")]
        public double Penetrations { get; set; }

        [XmlAttribute("dmg")]
        public double Damage { get; set; }
        [XmlAttribute("dmg_Regular")]
        public double Damage_Regular { get; set; } //dmg without reserve dmg
        [XmlAttribute("dmg_reserve")]
        public double Damage_CombatReserve { get; set; }
        [XmlAttribute("dmg_movingaverage")]
        public double Damage_MovingAverage { get; set; }
        [XmlAttribute("dmged_onmove")]
        public double Damaged_OnMove { get; set; }
        [XmlAttribute("dmged_reserve")]
        public double Damaged_CombatReserve { get; set; }
        [XmlAttribute("dmged_movingenemies")]
        public double Damaged_MovingEnemies { get; set; }
        [XmlAttribute("dmg_beforeteamwasdmg")]
        public double Damage_BeforeTeamWasDamaged { get; set; }
        [XmlAttribute("kills_BeforeTeamDamaged")]
        public double Kills_BeforeTeamDamaged { get; set; }
        [XmlAttribute("killsanddmgedbysquad")]
        public double KillsAndDamagedByCompletePlatoon { get; set; }
        [XmlAttribute("killed_onmove")]
        public double Kills_OnMove { get; set; }
        [XmlAttribute("killed_reserve")]
        public double Kills_CombatReserve { get; set; }
        [XmlAttribute("dmg_sniper")]
        public double Sniper { get; set; }
        [XmlAttribute("assist_spot")]
        public double Assist_Spot { get; set; }
        [XmlAttribute("assist_track")]
        public double Assist_Track { get; set; }
        [XmlAttribute("assist")]
        public double Assist { get; set; }
        [XmlAttribute("assist_kills")]
        public double Assist_Kills { get; set; }
        /// <summary>
        /// The ratio properties are plain stored numbers with no division done here, so their scale
        /// is whatever the filling code puts in.
        /// </summary>
        [XmlAttribute("ratio_teamdmg")]
        public double Ratio_TotalTeamDamage { get; set; }
        [XmlAttribute("ratio_2ndmostdmg")]
        public double Ratio_SecondBestDamage { get; set; }
        [XmlAttribute("tanksDestroyed")]
        public double TanksDestroyed { get; set; }
        [XmlAttribute("tanksDamaged")]
        public double TanksDamaged { get; set; }
        [XmlAttribute("tanksSpotted")]
        public double TanksSpotted { get; set; }
        [XmlAttribute("tKills")]
        public double TeamKills { get; set; }
        [XmlAttribute("tHits")]
        public double TeamHits { get; set; }
        [XmlAttribute("tDMG")]
        public double TeamDamage { get; set; }
        /// <summary>
        /// Accuracy and PenetrationRate are likewise stored and not computed from Shots, Hits and
        /// Penetrations.
        /// </summary>
        [XmlAttribute("acc")]
        public double Accuracy { get; set; }
        [XmlAttribute("penrate")]
        public double PenetrationRate { get; set; }
        [XmlAttribute("avatarTotalDamaged")]
        public double AvatarTotalDamaged { get; set; }
    }
}
