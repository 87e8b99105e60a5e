/*
 * Holds the state of the replay filter as one XML-serializable graph. It has per-category lists of
 * FilterItem choices, numeric conditions as FilterValue entries with two FilterValueSubItem slots,
 * a platoon setting, three-state flags and a date range. Each class keeps a parameterless
 * constructor for XmlSerializer, and the constructors create the lists and nested objects, so
 * these are not null after loading a file that lacks them. FilterItem, FilterValue and
 * FilterValueSubItem raise PropertyChanged from their setters, so bound controls follow values
 * changed in code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WRA
{
    /// <summary>
    /// Saved to data\filtersettings.xml. Every list starts empty, since XmlSerializer adds the
    /// stored items to the lists the constructor made. The flags and dates raise change notices,
    /// because Reset changes them while the filter tab shows them.
    /// </summary>
    [Serializable()]
    public class FilterSettings : INotifyPropertyChanged
    {
        public List<FilterItem> Nations { get; set; }
        public List<FilterItem> Results { get; set; }
        public List<FilterItem> Gamemodes { get; set; }
        public List<FilterItem> Gametypes { get; set; }
        public List<FilterItem> Maps { get; set; }
        public List<FilterItem> Tanks { get; set; }
        public List<FilterItem> RampageTanks02 { get; set; }
        public List<FilterItem> RampageTanks03 { get; set; }
        public List<FilterItem> Players { get; set; }
        public List<FilterItem> Killers { get; set; }
        public List<FilterItem> Clans { get; set; }
        public List<FilterItem> Tiers { get; set; }
        public List<FilterItem> Classes { get; set; }
        public List<FilterItem> MasteryBadges { get; set; }
        public List<FilterItem> MarksOnGun { get; set; }
        public List<FilterItem> DeathReasons { get; set; }
        public List<FilterItem> FinishReasons { get; set; }
        public List<FilterItem> PersonalMissions { get; set; }
        public List<FilterItem> Achievements { get; set; }
        /// <summary>
        /// Observable, so the search grids follow adds and removes.
        /// </summary>
        public ObservableCollection<FilterItem> SearchList_Player { get; set; }
        public ObservableCollection<FilterItem> SearchList_Clan { get; set; }
        public List<FilterValue> SingleStatEntries { get; set; }
        /// <summary>
        /// Serialized as a nested element, with its own nullable Platoon as a child element.
        /// </summary>
        public PlatoonFilter Platoon { get; set; }

        // null means the filter is off.
        private bool? _IncompleteReplays;
        /// <summary>
        /// Nullable bools cannot be XML attributes, so these four are written as elements, and an
        /// absent element leaves the value null. Each setter raises PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        public bool? IncompleteReplays { get { return _IncompleteReplays; } set { _IncompleteReplays = value; OnPropertyChanged(new PropertyChangedEventArgs("IncompleteReplays")); } }
        private bool? _PremiumAccount;
        public bool? PremiumAccount { get { return _PremiumAccount; } set { _PremiumAccount = value; OnPropertyChanged(new PropertyChangedEventArgs("PremiumAccount")); } }
        private bool? _Survived;
        public bool? Survived { get { return _Survived; } set { _Survived = value; OnPropertyChanged(new PropertyChangedEventArgs("Survived")); } }
        private bool? _IsTankLocked;
        public bool? IsTankLocked { get { return _IsTankLocked; } set { _IsTankLocked = value; OnPropertyChanged(new PropertyChangedEventArgs("IsTankLocked")); } }

        /// <summary>
        /// Plain bools, written as elements, that stay false unless set.
        /// </summary>
        private bool _FilterAchievements;
        public bool FilterAchievements { get { return _FilterAchievements; } set { _FilterAchievements = value; OnPropertyChanged(new PropertyChangedEventArgs("FilterAchievements")); } }
        private bool _FilterRampageTanks02;
        public bool FilterRampageTanks02 { get { return _FilterRampageTanks02; } set { _FilterRampageTanks02 = value; OnPropertyChanged(new PropertyChangedEventArgs("FilterRampageTanks02")); } }
        private bool _FilterRampageTanks03;
        public bool FilterRampageTanks03 { get { return _FilterRampageTanks03; } set { _FilterRampageTanks03 = value; OnPropertyChanged(new PropertyChangedEventArgs("FilterRampageTanks03")); } }

        /// <summary>
        /// Both start at DateTime.MinValue, the backing fields' default, since the constructor does
        /// not set them.
        /// </summary>
        private DateTime _Date_Start;
        public DateTime Date_Start { get { return _Date_Start; } set { _Date_Start = value; OnPropertyChanged(new PropertyChangedEventArgs("Date_Start")); } }
        private DateTime _Date_End;
        public DateTime Date_End { get { return _Date_End; } set { _Date_End = value; OnPropertyChanged(new PropertyChangedEventArgs("Date_End")); } }

        /// <summary>
        /// Creates every collection and the PlatoonFilter so that code can add to them at once. The
        /// three-state flags stay null and the two-state flags false.
        /// </summary>
        public FilterSettings()
        {
            this.Nations = new List<FilterItem>();
            this.Results = new List<FilterItem>();
            this.Gamemodes = new List<FilterItem>();
            this.Gametypes = new List<FilterItem>();
            this.Maps = new List<FilterItem>();
            this.Tanks = new List<FilterItem>();
            this.RampageTanks02 = new List<FilterItem>();
            this.RampageTanks03 = new List<FilterItem>();
            this.Players = new List<FilterItem>();
            this.Killers = new List<FilterItem>();
            this.Clans = new List<FilterItem>();
            this.Tiers = new List<FilterItem>();
            this.Classes = new List<FilterItem>();
            this.MasteryBadges = new List<FilterItem>();
            this.MarksOnGun = new List<FilterItem>();
            this.DeathReasons = new List<FilterItem>();
            this.FinishReasons = new List<FilterItem>();
            this.PersonalMissions = new List<FilterItem>();
            this.Achievements = new List<FilterItem>();
            this.SearchList_Player = new ObservableCollection<FilterItem>();
            this.SearchList_Clan = new ObservableCollection<FilterItem>();
            this.SingleStatEntries = new List<FilterValue>();
            this.Platoon = new PlatoonFilter();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so other code can raise a notice for a property name of its choosing.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// One choice of a filter list. A replay passes a list only if the item for its value passes,
    /// so new items pass by default.
    /// </summary>
    [Serializable()]
    public class FilterItem : INotifyPropertyChanged
    {
        /// <summary>
        /// All five data members are attributes, so each item serializes as one empty element. A
        /// missing attribute leaves the strings null and Count and Rank at 0.
        /// </summary>
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("SecondaryID")]
        public string SecondaryID { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Count")]
        public int Count { get; set; }
        [XmlAttribute("Rank")]
        public double Rank { get; set; }

        /// <summary>
        /// The initializer runs before XmlSerializer reads the attributes, so an item saved without
        /// PassesFilter loads as passing.
        /// </summary>
        private bool _PassesFilter = true;
        [XmlAttribute("PassesFilter")]
        public bool PassesFilter
        {
            get { return _PassesFilter; }
            // Raises the notice on every set, so rows bound to the item update when code changes
            // it.
            set { _PassesFilter = value; OnPropertyChanged(new PropertyChangedEventArgs("PassesFilter")); }
        }

        public FilterItem() { }
        public FilterItem(string id)
        {
            this.ID = id;
        }
        /// <summary>
        /// Leaves PassesFilter at its true default.
        /// </summary>
        public FilterItem(string id, string secondaryid)
        {
            this.ID = id;
            this.SecondaryID = secondaryid;
        }
        /// <summary>
        /// The only constructor that can make an item start out excluded.
        /// </summary>
        public FilterItem(string id, bool passesfilter)
        {
            this.ID = id;
            this.PassesFilter = passesfilter;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// A filter on one double (or TimeSpan) property of Replay, with up to two conditions joined
    /// by ConnectionType (Strings.Text_And or Strings.Text_Or).
    /// </summary>
    [Serializable()]
    public class FilterValue : INotifyPropertyChanged
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Type")]
        public string Type { get; set; }
        /// <summary>
        /// Holds the localized text of Strings.Text_And or Strings.Text_Or, so the saved value is
        /// in the language that was active when it was set.
        /// </summary>
        [XmlAttribute("ConnectionType")]
        public string ConnectionType { get; set; }
        [XmlAttribute("Suffix")]
        public string Suffix { get; set; }
        /// <summary>
        /// Serialized as child elements; if the file omits one, the slot made by the constructor
        /// stays.
        /// </summary>
        public FilterValueSubItem Slot01 { get; set; }
        public FilterValueSubItem Slot02 { get; set; }

        private bool _IsFiltering;
        [XmlAttribute("IsFiltering")]
        public bool IsFiltering
        {
            get { return _IsFiltering; }
            set { _IsFiltering = value; OnPropertyChanged(new PropertyChangedEventArgs("IsFiltering")); }
        }

        /// <summary>
        /// XmlSerializer uses this constructor, so a saved entry without a ConnectionType attribute
        /// loads as And.
        /// </summary>
        public FilterValue()
        {
            this.Slot01 = new FilterValueSubItem();
            this.Slot02 = new FilterValueSubItem();
            this.ConnectionType = WRA.Properties.Strings.Text_And;
        }
        /// <summary>
        /// Chains to this() so that the slots exist before their operators and values are set. Both
        /// slots stay inactive, Name and Type stay null, and ConnectionType keeps And.
        /// </summary>
        public FilterValue(string id, bool isfiltering, string operator01, double value01, string operator02, double value02, string suffix) : this()
        {
            this.ID = id;
            this.IsFiltering = isfiltering;
            this.Slot01.Operator = operator01;
            this.Slot01.Value = value01;
            this.Slot02.Operator = operator02;
            this.Slot02.Value = value02;
            this.Suffix = suffix;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// One condition: the value compared by Operator (&gt;, &gt;=, =, &lt;&gt;, &lt;=, &lt;)
    /// with Value, used only when IsActive.
    /// </summary>
    [Serializable()]
    public class FilterValueSubItem : INotifyPropertyChanged
    {
        /// <summary>
        /// False by default, so a slot takes part only after it is switched on.
        /// </summary>
        private bool _IsActive;
        [XmlAttribute("IsActive")]
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; OnPropertyChanged(new PropertyChangedEventArgs("IsActive")); }
        }

        /// <summary>
        /// Null until set, since the constructor of this class does not assign it.
        /// </summary>
        private string _Operator;
        [XmlAttribute("Operator")]
        public string Operator
        {
            get { return _Operator; }
            set { _Operator = value; OnPropertyChanged(new PropertyChangedEventArgs("Operator")); }
        }

        private double _Value;
        [XmlAttribute("Value")]
        public double Value
        {
            get { return _Value; }
            set { _Value = value; OnPropertyChanged(new PropertyChangedEventArgs("Value")); }
        }

        public FilterValueSubItem() { }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// Platoon: true shows only platoon battles, false none, null ignores platoons. Players_2 and
    /// Players_3 pick the platoon sizes when Platoon is true.
    /// </summary>
    [Serializable()]
    public class PlatoonFilter
    {
        /// <summary>
        /// Has no XmlAttribute because a nullable bool can only be serialized as an element.
        /// </summary>
        public bool? Platoon { get; set; }
        /// <summary>
        /// Both false by default.
        /// </summary>
        [XmlAttribute("Players_2")]
        public bool Players_2 { get; set; }
        [XmlAttribute("Players_3")]
        public bool Players_3 { get; set; }

        public PlatoonFilter() { }
    }
}
