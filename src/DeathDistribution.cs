/*
 * Plain data holders for death-distribution statistics. There is a player entry with a count, a
 * percentage and a list of sub-entries for other players, and a per-position entry that keeps team
 * and total figures side by side. The classes hold no logic. Count and Percentage are whatever
 * callers assign.
 */
using System.Collections.Generic;

namespace WRA
{
    public class DeathDistributionPlayerItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public double Count { get; set; }
        public double Percentage { get; set; }

        private List<DeathDistributionPlayerSubItem> _Players = new List<DeathDistributionPlayerSubItem>();
        public List<DeathDistributionPlayerSubItem> Players
        {
            get { return _Players; }
            set { _Players = value; }
        }

        /// <summary>
        /// This constructor swaps the field-initialized list for another empty one, while the
        /// two-argument constructor keeps the initializer's list. Either way a new item has a
        /// non-null, empty Players list.
        /// </summary>
        public DeathDistributionPlayerItem()
        {
            this.Players = new List<DeathDistributionPlayerSubItem>();
        }

        public DeathDistributionPlayerItem(string id, string name)
        {
            this.ID = id;
            this.Name = name;
        }
    }

    public class DeathDistributionPlayerSubItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public double Count { get; set; }
        public double Percentage { get; set; }

        public DeathDistributionPlayerSubItem()
        {

        }

        /// <summary>
        /// Unlike the parent item, whose Count starts at 0, a sub-item built with an ID starts at
        /// Count 1. Creating one therefore already counts one occurrence.
        /// </summary>
        public DeathDistributionPlayerSubItem(string id, string name)
        {
            this.ID = id;
            this.Name = name;
            this.Count = 1;
        }
    }

    /// <summary>
    /// One death position: how often the player was the ID-th of his team (Team) or of all
    /// players (Total) to die. Counts start at 0.
    /// </summary>
    public class DeathDistributionItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public double Count_Team { get; set; }
        public double Count_Total { get; set; }
        public double Percentage_Team { get; set; }
        public double Percentage_Total { get; set; }

        public DeathDistributionItem(string id, string name)
        {
            this.ID = id;
            this.Name = name;
        }
    }
}
