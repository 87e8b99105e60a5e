/*
 * Builds and runs the main window of a replay analyzer, with grids for replays and favorites and a
 * settings tab. The constructor loads settings, language, data and filter settings from XML, then
 * builds the UI and the column, placeholder and export metadata derived from the replay grid.
 * Window_Loaded creates the background workers and the two replay collections, and starts the
 * first replay load. The settings handlers read the game folder from the registry or a folder
 * dialog, and ask before reloading a list. Window_Closing cancels the close, saves window, column,
 * sort and filter state and the optional replay cache, then shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shell;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace WRA {
    public partial class MainWindow : Window {
        #region Properties

        /// <summary>
        /// Loaded once in the constructor and written back in Window_Closing; most handlers below
        /// read or change it directly.
        /// </summary>
        public Settings settings { get; set; }
        public Lang lang { get; set; }
        public Data data { get; set; }
        public FilterSettings filtersettings { get; set; }
        /// <summary>
        /// Null until Window_Loaded creates it, so constructor code must not touch it.
        /// </summary>
        public ObservableCollection<Replay> Replays { get; set; }
        public ObservableCollection<Replay> Favorites { get; set; }
        public Stats stats { get; set; }
        private DataGrid currentdg { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Built from GetHeaderMapping at the end of Window_Loaded, after the replay load has been
        /// started.
        /// </summary>
        private Dictionary<string, string> dict_headermapping;
        private NotifyIcon notifyicon;
        private FileSystemWatcher fswatcher;
        private DataGrid currentdg_replays;
        /// <summary>
        /// Passed to the cache as FailedReplaysIDs when the window closes, together with the
        /// Replays list.
        /// </summary>
        private List<string> FailedReplays;
        private List<string> FailedFavorites;
        private List<Placeholder> placeholders;
        private BackgroundWorker worker;
        /// <summary>
        /// Unlike worker, worker_chat and worker_stats, this worker and worker_webudate_wn8 are
        /// created without cancellation support.
        /// </summary>
        private BackgroundWorker worker_shutdown;
        private BackgroundWorker worker_chat;
        private BackgroundWorker worker_stats;
        private BackgroundWorker worker_webudate_wn8;
        private ScrollViewer sv_replays;
        private ScrollViewer sv_favorites;
        /// <summary>
        /// Created unsignaled, so a WaitOne on it blocks until some code calls Set.
        /// </summary>
        private AutoResetEvent autoresetevent_shutdown = new AutoResetEvent(false);
        /// <summary>
        /// Set only by HandleChangeOfLanguage once the user confirms; Window_Closing reads it just
        /// to log the restart.
        /// </summary>
        private bool restart = false;

        #endregion

        #region Constructor + Eventhandler

        /// <summary>
        /// Runs in a fixed order: the log file first, then settings, because the language file is
        /// picked by settings.UICultureName. Any exception is logged and the window is closed.
        /// </summary>
        public MainWindow() {
            try {
                WRALog.CreateLogFile();
                // The window binds to its own properties, so the objects assigned below are what
                // the XAML bindings see once InitializeComponent runs.
                DataContext = this;

                settings = XMLManager.Load_Settings();
                lang = XMLManager.Load_Lang(settings.UICultureName);
                stats = new Stats();
                data = XMLManager.Load_Data();
                // When filter settings are not to be kept, the stored file is replaced by defaults
                // before loading, so each start begins with default filters.
                if(!settings.SaveFilterSettings) {
                    XMLManager.CreateDefaultFilterSettings();
                }
                filtersettings = XMLManager.Load_FilterSettings();

                // Set before InitializeComponent so the window is built already maximized.
                if(settings.Window.StartMaximized) {
                    WindowState = WindowState.Maximized;
                }
                InitializeComponent();
                HookUpEventHandlers();
                // DG_Favorites gets a copy of each DG_Replays column, so both grids have the same
                // columns in the same order.
                foreach(DataGridTextColumn column in DG_Replays.Columns) {
                    DG_Favorites.Columns.Add(new DataGridTextColumn() { Header = column.Header, Binding = column.Binding, SortMemberPath = column.SortMemberPath });
                }
                // An empty column list means no column layout is stored yet; passing true to
                // SaveColumnData fills it from the grid before LoadColumnData applies it.
                if(settings.Columns.Count == 0) {
                    SaveColumnData(true);
                }
                LoadColumnData();
                FailedFavorites = new List<string>();
                FailedReplays = new List<string>();

                // Renames stored columns to the current grid headers, which follow the loaded
                // language. Math.Min keeps the index in range when the stored list and the grid
                // differ in length: with 40 stored and 38 grid columns, only the first 38 are
                // renamed.
                for(int i = 0; i < Math.Min(settings.Columns.Count, DG_Replays.Columns.Count); i++) {
                    settings.Columns[i].Name = DG_Replays.Columns[i].Header.ToString();
                }
                InitSettingsTab();

                ProgressBackgroundImage.Source = WRACalc.LoadImageFromURI("app\\background_busyoverlay_mainwindow", ".png");

                TaskbarItemInfo = new TaskbarItemInfo();
                // The title joins assembly name, version and WIP tag, e.g. "Name v.1.2.3.4 tag".
                // Trim removes the trailing space left when the WIP part adds nothing.
                Title = string.Format("{0} v.{1} {2}", Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Version.ToString(), WRAStatic.WIPVersion);
                Title = Title.Trim();

                TB_Settings_WN8ExpectedValues_LastUpdate.Text = string.Format("{0} (v{1})", string.Format(WRA.Properties.Strings.Text_LastUpdate, data.LastUpdate_ExpectedValues), data.ExpectedValuesVersion);
                TB_About_Title.Text = Title;
                Browser_About_Thread.Navigate(WRAStatic.Url_SourceThread);
                // Placeholders are taken from the DG_Replays columns, so this must follow the
                // column setup above.
                placeholders = WRACalc.GetPlaceholderList(DG_Replays.Columns);

                InitializeNotifyIcon();
                // Team and stats export columns are created only when none are stored yet, then
                // prepared in every case.
                if(settings.Export.Columns_Team.Count == 0) {
                    CreateTeamColumnData();
                }
                if(settings.Export.Stats.Columns.Count == 0) {
                    CreateStatsColumnData();
                }
                PrepareTeamColumnData();
                PrepareStatsColumnData();
                WRALog.WriteInfo("Tool started");
            } catch(Exception ex) {
                WRALog.WriteError("Cannot load main window.", ex);
                Close();
            }
        }

        /// <summary>
        /// Canceling the close keeps the window alive while state is saved;
        /// Application.Current.Shutdown at the end ends the process instead.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;

            settings.Window.Top = Top;
            settings.Window.Left = Left;
            settings.Window.Height = Height;
            settings.Window.Width = Width;

            // Passing false saves the current layout rather than the seeding done at first start.
            SaveColumnData(false);
            // Sorting lists are always written; the SaveSorting flag is passed on to
            // GenerateSortingItemList.
            settings.SortItems_Replays = DG_Replays.GenerateSortingItemList(settings.SaveSorting);
            settings.SortItems_Favorites = DG_Favorites.GenerateSortingItemList(settings.SaveSorting);
            XMLManager.Save(settings);
            XMLManager.Save(filtersettings);
            XMLManager.Save(data);

            // Switches the progress bars to indeterminate while the saves below run.
            SetProgressBarsType(TaskbarItemProgressState.Indeterminate, true, true);

            // With caching on, each list is written to its own cache file along with the IDs of
            // replays that failed to load.
            if(settings.CacheReplays) {
                ReplayExportData replaydata = new ReplayExportData();
                replaydata.Replay = null;
                replaydata.Replays = Replays.ToList();
                replaydata.FailedReplaysIDs = FailedReplays;
                XMLManager.Save(replaydata, WRAStatic.CacheFile_Replays);

                ReplayExportData favoritedata = new ReplayExportData();
                replaydata.Replay = null;
                favoritedata.Replays = Favorites.ToList();
                favoritedata.FailedReplaysIDs = FailedFavorites;
                XMLManager.Save(favoritedata, WRAStatic.CacheFile_Favorites);
            }

            // The restart flag only adds a log line here; the switch program was already started
            // by HandleChangeOfLanguage.
            if(restart) {
                WRALog.WriteInfo(string.Format("Launching Language Switch Application to restart the Analyzer ({0}.exe)", WRAStatic.LanguageSwitchExecutableName));
            }
            WRALog.WriteInfo("Shutting Application down");
            Application.Current.Shutdown();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs after the constructor, once the window is loaded. It wires the workers, creates the
        /// replay collections, restores sorting, position and size, and starts loading.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker_chat = new BackgroundWorker();
            worker_chat.DoWork += worker_chat_DoWork;
            worker_chat.RunWorkerCompleted += worker_chat_RunWorkerCompleted;
            worker_chat.ProgressChanged += worker_chat_ProgressChanged;
            worker_chat.WorkerReportsProgress = true;
            worker_chat.WorkerSupportsCancellation = true;

            worker_stats = new BackgroundWorker();
            worker_stats.DoWork += worker_stats_DoWork;
            worker_stats.RunWorkerCompleted += worker_stats_RunWorkerCompleted;
            // worker_stats reuses the main worker's ProgressChanged handler, so both report
            // progress through the same code.
            worker_stats.ProgressChanged += worker_ProgressChanged;
            worker_stats.WorkerReportsProgress = true;
            worker_stats.WorkerSupportsCancellation = true;

            worker_shutdown = new BackgroundWorker();
            worker_shutdown.DoWork += worker_shutdown_DoWork;
            worker_shutdown.RunWorkerCompleted += worker_shutdown_RunWorkerCompleted;
            worker_shutdown.ProgressChanged += worker_shutdown_ProgressChanged;
            worker_shutdown.WorkerReportsProgress = true;

            worker_webudate_wn8 = new BackgroundWorker();
            worker_webudate_wn8.DoWork += worker_webudate_wn8_DoWork;
            worker_webudate_wn8.RunWorkerCompleted += worker_webudate_wn8_RunWorkerCompleted;
            worker_webudate_wn8.ProgressChanged += worker_webudate_wn8_ProgressChanged;
            worker_webudate_wn8.WorkerReportsProgress = true;

            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

            // The collections are created here, before LoadReplays, which uses them.
            Replays = new ObservableCollection<Replay>();
            Favorites = new ObservableCollection<Replay>();

            // Sort order is restored before the replays load, so the grids show rows in the saved
            // order.
            DG_Favorites.LoadSorting(settings.SortItems_Favorites, true);
            DG_Replays.LoadSorting(settings.SortItems_Replays, true);

            // Position and size are restored only when the matching settings allow it; otherwise
            // the window keeps its default placement.
            if(settings.Window.RememberPosition) {
                Top = settings.Window.Top;
                Left = settings.Window.Left;
            }
            if(settings.Window.RememberSize) {
                Height = settings.Window.Height;
                Width = settings.Window.Width;
            }

            // The first two flags select the replay and favorite lists from their LoadOnStartUp
            // settings; the last passes the CacheReplays setting.
            LoadReplays(settings.Replays.LoadOnStartUp, settings.Favorites.LoadOnStartUp, false, settings.CacheReplays);

            // Filter tabs are sorted by header text, ascending.
            TabControl_Filter.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            dict_headermapping = GetHeaderMapping();
            SetTankColumnSortMemberPath();
        }

        /// <summary>
        /// Fills the settings tab controls. First throws InvalidOperationException if no server
        /// region matches CurrentRegionID.
        /// </summary>
        public void InitSettingsTab() {
            CB_CurrentRegion.ItemsSource = settings.ServerRegions;
            CB_CurrentRegion.SelectedItem = settings.ServerRegions.First(x => x.ID == settings.CurrentRegionID);

            List<LocalizationItem> languageitems = new List<LocalizationItem>();
            // Offers a UI language only when a matching data\lang\<culture>.xml exists for a
            // neutral culture.
            foreach(System.Globalization.CultureInfo itemCulture in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures)) {
                if(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "data\\lang\\" + itemCulture.Name + ".xml")) {
                    LocalizationItem item = new LocalizationItem();
                    item.ID = itemCulture.Name;
                    item.Name = itemCulture.DisplayName;
                    // A language counts as complete when its resource DLL sits in a subfolder
                    // named after the culture ID; English is always complete.
                    item.IsComplete =
                        File.Exists(string.Format("{0}{1}\\WoT Replay Analyzer.resources.dll", AppDomain.CurrentDomain.BaseDirectory, item.ID))
                        || item.ID == "en";
                    languageitems.Add(item);
                }
            }
            languageitems = languageitems.OrderBy(x => x.Name).ToList();
            CB_CurrentCulture.ItemsSource = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures).OrderBy(x => x.DisplayName);
            CB_CurrentUICulture.ItemsSource = languageitems;
            CB_Grouping_Property.ItemsSource = GetPossibleGroupingProperties();

            // Each column's Type must be set before the view below sorts and groups by it.
            foreach(ColumnData item in settings.Columns) {
                item.Type = WRACalc.GetColumnType(item.SortMemberPath);
            }
            // The columns grid is sorted by Type then Name and grouped by Type, so each type forms
            // one block in name order.
            DG_Columns.Items.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
            DG_Columns.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            DG_Columns.Items.GroupDescriptions.Add(new PropertyGroupDescription("Type"));

            settings.CurrentRegion = settings.ServerRegions.First(x => x.ID == settings.CurrentRegionID);

            // Only direct children whose exact type is ComboBox get the display modes; subclasses
            // and nested combo boxes are skipped.
            foreach(UIElement child in Grid_Settings_DisplayModes.Children) {
                if(child.GetType() == typeof(ComboBox)) {
                    ((ComboBox)child).ItemsSource = WRAStatic.DisplayModes;
                }
            }

            // The radio button shows the opposite of MoveReplaysToRecycleBin.
            RB_Settings_PermanentlyDelete.IsChecked = !settings.MoveReplaysToRecycleBin;
        }

        private void SetTankColumnSortMemberPath() {
            SetTankColumnSortMemberPath(DG_Replays);
            SetTankColumnSortMemberPath(DG_Favorites);
        }

        /// <summary>
        /// Finds the tank column by its localized header; First throws InvalidOperationException if
        /// no column has that header. Sorting then follows the short or full tank name, matching
        /// the UseShortTankNames setting.
        /// </summary>
        private void SetTankColumnSortMemberPath(DataGrid dg) {
            DataGridColumn column = dg.Columns.First(x => x.Header.ToString() == WRA.Properties.Strings.Header_Tank);
            column.SortMemberPath = settings.UseShortTankNames ? "Player.Tank.Name_Tank_Short" : "Player.Tank.Name_Tank";
        }

        /// <summary>
        /// GetDefaultView returns the shared view of settings.Columns, so the filter affects every
        /// binding that uses that default view. Setting Filter also refreshes it, which applies the
        /// new search text.
        /// </summary>
        private void ApplyColumsDataGridFilter() {
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(settings.Columns);
            view.Filter = ColumnFilter;
            DG_Columns.ItemsSource = view;
        }

        private void TB_Columns_Search_ValueChanged(object sender, RoutedEventArgs e) {
            ApplyColumsDataGridFilter();
        }

        /// <summary>
        /// Matches case-insensitively under the current culture. Example: text "Damage" with filter
        /// "dam" finds index 0, so it passes.
        /// </summary>
        private bool PassesTextFilter(string text, string filter) {
            return System.Globalization.CultureInfo.CurrentCulture.CompareInfo.IndexOf(
                text, filter, System.Globalization.CompareOptions.IgnoreCase) >= 0;
        }

        /// <summary>
        /// An empty or whitespace search shows every column; otherwise only columns whose Name
        /// contains the search text.
        /// </summary>
        private bool ColumnFilter(object o) {
            ColumnData Column = o as ColumnData;
            if(!string.IsNullOrWhiteSpace(TB_Columns_Search.Text)) {
                return PassesTextFilter(Column.Name, TB_Columns_Search.Text);
            }
            return true;
        }

        /// <summary>
        /// Re-applies the sort path on both grids after the short-name setting changes.
        /// </summary>
        private void CB_Settings_ShortTankNames_Click(object sender, RoutedEventArgs e) {
            SetTankColumnSortMemberPath();
        }

        private void CB_DG_Settings_Columns_Click(object sender, RoutedEventArgs e) {
            UpdateColumnVisibility();
        }

        /// <summary>
        /// Resolves the region object again from CurrentRegionID; First throws if no region
        /// matches.
        /// </summary>
        private void CB_CurrentRegion_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            settings.CurrentRegion = settings.ServerRegions.First(x => x.ID == settings.CurrentRegionID);
        }

        /// <summary>
        /// Reads the game's open command from the registry. A value like "D:\Game\WorldOfTanks.exe"
        /// "%1" loses the exe part in Replace, leaving "D:\Game with its leading quote.
        /// Substring(1) drops that quote and "\replays" is appended, giving D:\Game\replays.
        /// Nothing happens when the key is missing or the path is unchanged.
        /// </summary>
        private void GetFolderFromRegistry_Replays() {
            object regkey = Microsoft.Win32.Registry.GetValue("HKEY_CLASSES_ROOT\\Applications\\WorldOfTanks.exe\\shell\\open\\command", "", null);
            if(regkey != null) {
                string keystring = regkey.ToString();
                string path = keystring.Replace("\\WorldOfTanks.exe\" \"%1\"", "");
                path = path.Substring(1, path.Length - 1);
                path += "\\replays";
                if(settings.Replays.Folder != path) {
                    settings.Replays.Folder = path;
                    DTB_Folder_Replays.SetText(path);
                    if(MessageBox.Show(WRA.Properties.Strings.MSG_FolderChanged_Replays, "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
                        LoadReplays(true, false, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Same registry parsing as GetFolderFromRegistry_Replays, but it sets the favorites folder
        /// and reloads only favorites.
        /// </summary>
        private void GetFolderFromRegistry_Favorites() {
            object regkey = Microsoft.Win32.Registry.GetValue("HKEY_CLASSES_ROOT\\Applications\\WorldOfTanks.exe\\shell\\open\\command", "", null);
            if(regkey != null) {
                string keystring = regkey.ToString();
                string path = keystring.Replace("\\WorldOfTanks.exe\" \"%1\"", "");
                path = path.Substring(1, path.Length - 1);
                path += "\\replays";
                if(settings.Favorites.Folder != path) {
                    settings.Favorites.Folder = path;
                    DTB_Folder_Favorites.SetText(path);
                    if(MessageBox.Show(WRA.Properties.Strings.MSG_FolderChanged_Favorites, "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
                        LoadReplays(false, true, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// On OK the chosen folder is stored even when unchanged; the reload prompt appears only
        /// when it differs from oldpath.
        /// </summary>
        private void SelectFolder_Replays(string oldpath) {
            Ookii.Dialogs.Wpf.VistaFolderBrowserDialog dlg = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            dlg.SelectedPath = oldpath;
            bool? result = dlg.ShowDialog();
            if(result == true) {
                settings.Replays.Folder = dlg.SelectedPath;
                DTB_Folder_Replays.SetText(dlg.SelectedPath);
                // Compared against the value before the dialog, so picking the same folder again
                // does not prompt for a reload.
                if(oldpath != settings.Replays.Folder) {
                    if(MessageBox.Show(WRA.Properties.Strings.MSG_FolderChanged_Replays, "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
                        LoadReplays(true, false, false, false);
                    }
                }
            }
        }

        private void SelectFolder_Favorites(string oldpath) {
            Ookii.Dialogs.Wpf.VistaFolderBrowserDialog dlg = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            dlg.SelectedPath = oldpath;
            bool? result = dlg.ShowDialog();
            if(result == true) {
                settings.Favorites.Folder = dlg.SelectedPath;
                DTB_Folder_Favorites.SetText(dlg.SelectedPath);
                if(oldpath != settings.Favorites.Folder) {
                    if(MessageBox.Show(WRA.Properties.Strings.MSG_FolderChanged_Favorites, "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
                        LoadReplays(false, true, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the clan icon folder on OK without any reload, since no replay list depends on
        /// it.
        /// </summary>
        private void SelectFolder_ClanIcon(string oldpath) {
            Ookii.Dialogs.Wpf.VistaFolderBrowserDialog dlg = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            dlg.SelectedPath = oldpath;
            bool? result = dlg.ShowDialog();
            if(result == true) {
                settings.Folder_ClanIcon = dlg.SelectedPath;
                DTB_Folder_ClanIcon.SetText(dlg.SelectedPath);
            }
        }

        private void BT_GetFolderFromRegistry_Replays_Click(object sender, RoutedEventArgs e) {
            GetFolderFromRegistry_Replays();
        }

        private void BT_GetFolderFromRegistry_Favorites_Click(object sender, RoutedEventArgs e) {
            GetFolderFromRegistry_Favorites();
        }

        private void BT_SelectFolder_Replays_Click(object sender, RoutedEventArgs e) {
            SelectFolder_Replays(settings.Replays.Folder);
        }

        private void BT_SelectFolder_Favorites_Click(object sender, RoutedEventArgs e) {
            SelectFolder_Favorites(settings.Favorites.Folder);
        }

        private void BT_SelectFolder_ClanIcon_Click(object sender, RoutedEventArgs e) {
            SelectFolder_ClanIcon(settings.Folder_ClanIcon);
        }

        private void BT_Update_WN8ExpectedValues_Click(object sender, RoutedEventArgs e) {
            UpdateWN8ExpectedValuesWithWorker();
        }

        /// <summary>
        /// Prompts for a reload only when the value from the event differs from the stored folder
        /// and the stored folder exists on disk.
        /// </summary>
        private void DTB_Folder_Replays_ValueChanged(object sender, RoutedEventArgs e) {
            if(e.OriginalSource.ToString() != settings.Replays.Folder) {
                if(Directory.Exists(settings.Replays.Folder)) {
                    HandleReplaysFolderChange();
                }
            }
        }

        private void DTB_Folder_Favorites_ValueChanged(object sender, RoutedEventArgs e) {
            if(e.OriginalSource.ToString() != settings.Favorites.Folder) {
                if(Directory.Exists(settings.Favorites.Folder)) {
                    HandleFavoritesFolderChange();
                }
            }
        }

        private void HandleReplaysFolderChange() {
            if(MessageBox.Show(WRA.Properties.Strings.MSG_FolderChanged_Replays, "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
                LoadReplays(true, false, false, false);
            }
        }

        private void HandleFavoritesFolderChange() {
            if(MessageBox.Show(WRA.Properties.Strings.MSG_FolderChanged_Favorites, "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
                LoadReplays(false, true, false, false);
            }
        }

        /// <summary>
        /// Reacts only when the UI culture differs from the one the thread runs under and only
        /// while TabControl_DG has its fourth tab selected.
        /// </summary>
        private void CB_CurrentUICulture_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(System.Threading.Thread.CurrentThread.CurrentUICulture.Name != settings.UICultureName) {
                if(TabControl_DG.SelectedIndex == 3) {
                    HandleChangeOfLanguage();
                }
            }
        }

        private void CB_CurrentCulture_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(System.Threading.Thread.CurrentThread.CurrentCulture.Name != settings.CultureName) {
                if(TabControl_DG.SelectedIndex == 3) {
                    HandleChangeOfLanguage();
                }
            }
        }

        /// <summary>
        /// On confirmation, starts the language switch program with the process name, the fixed
        /// number 300 and the assembly path as arguments, then closes. Window_Closing saves state
        /// before the application shuts down.
        /// </summary>
        private void HandleChangeOfLanguage() {
            if(MessageBox.Show(WRA.Properties.Strings.MSG_LanguageChanged, "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes) {
                restart = true;
                string filename = string.Format("{0}{1}.exe", AppDomain.CurrentDomain.BaseDirectory, WRAStatic.LanguageSwitchExecutableName);
                // The process name and assembly path are quoted so paths with spaces stay single
                // arguments.
                string arguments = string.Format("\"{0}\" {1} \"{2}\"", System.Diagnostics.Process.GetCurrentProcess().ProcessName, 300, Application.ResourceAssembly.Location);
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(filename, arguments);
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                System.Diagnostics.Process.Start(psi);
                Close();
            }
        }

        /// <summary>
        /// Each display mode handler calls ResetColumnWidth on the filter grid that matches its
        /// combo box.
        /// </summary>
        private void CB_Settings_DisplayMode_Nations_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DG_Filter_Nations.ResetColumnWidth();
        }

        private void CB_Settings_DisplayMode_Classes_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DG_Filter_Classes.ResetColumnWidth();
        }

        private void CB_Settings_DisplayMode_Tiers_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DG_Filter_Tiers.ResetColumnWidth();
        }

        private void CB_Settings_DisplayMode_MasteryBadges_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DG_Filter_MasteryBadges.ResetColumnWidth();
        }

        private void CB_Settings_DisplayMode_GameModes_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DG_Filter_Gamemodes.ResetColumnWidth();
        }

        private void CB_Settings_DisplayMode_GameTypes_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DG_Filter_Gametypes.ResetColumnWidth();
        }

        private void CB_Settings_DisplayMode_Clan_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            DG_Filter_Clans.ResetColumnWidth();
        }
        #endregion
    }
}
