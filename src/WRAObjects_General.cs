/*
 * Small data holders used around replay loading and display. Platoon and RampageTank carry
 * per-tank results and create all their nested objects in their constructors. Ratings fills its
 * four scores from WRARating when constructed. ReadReplay wraps the outcome of parsing one replay
 * file and logs through WRALog when no Replay came back. The remaining classes are simple records
 * for placeholders, localization entries, timing measurements and grid sorting. Under
 * XmlSerializer, untagged properties become child elements and XmlIgnore ones are not saved.
 */
namespace WRA
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable]
    public class Platoon
    {
        [XmlAttribute("Count")]
        public double Count { get; set; }

        public Player Player01 { get; set; }
        public Player Player02 { get; set; }

        /// <summary>
        /// Both players are created here, so Player01 and Player02 are non-null until a caller
        /// assigns null. Count stays at 0.
        /// </summary>
        public Platoon()
        {
            Player01 = new Player();
            Player02 = new Player();
        }
    }

    [Serializable]
    public class RampageTank
    {
        [XmlAttribute("id")]
        public string ID { get; set; }
        [XmlAttribute("rollouts")]
        public double RolloutCount { get; set; }
        [XmlAttribute("deathCount")]
        public double DeathCount { get; set; }
        [XmlAttribute("victoryPoints")]
        public double VictoryPoints { get; set; }
        [XmlAttribute("capPoints")]
        public double CapPoints { get; set; }
        [XmlAttribute("flags")]
        public double FlagsDelivered { get; set; }
        [XmlAttribute("decapPoints")]
        public double DecapPoints { get; set; }

        /// <summary>
        /// With no Xml attribute, this is written as a child element rather than an attribute.
        /// </summary>
        public double DistanceMoved { get; set; }

        /// <summary>
        /// Only DeathReasonID is saved. DeathReason is left out of the XML and is null after
        /// loading until something sets it again.
        /// </summary>
        [XmlIgnore]
        public string DeathReason { get; set; }
        [XmlAttribute("death_id")]
        public string DeathReasonID { get; set; }
        /// <summary>
        /// XmlSerializer does not write a TimeSpan's value, so LifeTime is excluded and persisted
        /// through String_LifeTime instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan LifeTime { get; set; }
        /// <summary>
        /// XML proxy for LifeTime in the xs:duration format. A lifetime of 90 seconds is written as
        /// PT1M30S and read back through XmlConvert.ToTimeSpan, and an empty value becomes
        /// TimeSpan.Zero. Browsable(false) hides it from property-grid style views.
        /// </summary>
        [XmlElement(DataType = "duration", ElementName = "LifeTime"), Browsable(false)]
        public string String_LifeTime
        {
            get
            {
                return System.Xml.XmlConvert.ToString(this.LifeTime);
            }
            set
            {
                this.LifeTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : System.Xml.XmlConvert.ToTimeSpan(value);
            }
        }

        public MarksOnGunItem MarksOnGun { get; set; }

        public XP XP { get; set; }
        public Credits Credits { get; set; }
        public Gold Gold { get; set; }
        public DamageIn DamageIn { get; set; }
        public DamageOut DamageOut { get; set; }
        public Tank Tank { get; set; }

        /// <summary>
        /// Each section gets a fresh empty object, so code can write into MarksOnGun, XP, DamageOut
        /// and the rest without null checks.
        /// </summary>
        public RampageTank()
        {
            this.MarksOnGun = new MarksOnGunItem();
            this.XP = new XP();
            this.Credits = new Credits();
            this.Gold = new Gold();
            this.DamageIn = new DamageIn();
            this.DamageOut = new DamageOut();
            this.Tank = new Tank();
        }
    }

    [Serializable]
    public class Ratings
    {
        [XmlAttribute("WN6")]
        public double WN6 { get; set; }
        [XmlAttribute("WN7")]
        public double WN7 { get; set; }
        [XmlAttribute("WN8")]
        public double WN8 { get; set; }
        [XmlAttribute("Eff")]
        public double Efficiency { get; set; }

        /// <summary>
        /// replay must be non-null because every score reads replay.Player. Efficiency uses only
        /// the player. WN6 and WN7 also take the win rate and battle count, while WN8 takes the win
        /// rate and the Data object in place of the battle count.
        /// </summary>
        public Ratings(Replay replay, double winrate, double battles, Data data)
        {
            this.Efficiency = WRARating.CalcEfficiency(replay.Player);
            this.WN6 = WRARating.CalcWN6(replay.Player, winrate, battles);
            this.WN7 = WRARating.CalcWN7(replay.Player, winrate, battles);
            this.WN8 = WRARating.CalcWN8(replay.Player, winrate, data);
        }

        public Ratings() { } // We need this constructor for XML-Import!
    }

    public class ReadReplay
    {
        public Replay Replay { get; set; }
        public string file { get; set; }
        public string ExceptionSpawn { get; set; }
        public Exception Exception { get; set; }
        public string JSON { get; set; }
        /// <summary>
        /// A null replay marks a failed parse. The error is logged with ExceptionSpawn and the file
        /// name, plus the raw JSON when it holds any non-whitespace text. A non-null replay is
        /// stored without logging, even if an exception is passed.
        /// </summary>
        public ReadReplay(Replay replay, string file, Exception excp, string ExceptionSpawn, string json = "")
        {
            this.Replay = replay;
            this.file = file;
            this.ExceptionSpawn = ExceptionSpawn;
            this.Exception = excp;
            JSON = json;

            if (this.Replay == null)
            {
                WRALog.WriteError(string.Format("Error parsing replay ({0}, {1})", ExceptionSpawn, file), excp);

                if (!string.IsNullOrWhiteSpace(json))
                    WRALog.WriteError(string.Format("Json: {0}", json));
            }
        }
        /// <summary>
        /// Represents an empty result: Replay is a blank object rather than null, so no error is
        /// logged, and ExceptionSpawn stays null.
        /// </summary>
        public ReadReplay() 
        { 
            this.Replay = new Replay(); 
            this.file = String.Empty;
            this.JSON = String.Empty;
            Exception = null;
        }
    }

    public class MarksOnGunItem
    {
        [XmlAttribute("id")]
        public double ID { get; set; }
        [XmlAttribute("isNew")]
        public bool IsNew { get; set; }

        [XmlIgnore]
        public string Name { get; set; }

        public MarksOnGunItem() { }
    }

    public class Placeholder
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Property { get; set; }
        public string Type { get; set; }
        public string TypeName { get; set; }
        public string Group { get; set; }

        public Placeholder(string i, string p, string t)
        {
            ID = i;
            Property = p;
            Type = t;
        }

        /// <summary>
        /// Shorthand for a string placeholder. In both constructors, Name, TypeName and Group stay
        /// null until set.
        /// </summary>
        public Placeholder(string i, string p)
        {
            ID = i;
            Property = p;
            Type = WRAStatic.PlaceholderType_String;
        }
    }

    public class LocalizationItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool IsComplete { get; set; }

        public LocalizationItem() { }
    }

    public class ExecutionTimeItem
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public double Runs { get; set; }
        public double Percentage { get; set; }
        public Stopwatch Watch { get; set; }
        public double Time { get; set; }

        /// <summary>
        /// Both constructors create the Stopwatch, so Watch can be started without a null check.
        /// Runs, Percentage and Time start at 0.
        /// </summary>
        public ExecutionTimeItem(string id, string name)
        {
            ID = id;
            Name = name;
            Watch = new Stopwatch();
        }
        public ExecutionTimeItem() 
        {
            Watch = new Stopwatch();
        }
    }

    public class SortingItem
    {
        [XmlAttribute("property")]
        public string Property { get; set; }
        /// <summary>
        /// XmlSerializer writes the enum by member name, either Ascending or Descending.
        /// </summary>
        [XmlAttribute("direction")]
        public System.ComponentModel.ListSortDirection Direction { get; set; }

        public SortingItem() 
        { 
        }

        public SortingItem(string Path, System.ComponentModel.ListSortDirection direction)
        {
            this.Property = Path;
            this.Direction = direction;
        }
    }
}
