/*
 * Models one participant of a battle: identity, team, outcome flags, positions, timings and nested
 * statistics objects, all shaped for XmlSerializer and Json.NET. Most scalar values become XML
 * attributes under short fixed names, while nested objects and lists become child elements.
 * TimeSpan values are carried by string properties in xs:duration form. The constructor fills the
 * nested objects and lists so callers can read them without null checks. Both copy methods produce
 * clones that share nested objects with the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace WRA
{
    [Serializable()]
    public class Player
    {
        #region Stats

        /// <summary>
        /// These XmlAttribute names are the stored file format. Renaming one stops values saved
        /// under the old name from loading.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Name_WoT")]
        public string Name_WoTFormat { get; set; }
        [XmlAttribute("acc_id")]
        public string AccountDBID { get; set; }
        [XmlAttribute("clan")]
        public string Clan { get; set; }
        [XmlAttribute("clan_id")]
        public string ClanDBID { get; set; }
        [XmlAttribute("platoon")]
        public double Platoon { get; set; }
        [XmlAttribute("platoonID")]
        public string PlatoonID { get; set; }
        [XmlAttribute("battleCount")]
        public double BattleCount { get; set; }
        [XmlAttribute("prebattle_id")]
        public string PreBattleID { get; set; }
        [XmlAttribute("killer_id")]
        public string KillerID { get; set; }
        [XmlIgnore]
        public string DeathReason { get; set; }
        [XmlAttribute("death_id")]
        public string DeathReasonID { get; set; }
        /// <summary>
        /// Killer refers to another Player, so it is left out of both XML and JSON. After loading
        /// it stays null from the constructor, while KillerID still holds the identifier.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Player Killer { get; set; }
        [XmlAttribute("team")]
        public double Team { get; set; }
        public XP XP { get; set; }
        public Credits Credits { get; set; }
        public Gold Gold { get; set; }
        public StrongholdResource StrongholdResource { get; set; }
        public DamageIn DamageIn { get; set; }
        public DamageOut DamageOut { get; set; }
        public Tank Tank { get; set; }
        public MarksOnGunItem MarksOnGun { get; set; }
        public PersonalMission PersonalMission { get; set; }
        public RampageTank RampageTank01 { get; set; }
        public RampageTank RampageTank02 { get; set; }
        public RampageTank RampageTank03 { get; set; }
        [XmlAttribute("achvievementCount")]
        public double AchievementCount { get; set; }
        /// <summary>
        /// List properties have no XmlAttribute, so each serializes as a child element with one
        /// entry per item.
        /// </summary>
        private List<Achievement> _Achievments = new List<Achievement>();
        public List<Achievement> Achievements
        {
            get { return _Achievments; }
            set { _Achievments = value; }
        }
        private List<Mission> _Missions = new List<Mission>();
        public List<Mission> Missions
        {
            get { return _Missions; }
            set { _Missions = value; }
        }
        public double EventCount { get; set; }
        public double MissionCount { get; set; }
        private List<string> _EngagedTanks = new List<string>();
        public List<string> EngagedTanks
        {
            get { return _EngagedTanks; }
            set { _EngagedTanks = value; }
        }

        [XmlAttribute("teamkiller")]
        public bool IsTeamKiller { get; set; }
        [XmlAttribute("alive")]
        public bool IsAlive { get; set; }
        [XmlAttribute("playerkiller")]
        public bool IsPlayerKiller { get; set; }
        [XmlAttribute("player")]
        public bool IsPlayer { get; set; }
        [XmlAttribute("winner")]
        public bool IsWinner { get; set; }
        [XmlAttribute("prem")]
        public bool IsPremium { get; set; }
        [XmlAttribute("platooned")]
        public bool IsPlatooned { get; set; }
        [XmlAttribute("prematureleft")]
        public bool IsPrematureLeave { get; set; }
        [XmlAttribute("dynPlatoonblocked")]
        public bool IsDynamicPlatoonBlocked { get; set; }
        [XmlAttribute("sucide")]
        public bool IsSucide { get; set; }
        [XmlAttribute("isPlayerTeam")]
        public bool IsPlayerTeam { get; set; }
        [XmlAttribute("isBot")]
        public bool IsBot { get; set; }

        [XmlAttribute("deathpos_total")]
        public double DeathPosition_Total { get; set; }
        [XmlAttribute("deathpos_team")]
        public double DeathPosition_Team { get; set; }
        [XmlAttribute("mbadge")]
        public double MasteryBadge { get; set; }
        [XmlIgnore]
        public string MasteryBadgeName { get; set; }
        [XmlAttribute("rollouts")]
        public double RolloutCount { get; set; }
        [XmlAttribute("deathCount")]
        public double DeathCount { get; set; }
        [XmlAttribute("victoryPoints")]
        public double VictoryPoints { get; set; }
        [XmlAttribute("flags")]
        public double FlagsDelivered { get; set; }
        [XmlAttribute("capPoints")]
        public double CapPoints { get; set; }
        [XmlAttribute("decapPoints")]
        public double DecapPoints { get; set; }

        /// <summary>
        /// LifeTime and VehicleLockTime are ignored by XML; their String_ properties carry them as
        /// xs:duration elements. For example, 2 minutes 30 seconds is written as PT2M30S, and an
        /// empty value reads back as zero. The string forms are hidden from property grids and
        /// JSON, so JSON carries the TimeSpan values themselves.
        /// </summary>
        [XmlIgnore]
        public TimeSpan LifeTime { get; set; }
        [Browsable(false)]
        [JsonIgnore()]
        [XmlElement(ElementName = "LifeTime", DataType = "duration")]
        public String String_LifeTime
        {
            get { return XmlConvert.ToString(this.LifeTime); }
            set { this.LifeTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }

        [XmlIgnore]
        public TimeSpan VehicleLockTime { get; set; }
        [Browsable(false)]
        [JsonIgnore()]
        [XmlElement(ElementName = "VehicleLockTime", DataType = "duration")]
        public String String_VehicleLockTime
        {
            get { return XmlConvert.ToString(this.VehicleLockTime); }
            set { this.VehicleLockTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }

        public double DistanceMoved { get; set; }

        #endregion

        /// <summary>
        /// MemberwiseClone copies field values only. The copy shares Tank, XP, the lists and every
        /// other nested object with this instance, so a change made through either shows in both.
        /// </summary>
        public Player ShallowCopy()
        {
            return (Player)this.MemberwiseClone();
        }

        /// <summary>
        /// Starts from the same memberwise clone, then gives the copy a new empty Player as Killer
        /// instead of the source's reference. All other nested objects stay shared.
        /// </summary>
        public Player DeepCopy()
        {
            Player copy = (Player)this.MemberwiseClone();

            copy.Killer = new Player();

            return copy;
        }


        /// <summary>
        /// XmlSerializer calls this constructor before reading, so any nested element absent from a
        /// file keeps the default object created here rather than null. Killer alone among the
        /// nested objects stays null.
        /// </summary>
        public Player()
        {
            this.Tank = new Tank();
            this.XP = new XP(1, 1.5);
            this.Credits = new Credits(0, 0, 0, 0, 0, 1.5);
            this.Gold = new Gold();
            this.StrongholdResource = new StrongholdResource();
            this.DamageIn = new DamageIn();
            this.DamageOut = new DamageOut();
            this.Killer = null;
            this.MarksOnGun = new MarksOnGunItem();
            this.PersonalMission = new PersonalMission();
            this.RampageTank01 = new RampageTank();
            this.RampageTank02 = new RampageTank();
            this.RampageTank03 = new RampageTank();
            // The lists are assigned again after their field initializers already created them, so
            // each new Player has its own empty lists.
            this.Achievements = new List<Achievement>();
            this.Missions = new List<Mission>();
            this.EngagedTanks = new List<string>();
        }
    }
}
