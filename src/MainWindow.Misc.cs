/*
 * Runs the window's background jobs and small UI helpers. The WN8 worker downloads expected values
 * as JSON into data.ExpectedValues and puts the old list back if anything fails. The shutdown
 * worker saves settings, data and filter settings, and can also cache replays and favorites; its
 * completion handler then ends the application and can restart it. The stats worker folds the
 * given replays into a Stats object grouped as global, map, nation and tank, then calculates and
 * sorts it; its completion handler opens a StatsWindow on the UI thread. The column methods copy
 * the DataGrid column layout into settings.Columns and apply it back.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


using System.Windows.Documents;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Threading;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;


namespace WRA
{
    /// <summary>
    /// WoT Replay Analyzer - Main Window - Miscellaneous Methods
    /// </summary>
    public partial class MainWindow : Window
    {
        #region ---Worker: Update WN8 Stats & Expected Values---
        /// <summary>
        /// Runs on the worker's background thread. It first applies the cultures from settings, so
        /// that number formatting and resource strings on this thread follow the user's choice.
        /// </summary>
        void worker_webudate_wn8_DoWork(object sender, DoWorkEventArgs e)
        {
            //january correction
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.UICultureName);

            //save old values in case of failure
            List<ExpectedValueItem> oldvalues = new List<ExpectedValueItem>();
            // Copies the entries into a separate list, so the Clear() below leaves this backup
            // intact.
            data.ExpectedValues.ForEach((x) => oldvalues.Add(x));

            try
            {
                //clear list of ExpectedValues and prepare temp list
                data.ExpectedValues.Clear();

                // Sends the same four-element shape the stats worker reports: a message, an empty
                // second text, the taskbar state, and true for an indeterminate bar.
                worker_webudate_wn8.ReportProgress(0, new object[] { global::WRA.Properties.Strings.Text_UpdatingWN8ExpectedValues, "", TaskbarItemProgressState.Indeterminate, true });
                // A download or parse exception from here jumps to the catch block, which drops
                // any entries already added.
                UpdateWN8ExpectedValuesFromJson(WRAWeb.Url_WN8ExpectedValues_Source_Json_Latest);

                // The timestamp is set only when the whole list was rebuilt without an exception.
                data.LastUpdate_ExpectedValues = DateTime.Now;
                e.Result = true;
            }
            catch (Exception ex)
            {
                WRALog.WriteError(ex);
                e.Result = false;
                // Assigns the backup list object itself, so a partly filled list from the failed
                // run is thrown away.
                data.ExpectedValues = oldvalues;
            }
        }

        /// <summary>
        /// A URL counts as valid only if its whole body downloads as a string. Any exception, such
        /// as a network error or an HTTP error status, gives false.
        /// </summary>
        private Boolean UrlIsValid(String url)
        {
            try
            {
                System.Net.WebClient Client = new System.Net.WebClient();
                Client.DownloadString(url);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void UpdateWN8ExpectedValuesFromXML()
        {
            // Create a new XmlDocument
            System.Net.WebClient Client = new System.Net.WebClient();
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the downloaded XML are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(Client.DownloadString(WRAWeb.Url_WN8ExpectedValues_Source_Xml));

            // Create navigator
            XmlNode xn = doc.DocumentElement;


            int index = 1;
            // Each child of the WN8 element is one tank. A missing attribute makes the indexer
            // return null, and the read then throws.
            foreach (XmlNode xnn in xn["WN8"].ChildNodes)
            {
                ExpectedValueItem tempItem = new ExpectedValueItem();
                tempItem.NumID_Nation = xnn.Attributes["countryid"].InnerText;
                tempItem.NumID_Tank = xnn.Attributes["tankid"].InnerText;
                // Uses the invariant culture so '.' is read as the decimal point, whatever culture
                // the worker thread was given.
                tempItem.Kills = double.Parse(xnn.Attributes["expFrag"].InnerText.ToString(), CultureInfo.InvariantCulture);
                tempItem.Spots = double.Parse(xnn.Attributes["expSpot"].InnerText.ToString(), CultureInfo.InvariantCulture);
                tempItem.DecapPoints = double.Parse(xnn.Attributes["expDef"].InnerText.ToString(), CultureInfo.InvariantCulture);
                tempItem.Damage = double.Parse(xnn.Attributes["expDamage"].InnerText.ToString(), CultureInfo.InvariantCulture);
                // The source gives win rate as a percent, so "55.3" is stored as 0.553.
                tempItem.WinRate = double.Parse(xnn.Attributes["expWinRate"].InnerText.ToString(), CultureInfo.InvariantCulture) / 100;

                data.ExpectedValues.Add(tempItem);
                index++;
            }
        }

        /// <summary>
        /// Reads header.version into data.ExpectedValuesVersion, then turns each object in the data
        /// array into one ExpectedValueItem appended to data.ExpectedValues. The caller clears that
        /// list first.
        /// </summary>
        private void UpdateWN8ExpectedValuesFromJson(String url)
        {
            System.Net.WebClient Client = new System.Net.WebClient();
            XmlDocument doc = new XmlDocument();
            JObject parsedData = JObject.Parse(Client.DownloadString(url));

            data.ExpectedValuesVersion = parsedData["header"]["version"].ToString();

            foreach (JObject item in parsedData["data"].Children())
            {
                ExpectedValueItem tempItem = new ExpectedValueItem();
                
                /*
                 *  use bit to get tankid and countrytag
                 */
                
                long idNum = Convert.ToInt64(item.GetString("IDNum"));
                // IDNum packs the tank id in bits 8 to 23 and the nation in bits 4 to 7. For
                // example, 4609 (0x1201) gives tank (4609>>8)&65535 = 18 and nation (4609>>4)&15 =
                // 0, stored as "18" and "0".
                double numID_Tank = (idNum >> 8) & 65535L;
                double numID_Nation = (idNum >> 4) & 15L;

                tempItem.NumID_Tank = numID_Tank.ToString();
                tempItem.NumID_Nation = numID_Nation.ToString();

                tempItem.Kills = item.GetDouble("expFrag");
                tempItem.Damage = item.GetDouble("expDamage");
                tempItem.Spots = item.GetDouble("expSpot");
                tempItem.DecapPoints = item.GetDouble("expDef");
                // Percent to fraction, the same as in the XML reader.
                tempItem.WinRate = item.GetDouble("expWinRate") / 100;

                data.ExpectedValues.Add(tempItem);
            }
        }
        #endregion

        #region ---Worker: Shutdown---
        /// <summary>
        /// Shows the overlay with bar and text but no cancel button, since shutdown can't be
        /// cancelled. SaveColumnData reads the live grids on the UI thread and must run before the
        /// worker starts, because the worker saves settings and would otherwise store the old
        /// column layout.
        /// </summary>
        private void StartShutdownWorker()
        {
            Border_Loading.Visibility = Visibility.Visible;
            SetProgressBarsType(TaskbarItemProgressState.Indeterminate, true);
            SetProgressOverlayVisibilities(true, false, true, false);
            SaveColumnData(false);
            worker_shutdown.RunWorkerAsync();
        }

        /// <summary>
        /// This worker's UserState is a plain string, unlike the object arrays of the other
        /// workers. The percentage 0–100 is scaled to the taskbar's 0–1 range.
        /// </summary>
        void worker_shutdown_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressBar_Loading.Value = e.ProgressPercentage;
            TaskbarItemInfo.ProgressValue = Convert.ToDouble(e.ProgressPercentage) / 100.0;
            ProgressTB_Loading.Text = (String)e.UserState;
        }

        /// <summary>
        /// Application.Shutdown returns to this method, so the restart line after it still runs and
        /// starts a new process of the same executable.
        /// </summary>
        void worker_shutdown_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Border_Loading.Visibility = Visibility.Hidden;
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);
            WRALog.WriteInfo("Tool closed");
            Application.Current.Shutdown();
            
            if (restart) Process.Start(Application.ResourceAssembly.Location); 
        }

        void worker_shutdown_DoWork(object sender, DoWorkEventArgs e)
        {
            // Settings, data and filter settings are always saved. The replay caches are written
            // only when CacheReplays is on.
            worker_shutdown.ReportProgress(0, "#saving settings & filtersettings"); XMLManager.Save(settings); XMLManager.Save(data); XMLManager.Save(filtersettings);
            if (settings.CacheReplays)
            {
                worker_shutdown.ReportProgress(0, "#caching replays");
                ReplayExportData replaydata = new ReplayExportData();
                // ToList takes a snapshot of the collection, which is then serialized to the cache
                // file.
                replaydata.Replays = Replays.ToList();
                XMLManager.Save(replaydata, WRAStatic.CacheFile_Replays);

                worker_shutdown.ReportProgress(50, "#caching favorites");
                ReplayExportData favoritedata = new ReplayExportData();
                favoritedata.Replays = Favorites.ToList();
                XMLManager.Save(favoritedata, WRAStatic.CacheFile_Favorites);
            }
            worker_shutdown.ReportProgress(100, "#done!");
        }
        #endregion

        #region ---Worker: Stats---
        /// <summary>
        /// Shows the cancel button, since this worker checks CancellationPending. source is not
        /// used for the calculation; it is passed through to the StatsWindow.
        /// </summary>
        private void StartStatsWorker(List<Replay> replays, int source)
        {
            Border_Loading.Visibility = Visibility.Visible;
            SetProgressBarsType(TaskbarItemProgressState.Normal, false);
            SetProgressOverlayVisibilities(true, true, true, false);
            worker_stats.RunWorkerAsync(new object[] { replays, source } );
        }

        /// <summary>
        /// RunWorkerCompletedEventArgs.Result throws when the run was cancelled or failed, so both
        /// cases return before it is read.
        /// </summary>
        void worker_stats_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Border_Loading.Visibility = Visibility.Hidden;
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);
            if (e.Cancelled) return;
            // A failed run holds no result either; its error is logged and shown instead.
            if (e.Error != null)
            {
                WRALog.WriteError("Failed to calculate the statistics", e.Error);
                MessageBox.Show(e.Error.Message, Properties.Strings.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The layout matches what DoWork sets: [0] the replay list, [1] source, [2] the Stats.
            object[] result = (object[])e.Result;
            StatsWindow sw = new StatsWindow((List<Replay>)result[0], this.settings, this.lang, this.data, (Stats)result[2], (int)result[1], dict_headermapping);
            sw.Show();
        }

        void worker_stats_DoWork(object sender, DoWorkEventArgs e)
        {
            //january correction
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.UICultureName);

            object[] arguments = (object[])e.Argument;
            List<Replay> replays = (List<Replay>)arguments[0];
            // With zero replays the loop doesn't run, so the percentage division below never
            // divides by zero.
            int count = replays.Count;

            Stats stats = new Stats();
            for (int i = 0; i < count; i++)
            {
                Replay replay = replays[i];

                //No freezing UI
                string header = String.Format(Properties.Strings.Header_CalculatingStats, i.ToString("N0"), count.ToString("N0"));
                if (worker_stats.CancellationPending) { e.Cancel = true; return; }
                // The percentage is how many replays are finished, for example i = 5 of 20 gives
                // 25. The last replay reports (count-1)*100/count, so 100 is never reached inside
                // the loop. Cancellation is checked before each of the four groupings.
                worker_stats.ReportProgress((i * 100) / count, new Object[] { header, Properties.Strings.Header_Global, TaskbarItemProgressState.Normal, false });

                // The global group uses an empty id, so stats.Global gets a single child with ID
                // "" that also counts every replay. The update call must come before the
                // matchmaking call, which needs that child to exist.
                HandleStatItemUpdateOfList(stats.Global, replay, "", "", "");
                HandleStatItemMatchMakingUpdateOfList(stats.Global, replay, "");

                if (worker_stats.CancellationPending) { e.Cancel = true; return; }
                worker_stats.ReportProgress((i * 100) / count, new Object[] { header, Properties.Strings.Header_Map, TaskbarItemProgressState.Normal, false });

                HandleStatItemUpdateOfList(stats.Maps, replay, replay.Map.ID, replay.Map.Name, replay.Map.Name);
                HandleStatItemMatchMakingUpdateOfList(stats.Maps, replay, replay.Map.ID);

                if (worker_stats.CancellationPending) { e.Cancel = true; return; }
                worker_stats.ReportProgress((i * 100) / count, new Object[] { header, Properties.Strings.Header_Nation, TaskbarItemProgressState.Normal, false });

                HandleStatItemUpdateOfList(stats.Nations, replay, replay.Player.Tank.Nation.ID, replay.Player.Tank.Nation.Name, replay.Player.Tank.Nation.Name);
                HandleStatItemMatchMakingUpdateOfList(stats.Nations, replay, replay.Player.Tank.Nation.ID);

                if (worker_stats.CancellationPending) { e.Cancel = true; return; }
                worker_stats.ReportProgress((i * 100) / count, new Object[] { header, Properties.Strings.Header_Tank, TaskbarItemProgressState.Normal, false });

                // Tanks use the overload with a secondary id, here the nation id, because a tank
                // id alone is stored without its nation.
                HandleStatItemUpdateOfList(stats.Tanks, replay, replay.Player.Tank.ID, replay.Player.Tank.Nation.ID, replay.Player.Tank.Name_Tank, replay.Player.Tank.Name_Tank_Short);
                HandleStatItemMatchMakingUpdateOfList(stats.Tanks, replay, replay.Player.Tank.ID);

                stats.MapDistribution.AddReplayToMapDistribution(replay);
                stats.DeathDistribution.AddReplay(replay);
            }
            if (worker_stats.CancellationPending) { e.Cancel = true; return; }
            // The last phase has no per-replay progress, so the bar switches to indeterminate.
            worker_stats.ReportProgress(0, new Object[] { Properties.Strings.Header_CalculatingStats_Final, "", TaskbarItemProgressState.Indeterminate, true });

            //calc values
            stats.GetStatItems().ForEach((x) => HandeStatItemCalculations(x, data));

            //add global item
            stats.GetStatItems().ForEach((x) => x.Items.Add(stats.Global));

            //update language of mastery badge name
            stats.GetStatItems().ForEach((x) => HandleStatItemLangUpdate(x, lang));

            //calc mm infos
            stats.GetStatItems().ForEach((x) => HandeStatItemMatchMakingCalculations(x));

            //sort mm infos
            stats.GetStatItems().ForEach((x) => HandeStatItemMatchMakingSorting(x));

            //calc map dist for stats and death dist
            stats.MapDistribution.CalcValues();
            // Spawns joins Maps only after the first CalcValues, and the second call recalculates
            // with it included.
            stats.MapDistribution.Maps.Add(stats.MapDistribution.Spawns);
            stats.MapDistribution.CalcValues();

            stats.DeathDistribution.CalcValues();

            //sort deathdist and spawnpoints based on "desired" dps
            stats.DeathDistribution.SortItems();

            //sort inner stat items
            stats.Maps.Items.Sort((x, y) => CompareStatItemNames(x.Name, y.Name));
            // string.Compare inside CompareStatItemNames uses the current culture, which is the
            // one set from settings at the top of this method.
            stats.Nations.Items.Sort((x, y) => CompareStatItemNames(x.Name, y.Name));
            // Tanks are ordered by the same name form the grid shows: short names when
            // UseShortTankNames is on.
            stats.Tanks.Items.Sort((x, y) => settings.UseShortTankNames == true ? CompareStatItemNames(x.Name_Short, y.Name_Short) : CompareStatItemNames(x.Name, y.Name));

            //sort map dist items (which also changes the statitem order)
            stats.MapDistribution.Maps.Sort((x, y) => CompareStatItemNames(x.Name, y.Name));

            // The first two entries are passed back unchanged so the completion handler can hand
            // them to StatsWindow.
            e.Result = new object[] { arguments[0], arguments[1], stats };
        }
        /// <summary>
        /// Names equal to the localized Global or Total header get a fixed result ahead of the
        /// normal comparison. Every other pair uses a culture-sensitive string.Compare.
        /// </summary>
        public int CompareStatItemNames(string x, string y)
        {
            //always set global to top
            if (x == Properties.Strings.Header_Global || x == Properties.Strings.Header_Total) return 1;
            else if (y == Properties.Strings.Header_Global || y == Properties.Strings.Header_Total) return -1;
            else return string.Compare(x, y);
        }

        /// <summary>
        /// Adds the replay's matchmaking data to the parent and to the child with the given id.
        /// First throws InvalidOperationException if that child is missing, so
        /// HandleStatItemUpdateOfList must run first for the same id.
        /// </summary>
        public void HandleStatItemMatchMakingUpdateOfList(StatItem st, Replay replay, string id)
        {
            st.AddReplayToMMInformation(replay);
            st.Items.First((x) => x.ID == id).AddReplayToMMInformation(replay);
        }

        /// <summary>
        /// A child is created only the first time an id appears. Later replays with that id reuse
        /// it, and the name passed on later calls is ignored. For example, two replays on one map
        /// give one child counting both, while the parent counts every replay.
        /// </summary>
        public void HandleStatItemUpdateOfList(StatItem st, Replay replay, string id, string name, string name_short)
        {
            //if list does not contain type/tank type/.../ yet - add new StatItem for replays type
            if (!st.Items.Any((x) => x.ID == id))
                st.Items.Add(new StatItem(id, name, name_short));
            
            //add replay data to stats of type
            st.AddReplay(replay);

            //add replay data to stats of tank type/tank type/.../ 
            st.Items.First((x) => x.ID == id).AddReplay(replay);
        }

        /// <summary>
        /// Same as the overload above, but the new child also stores id_secondary.
        /// </summary>
        public void HandleStatItemUpdateOfList(StatItem st, Replay replay, string id, string id_secondary, string name, string name_short)
        {
            //if list does not contain type/tank type/.../ yet - add new StatItem for replays type
            if (!st.Items.Any((x) => x.ID == id))
                st.Items.Add(new StatItem(id, id_secondary, name, name_short));

            //add replay data to stats of type
            st.AddReplay(replay);

            //add replay data to stats of tank type/tank type/.../ 
            st.Items.First((x) => x.ID == id).AddReplay(replay);
        }

        /// <summary>
        /// Calculates the parent first, then each child, using data, which holds the WN8 expected
        /// values.
        /// </summary>
        public void HandeStatItemCalculations(StatItem st, Data data)
        {
            //calc values
            st.CalcValues(data);
            st.Items.ForEach((x) => x.CalcValues(data));
        }

        public void HandeStatItemMatchMakingCalculations(StatItem st)
        {
            st.MM.CalcMMValues();
            st.Items.ForEach((x) => x.MM.CalcMMValues());

        }

        public void HandeStatItemMatchMakingSorting(StatItem st)
        {
            st.MM.SortItems();
            st.Items.ForEach((x) => x.MM.SortItems()); 
        }

        /// <summary>
        /// The mastery badge value is rounded to a whole number before the lookup, and the
        /// localized name is written back onto each replay's player.
        /// </summary>
        public void HandleStatItemLangUpdate(StatItem st, Lang lang)
        {
            st.GetStatReplays().ForEach((x) => x.Player.MasteryBadgeName = lang.GetMasteryBadgeName(Math.Round(x.Player.MasteryBadge, 0)));
        }
        #endregion

        #region ---File Watcher---
        /// <summary>
        /// The path is set only for a non-empty folder. Only *.wotreplay files are watched, and
        /// only name changes are reported. Events stay off until StartFileSystemWatcher is called.
        /// </summary>
        private void InitializeFileSystemWatcher(string folder)
        {
            //Create a new FileSystemWatcher and set its properties.
            fswatcher = new FileSystemWatcher();

            if (!(string.IsNullOrEmpty(folder)))
                fswatcher.Path = folder;

            fswatcher.Filter = "*.wotreplay";
            fswatcher.NotifyFilter = NotifyFilters.FileName;
            fswatcher.Renamed += new RenamedEventHandler(Handler_FileSystemWatcher_OnRename);
        }

        private void StartFileSystemWatcher()
        {
            // Needs InitializeFileSystemWatcher to have run first, or fswatcher is null.
            fswatcher.EnableRaisingEvents = true;
        }

        private void StopFileSystemWatcher()
        {
            fswatcher.EnableRaisingEvents = false;
        }

        private void Handler_FileSystemWatcher_OnCreate(object source, FileSystemEventArgs e)
        {
        }

        private static void Handler_FileSystemWatcher_OnRename(object source, RenamedEventArgs e)
        {
        }
        #endregion

        #region ---Button-click Events---
        //buttons
        private void BT_Menu_ReloadAll_Click(object sender, RoutedEventArgs e)
        {
            // In all six menu handlers, the first flag is true for the replays list, the second
            // for favorites, and the third is true only in the Update variants.
            LoadReplays(true, true, false, false);
        }

        private void BT_Menu_ReloadReplays_Click(object sender, RoutedEventArgs e)
        {
            LoadReplays(true, false, false, false);
        }

        private void BT_Menu_ReloadFavorites_Click(object sender, RoutedEventArgs e)
        {
            LoadReplays(false, true, false, false);
        }

        private void BT_Menu_UpdateAll_Click(object sender, RoutedEventArgs e)
        {
            LoadReplays(true, true, true, false);
        }

        private void BT_Menu_UpdateReplays_Click(object sender, RoutedEventArgs e)
        {
            LoadReplays(true, false, true, false);
        }

        private void BT_Menu_UpdateFavorites_Click(object sender, RoutedEventArgs e)
        {
            LoadReplays(false, true, true, false);
        }

        private void BT_TS_CloseAllDetailsWindows_Click(object sender, RoutedEventArgs e)
        {
            // The exact type is compared, so a subclass of DetailsWindow would stay open.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(DetailsWindow))
                {
                    window.Close();
                }
            }
        }

        private void BT_TS_ResetColumnWidth_Click(object sender, RoutedEventArgs e)
        {
            DG_Replays.ResetColumnWidth();
            DG_Favorites.ResetColumnWidth();
        }

        private void BT_TS_ResetColumnOrder_Click(object sender, RoutedEventArgs e)
        {
            // Sets the first settings.Columns.Count columns of both grids back to their declared
            // order. Each grid must have at least that many columns.
            for (int i = 0; i < settings.Columns.Count; i++)
            {
                DG_Replays.Columns[i].DisplayIndex = i;
                DG_Favorites.Columns[i].DisplayIndex = i;
            }
        }

        private void BT_TS_OpenExportFolder_Click(object sender, RoutedEventArgs e)
        {
            // If the export folder doesn't exist, nothing happens. Otherwise Process.Start opens
            // it in the shell.
            if (Directory.Exists(settings.Export.Folder_Replays))
                Process.Start(settings.Export.Folder_Replays);
        }

        private void BT_TS_MinimizeToSystemTray_Click(object sender, RoutedEventArgs e)
        {
            MinimizeToSystemTray();
        }

        /// <summary>
        /// This reads the text between the first '.' and the next space, or the end, as up to four
        /// numbers. "v.0.9.15.1 #1" gives [0, 9, 15, 1]. Missing parts stay 0, and parts beyond
        /// four are ignored. A part that is not a number makes Convert.ToInt32 throw.
        /// </summary>
        private int[] GetIntGameVersion(string sVersion)
        {
            int[] sArray = new int[4];
            // A string without either a '.' or a space returns [0, 0, 0, 0] and logs a warning.
            if (sVersion.Contains(".") && sVersion.Contains(" "))
            {
                int index = sVersion.IndexOf('.');
                int index2 = sVersion.IndexOf(' ', index);
                if (index2 < 0) index2 = sVersion.Length;

                string[] tempSplit = sVersion.Substring(index + 1, index2 - index - 1).Trim().Split('.');
                for (int i = 0; i < 4; i++)
                {
                    if (!((tempSplit.Length - 1) < i)) sArray[i] = Convert.ToInt32(tempSplit[i]);
                }
            }
            else //invalid/default string
            {
                WRALog.WriteWarning("Cannot get int game version from invalid version string: " + sVersion);
            }
            return sArray;
        }
        #endregion

        #region ---Header Call Method---
        /// <summary>
        /// Maps each replay column's SortMemberPath to its header text. Two columns with the same
        /// SortMemberPath would make Dictionary.Add throw.
        /// </summary>
        private Dictionary<String, String> GetHeaderMapping()
        {
            Dictionary<String, String> headermapping = new Dictionary<String, String>();
            foreach (DataGridColumn dgc in this.DG_Replays.Columns)
            {
                headermapping.Add(dgc.SortMemberPath, dgc.Header.ToString());
            }
            return headermapping;
        }

        /// <summary>
        /// reset sets both the window bar and the taskbar progress back to 0, which the completion
        /// handlers use to clear what the last run showed.
        /// </summary>
        private void SetProgressBarsType(TaskbarItemProgressState state, bool indeterminate, bool reset = false)
        {
            if (TaskbarItemInfo != null) { this.TaskbarItemInfo.ProgressState = state; }
            ProgressBar_Loading.IsIndeterminate = indeterminate;
            if (reset)
            {
                ProgressBar_Loading.Value = 0.00;
                TaskbarItemInfo.ProgressValue = 0.00;
            }
        }

        /// <summary>
        /// The four flags stand for the bar, the cancel button, the main text and the sub text.
        /// Hidden parts are collapsed, so they take no layout space.
        /// </summary>
        private void SetProgressOverlayVisibilities(bool bar, bool cancelbt, bool maintb, bool subtb)
        {
            ProgressBar_Loading.Visibility = (bar == true) ? Visibility.Visible : Visibility.Collapsed;
            BT_Progress_Cancel.Visibility = (cancelbt == true) ? Visibility.Visible : Visibility.Collapsed;
            ProgressTB_Loading.Visibility = (maintb == true) ? Visibility.Visible : Visibility.Collapsed;
            ProgressTB_Sub.Visibility = (subtb == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        private List<Replay> GetCurrentReplays(int type)
        {
            // Union drops duplicates, so a replay selected in both grids appears once. Any type
            // other than 0 or 2 reads the favorites grid.
            if (type == 2) return GetCurrentReplays(0).Union(GetCurrentReplays(1)).ToList(); //type 2 = both datagrids
            List<Replay> list = new List<Replay>();
            DataGrid data_grid = type == 0 ? DG_Replays : DG_Favorites; //type 0 = DG_Replays, 1 = DG_Favorites
            for (int i = 0; i < data_grid.SelectedItems.Count; i++)
            {
                list.Add((Replay)data_grid.SelectedItems[i]);
            }
            return list;
        }

        private List<Replay> GetCurrentReplays()
        {
            // Uses the selected tab index as the type, so tab 0 must be replays and tab 1
            // favorites.
            return GetCurrentReplays(TabControl_DG.SelectedIndex);
        }
        #endregion

        #region ---Tabcontrol/Datagrid Misc---
        /// <summary>
        /// Sets each tab header to "(count | size)", or to "(filtered/total | size)" while the
        /// filter hides some items. The size is the summed FileSize of the counted items.
        /// ReplayFilter is evaluated once for the count and again for the size sum.
        /// </summary>
        public void UpdateDetails()
        {
            WRALog.WriteInfo(@"Updating tab item headers with replay/favorites total and filtered counts");

            //get list count of both lists
            double replaysTotal = Replays.Count;
            double replaysFiltered = Replays.Count(x => ReplayFilter(x));
            double favoritesTotal = Favorites.Count;
            double favoritesFiltered = Favorites.Count(x => ReplayFilter(x));

            //set tab item headers
            if (replaysFiltered == replaysTotal)
                TB_TabReplays_Header_Count.Text = String.Format("({0} | {1})", replaysFiltered, WRACalc.GetFileSizeFromDouble(Replays.Sum((x) => (x.FileSize)), Properties.Strings.Text_MB));
            else
                TB_TabReplays_Header_Count.Text = String.Format("({0}/{1} | {2})", replaysFiltered, replaysTotal, WRACalc.GetFileSizeFromDouble(Replays.Where((x) => ReplayFilter(x)).Sum((x) => x.FileSize), Properties.Strings.Text_MB));

            if (favoritesFiltered == favoritesTotal)
                TB_TabFavorites_Header_Count.Text = String.Format("({0} | {1})", favoritesFiltered, WRACalc.GetFileSizeFromDouble(Favorites.Sum((x) => (x.FileSize)), Properties.Strings.Text_MB));
            else
                TB_TabFavorites_Header_Count.Text = String.Format("({0}/{1} | {2})", favoritesFiltered, favoritesTotal, WRACalc.GetFileSizeFromDouble(Favorites.Where((x) => ReplayFilter(x)).Sum((x) => x.FileSize), Properties.Strings.Text_MB));

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            WRALog.WriteInfo(String.Format(@"Opening link: {0}", e.Uri.ToString()));
            // Process.Start with a URI string opens it in the shell's default handler.
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// With Ctrl held, the wheel scrolls horizontally: up (positive Delta) moves left, down
        /// moves right. Marking the event handled stops the normal vertical scroll. Without Ctrl
        /// the event is left alone.
        /// </summary>
        private void HandleDatagridMouseWheel(ScrollViewer sv, MouseWheelEventArgs e)
        {
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Delta > 0) { sv.LineLeft(); }
                else if (e.Delta < 0) { sv.LineRight(); }
                e.Handled = true;
            }
        }
        #endregion

        #region ---Column Methods---
        /// <summary>
        /// Both Hidden and Collapsed give false, so a round trip through BoolToVis turns Hidden
        /// into Collapsed.
        /// </summary>
        private Boolean VisToBool(Visibility b)
        {
            if (b == Visibility.Visible)
                return true;
            else
                return false;
        }

        private Visibility BoolToVis(bool b)
        {
            if (b)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds settings.Columns from the grids. Index i of DG_Replays is paired with index i
        /// of DG_Favorites, so the favorites grid needs at least as many columns. Display index and
        /// visibility come from the replays grid, and the width from each grid. Export flags are
        /// kept by SortMemberPath, because the Clear wipes the old entries.
        /// </summary>
        private void SaveColumnData(bool saveDefault)
        {
            List<ColumnData> ColumnsToExport = new List<ColumnData>();
            
            //before we clear the old values - save the columns that have been toggled for export on to a temp list
            foreach (ColumnData cd in settings.Columns)
            {
                if (cd.Export)
                {
                    ColumnsToExport.Add(cd);
                }
            }
            settings.Columns.Clear();

            //create a list and sort it and save it to settings
            for (int i = 0; i < DG_Replays.Columns.Count; i++)
            {
                DataGridColumn dgc_R = DG_Replays.Columns[i];
                DataGridColumn dgc_F = DG_Favorites.Columns[i];
                // With saveDefault, visibility comes from the default list instead of the grid.
                var isvisible = (saveDefault) ? GetDefaultIsVisibleSortMemberPath(dgc_R.SortMemberPath) : VisToBool(dgc_R.Visibility);
                ColumnData cd = new ColumnData(dgc_R.DisplayIndex, dgc_R.SortMemberPath, dgc_F.ActualWidth, dgc_R.ActualWidth, isvisible);
                
                //if old column was toggled for export - set that value also on the new one
                cd.Export = ColumnsToExport.Any((x) => x.SortMemberPath == dgc_R.SortMemberPath) ? true : false;

                settings.Columns.Add(cd);
            }
        }

        private bool GetDefaultIsVisibleSortMemberPath(String sortMemberPath)
        {
            return WRAStatic.DefaultVisibleSortMemberPaths.Contains(sortMemberPath);
        }

        private void LoadColumnData()
        {
            LoadColumnData(DG_Replays, settings, true);
            LoadColumnData(DG_Favorites, settings, false);
        }

        private void LoadColumnData(DataGrid dg, Settings settings, bool isreplay)
        {
            // If any stored index falls outside the grid's column range, every entry is renumbered
            // by list order before being applied.
            if (settings.Columns.Any((x) => (x.DisplayIndex < 0 || x.DisplayIndex >= dg.Columns.Count))) //happens after column addition of older settings file
            {
                for (int i = 0; i < settings.Columns.Count; i++)
                {
                    settings.Columns[i].DisplayIndex = i;
                }
            }

            // Applying in ascending display index order works because setting DisplayIndex shifts
            // the other columns. Later moves to higher positions don't disturb the ones already
            // placed.
            foreach (ColumnData cd in settings.Columns.OrderBy(x => x.DisplayIndex))
            {
                // Stored entries with no matching column in this grid are skipped.
                if (dg.Columns.Any((x) => x.SortMemberPath == cd.SortMemberPath))
                {
                    var dgc = dg.Columns.First((x) => x.SortMemberPath == cd.SortMemberPath);
                    dgc.DisplayIndex = cd.DisplayIndex;
                    dgc.Visibility = BoolToVis(cd.IsVisible);
                    // When widths aren't remembered, the local Width is cleared, so the column
                    // falls back to its default width.
                    if (settings.RememberColumnWidth)
                        dgc.Width = isreplay ? cd.Width_R : cd.Width_F;
                    else
                        dgc.ClearValue(DataGridColumn.WidthProperty);
                }
            }
        }

        /// <summary>
        /// Refreshes the team export columns. Names are copied from settings.Columns by
        /// SortMemberPath, and a path with no match is shown as "&lt;path&gt;" so it stays visible.
        /// The type is always recomputed from the path.
        /// </summary>
        private void PrepareTeamColumnData()
        {
            foreach (ColumnData cd in settings.Export.Columns_Team)
            {
                //update names
                if (settings.Columns.Any((x) => x.SortMemberPath == cd.SortMemberPath))
                    cd.Name = settings.Columns.First((x) => x.SortMemberPath == cd.SortMemberPath).Name;
                else
                    cd.Name = "<" + cd.SortMemberPath + ">";

                //update type
                cd.Type = WRACalc.GetColumnType(cd.SortMemberPath);
            }
        }

        /// <summary>
        /// Replaces the team export list with copies of every Player.* and Ratings.* column. New
        /// ColumnData objects are created, so later edits to the export list don't change
        /// settings.Columns.
        /// </summary>
        private void CreateTeamColumnData()
        {
            settings.Export.Columns_Team.Clear();
            foreach (ColumnData cd in settings.Columns)
            {
                if (cd.SortMemberPath.StartsWith("Player.") || cd.SortMemberPath.StartsWith("Ratings."))
                {
                    ColumnData teamColumn = new ColumnData();
                    teamColumn.Name = cd.Name;
                    teamColumn.SortMemberPath = cd.SortMemberPath;
                    teamColumn.Type = cd.Type;
                    teamColumn.DisplayIndex = cd.DisplayIndex;
                    settings.Export.Columns_Team.Add(teamColumn);
                }
            }
        }

        /// <summary>
        /// Same refresh as for the team columns, applied to the stats export columns.
        /// </summary>
        private void PrepareStatsColumnData()
        {
            foreach (ColumnData cd in settings.Export.Stats.Columns)
            {
                //update names
                if (settings.Columns.Any((x) => x.SortMemberPath == cd.SortMemberPath))
                    cd.Name = settings.Columns.First((x) => x.SortMemberPath == cd.SortMemberPath).Name;
                else
                    cd.Name = "<" + cd.SortMemberPath + ">";

                //update type
                cd.Type = WRACalc.GetColumnType(cd.SortMemberPath);
            }
        }
        #endregion
    }
}
