/*
 * Holds everything known about one replay: the recording player, both teams as player lists, the
 * battle, map, game mode, result, platoon and rating objects, the chat text, and the file and
 * version details. When XmlSerializer writes a replay, the properties marked XmlAttribute become
 * attributes of the Replay element and the other public members become child elements, so a cached
 * replay keeps its nested objects and team lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WRA
{
    [Serializable()]
    public class Replay
    {
        public Player Player { get; set; }
        /// <summary>
        /// The setters keep whatever list they are given, null included, and code that adds players
        /// to Team01 or Team02, as the parse does, needs a list to be there.
        /// </summary>
        private List<Player> _Team01 = new List<Player>();
        public List<Player> Team01
        {
            get { return _Team01; }
            set { _Team01 = value; }
        }
        private List<Player> _Team02 = new List<Player>();
        public List<Player> Team02
        {
            get { return _Team02; }
            set { _Team02 = value; }
        }
        public Battle Battle { get; set; }
        public Map Map { get; set; }
        public GameMode GameMode { get; set; }
        public Result Result { get; set; }
        public Platoon Platoon { get; set; }
        public Ratings Ratings { get; set; }

        /// <summary>
        /// The attribute names are spelled out, so renaming a property leaves the XML unchanged.
        /// Changing one of these names makes files written before it load that value as its
        /// default.
        /// </summary>
        [XmlAttribute("filename")]
        public string filename { get; set; }
        [XmlAttribute("FileSize")]
        public double FileSize { get; set; }
        [XmlAttribute("GameVersion")]
        public string GameVersion { get; set; }
        // A field, so the placeholder walkers, which read properties only, skip it.
        public int[] version = new int[4];
        [XmlAttribute("Server")]
        public string Server { get; set; }
        [XmlAttribute("IsIncomplete")]
        public bool IsIncomplete { get; set; }
        [XmlAttribute("SecondBlockAvailable")]
        public bool SecondBlockAvailable { get; set; }
        [XmlAttribute("BattleResultAvailable")]
        public bool BattleResultAvailable { get; set; }
        public string Chat { get; set; }
        [XmlAttribute("IsChatLoaded")]
        public bool IsChatLoaded { get; set; }

        /// <summary>
        /// Every nested object and list is created; GameMode.ID and Chat start empty.
        /// </summary>
        public Replay()
        {
            this.Player = new Player();
            this.Team01 = new List<Player>();
            this.Team02 = new List<Player>();
            this.Battle = new Battle();
            this.Map = new Map();
            this.GameMode = new GameMode();
            this.GameMode.ID = "";
            this.Result = new Result();
            this.Platoon = new Platoon();
            this.Ratings = new Ratings();
            this.Chat = "";
        }
    }
}
