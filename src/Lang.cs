/*
 * Models one language file for XmlSerializer: a root Lang with a list per kind of ID, each entry
 * pairing an ID with display text. Lang_Item serves every category that has a single name,
 * Lang_Tank carries a short and a long name, and Lang_Achievement adds a numeric ID. Personal
 * missions reuse the PersonalMission type. The constructor creates all fifteen lists, so a file
 * that lacks a category loads as an empty list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WRA
{
    /// <summary>
    /// Names for the IDs in replays, read from data\lang\&lt;culture&gt;.xml. The look-ups are
    /// extensions in WRAExtensions.
    /// </summary>
    [Serializable()]
    public class Lang
    {
        /// <summary>
        /// Not read from the file; it stays null after loading until code sets it.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Each list appears as a child element of the root named after its property, with one
        /// child element per entry.
        /// </summary>
        public List<Lang_Tank> Lang_Tanks { get; set; }
        public List<Lang_Item> Lang_Nations { get; set; }
        public List<Lang_Item> Lang_Maps { get; set; }
        public List<Lang_Item> Lang_Results { get; set; }
        public List<Lang_Item> Lang_Gamemodes { get; set; }
        public List<Lang_Item> Lang_TankClasses { get; set; }
        public List<Lang_Item> Lang_BattleTypes { get; set; }
        public List<Lang_Item> Lang_FinishReasons { get; set; }
        public List<Lang_Item> Lang_DeathReasons { get; set; }
        public List<Lang_Item> Lang_MasteryBadges { get; set; }
        public List<Lang_Item> Lang_MarksOnGun { get; set; }
        public List<Lang_Item> Lang_Crits { get; set; }
        public List<Lang_Item> Lang_Ranks { get; set; }
        public List<Lang_Achievement> Lang_Achievements { get; set; }
        /// <summary>
        /// Shares the type used on replay players, so these entries also carry Primary and
        /// Secondary with their Conditions.
        /// </summary>
        public List<PersonalMission> Lang_PersonalMissions { get; set; }

        public Lang()
        {
            this.Lang_Tanks = new List<Lang_Tank>();
            this.Lang_Nations = new List<Lang_Item>();
            this.Lang_Maps = new List<Lang_Item>();
            this.Lang_Results = new List<Lang_Item>();
            this.Lang_Gamemodes = new List<Lang_Item>();
            this.Lang_TankClasses = new List<Lang_Item>();
            this.Lang_BattleTypes = new List<Lang_Item>();
            this.Lang_FinishReasons = new List<Lang_Item>();
            this.Lang_DeathReasons = new List<Lang_Item>();
            this.Lang_MasteryBadges = new List<Lang_Item>();
            this.Lang_MarksOnGun = new List<Lang_Item>();
            this.Lang_Crits = new List<Lang_Item>();
            this.Lang_Ranks = new List<Lang_Item>();
            this.Lang_Achievements = new List<Lang_Achievement>();
            this.Lang_PersonalMissions = new List<PersonalMission>();
        }
    }

    /// <summary>
    /// Backs twelve of the lists. ID and Name are attributes, and the parameterless constructor is
    /// for XmlSerializer.
    /// </summary>
    [Serializable()]
    public class Lang_Item
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }

        public Lang_Item() { }
        public Lang_Item(string id, string name)
        {
            this.ID = id;
            this.Name = name;
        }
    }

    /// <summary>
    /// Keeps both forms of a tank's name, so the choice between short and long can be made at
    /// display time without reloading the file.
    /// </summary>
    [Serializable()]
    public class Lang_Tank
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("Name_Short")]
        public string Name_Short { get; set; }
        [XmlAttribute("Name_Long")]
        public string Name_Long { get; set; }

        public Lang_Tank() { }
        public Lang_Tank(string id, string name_short, string name_long)
        {
            this.ID = id;
            this.Name_Short = name_short;
            this.Name_Long = name_long;
        }
    }

    /// <summary>
    /// ID_Numerical is a string of digits (or absent), since it is compared with the numeric IDs
    /// in replays. A {0} in Name takes the rank.
    /// </summary>
    [Serializable()]
    public class Lang_Achievement
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        /// <summary>
        /// Stored as a string attribute; when absent it stays null.
        /// </summary>
        [XmlAttribute("ID_Numerical")]
        public string ID_Numerical { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }

        public Lang_Achievement() { }
    }
}
