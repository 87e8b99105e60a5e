/*
 * Defines a settings tree in which Settings is the root and owns one instance of each nested group
 * class, all created by its constructor so no branch starts null. Most classes implement
 * INotifyPropertyChanged, but only properties with a backing field raise PropertyChanged. Each of
 * those passes its own name as a string that bindings match against, so renaming such a property
 * means renaming the string too. Plain auto-properties change silently. XmlAttribute and XmlIgnore
 * markers shape the XML that XmlSerializer writes, and CreateCopy moves values between two
 * Settings instances by reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;

namespace WRA
{
    [Serializable()]
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Replays and Favorites share the ReplayGroupSettings type, so each group keeps its own
        /// folder, subfolder and start-date options; the constructor creates both.
        /// </summary>
        public ReplayGroupSettings Replays { get; set; }
        public ReplayGroupSettings Favorites { get; set; }

      private string _Folder_ClanIcon;
      public string Folder_ClanIcon
      {
          get { return _Folder_ClanIcon; }
          // The value is stored before PropertyChanged is raised, so a handler reading
          // Folder_ClanIcon already sees the new value.
          set { _Folder_ClanIcon = value; OnPropertyChanged(new PropertyChangedEventArgs("Folder_ClanIcon")); }
      }
      public string CultureName { get; set; }
      public string UICultureName { get; set; }


      private double _FontSize_DataGridHeader;
      public double FontSize_DataGridHeader
      {
          get { return _FontSize_DataGridHeader; }
          set { _FontSize_DataGridHeader = value; OnPropertyChanged(new PropertyChangedEventArgs("FontSize_DataGridHeader")); }
      }
      private double _FontSize_DataGridText;
      public double FontSize_DataGridText
      {
          get { return _FontSize_DataGridText; }
          set { _FontSize_DataGridText = value; OnPropertyChanged(new PropertyChangedEventArgs("FontSize_DataGridText")); }
      }
      private double _FrozenColumns_MainDataGrid;
      public double FrozenColumns_MainDataGrid
      {
          get { return _FrozenColumns_MainDataGrid; }
          set { _FrozenColumns_MainDataGrid = value; OnPropertyChanged(new PropertyChangedEventArgs("FrozenColumns_MainDataGrid")); }
      }

      /// <summary>
      /// These flags are plain auto-properties, so setting one raises no PropertyChanged and a
      /// bound control will not refresh on its own when code changes it.
      /// </summary>
      public bool CacheReplays { get; set; }
      public bool LoadChatWithReplays { get; set; }
      public bool RememberSortingWhenReloading { get; set; }
      public bool SaveSorting { get; set; }
      public bool AskBeforeDeletingReplays { get; set; }
      public bool MoveReplaysToRecycleBin { get; set; }
      public bool SaveFilterSettings { get; set; }
      private bool _UseShortTankNames;
      public bool UseShortTankNames
      {
          get { return _UseShortTankNames; }
          set { _UseShortTankNames = value; OnPropertyChanged(new PropertyChangedEventArgs("UseShortTankNames")); }
      }
      public bool RememberColumnWidth { get; set; }
      public bool ShowErrorsWhenLoading { get; set; }
      public bool BackUpReplaysWithErrors { get; set; }

      private bool _IsToolbarVisible;
      public bool IsToolbarVisible
      {
          get { return _IsToolbarVisible; }
          set { _IsToolbarVisible = value; OnPropertyChanged(new PropertyChangedEventArgs("IsToolbarVisible")); }
      }

      private bool _GroupReplays;
      public bool GroupReplays
      {
          get { return _GroupReplays; }
          set { _GroupReplays = value; OnPropertyChanged(new PropertyChangedEventArgs("GroupReplays")); }
      }
      /// <summary>
      /// GroupingProperty raises no event when changed; only setting GroupReplays notifies
      /// listeners.
      /// </summary>
      public string GroupingProperty {get; set;}

      public ExportSettings Export { get; set; }
      public StatsSettings Stats { get; set; }
      public DisplayModes DisplayModes { get; set; }
      public WindowSettings Window { get; set; }
      public RenameSettings Renaming { get; set; }

      
      
      /// <summary>
      /// XmlSerializer skips CurrentRegion, so only CurrentRegionID reaches the XML. After loading,
      /// CurrentRegion is whatever the constructor made, a ServerRegion with null Name, ID and
      /// Url_WoT, until code sets it.
      /// </summary>
      [XmlIgnore]
      public ServerRegion CurrentRegion { get; set; }
      public string CurrentRegionID { get; set; }

      /// <summary>
      /// These four lists start empty from their field initializers. The constructor reassigns
      /// ServerRegions and Columns but not the two sort lists, which rely on the initializers
      /// alone.
      /// </summary>
      private List<SortingItem> _SortItems_Replays = new List<SortingItem>();
      public List<SortingItem> SortItems_Replays { get { return _SortItems_Replays; } set { _SortItems_Replays = value; } }
      private List<SortingItem> _SortItems_Favorites = new List<SortingItem>();
      public List<SortingItem> SortItems_Favorites { get { return _SortItems_Favorites; } set { _SortItems_Favorites = value; } }
      private List<ServerRegion> _ServerRegions = new List<ServerRegion>();
      public List<ServerRegion> ServerRegions { get { return _ServerRegions; } set { _ServerRegions = value; } }
      private List<ColumnData> _Columns = new List<ColumnData>();
      public List<ColumnData> Columns { get { return _Columns; } set { _Columns = value; } }

      /// <summary>
      /// Creates every nested settings object, so a fresh Settings has no null branch. This also
      /// holds for one that XmlSerializer builds through this constructor when an element is absent
      /// from the XML.
      /// </summary>
      public Settings()
      {
         this.CurrentRegion = new ServerRegion();
         this.ServerRegions = new List<ServerRegion>();
         this.Columns = new List<ColumnData>();
         this.Export = new ExportSettings();
         this.Stats = new StatsSettings();
         this.DisplayModes = new DisplayModes();
         this.Window = new WindowSettings();
         this.Renaming = new RenameSettings();
         this.Replays = new ReplayGroupSettings();
         this.Favorites = new ReplayGroupSettings();
      }
      /// <summary>
      /// Copies every public property of S onto the same-named property of T by pairing names in a
      /// nested loop, then returns T. Values are assigned, not cloned: nested objects and lists
      /// such as Export, Window or Columns end up shared, so editing T.Window afterwards also
      /// changes S.Window. CurrentRegion is copied too, even though XML skips it. Setters run
      /// normally, so T raises PropertyChanged for each notifying property it receives.
      /// </summary>
      public static Settings CreateCopy(Settings S, Settings T)
      {
         foreach (System.Reflection.PropertyInfo Ps in S.GetType().GetProperties())
         {
            foreach (System.Reflection.PropertyInfo Pt in T.GetType().GetProperties())
            {
               if (Pt.Name == Ps.Name)
               {
                  // GetSetMethod returns null for a property without a public setter, so adding a
                  // get-only property to Settings makes this call throw a NullReferenceException.
                  Pt.GetSetMethod().Invoke(T, new object[] { Ps.GetGetMethod().Invoke(S, null) });
               }
            }
         }

         return T;
    }


      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raises PropertyChanged only when a handler is attached; the other notifying classes here
      /// use the same pattern.
      /// </summary>
      public void OnPropertyChanged(PropertyChangedEventArgs e)
      {
          if (PropertyChanged != null)
              PropertyChanged(this, e);
      }
   }

   public class ReplayGroupSettings
   {
       public string Folder { get; set; }
       public bool IncludeSubFolders { get; set; }
       // Options
       public bool LoadOnStartUp { get; set; }
       public bool LoadStartingFromDate { get; set; }
       public DateTime LoadingStartDate { get; set; }

       /// <summary>
       /// Defaults are subfolders off, load on start-up on, and LoadingStartDate set to
       /// DateTime.MinValue; LoadStartingFromDate stays false and Folder stays null.
       /// </summary>
       public ReplayGroupSettings()
       {
           this.IncludeSubFolders = false;
           this.LoadOnStartUp = true;
           this.LoadingStartDate = new DateTime();

       }
   }

   /// <summary>
   /// Groups one DisplayMode per displayed field. Its own properties raise no PropertyChanged, so
   /// swapping in a new DisplayMode object goes unnoticed by listeners on this class. Changes to
   /// Mode or ColoredForeground are raised by the DisplayMode instance itself.
   /// </summary>
   public class DisplayModes : INotifyPropertyChanged
   {
       public DisplayMode Tank {get; set;}
       public DisplayMode Nation { get; set; }
       public DisplayMode MasteryBadge { get; set; }
       public DisplayMode Tier { get; set; }
       public DisplayMode Class { get; set; }
       public DisplayMode GameMode { get; set; }
       public DisplayMode GameType { get; set; }
       public DisplayMode Clan { get; set; }
       public DisplayMode Achievements { get; set; }
       public DisplayMode Result { get; set; }

       /// <summary>
       /// Creates all ten DisplayMode objects, each starting with Mode 0 and ColoredForeground
       /// false.
       /// </summary>
       public DisplayModes()
       {
           this.Tank = new DisplayMode();
           this.Nation = new DisplayMode();
           this.MasteryBadge = new DisplayMode();
           this.Tier = new DisplayMode();
           this.Class = new DisplayMode();
           this.GameMode = new DisplayMode();
           this.GameType = new DisplayMode();
           this.Clan = new DisplayMode();
           this.Result = new DisplayMode();
           this.Achievements = new DisplayMode();
       }

       public event PropertyChangedEventHandler PropertyChanged;
       public void OnPropertyChanged(PropertyChangedEventArgs e)
       {
           if (PropertyChanged != null)
               PropertyChanged(this, e);
       }

   }

   /// <summary>
   /// The XmlAttribute markers make each DisplayMode one element carrying Mode and
   /// ColoredForeground as attributes. Mode is a double, and this code places no range on it.
   /// </summary>
   public class DisplayMode : INotifyPropertyChanged
   {
       private double _Mode;
       [XmlAttribute("Mode")]
       public double Mode
       {
           get { return _Mode; }
           set { _Mode = value; OnPropertyChanged(new PropertyChangedEventArgs("Mode")); }
       }

       private bool _ColoredForeground;
       [XmlAttribute("ColoredForeground")]
       public bool ColoredForeground
       {
           get { return _ColoredForeground; }
           set { _ColoredForeground = value; OnPropertyChanged(new PropertyChangedEventArgs("ColoredForeground")); }
       }

       /// <summary>
       /// These assignments go through the notifying setters, but no handler can be attached during
       /// construction, so nothing is raised.
       /// </summary>
       public DisplayMode()
       {
           this.Mode = 0;
           this.ColoredForeground = false;
       }


       public event PropertyChangedEventHandler PropertyChanged;
       public void OnPropertyChanged(PropertyChangedEventArgs e)
       {
           if (PropertyChanged != null)
               PropertyChanged(this, e);
       }
   }


   /// <summary>
   /// Url_WoT is written under the attribute name URL, so the XML name differs from the property
   /// name. The parameterless constructor leaves all three strings null and is the one
   /// XmlSerializer uses.
   /// </summary>
   [Serializable()]
   public class ServerRegion
   {
      [XmlAttribute("Name")]
      public string Name { get; set; }
      [XmlAttribute("ID")]
      public string ID { get; set; }
      [XmlAttribute("URL")]
      public string Url_WoT { get; set; }

      public ServerRegion() { }
      public ServerRegion(string id, string name, string url_wot)
      {
         this.ID = id;
         this.Name = name;
         this.Url_WoT = url_wot;
      }
   }
   /// <summary>
   /// Keeps one column's layout: its display position, separate widths for favorites and replays,
   /// visibility, export inclusion and SortMemberPath. Only IsVisible and Export notify listeners.
   /// </summary>
   [Serializable()]
   public class ColumnData : INotifyPropertyChanged
   {
      #region Properties
      [XmlAttribute("DisplayIndex")]
      public int DisplayIndex { get; set; }
      [XmlAttribute("WidthFavorites")]
      public double Width_F { get; set; }
      [XmlAttribute("WidthReplays")]
      public double Width_R { get; set; }
      
      private bool _IsVisible;
      [XmlAttribute("Visible")]
      public bool IsVisible
      {
          get { return _IsVisible; }
          set { _IsVisible = value; OnPropertyChanged(new PropertyChangedEventArgs("IsVisible")); }
      }

      private bool _Export;
         [XmlAttribute("Export")]
      public bool Export
      {
          get { return _Export; }
          set { _Export = value; OnPropertyChanged(new PropertyChangedEventArgs("Export")); }
      }

      [XmlAttribute("SortMemberPath")]
      public string SortMemberPath {get; set;}
      
      /// <summary>
      /// Type and Name are not written to XML, so after loading they stay null until code sets
      /// them.
      /// </summary>
      [XmlIgnore]
      public string Type { get; set; }
      [XmlIgnore]
      public string Name { get; set; }
      #endregion

      #region Constructors
      /// <summary>
      /// The parameter names shadow the properties, which is why each assignment needs this.
      /// </summary>
      public ColumnData(int DisplayIndex, string SortMemberPath, double Width_F, double Width_R, bool IsVisible, bool Export)
      {
         this.DisplayIndex = DisplayIndex;
         this.Width_F = Width_F;
         this.Width_R = Width_R;
         this.IsVisible = IsVisible;
         this.Export = Export;
         this.SortMemberPath = SortMemberPath;
      }
      /// <summary>
      /// Works like the six-argument form but leaves Export at its default of false.
      /// </summary>
      public ColumnData(int DisplayIndex, string SortMemberPath, double Width_F, double Width_R, bool IsVisible)
      {
         this.DisplayIndex = DisplayIndex;
         this.Width_F = Width_F;
         this.Width_R = Width_R;
         this.IsVisible = IsVisible;
         this.SortMemberPath = SortMemberPath;
      }
      public ColumnData() { }
      #endregion

      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(PropertyChangedEventArgs e)
      {
          if (PropertyChanged != null)
              PropertyChanged(this, e);
      }
   }
   [Serializable()]
   public class ExportSettings : INotifyPropertyChanged
   {
      public bool TeamList { get; set; }
      public bool VisibleOnly { get; set; }

      /// <summary>
      /// MultipleFiles and SingleFile are independent flags: nothing here keeps exactly one of them
      /// true. The same holds for the Mode_ pairs below.
      /// </summary>
      private bool _MultipleFiles;
      public bool MultipleFiles
      {
          get { return _MultipleFiles; }
          set { _MultipleFiles = value; OnPropertyChanged(new PropertyChangedEventArgs("MultipleFiles")); }
      }
      private bool _SingleFile;
      public bool SingleFile
      {
          get { return _SingleFile; }
          set { _SingleFile = value; OnPropertyChanged(new PropertyChangedEventArgs("SingleFile")); }
      }
      private bool _IncludeTeams;
      public bool IncludeTeams
      {
          get { return _IncludeTeams; }
          set { _IncludeTeams = value; OnPropertyChanged(new PropertyChangedEventArgs("IncludeTeams")); }
      }

      private bool _ExportChat;
      public bool ExportChat
      {
          get { return _ExportChat; }
          set { _ExportChat = value; OnPropertyChanged(new PropertyChangedEventArgs("ExportChat")); }
      }
      private bool _ExportPlayerChatOnly;
      public bool ExportPlayerChatOnly
      {
          get { return _ExportPlayerChatOnly; }
          set { _ExportPlayerChatOnly = value; OnPropertyChanged(new PropertyChangedEventArgs("ExportPlayerChatOnly")); }
      }
      
      private bool _Mode_CompleteExport;
      public bool Mode_CompleteExport
      {
          get { return _Mode_CompleteExport; }
          set { _Mode_CompleteExport = value; OnPropertyChanged(new PropertyChangedEventArgs("Mode_CompleteExport")); }
      }
      private bool _Mode_CWPlayerNames;
      public bool Mode_CWPlayerNames
      {
          get { return _Mode_CWPlayerNames; }
          set { _Mode_CWPlayerNames = value; OnPropertyChanged(new PropertyChangedEventArgs("Mode_CWPlayerNames")); }
      }

      /// <summary>
      /// These two filename modes are auto-properties and raise no event, unlike the Mode_ flags
      /// above.
      /// </summary>
      public bool Mode_Filename_Fullpath { get; set; }
      public bool Mode_Filename_FilenameOnly { get; set; }

      public string Folder_Replays { get; set; }
      public string Filetype_Replays { get; set; }

      private List<ColumnData> _Columns_Team = new List<ColumnData>();
      public List<ColumnData> Columns_Team
      {
         get { return _Columns_Team; }
         set { _Columns_Team = value; }
      }
      public bool CloseWindowAfterSuccess { get; set; }

      /// <summary>
      /// Stats and Chat hold their own export options and are created by the constructor.
      /// Columns_Team is a separate column list from Settings.Columns.
      /// </summary>
      public StatsExportSettings Stats { get; set; }
      public ChatExportSettings Chat { get; set; }


      // Constructor
      public ExportSettings()
      {
         this.Columns_Team = new List<ColumnData>();
         this.Stats = new StatsExportSettings();
         this.Chat = new ChatExportSettings();
      }


      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(PropertyChangedEventArgs e)
      {
          if (PropertyChanged != null)
              PropertyChanged(this, e);
      }
   }

   [Serializable()]
   public class ChatExportSettings : INotifyPropertyChanged
   {
       // Multiple (single user) or single (all users) chat file
       private bool _MultipleFiles;
       /// <summary>
       /// Setting one of these flags does not clear the other.
       /// </summary>
       public bool MultipleFiles
       {
           get { return _MultipleFiles; }
           set { _MultipleFiles = value; OnPropertyChanged(new PropertyChangedEventArgs("MultipleFiles")); }
       }
       private bool _SingleFile;
       public bool SingleFile
       {
           get { return _SingleFile; }
           set { _SingleFile = value; OnPropertyChanged(new PropertyChangedEventArgs("SingleFile")); }
       }

       // Destination folder
       public string Folder_Replays { get; set; }

       // Filetype
       public string Filetype_Replays { get; set; }


       public bool RemoveHTMLTags { get; set; }

       public ChatExportSettings()
       {
       }

       public event PropertyChangedEventHandler PropertyChanged;
       public void OnPropertyChanged(PropertyChangedEventArgs e)
       {
           if (PropertyChanged != null)
               PropertyChanged(this, e);
       }
   }



   /// <summary>
   /// All flags default to false and do not notify. Only the Columns list is created, by both its
   /// initializer and the constructor.
   /// </summary>
   [Serializable()]
   public class StatsExportSettings : INotifyPropertyChanged
   {
      // Stats calculation
      public bool ExportAverage { get; set; }
      public bool ExportTotal { get; set; }
      public bool ExportMax { get; set; }
      public bool ExportMin { get; set; }
      public bool ExportWins { get; set; }
      public bool ExportPremiumAccount { get; set; }
      public bool ExportCompleteIncompleteReplays { get; set; }
      public bool ExportSurvivedNotSurvived { get; set; }

      private List<ColumnData> _Columns = new List<ColumnData>();
      public List<ColumnData> Columns
      {
         get { return _Columns; }
         set { _Columns = value; }
      }

      public StatsExportSettings()
      {
         this.Columns = new List<ColumnData>();
      }


      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(PropertyChangedEventArgs e)
      {
          if (PropertyChanged != null)
              PropertyChanged(this, e);
      }
   }

   /// <summary>
   /// Holds three plain flags, all false by default; although the class implements
   /// INotifyPropertyChanged, none of its properties raise the event.
   /// </summary>
   [Serializable()]
   public class StatsSettings : INotifyPropertyChanged
   {
      public bool UseColumnVisibility { get; set; }
      public bool UseColumnDisplayIndex { get; set; }
      public bool GetStatsForEveryPlayer { get; set; }


      public StatsSettings()
      {
      }


      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(PropertyChangedEventArgs e)
      {
          if (PropertyChanged != null)
              PropertyChanged(this, e);
      }
   }

   [Serializable()]
   public class WindowSettings : INotifyPropertyChanged
   {
      public bool StartMaximized { get; set; }
      public bool RememberPosition { get; set; }
      public bool RememberSize { get; set; }

      public double Top { get; set; }
      public double Left { get; set; }
      public double Width { get; set; }
      public double Height { get; set; }


      /// <summary>
      /// The defaults start the window maximized at 900 by 600, with Top and Left at 0 and position
      /// and size not remembered.
      /// </summary>
      public WindowSettings()
      {
         this.StartMaximized = true;
         this.Width = 900;
         this.Height = 600;
      }


      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(PropertyChangedEventArgs e)
      {
          if (PropertyChanged != null)
              PropertyChanged(this, e);
      }
   }

   [Serializable()]
   public class RenameSettings : INotifyPropertyChanged
   {

      /// <summary>
      /// The backing field names differ from the property names. Each event carries the property
      /// name, Format, Format_DateTime or Format_Time, and that name is what bindings match.
      /// </summary>
      private string _RenamingFormat;
      public string Format
      {
          get { return _RenamingFormat; }
          set { _RenamingFormat = value; OnPropertyChanged(new PropertyChangedEventArgs("Format")); }
      }
      private string _RenamingFormat_DateTime;
      public string Format_DateTime
      {
          get { return _RenamingFormat_DateTime; }
          set { _RenamingFormat_DateTime = value; OnPropertyChanged(new PropertyChangedEventArgs("Format_DateTime")); }
      }
      private string _RenamingFormat_Time;
      public string Format_Time
      {
          get { return _RenamingFormat_Time; }
          set { _RenamingFormat_Time = value; OnPropertyChanged(new PropertyChangedEventArgs("Format_Time")); }
      }

      /// <summary>
      /// Mode_Bool_TrueFalse and Mode_Bool_OneTwo are separate flags; neither setter clears the
      /// other.
      /// </summary>
      private bool _Mode_Bool_TrueFalse;
      public bool Mode_Bool_TrueFalse
      {
          get { return _Mode_Bool_TrueFalse; }
          set { _Mode_Bool_TrueFalse = value; OnPropertyChanged(new PropertyChangedEventArgs("Mode_Bool_TrueFalse")); }
      }
      private bool _Mode_Bool_OneTwo;
      public bool Mode_Bool_OneTwo
      {
          get { return _Mode_Bool_OneTwo; }
          set { _Mode_Bool_OneTwo = value; OnPropertyChanged(new PropertyChangedEventArgs("Mode_Bool_OneTwo")); }
      }


      public RenameSettings()
      {
      }


      public event PropertyChangedEventHandler PropertyChanged;
      public void OnPropertyChanged(PropertyChangedEventArgs e)
      {
          if (PropertyChanged != null)
              PropertyChanged(this, e);
      }
   }
}
