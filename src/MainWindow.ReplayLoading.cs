/*
 * Loads World of Tanks replay files into the Replays and Favorites collections on a
 * BackgroundWorker, reusing cached replay data where it can and parsing the rest from disk.
 * LoadReplays saves grid sorting, clears or keeps the lists and starts the worker with a flag
 * array. worker_DoWork reads the caches and calls ProcessReplaysInFolder once per list, which
 * reports progress back to the loading overlay. HandleWorkerRunCompleted then restores sorting and
 * rebuilds the filters on the UI thread. Separate workers load chat into replays and handle the
 * WN8 expected-values result, and small helpers copy properties by reflection, pick an enemy clan
 * tag and read mission progress from replay JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Shell;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGrid = System.Windows.Controls.DataGrid;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using RichTextBox = System.Windows.Controls.RichTextBox;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace WRA
{
    public partial class MainWindow : Window
    {
        #region Functions

        #region GetStuff

        /// <summary>
        /// Copies every public string or double property from source to target by reflection. A
        /// property of type PersonalMissionItem is not replaced: its string and double values are
        /// copied into the target's existing item by CopyProperties, so that item must be non-null
        /// on the target. Properties of any other type are left unchanged.
        /// </summary>
        private void CopyPersonalMissionInfo(PersonalMission targetMission, PersonalMission sourceMission)
        {
            foreach (PropertyInfo prop in targetMission.GetType().GetProperties())
            {
                // Type checks are exact, so properties of other numeric types or nullable double
                // are skipped.
                if (prop.PropertyType == typeof(string) || prop.PropertyType == typeof(double))
                    prop.SetValue(targetMission, prop.GetValue(sourceMission, null), null);
                else if (prop.PropertyType == typeof(PersonalMissionItem))
                {
                    CopyProperties(prop.GetValue(targetMission, null), prop.GetValue(sourceMission, null));
                }
            }
        }

        // both objects have to have the exact same type, only checks targetobject for the properties/types
        private void CopyProperties(object targetObject, object sourceObject)
        {
            // Properties are listed from the target's runtime type, and each is read from the
            // source through the same PropertyInfo.
            foreach (PropertyInfo prop in targetObject.GetType().GetProperties())
            {
                if (prop.PropertyType == typeof(string) || prop.PropertyType == typeof(double))
                    prop.SetValue(targetObject, prop.GetValue(sourceObject, null), null);
            }
        }

        /// <summary>
        /// The enemy list is team02 when playerTeam is 1 and team01 when it is 2. The result is the
        /// clan of the first player in list order with a non-empty Clan, not the most common one.
        /// For example, enemy clans "", "ABC", "XYZ" give "ABC".
        /// </summary>
        private string GetEnemyClanTag(double playerTeam, List<Player> team01, List<Player> team02)
        {
            if (playerTeam == 1)
            {
                // Any followed by First scans the list twice but returns the same first match.
                if (team02.Any(x => !string.IsNullOrEmpty(x.Clan)))
                    return team02.First(x => !string.IsNullOrEmpty(x.Clan)).Clan;
                else {
                    WRALog.WriteWarning(string.Format("No player in enemy team with a clan tag ({0} players in the team)", team02.Count));
                    // An empty string, not null, is returned when nobody in the enemy team has a
                    // clan, so callers can compare without a null check.
                    return "";
                }
            }
            else if (playerTeam == 2)
            {
                if (team01.Any(x => !string.IsNullOrEmpty(x.Clan)))
                    return team01.First(x => !string.IsNullOrEmpty(x.Clan)).Clan;
                else
                {
                    WRALog.WriteWarning(string.Format("No player in enemy team with a clan tag ({0} players in the team)", team01.Count));
                    return "";
                    
                }
            }
            else 
            {
                // Any team id other than exactly 1 or 2 ends here with a warning and an empty
                // result.
                WRALog.WriteWarning(string.Format("Trying to get enemy clan tag with invalid player team id: {0}", playerTeam));
                return "";
            }
        }

        /// <summary>
        /// Each token must be a JProperty whose name is the mission ID and whose value has ordered
        /// children. The child at index 1 holds progress before the battle and the child at index 2
        /// holds progress after it. Other children are skipped.
        /// </summary>
        private void GetMissionsFromList(JEnumerable<JToken> tokens, Replay replay)
        {
            foreach (var token in tokens)
            {

                Mission m = new Mission();
                // The as cast gives null for a token that is not a JProperty, and reading Name on
                // it would then throw.
                JProperty jpm = token as JProperty;
                m.ID = jpm.Name;
                // Replace swaps every occurrence of "regular", not just the prefix. The renamed ID
                // is what gets looked up for the name and checked for duplicates.
                if (m.ID.StartsWith("regular")) m.ID = m.ID.Replace("regular", "quest");
                m.Name = lang.GetMissionName(m.ID);
                int i = 0;
                // token.First is the property's value. Its children are counted with i to tell the
                // before and after blocks apart.
                foreach (JToken jt in token.First.Children())
                {
                    // second child = progress data before
                    if (i == 1)
                    {
                        foreach (JToken jtm in jt.Children())
                        {
                            JProperty jp = jtm as JProperty;
                            // "bonusCount" is kept in Count, separate from the named property
                            // list.
                            if (jp.Name == "bonusCount")
                            {
                                m.Count.Before = jp.GetDouble();
                            }
                            else
                            {
                                // An item is created only once per name, so a repeated name in the
                                // before block overwrites Before on the same item.
                                if (m.Properties.All(x => x.ID != jp.Name))
                                    m.Properties.Add(new MissionPropertyItem(jp.Name));
                                m.Properties.First(x => x.ID == jp.Name).Before = jp.GetDouble();
                            }
                        }
                    }
                    // third child = progress data after
                    else if (i == 2)
                    {
                        foreach (JToken jtm in jt.Children())
                        {
                            JProperty jp = jtm as JProperty;
                            if (jp.Name == "bonusCount")
                            {
                                m.Count.After = jp.GetDouble();
                                // Delta depends on Before having been read from the earlier child.
                                // For example, before 3 and after 5 give 2.
                                m.Count.Delta = m.Count.After - m.Count.Before;
                            }
                            else
                            {
                                // Names that appear only in the after block are dropped. Only
                                // properties seen in the before block get After and Delta.
                                if (m.Properties.Any(x => x.ID == jp.Name))
                                {
                                    var props = m.Properties.First(x => x.ID == jp.Name);
                                    props.After = jp.GetDouble();
                                    props.Delta = props.After - props.Before;
                                }
                            }
                        }
                    }
                    i++;
                }
                // The first mission with a given ID wins, including one whose ID came from the
                // regular-to-quest rename.
                if (!replay.Player.Missions.Any(x => x.ID == m.ID))
                    replay.Player.Missions.Add(m);
            }
        }

        /// <summary>
        /// Returns true only when common[block] exists and its text is exactly "1". A JSON without
        /// a "common" object makes the first indexer return null, so indexing it again throws.
        /// </summary>
        private bool CheckJsonForReplayBlock(JObject jo, string block)
        {
            if (jo["common"][block] != null)
                return jo["common"][block].ToString() == "1";

            return false;
        }

        #endregion

        #region Loading and Processing Replays

        /// <summary>
        /// UI-thread entry point for loading. While the worker is busy the call is only logged.
        /// b_replays and b_favorites choose the lists, Update keeps existing entries and loads only
        /// new files, and usecache allows reading the cache files.
        /// </summary>
        private void LoadReplays(bool b_replays, bool b_favorites, bool Update, bool usecache)
        {
            if (!worker.IsBusy)
            {
                WRALog.WriteInfo(String.Format("Called function to load replays. bReplays: {0}, bFavorites: {1}, update: {2}, usecache: {3}",
                        b_replays, b_favorites, Update, usecache));
                WRALog.WriteInfo("Showing loading overlay");
                SetProgressOverlayVisibilities(true, true, true, true);
                Border_Loading.Visibility = Visibility.Visible;

                if (b_replays)
                {
                    // The grid's current sorting is stored in settings before any clearing, so
                    // HandleWorkerRunCompleted can restore it after the load.
                    settings.SortItems_Replays = DG_Replays.GenerateSortingItemList(settings.RememberSortingWhenReloading);
                    if (!Update)
                    {
                        WRALog.WriteInfo("Clearing Replays");
                        Replays.Clear();
                        WRALog.WriteInfo("Clearing failed Replays list");
                        FailedReplays = new List<string>();
                        // The grid is detached from the cleared collection before the worker
                        // starts inserting replays into it.
                        DG_Replays.ItemsSource = null;
                    }
                }

                if (b_favorites)
                {
                    settings.SortItems_Favorites = DG_Favorites.GenerateSortingItemList(settings.RememberSortingWhenReloading);
                    if (!Update)
                    {
                        WRALog.WriteInfo("Clearing Favorites");
                        Favorites.Clear();
                        WRALog.WriteInfo("Cleared failed Favorites list");
                        FailedFavorites = new List<string>();
                        DG_Favorites.ItemsSource = null;
                    }
                }

                // Failing replays are copied into this folder during processing, so it has to
                // exist before the worker starts.
                if (settings.BackUpReplaysWithErrors && !Directory.Exists(WRACalc.Folder_BackUpFailingReplay))
                {
                    WRALog.WriteInfo(String.Format("Creating folder for backing up failed replays {0} because it doesn't exist", WRACalc.Folder_BackUpFailingReplay));
                    Directory.CreateDirectory(WRACalc.Folder_BackUpFailingReplay);
                }

                WRALog.WriteInfo("Starting replay loading worker");
                // The array order replays, favorites, update, usecache is the order worker_DoWork
                // reads by index.
                worker.RunWorkerAsync(new[] { b_replays, b_favorites, Update, usecache });
            }
            else
            {
                WRALog.WriteInfo(String.Format("Tried to load replays but worker is busy. bReplays: {0}, bFavorites: {1}, update: {2}, usecache: {3}",
                        b_replays, b_favorites, Update, usecache));
            }
        }

        /// <summary>
        /// Runs on the UI thread after the loading worker ends, whether it finished or was
        /// cancelled. The sorting saved by LoadReplays is restored first, then the progress UI is
        /// reset. Filter data is rebuilt from the newly loaded replays before details, log and
        /// filter are refreshed.
        /// </summary>
        private void HandleWorkerRunCompleted()
        {
            WRALog.WriteInfo("Replay loading worker completed");
            // The bar is forced to 100 because the last reported value is i*100/c for the final
            // index, which stays below 100.
            ProgressBar_Loading.Value = 100.0;
            WRALog.WriteInfo("Loading sorting for favorites");
            DG_Favorites.LoadSorting(settings.SortItems_Favorites, true);
            WRALog.WriteInfo("Loading sorting for replays");
            DG_Replays.LoadSorting(settings.SortItems_Replays, true);

            WRALog.WriteInfo("Hiding progress bars");
            SetProgressOverlayVisibilities(false, false, true, false);
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);

            // updating filter settings object
            WRALog.WriteInfo("Updating filtersettings");
            // UpdateFilterRes runs first and its result is named by SetFilterItemNames, and the
            // outcome replaces filtersettings.
            filtersettings = SetFilterItemNames(UpdateFilterRes(filtersettings), lang, settings);

            SetSingleStatEntriesGroups(filtersettings);
            WRALog.WriteInfo("Sorting and grouping single stat filter items");
            // Clearing first stops a repeated load from stacking duplicate sort and group
            // descriptions. Items are sorted by Type then Name and grouped by Type.
            DG_Filter_SingleEntryStats.Items.SortDescriptions.Clear();
            DG_Filter_SingleEntryStats.Items.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
            DG_Filter_SingleEntryStats.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            DG_Filter_SingleEntryStats.Items.GroupDescriptions.Clear();
            DG_Filter_SingleEntryStats.Items.GroupDescriptions.Add(new PropertyGroupDescription("Type"));

            UpdateFilterDataGridsSortDescriptions();
            UpdateDetails();
            UpdateLogRTB();
            ApplyFilter(true);
        }

        /// <summary>
        /// The user state is always an array of main text, sub text, taskbar progress state and a
        /// bool, matching every ReportProgress call in this loader. A percentage of 45 becomes a
        /// taskbar value of 0.45.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            object[] userstate = (object[])e.UserState;
            SetProgressBarsType((TaskbarItemProgressState)userstate[2], (bool)userstate[3], false);
            ProgressBar_Loading.Value = e.ProgressPercentage;
            TaskbarItemInfo.ProgressValue = System.Convert.ToDouble(e.ProgressPercentage) / 100.0;
            ProgressTB_Loading.Text = (string)userstate[0];
            ProgressTB_Sub.Text = (string)userstate[1];
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HandleWorkerRunCompleted();
        }

        /// <summary>
        /// Runs on the worker thread. The culture is set from settings so N0 formatting and
        /// resource strings here match the UI language. Cache files are read only for a full load
        /// with CacheReplays on, and cancellation is checked between the steps.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            WRALog.WriteInfo("Replay loading worker started doWork");
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.UICultureName);

            // Holds loaded and failed counts. It is overwritten by the favorites pass, so each log
            // line reports only its own list.
            int[] results = new int[] { 0, 0 };
            bool[] arguments = (bool[])e.Argument;

            string loadedFormat = "Found {0} {1}. Loaded {2} successfully, failed to load {3}.";
            string updatedFormat = "Found {0} new {1}. Loaded {2} successfully, failed to load {3}.";
            ReplayExportData Cache_Replays = new ReplayExportData();
            ReplayExportData Cache_Favorites = new ReplayExportData();

            if (arguments[0] && !arguments[2] && settings.CacheReplays)
            {
                WRALog.WriteInfo("Loading cache file for Replays");
                worker.ReportProgress(0, new object[]{WRA.Properties.Strings.Text_Loading_Cache, WRA.Properties.Strings.Header_Replays,
                            TaskbarItemProgressState.Indeterminate, true});
                // With usecache false the cache stays empty, so every file is parsed from disk.
                Cache_Replays = arguments[3] ? XMLManager.Load_ReplayExportData(WRAStatic.CacheFile_Replays) : new ReplayExportData();
            }
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            if (arguments[1] && !arguments[2] && settings.CacheReplays)
            {
                WRALog.WriteInfo("Loading cache file for Favorites");
                worker.ReportProgress(0, new object[]{WRA.Properties.Strings.Text_Loading_Cache, WRA.Properties.Strings.Header_Favorites,
                            TaskbarItemProgressState.Indeterminate, true});
                // Favorites use their own cache file, so replay and favorite entries never mix.
                Cache_Favorites = arguments[3] ? XMLManager.Load_ReplayExportData(WRAStatic.CacheFile_Favorites) : new ReplayExportData();
            }
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // The load and update branches pass the same update flag through arguments[2]. They
            // differ only in the popup text and the log format.
            if (arguments[0])
            {
                if (!arguments[2])
                {
                    WRALog.WriteInfo("Loading Replays");
                    results = ProcessReplaysInFolder(settings.Replays, Replays, FailedReplays, arguments[2], Cache_Replays, "Replay",
                        WRA.Properties.Strings.PopUp_LoadingReplays, e);
                    WRALog.WriteInfo(string.Format(loadedFormat, (results[0] + results[1]).ToString("N0"), "Replays", results[0].ToString("N0"),
                        results[1].ToString("N0")));
                }
                else
                {
                    WRALog.WriteInfo("Updating Replays");
                    results = ProcessReplaysInFolder(settings.Replays, Replays, FailedReplays, arguments[2], Cache_Replays, "Replay",
                      WRA.Properties.Strings.PopUp_UpdatingReplays, e);
                    WRALog.WriteInfo(string.Format(updatedFormat, (results[0] + results[1]).ToString("N0"), "Replays", results[0].ToString("N0"),
                         results[1].ToString("N0")));
                }
            }
            // Favorites are processed after replays in the same run, so the progress bar restarts
            // from 0 for the second list.
            if (arguments[1])
            {
                if (!arguments[2])
                {
                    WRALog.WriteInfo("Loading Favorites");
                    results = ProcessReplaysInFolder(settings.Favorites, Favorites, FailedFavorites, arguments[2], Cache_Favorites, "Favorite",
                        WRA.Properties.Strings.PopUp_LoadingFavorites, e);
                    WRALog.WriteInfo(string.Format(loadedFormat, (results[0] + results[1]).ToString("N0"), "Favorites", results[0].ToString("N0"),
                        results[1].ToString("N0")));
                }
                else
                {
                    WRALog.WriteInfo("Updating Favorites");
                    results = ProcessReplaysInFolder(settings.Favorites, Favorites, FailedFavorites, arguments[2], Cache_Favorites, "Favorite",
                      WRA.Properties.Strings.PopUp_UpdatingFavorites, e);
                    WRALog.WriteInfo(string.Format(updatedFormat, (results[0] + results[1]).ToString("N0"), "Favorites", results[0].ToString("N0"),
                         results[1].ToString("N0")));
                }
            }
        }

        /// <summary>
        /// Returns loaded and failed counts for one folder. Files are found, filtered and ordered
        /// newest first. Each file is then taken from the failed cache, the replay cache or a fresh
        /// parse, in that order of precedence. Successes go into targetlist on the UI thread and
        /// failures into failedlist as full paths.
        /// </summary>
        private int[] ProcessReplaysInFolder(ReplayGroupSettings rgs, ObservableCollection<Replay> targetlist, List<string> failedlist,
            bool update, ReplayExportData cachedred, string source, string popupprefix, DoWorkEventArgs e)
        {
            WRALog.WriteInfo("Setting up execution time item list");
            // The list is passed to GetReplayFromFile for each parsed file and summarized after
            // the loop. Entries with no time recorded are left out of the log.
            List<ExecutionTimeItem> ets = new List<ExecutionTimeItem>();
            ets.Add(new ExecutionTimeItem("parser_phalynx", "phalynx' parser"));
            ets.Add(new ExecutionTimeItem("prepare_parserdata", "preparing data from parser"));
            ets.Add(new ExecutionTimeItem("parsing_main_blocks", "parsing main blocks"));
            ets.Add(new ExecutionTimeItem("playerlist", "getting list of players"));
            ets.Add(new ExecutionTimeItem("block_01", "1st block"));
            ets.Add(new ExecutionTimeItem("block_02_nonvehicle", "2nd block (non vehicle)"));
            ets.Add(new ExecutionTimeItem("block_02_kills", "2nd block (kills)"));
            ets.Add(new ExecutionTimeItem("block_03_common", "3rd block (common)"));
            ets.Add(new ExecutionTimeItem("block_03_vehicles", "3rd block (vehicles)"));
            ets.Add(new ExecutionTimeItem("block_03_personal", "3rd block (personal)"));
            ets.Add(new ExecutionTimeItem("block_03_details", "3rd block (details)"));
            ets.Add(new ExecutionTimeItem("finalstuff", "calculating and setting stuff"));
            string errorstring = "";
            int[] results = new int[] { 0, 0 };

            // A missing folder leaves results at 0 and 0 with only a warning.
            if (Directory.Exists(rgs.Folder))
            {
                WRALog.WriteInfo(String.Format("Processing {0} in folder {1}", popupprefix, rgs.Folder));
                // checking for new files
                WRALog.WriteInfo(string.Format("Searching for replay files in folder {0}. IncludeSubFolders: {1}", rgs.Folder, rgs.IncludeSubFolders));
                List<string> files = Directory.GetFiles(rgs.Folder, "*.wotreplay",
                    rgs.IncludeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
                WRALog.WriteInfo("Removing temporary replay files from file list");
                // Files whose name contains the temporary fetch file name are excluded, even
                // inside subfolders.
                files.RemoveAll(x => Path.GetFileName(x).Contains("temp_wotreplayfetch.wotreplay"));
                WRALog.WriteInfo(String.Format("Found {0} replay files", files.Count));
                if (rgs.LoadStartingFromDate)
                {
                    WRALog.WriteInfo(string.Format("Loading replays from start date is enabled. Removing all replays before {0}", rgs.LoadingStartDate));
                    // Only the file's last write time is compared, not any date inside the replay.
                    files.RemoveAll(x => File.GetLastWriteTime(x) < rgs.LoadingStartDate);
                }
                else
                {
                    WRALog.WriteInfo("Loading replays from start date is disabled");
                }
                if (update)
                {
                    WRALog.WriteInfo("Updating target list of replays with new files, removing existing files from replay list to check");

                    // In update mode, files already in the list are skipped by a case-insensitive
                    // full-path match, so only new files are read.
                    files.RemoveAll(x => targetlist.Any(y => string.Equals(y.filename, x, StringComparison.CurrentCultureIgnoreCase)));
                }
                else
                    WRALog.WriteInfo("Loading all valid replays, not just updating new ones");

                // Cache entries whose file no longer exists are dropped before the loop, which
                // also changes the count used for the cache-hit timing below.
                cachedred.Replays.RemoveAll(x => !File.Exists(Path.Combine(x.filename)));

                // Newest files come first. Because each success is inserted at index 0, the list
                // ends oldest first: files C, B, A (newest to oldest) become A, B, C.
                files = files.OrderByDescending(x => File.GetLastWriteTime(x)).ToList();

                int c = files.Count;
                double s = 0;
                WRALog.WriteInfo(String.Format("Starting to load {0} replay files", c));
                for (int i = 0; i < c; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return results;
                    }
                    Stopwatch sw = Stopwatch.StartNew();

                    string filename = Path.GetFileName(files[i]);

                    // which replays are in cache and fail

                    bool c_success = cachedred.Replays.Any(x => String.Equals(x.filename, files[i], StringComparison.CurrentCultureIgnoreCase));
                    // A file listed as failed in the cache is treated as failed even if a cached
                    // replay also exists, because c_fail is checked first. This lookup is an exact
                    // string match.
                    bool c_fail = cachedred.FailedReplaysIDs.Contains(files[i]);
                    ReadReplay rr = new ReadReplay();

                    if (c_fail)
                    {
                        WRALog.WriteInfo("Cached failed replay available");
                        rr.Replay = null;
                    }
                    else if (c_success)
                    {
                        WRALog.WriteInfo("Cached replay available. Updating killer data and localized strings");
                        // Cached replays hold killer IDs, so Killer references are rebuilt and
                        // language strings refreshed for the current settings. No exception is
                        // attached to this ReadReplay.
                        rr = new ReadReplay(UpdateKillersOfReplay(cachedred.Replays.First(y => String.Equals(y.filename, files[i],
                            StringComparison.CurrentCultureIgnoreCase))),
                            files[i], null, "", "");
                        rr.Replay.UpdateLang(lang);
                    }
                    else
                    {
                        // Only files absent from both cache lists reach the parser and the
                        // execution-time items.
                        rr = GetReplayFromFile(files[i], ets);
                    }

                    /* HANDLING RESULTS */
                    if (rr.Replay != null)
                    {
                        // Invoke blocks the worker until the UI thread has inserted the replay, so
                        // the collection bound to the grid changes only on that thread.
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            targetlist.Insert(0, rr.Replay);
                        }));
                        // The source text chooses between the replay and favorite log types, and
                        // c_success picks cache versus disk load.
                        if (source == "Replay")
                            WRALog.WriteLine(rr.file, c_success ? WRALog.Type.LocalCacheOK : WRALog.Type.LocalLoad);
                        else
                            WRALog.WriteLine(rr.file, c_success ? WRALog.Type.LocalCacheFavorites : WRALog.Type.LocalLoadFavorites);
                        results[0]++;
                    }
                    else
                    {
                        // The message names where the failure came from. Known failed files are
                        // logged as info, the others as errors with the exception when there is
                        // one.
                        if (c_fail)
                            errorstring = "Ignored faulty replay {0}";
                        else if (c_success)
                            errorstring = "Cannot load {0} from cache";
                        else
                            errorstring = "Cannot load {0} from file";

                        if (c_fail)
                            WRALog.WriteInfo(string.Format(errorstring, rr.file));
                        else
                        {
                            if (rr.Exception != null)
                                WRALog.WriteError(string.Format(errorstring, rr.file), rr.Exception);
                            else
                                WRALog.WriteError(string.Format(errorstring, rr.file));
                        }

                        results[1]++;
                        failedlist.Add(files[i]);
                        // MessageBox.Show is modal, so loading pauses until each error message is
                        // closed.
                        if (settings.ShowErrorsWhenLoading)
                            MessageBox.Show(String.Format(WRA.Properties.Strings.MSG_Error_LoadingReplay, rr.file),
                                WRA.Properties.Strings.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        if (settings.BackUpReplaysWithErrors)
                        {
                            // The backup path is joined by concatenation, so
                            // Folder_BackUpFailingReplay must end with a separator. An existing
                            // backup is overwritten, and the copy is then run through
                            // GetJsonFromReplay.
                            File.Copy(files[i], WRACalc.Folder_BackUpFailingReplay + filename, true);
                            WRACalc.GetJsonFromReplay(WRACalc.Folder_BackUpFailingReplay + filename, false, false);
                        }
                    }

                    sw.Stop();
                    // filesPerSecond is the rate for this one file, e.g.
                    // 0.05 s gives 20.00. The first cachedred.Replays.Count iterations count as
                    // cache hits and are left out of the time sum s.
                    double filesPerSecond = 1.0 / sw.Elapsed.TotalSeconds;
                    s += (i >= cachedred.Replays.Count) ? sw.Elapsed.TotalSeconds : 0;
                    // Speed counts only the files after the cache-hit range against time summed
                    // over those files. For example, c=100, no cache entries, i=10 and s=2.0 give
                    // 5 files per second.
                    double loadingSpeed = (i - cachedred.Replays.Count) / s;
                    // Remaining files divided by speed give the ETA, split into whole minutes and
                    // leftover seconds. From the example above, (100-10)/5 = 18 s shows as 0
                    // minutes and 18 seconds.
                    double seconds = (c - i) / loadingSpeed;
                    double minutes = Math.Floor(seconds / 60); seconds = seconds - minutes * 60;

                    // The counter shows the zero-based index, so the first file reads 0 of c.
                    string pt = String.Format("{0} ({1}/{2})", popupprefix, (i).ToString("N0"), c.ToString("N0"));
                    // Inside the cache-hit range the sub-text only says loading from cache. After
                    // it, the ETA and both rates are padded to fixed widths so the text does not
                    // jump.
                    string pt_sub = (i) < cachedred.Replays.Count ? WRA.Properties.Strings.Text_Loading_FromCache :
                        string.Format(WRA.Properties.Strings.Text_Loading_ETASpeed, minutes.ToString("N0").PadLeft(2, ' '),
                        seconds.ToString("N0").PadLeft(2, ' '),
                        filesPerSecond.ToString("N2").PadLeft(5, ' '), loadingSpeed.ToString("N2").PadLeft(5, ' '));
                    // Integer percentage, for example i=37 and c=120 give 3700/120 = 30.
                    worker.ReportProgress(i * 100 / c, new object[] { pt, pt_sub, TaskbarItemProgressState.Normal, false });
                }
            }
            else
            {
                WRALog.WriteWarning(String.Format("Trying to process {0} in folder ({1}) but it does not exist", popupprefix, rgs.Folder));

            }

            string str = "";
            // After WRAExtensions.Calculate, every item with a positive time is appended to one
            // log line as name, milliseconds and percentage.
            WRAExtensions.Calculate(ets);
            foreach (ExecutionTimeItem et in ets)
            {
                if (et.Time > 0)
                    str += String.Format("{0}: {1:N2} ms ({2:P2}); ", et.Name, et.Time, et.Percentage);
            }
            WRALog.WriteInfo(str);

            return results;
        }

        /// <summary>
        /// Players sharing a prebattle ID get Platoon set to that ID's position in the list plus
        /// one, but only when fewer than 4 players share it. Numbers can skip: if the first ID has
        /// 5 players and the second has 3, those 3 get Platoon 2 and nobody gets 1. Players under
        /// no listed ID keep their current value.
        /// </summary>
        private void HandlePreBattleIDs(List<Player> team)
        {
            List<string> ids = WRACalc.GetPreBattleIDs(team);

            for (int i = 0; i < ids.Count; i++)
            {
                double c = team.Count(x => x.PreBattleID == ids[i]);
                foreach (Player p in team)
                {
                    if (p.PreBattleID == ids[i] && c < 4)
                        p.Platoon = i + 1;
                }
            }
        }

        /// <summary>
        /// Rebuilds Killer references from KillerID by matching Tank.VehicleID across both teams,
        /// taking the first match. An empty ID, "0" or an unknown vehicle gives a new empty Player
        /// instead of null. The replay is changed in place and returned.
        /// </summary>
        private Replay UpdateKillersOfReplay(Replay replay)
        {
            List<Player> team = replay.Team01.Union(replay.Team02).ToList();
            foreach (Player p in replay.Team01)
            {
                if (!string.IsNullOrEmpty(p.KillerID) && p.KillerID != "0" && team.Any(x => x.Tank.VehicleID == p.KillerID))
                    p.Killer = team.First(x => x.Tank.VehicleID == p.KillerID);
                else p.Killer = new Player();
            }
            foreach (Player p in replay.Team02)
            {
                if (!string.IsNullOrEmpty(p.KillerID) && p.KillerID != "0" && team.Any(x => x.Tank.VehicleID == p.KillerID))
                    p.Killer = team.First(x => x.Tank.VehicleID == p.KillerID);
                else p.Killer = new Player();
            }

            // The replay's own Player is a separate property, so its killer is resolved on its own
            // from the same combined team list.
            if (!string.IsNullOrEmpty(replay.Player.KillerID) && replay.Player.KillerID != "0" && team.Any(x => x.Tank.VehicleID == replay.Player.KillerID))
                replay.Player.Killer = team.First(x => x.Tank.VehicleID == replay.Player.KillerID);
            else replay.Player.Killer = new Player();

            return replay;
        }
        #endregion

        #region Load Chat

        /// <summary>
        /// Starts chat loading for the replays from GetCurrentReplays. A call while the chat worker
        /// is busy is ignored without a log entry.
        /// </summary>
        private void LoadChatWithWorker()
        {
            if (!worker_chat.IsBusy)
            {
                SetProgressOverlayVisibilities(true, true, true, false);
                SetProgressBarsType(TaskbarItemProgressState.Indeterminate, true, false);
                Border_Loading.Visibility = Visibility.Visible;
                worker_chat.RunWorkerAsync(GetCurrentReplays());
            }
        }

        /// <summary>
        /// Uses the same user-state layout as worker_ProgressChanged: main text, sub text, taskbar
        /// state and bool.
        /// </summary>
        private void worker_chat_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            object[] userstate = (object[])e.UserState;
            SetProgressBarsType((TaskbarItemProgressState)userstate[2], (bool)userstate[3], false);
            ProgressBar_Loading.Value = e.ProgressPercentage;
            TaskbarItemInfo.ProgressValue = System.Convert.ToDouble(e.ProgressPercentage) / 100.0;
            ProgressTB_Loading.Text = (string)userstate[0];
            ProgressTB_Sub.Text = (string)userstate[1];
        }

        /// <summary>
        /// Unlike the replay loader, this handler also collapses Border_Loading itself.
        /// </summary>
        private void worker_chat_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBar_Loading.Value = 100.0;
            SetProgressOverlayVisibilities(false, false, true, false);
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);
            Border_Loading.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reads chat on the worker thread for each replay whose chat is not loaded yet, checking
        /// for cancellation before each one. The counter shown is one-based, while the percentage
        /// uses the zero-based index.
        /// </summary>
        private void worker_chat_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.UICultureName);

            List<Replay> replays = (List<Replay>)e.Argument;

            for (int i = 0; i < replays.Count; i++)
            {
                if (worker_chat.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                worker_chat.ReportProgress((i * 100) / replays.Count,
                    new object[] { string.Format("{0} ({1}/{2})", WRA.Properties.Strings.Header_LoadingChat,
                            (i + 1).ToString("N0"), replays.Count.ToString("N0")), "#-", TaskbarItemProgressState.Indeterminate, true });
                try
                {
                    // Replays that already have chat are skipped, so running this again only reads
                    // the remaining files.
                    if (!replays[i].IsChatLoaded)
                    {
                        // The replay file is read again to get the JSON that holds the chat.
                        string s = WRACalc.GetJsonFromReplay(replays[i].filename, true, true);
                        JObject jo = JObject.Parse(s);
                        replays[i].Chat = jo.GetChat();
                        replays[i].IsChatLoaded = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failed replay is still marked as loaded, so later runs do not retry it.
                    // Its Chat stays as it was.
                    replays[i].IsChatLoaded = true;
                    WRALog.WriteError(string.Format("Could not load chat of replay {0}", replays[i].filename), ex);
                }
            }
        }
        #endregion

        #region Update WN8 Values
        /// <summary>
        /// Starts the WN8 expected-values worker unless it is already running. The overlay shows
        /// only some of its elements and the taskbar shows an indeterminate state.
        /// </summary>
        private void UpdateWN8ExpectedValuesWithWorker()
        {
            if (!worker_webudate_wn8.IsBusy)
            {
                SetProgressOverlayVisibilities(true, false, true, false);
                SetProgressBarsType(TaskbarItemProgressState.Indeterminate, true, false);
                Border_Loading.Visibility = Visibility.Visible;
                worker_webudate_wn8.RunWorkerAsync();
            }
        }

        /// <summary>
        /// e.Result must be a bool. True shows the last update time and version from data, false
        /// shows an error box. The bar is reset to 0 here, not to 100 as in the other handlers.
        /// </summary>
        private void worker_webudate_wn8_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBar_Loading.Value = 0;
            SetProgressOverlayVisibilities(false, false, true, false);
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);
            Border_Loading.Visibility = Visibility.Collapsed;
            if ((bool)e.Result == true)
                TB_Settings_WN8ExpectedValues_LastUpdate.Text = string.Format("{0} (v{1})",
                    string.Format(WRA.Properties.Strings.Text_LastUpdate, data.LastUpdate_ExpectedValues), data.ExpectedValuesVersion);
            else
                MessageBox.Show(WRA.Properties.Strings.Msg_Error_UpdatingWN8ExpectedValues, WRA.Properties.Strings.Text_Error,
                    MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Same user-state layout as the other progress handlers, so the update worker reports in
        /// the same shape.
        /// </summary>
        private void worker_webudate_wn8_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            object[] userstate = (object[])e.UserState;
            SetProgressBarsType((TaskbarItemProgressState)userstate[2], (bool)userstate[3], false);
            ProgressBar_Loading.Value = e.ProgressPercentage;
            TaskbarItemInfo.ProgressValue = System.Convert.ToDouble(e.ProgressPercentage) / 100.0;
            ProgressTB_Loading.Text = (string)userstate[0];
            ProgressTB_Sub.Text = (string)userstate[1];
        }
        #endregion

        #endregion
    }
}
