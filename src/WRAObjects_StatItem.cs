/*
 * Holds statistics aggregated over many replays. Stats groups a global StatItem with per-map,
 * per-nation and per-tank StatItems, plus map and death distributions. Each StatItem can hold
 * child StatItems in Items, so the groupings form a tree. Every StatItem keeps Replay objects as
 * containers for average, total, maximum and minimum values, and labelled StatCountItem counters
 * for outcomes, account type, survival and replay completeness. Constructors pre-create all nested
 * objects and lists, so aggregation code can add to them directly.
 */
namespace WRA
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class Stats
    {
        public StatItem Global { get; set; }
        public StatItem Maps { get; set; }
        public StatItem Nations { get; set; }
        public StatItem Tanks { get; set; }
        public MapDistribution MapDistribution { get; set; }
        public DeathDistribution DeathDistribution { get; set; }

        /// <summary>
        /// Only Global gets an ID and a name here: Header_Global for both the long and short name,
        /// and it is flagged as the total. The Maps, Nations and Tanks containers stay unnamed.
        /// DeathDistribution goes through ClearAndRefillList before Stats is returned, so callers
        /// receive it in that state rather than with the empty lists its constructor leaves.
        /// </summary>
        public Stats()
        {
            this.Global = new StatItem();
            this.Nations = new StatItem();
            this.Maps = new StatItem();
            this.Tanks = new StatItem();
            this.MapDistribution = new MapDistribution();
            this.DeathDistribution = new DeathDistribution();
            this.DeathDistribution.ClearAndRefillList();

            this.Global.ID = "global";
            this.Global.Name = WRA.Properties.Strings.Header_Global;
            this.Global.Name_Short = WRA.Properties.Strings.Header_Global;
            this.Global.IsTotal = true;
        }
    }

    [Serializable]
    public class StatItem
    {
        public string ID { get; set; }
        public string ID_Secondary { get; set; }
        public string Name { get; set; }
        public string Name_Short { get; set; }

        public bool IsTotal { get; set; }

        /// <summary>
        /// Replay instances used as value holders. Each aggregate reuses the full Replay shape, so
        /// every per-replay field has an average, total, maximum and minimum slot.
        /// </summary>
        public Replay Average { get; set; }
        public Replay Total { get; set; }
        public Replay Max { get; set; }
        public Replay Min { get; set; }

        public Matchmaking MM { get; set; }

        /// <summary>
        /// Battles is a separate total beside the StatCountItem pairs. Nothing here keeps Wins +
        /// Draws + Defeats, or the other pairs, equal to it.
        /// </summary>
        public double Battles { get; set; }
        public StatCountItem CompleteBattles { get; set; }
        public StatCountItem IncompleteBattles { get; set; }

        public StatCountItem Wins { get; set; }
        public StatCountItem Draws { get; set; }
        public StatCountItem Defeats { get; set; }

        public StatCountItem PremiumAccount { get; set; }
        public StatCountItem StandardAccount { get; set; }

        public StatCountItem Survived { get; set; }
        public StatCountItem NotSurvived { get; set; }

        /// <summary>
        /// Child items of this one. The list starts empty, and each child is itself a full StatItem
        /// with its own counters.
        /// </summary>
        public List<StatItem> Items { get { return _Items; } set { _Items = value; } }

        private List<StatItem> _Items = new List<StatItem>();

        /// <summary>
        /// Counter labels are read from the resource strings once, when the item is built, and kept
        /// as plain strings in each StatCountItem.
        /// </summary>
        public StatItem()
        {
            Items = new List<StatItem>();

            Average = new Replay();
            Total = new Replay();
            Max = new Replay();
            Min = new Replay();

            Wins = new StatCountItem(WRA.Properties.Strings.Text_Wins);
            Draws = new StatCountItem(WRA.Properties.Strings.Text_Draws);
            Defeats = new StatCountItem(WRA.Properties.Strings.Text_Defeats);
            PremiumAccount = new StatCountItem(WRA.Properties.Strings.Text_PremiumAccount);
            StandardAccount = new StatCountItem(WRA.Properties.Strings.Text_StandardAccount);
            Survived = new StatCountItem(WRA.Properties.Strings.Text_Survived);
            NotSurvived = new StatCountItem(WRA.Properties.Strings.Text_NotSurvived);
            CompleteBattles = new StatCountItem(WRA.Properties.Strings.Filter_CompleteReplays);
            IncompleteBattles = new StatCountItem(WRA.Properties.Strings.Filter_IncompleteReplays);

            this.MM = new Matchmaking();
        }
        /// <summary>
        /// Both named overloads run this() first, so all counters, Replay holders and MM exist
        /// before the IDs and names are set. ID_Secondary stays null in this overload.
        /// </summary>
        public StatItem(string id, string name, string name_short) : this()
        {
            ID = id;
            Name = name;
            Name_Short = name_short;
        }
        public StatItem(string id, string id_secondary, string name, string name_short) : this()
        {
            ID = id;
            ID_Secondary = id_secondary;
            Name = name;
            Name_Short = name_short;
        }
    }

    public class Matchmaking
    {
        public double BattleCount { get; set; }

        /// <summary>
        /// Three lists of MatchmakingItem counts that start empty. BattleCount is stored separately
        /// and starts at 0.
        /// </summary>
        public List<MatchmakingItem> TopTierDistribution { get { return _TopTierDistribution; } set { _TopTierDistribution = value; } }
        public List<MatchmakingItem> BottomTierDistribution { get { return _BottomTierDistribution; } set { _BottomTierDistribution = value; } }
        public List<MatchmakingItem> TopBottomSpreadDistribution { get { return _TopBottomSpreadDistribution; } set { _TopBottomSpreadDistribution = value; } }

        private List<MatchmakingItem> _TopTierDistribution = new List<MatchmakingItem>();
        private List<MatchmakingItem> _BottomTierDistribution = new List<MatchmakingItem>();
        private List<MatchmakingItem> _TopBottomSpreadDistribution = new List<MatchmakingItem>();

        public Matchmaking()
        {
            this.TopTierDistribution = new List<MatchmakingItem>();
            this.BottomTierDistribution = new List<MatchmakingItem>();
            this.TopBottomSpreadDistribution = new List<MatchmakingItem>();
        }
    }

    public class MatchmakingItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public double Count { get; set; }
        public double Percentage { get; set; }

        public MatchmakingItem() { }
        /// <summary>
        /// Count starts at 1, so creating an item already records one occurrence. The parameterless
        /// constructor leaves Count at 0.
        /// </summary>
        public MatchmakingItem(string id, string name)
        {
            ID = id;
            Name = name;
            Count = 1;
        }
    }

    public class MapDistribution
    {
        public double BattleCount { get; set; }
        public MapDistributionItem Spawns { get; set; }

        public List<MapDistributionItem> Maps { get { return _Maps; } set { _Maps = value; } }

        private List<MapDistributionItem> _Maps = new List<MapDistributionItem>();

        /// <summary>
        /// Spawns is a summary item named with Header_Total and flagged IsTotal. Per-map items go
        /// into Maps.
        /// </summary>
        public MapDistribution()
        {
            this.Maps = new List<MapDistributionItem>();
            this.Spawns = new MapDistributionItem();
            this.Spawns.Name = WRA.Properties.Strings.Header_Total;
            this.Spawns.IsTotal = true;
        }
    }

    public class MapDistributionItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public double Count { get; set; }
        public double Percentage { get; set; }

        public double Count_A { get; set; }
        public double Percentage_A { get; set; }
        public double Count_B { get; set; }
        public double Percentage_B { get; set; }

        public bool IsTotal { get; set; }

        public MapDistributionItem() { }
        /// <summary>
        /// Records one occurrence: Count becomes 1, and exactly one of Count_A or Count_B becomes 1
        /// depending on ASpawn, so Count equals Count_A + Count_B right after construction. For
        /// example, (id, name, false) gives Count 1, Count_A 0, Count_B 1. All percentages stay 0.
        /// </summary>
        public MapDistributionItem(string id, string name, bool ASpawn)
        {
            ID = id;
            Name = name;
            Count = 1;
            if (ASpawn) Count_A++;
            else Count_B++;
        }
    }

    public class DeathDistribution 
    {
        public double BattleCount { get; set; }

        /// <summary>
        /// All three lists start empty, and BattleCount starts at 0.
        /// </summary>
        public List<DeathDistributionItem> DeathPositions { get { return _DeathPositions; } set { _DeathPositions = value; } }
        public List<DeathDistributionPlayerItem> Plunkett_Total { get { return _Plunkett_Total; } set { _Plunkett_Total = value; } }
        public List<DeathDistributionPlayerItem> Plunkett_Team { get { return _Plunkett_Team; } set { _Plunkett_Team = value; } }

        private List<DeathDistributionItem> _DeathPositions = new List<DeathDistributionItem>();
        private List<DeathDistributionPlayerItem> _Plunkett_Total = new List<DeathDistributionPlayerItem>();
        private List<DeathDistributionPlayerItem> _Plunkett_Team = new List<DeathDistributionPlayerItem>();

        public DeathDistribution()
        {
            this.DeathPositions = new List<DeathDistributionItem>();
            this.Plunkett_Total = new List<DeathDistributionPlayerItem>();
            this.Plunkett_Team = new List<DeathDistributionPlayerItem>();
        }
    }

    /// <summary>
    /// A labelled counter; CalcPercentages sets Percentage to its share of its group.
    /// </summary>
    public class StatCountItem
    {
        public string Name { get; set; }
        public double Count { get; set; }
        public double Percentage { get; set; }

        public StatCountItem(string name)
        {
            Name = name;
        }
    }
}

namespace WRA.Extensions
{
    /// <summary>
    /// The stats grids in the order StatsWindow builds them; Map and Nation equal their loop index.
    /// </summary>
    public enum eDataGridTyp
    {
        /// <summary>
        /// Members take the default values 0, 1 and 2 in declaration order, so inserting or
        /// reordering members changes the numbers the loop index is matched against.
        /// </summary>
        Map,
        Nation,
        Tank
    }
}
