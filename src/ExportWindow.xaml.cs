/*
 * Exports either a list of replays or a set of statistics items to files, and which constructor
 * builds the window decides which tabs are shown. Three BackgroundWorker instances each run one
 * export path. The replay worker builds a semicolon-separated CSV of replay columns or of team
 * player names, the stats worker builds CSV blocks of total, average, max and min rows, and the
 * chat worker loads chat text that is then written on the UI thread. For the replay and stats CSV
 * exports, a save dialog first fills vsfd_excel, the worker fills data_excel, and the completion
 * handler writes that text to the chosen file, so these fields and workerarguments are shared
 * state between start, worker and completion. Complete-replay export writes XML or JSON
 * synchronously, without a worker, and all three workers drive one shared progress overlay and the
 * taskbar progress.
 */
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shell;

namespace WRA
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        /// <summary>
        /// Source list for the replay, sheet and chat exports; only the replay constructor sets it.
        /// </summary>
        List<Replay> replays;
        /// <summary>
        /// Rows of the statistics export: either the child items of the passed item or that item
        /// alone.
        /// </summary>
        List<StatItem> statitems;
        /// <summary>
        /// Each worker is wired up in InitGenericStuff and drives one export path; the progress
        /// Cancel button requests cancellation on all three.
        /// </summary>
        private BackgroundWorker worker;
        private BackgroundWorker worker_stats;
        private BackgroundWorker worker_chat;

        /// <summary>
        /// Extension lists that back the file type combo boxes; the export code compares against
        /// these exact strings.
        /// </summary>
        List<string> filetypes_replays = new List<string>();
        List<string> filetypes_chat = new List<string>();
        
        /// <summary>
        /// Text written as the first header cell of each statistics block and added to the
        /// suggested statistics file name.
        /// </summary>
        private string statitemsource;
        /// <summary>
        /// Grid whose context menu opened last; the check, uncheck, invert and visible-columns menu
        /// handlers act on its items, so they depend on DG_Columns_Excel_ContextMenuOpening having
        /// stored it first.
        /// </summary>
        private DataGrid LastDatagrid_ColumnData;
        /// <summary>
        /// Flags { excel, completereplay } of the current run, kept in a field so the completion
        /// handlers can choose which result handler to call.
        /// </summary>
        private bool[] workerarguments;
        /// <summary>
        /// Save dialog kept from the start of a CSV export until completion, so the result handler
        /// writes to the file name the user picked.
        /// </summary>
        private VistaSaveFileDialog vsfd_excel;
        /// <summary>
        /// CSV text built on the worker thread and written to disk by the result handler once the
        /// worker has completed; each run resets it.
        /// </summary>
        private string data_excel;

        /// <summary>
        /// Holds the column selections, export options, folders and culture names; the folder
        /// pickers write chosen paths back into it.
        /// </summary>
        public Settings settings { get; set; }
        public Lang lang { get; set; }

        /// <summary>
        /// Only builds the XAML; settings, lang and the lists stay unset, and neither
        /// InitGenericStuff nor SetVisibilities is called.
        /// </summary>
        public ExportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replay mode: sets up the replay, sheet and chat tabs for the given replays.
        /// </summary>
        public ExportWindow(List<Replay> _replays, Settings _settings, Lang _lang)
        {
            // The window is its own binding source, and settings and lang are assigned before
            // InitializeComponent so bindings created while the XAML loads already see them.
            DataContext = this;

            settings = _settings;
            lang = _lang;
            replays = _replays;

            InitializeComponent();
            InitGenericStuff();

            // Only these two extensions are handled by ExportCompleteReplays.
            filetypes_replays = new List<string>() { ".xml", ".json" };
            CB_Replays_Filetype.ItemsSource = filetypes_replays;

            filetypes_chat = new List<string>() { ".html", ".txt" };
            CB_Replays_Chat_Filetype.ItemsSource = filetypes_chat;

            // The grids edit the settings collections in place, so ticking Export in a grid
            // changes what the workers export.
            DG_Columns_Excel.ItemsSource = settings.Columns;
            DG_Columns_Teams_Excel.ItemsSource = settings.Export.Columns_Team;
            // Team columns are sorted by Type and then Name, and grouped by Type, so each type
            // forms one block in the grid.
            DG_Columns_Teams_Excel.Items.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
            DG_Columns_Teams_Excel.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            DG_Columns_Teams_Excel.Items.GroupDescriptions.Add(new PropertyGroupDescription("Type"));
            // Mode 0 shows the replay, sheet and chat tabs.
            SetVisibilities(0);
        }

        /// <summary>
        /// Statistics mode: with includeitems each child item of _statitem becomes a CSV row,
        /// otherwise _statitem is the only row.
        /// </summary>
        public ExportWindow(StatItem _statitem, string headersource, bool includeitems, Settings _settings, Lang _lang)
        {
            DataContext = this;

            settings = _settings;
            lang = _lang;
            statitemsource = headersource;
            if (includeitems) statitems = _statitem.Items;
            else statitems = new List<StatItem> { _statitem };

            InitializeComponent();
            InitGenericStuff();

            DG_Columns_Excel_Stats.ItemsSource = settings.Export.Stats.Columns;
            // Descriptions are cleared before adding so the view does not end up with the same
            // sort or group twice.
            DG_Columns_Excel_Stats.Items.SortDescriptions.Clear();
            DG_Columns_Excel_Stats.Items.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
            DG_Columns_Excel_Stats.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            DG_Columns_Excel_Stats.Items.GroupDescriptions.Clear();
            DG_Columns_Excel_Stats.Items.GroupDescriptions.Add(new PropertyGroupDescription("Type"));
            SetVisibilities(1);

            // Index 2 is the statistics tab, the only tab visible in this mode.
            TabControl.SelectedIndex = 2;
            BT_Export_Stats_Excel.Focus();

            // Each checkbox label lists the localized headers of the columns that the option adds
            // to the statistics CSV.
            CB_Export_Stats_CompleteIncomplete.Content = string.Format("{0}, {1}", Properties.Strings.Filter_CompleteReplays, Properties.Strings.Text_Incomplete);
            CB_Export_Stats_PremiumAccount.Content = string.Format("{0}, {1}", Properties.Strings.Text_PremiumAccount, Properties.Strings.Text_StandardAccount);
            CB_Export_Stats_SurvivedNotSurvived.Content = string.Format("{0}, {1}", Properties.Strings.Header_Survived, Properties.Strings.Text_NotSurvived);
            CB_Export_Stats_Wins.Content = string.Format("{0}, {1}, {2}", Properties.Strings.Text_Wins, Properties.Strings.Text_Draws, Properties.Strings.Text_Defeats);
        }

        /// <summary>
        /// Creates the taskbar progress object and the three workers; both data constructors call
        /// it after InitializeComponent. Progress reporting and cancellation are switched on
        /// because the DoWork handlers call ReportProgress and the Cancel button calls CancelAsync,
        /// and BackgroundWorker throws InvalidOperationException for either call when the matching
        /// flag is off.
        /// </summary>
        private void InitGenericStuff()
        {
            // A fresh TaskbarItemInfo is needed because the progress handlers set its
            // ProgressState and ProgressValue.
            TaskbarItemInfo = new TaskbarItemInfo();

            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

            worker_stats = new BackgroundWorker();
            worker_stats.DoWork += worker_stats_DoWork;
            worker_stats.RunWorkerCompleted += worker_stats_RunWorkerCompleted;
            worker_stats.ProgressChanged += worker_stats_ProgressChanged;
            worker_stats.WorkerReportsProgress = true;
            worker_stats.WorkerSupportsCancellation = true;

            worker_chat = new BackgroundWorker();
            worker_chat.DoWork += worker_chat_DoWork;
            worker_chat.RunWorkerCompleted += worker_chat_RunWorkerCompleted;
            worker_chat.ProgressChanged += worker_chat_ProgressChanged;
            worker_chat.WorkerReportsProgress = true;
            worker_chat.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Mode 0 shows the replay, sheet and chat tabs, and mode 1 shows only the statistics tab,
        /// since a statistics export has no replays whose chat could be exported.
        /// </summary>
        private void SetVisibilities(double mode)
        {
            ((TabItem)TabControl.Items[0]).Visibility = mode == 0 ? Visibility.Visible : Visibility.Collapsed;
            ((TabItem)TabControl.Items[1]).Visibility = mode == 0 ? Visibility.Visible : Visibility.Collapsed;
            ((TabItem)TabControl.Items[2]).Visibility = mode == 1 ? Visibility.Visible : Visibility.Collapsed;
            ((TabItem)TabControl.Items[3]).Visibility = mode == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The dialog opens at the stored folder; only a confirmed choice updates the settings and
        /// the path text box.
        /// </summary>
        private void BT_SelectFolder_ExportReplayXml_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog folderdialog = new VistaFolderBrowserDialog();
            folderdialog.SelectedPath = settings.Export.Folder_Replays;
            if (folderdialog.ShowDialog() == true)
            {
                settings.Export.Folder_Replays = folderdialog.SelectedPath;
                DTB_Folder_Replays.SetText(settings.Export.Folder_Replays);
            }
        }

        private void BT_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BT_Export_CompleteReplays_Click(object sender, RoutedEventArgs e)
        {
            ExportCompleteReplays();
        }

        private void BT_Export_Excel_Click(object sender, RoutedEventArgs e)
        {
            StartExportToExcel();
        }

        private void BT_Export_Stats_Excel_Click(object sender, RoutedEventArgs e)
        {
            StartStatsExportToExcel();
        }

        /// <summary>
        /// A request while the worker is busy is ignored. Otherwise the overlay shows the bar, the
        /// Cancel button and both text lines, and the flags are stored for the completion handler
        /// before the run starts.
        /// </summary>
        private void StartWorker(bool excel, bool completereplay)
        {
            if (worker.IsBusy != true)
            {
                SetProgressOverlayVisibilities(true, true, true, true);
                Border_Loading.Visibility = System.Windows.Visibility.Visible;
                workerarguments = new bool[] { excel, completereplay };
                worker.RunWorkerAsync(workerarguments);
            }
        }

        /// <summary>
        /// Runs on the UI thread. UserState is { main text, sub text, taskbar state, bar
        /// indeterminate }, and the taskbar needs a 0 to 1 value, so 50 percent becomes 0.5.
        /// </summary>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            object[] state = (object[])e.UserState;
            SetProgressBarsType((TaskbarItemProgressState)state[2], (bool)state[3]);
            ProgressBar_Loading.Value = e.ProgressPercentage;
            TaskbarItemInfo.ProgressValue = Convert.ToDouble(e.ProgressPercentage) / 100;
            ProgressTB_Loading.Text = (string)state[0];
            ProgressTB_Sub.Text = (string)state[1];
        }

        /// <summary>
        /// Puts the overlay back to its idle state first, then hands the outcome to the handler
        /// chosen by the stored flags, with the CSV flag checked before the complete-replay flag.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBar_Loading.Value = 100;
            SetProgressOverlayVisibilities(false, false, true, false);
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);
            Border_Loading.Visibility = System.Windows.Visibility.Collapsed;

            // An exception thrown in worker_DoWork, such as a replay whose chat JSON cannot be
            // parsed, arrives here as e.Error, so the run counts as failed and nothing is written.
            bool success = !e.Cancelled && e.Error == null;

            if (workerarguments[0] == true)
                HandleWorkerResult_Excel(success);
            else if (workerarguments[1] == true)
                HandleWorkerResult_CompleteReplays(success);
        }

        /// <summary>
        /// Runs on a pool thread, so the thread cultures are set from the settings to make
        /// localized strings and number formats match the UI.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.UICultureName);

            bool[] arguments = (bool[])e.Argument;
            // The first report sets the taskbar to indeterminate while the window's bar stays
            // determinate at 0, because state[3] is false.
            worker.ReportProgress(0, new object[] { Properties.Strings.Text_Loading, "", TaskbarItemProgressState.Indeterminate, false });

            // Only a CSV run does any work here; without the excel flag the result only carries
            // the arguments.
            if (arguments[0] == true)
            {
                // data_excel is a shared field, so it is emptied before each run; if neither
                // export mode below is enabled it stays empty.
                data_excel = "";

                if (settings.Export.Mode_CompleteExport == true)
                {
                    // Header row: the name of every column marked Export, each followed by ';', in
                    // the same order the rows use.
                    foreach (ColumnData cd in settings.Columns)
                    {
                        if (cd.Export == true)
                        {
                            data_excel += cd.Name + ";";
                        }
                    }
                    // The chat column follows all selected columns, matching where the chat text
                    // is appended in each row.
                    if (settings.Export.ExportChat)
                    {
                        data_excel += Properties.Strings.Header_Chat + ";";
                    }

                    // Counting from 1 lets the last replay reach 100 percent; with 3 replays the
                    // integer division gives 33, 66 and 100. An empty list skips the loop, so no
                    // division by zero happens.
                    int bttlcount = 1;
                    foreach (Replay replay in replays)
                    {
                        worker.ReportProgress(bttlcount * 100 / replays.Count, new object[] { string.Format(Properties.Strings.Export_GeneratingFile, ".csv"), string.Format(Properties.Strings.Export_ParsingItem, bttlcount.ToString("N0"), replays.Count.ToString("N0")), TaskbarItemProgressState.Normal, false });
                        // Each replay starts a new line; the header line has no leading line
                        // break.
                        data_excel += "\n";

                        // Export replay data
                        int filledcolumns = 0;
                        foreach (ColumnData cd in settings.Columns)
                        {
                            if (cd.Export == true)
                            {
                                filledcolumns++;
                                // The filename column is written straight from the replay as the
                                // full path or the bare file name, depending on the option; every
                                // other column is evaluated from the replay by its SortMemberPath.
                                if (cd.Name == Properties.Strings.Header_Filename) data_excel += (settings.Export.Mode_Filename_Fullpath == true ? replay.filename : Path.GetFileNameWithoutExtension(replay.filename)) + ";";
                                else data_excel += WRACalc.Eval(replay, cd.SortMemberPath) + ";";
                            }
                        }

                        // Export chat data
                        if (settings.Export.ExportChat == true)
                        {
                            // A chat not yet in memory is read from the replay file and parsed as
                            // JSON; a parse failure throws and ends the whole run with e.Error.
                            if (replay.IsChatLoaded == false)
                            {
                                string json = WRACalc.GetJsonFromReplay(replay.filename, true, true);
                                JObject jo = JObject.Parse(json);
                                replay.Chat = jo.GetChat();
                            }

                            // The first chat line goes into the chat cell of the replay's own row.
                            // Each later line is preceded by "\r" and one ';' per selected column
                            // so it lands in the same column: with 2 columns and chat "a\nb", the
                            // row becomes "x;y;a\r;;b".
                            bool toggle = true;
                            foreach (string line in GetEditedChat(replay.Chat, settings.Export.ExportPlayerChatOnly, replay).Split('\n'))
                            {
                                if (toggle == false)
                                {
                                    data_excel += "\r";
                                    for (int i = 1; i <= filledcolumns; i++)
                                    {
                                        data_excel += ";";
                                    }
                                }
                                else toggle = false;
                                data_excel += line;
                            }
                        }

                        // With teams included, each replay row is followed by two blocks, one per
                        // team. Each block has a label line, a header line of the selected team
                        // columns and one line per player, and the label says player team or enemy
                        // team depending on whether the replay's player is in team 1 or team 2.
                        if (settings.Export.IncludeTeams)
                        {
                            data_excel += "\n";
                            data_excel += replay.Player.Team == 1 ? Properties.Strings.Header_PlayerTeam : Properties.Strings.Header_EnemyTeam;
                            data_excel += "\n";
                            foreach (ColumnData cd in settings.Export.Columns_Team)
                            {
                                if (cd.Export) data_excel += cd.Name + ";";
                            }
                            // TrimEnd removes every trailing ';', so if the last values on a line
                            // are empty their separators go with it.
                            data_excel = data_excel.TrimEnd(';');
                            foreach (Player player in replay.Team01)
                            {
                                data_excel += "\n";
                                foreach (ColumnData cd in settings.Export.Columns_Team)
                                {
                                    if (cd.Export)
                                    {
                                        string sortmempath = cd.SortMemberPath;
                                        // Team columns are evaluated on each Player, not on the
                                        // replay, so the prefix is cut off: 7 is the length of
                                        // "Player." and 8 the length of "Ratings."; other paths
                                        // are used unchanged.
                                        if (sortmempath.StartsWith("Player.")) sortmempath = sortmempath.Remove(0, 7);
                                        else if (sortmempath.StartsWith("Ratings.")) sortmempath = sortmempath.Remove(0, 8);
                                        data_excel += WRACalc.Eval(player, sortmempath) + ";";
                                    }
                                }
                            }
                            data_excel = data_excel.TrimEnd(';');

                            data_excel += "\n";
                            // Second block, built the same way for Team02, labelled from the
                            // player's side of team 2.
                            data_excel += replay.Player.Team == 2 ? Properties.Strings.Header_PlayerTeam : Properties.Strings.Header_EnemyTeam;
                            data_excel += "\n";
                            foreach (ColumnData cd in settings.Export.Columns_Team)
                            {
                                if (cd.Export) data_excel += cd.Name + ";";
                            }
                            data_excel = data_excel.TrimEnd(';');
                            foreach (Player player in replay.Team02)
                            {
                                data_excel += "\n";
                                foreach (ColumnData cd in settings.Export.Columns_Team)
                                {
                                    if (cd.Export)
                                    {
                                        string sortmempath = cd.SortMemberPath;
                                        if (sortmempath.StartsWith("Player.")) sortmempath = sortmempath.Remove(0, 7);
                                        else if (sortmempath.StartsWith("Ratings.")) sortmempath = sortmempath.Remove(0, 8);
                                        data_excel += WRACalc.Eval(player, sortmempath) + ";";
                                    }
                                }
                            }
                            data_excel = data_excel.TrimEnd(';');
                        }

                        // Cancellation is checked once per replay after its lines are complete;
                        // e.Cancel makes the completion handler see Cancelled, so the partial text
                        // is not written.
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            e.Result = new object[] { arguments };
                            return;
                        }
                        bttlcount++;
                    }
                }
                else if (settings.Export.Mode_CWPlayerNames == true)
                {
                    // Player-name mode: no header row, and one line per replay made of the file
                    // name followed by each name from GetPlayerTeam, separated by ';'.
                    int count = 1;
                    foreach (Replay r in replays)
                    {
                        worker.ReportProgress(count * 100 / replays.Count, new object[] { string.Format(Properties.Strings.Export_GeneratingFile, ".csv"), string.Format(Properties.Strings.Export_ParsingItem, count.ToString("N0"), replays.Count.ToString("N0")), TaskbarItemProgressState.Normal, false });
                        // Line breaks go only between lines, so the file does not start with a
                        // blank line.
                        if (count > 1) data_excel += "\n";
                        data_excel += settings.Export.Mode_Filename_Fullpath ? r.filename : Path.GetFileNameWithoutExtension(r.filename);
                        foreach (Player p in WRAExtensions.GetPlayerTeam(r))
                        {
                            data_excel += ";" + p.Name;

                            // Checked per player as well as per replay, so a cancel takes effect
                            // inside a long team list.
                            if (worker.CancellationPending == true)
                            {
                                e.Cancel = true;
                                e.Result = new object[] { arguments };
                                return;
                            }
                        }
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            e.Result = new object[] { arguments };
                            return;
                        }
                        count++;
                    }
                }
            }

            // Completion handlers read workerarguments rather than this result, so the result only
            // mirrors the arguments.
            e.Result = new object[] { arguments };
        }

        /// <summary>
        /// Turns HTML chat into plain text lines. &lt;br/&gt; becomes a line break, four entities
        /// are decoded, tags and &amp;nbsp; are removed, and any run of two or more whitespace
        /// characters, line breaks included, collapses to one space. Because entities are decoded
        /// before the tag pattern runs, decoded text of the form &lt;...&gt; is removed as well.
        /// </summary>
        private string GetEditedChat(string chat, bool playertextonly, Replay replay)
        {
            string linecomplete = chat.Replace("<br/>", "\n").Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", "<");
            linecomplete = Regex.Replace(linecomplete, @"<[^>]+>|&nbsp;", "").Trim();
            linecomplete = Regex.Replace(linecomplete, @"\s{2,}", " ");
            string linecompletenew = "";
            foreach (string line in linecomplete.Split('\n'))
            {
                // With playertextonly, a line is kept only if it starts with "Name[Clan] (" or
                // "Name (" for the replay's own player, for example "Bob[XY] (" or "Bob (".
                if (!playertextonly || line.StartsWith(string.Format("{0}[{1}] (", replay.Player.Name, replay.Player.Clan)) || line.StartsWith(string.Format("{0} (", replay.Player.Name))) linecompletenew += line + "\n";
            }
            // Drops the line break added after the last kept line; if no line was kept the result
            // is the empty string.
            return linecompletenew.Length > 0 ? linecompletenew.Substring(0, linecompletenew.Length - 1) : "";
        }

        private void AddPlayerListToExcelData(string data, Replay replay, double team)
        {
            data += "\n";
            data += replay.Player.Team == team ? Properties.Strings.Header_PlayerTeam : Properties.Strings.Header_EnemyTeam;
            foreach (ColumnData cd in settings.Export.Columns_Team)
            {
                data += cd.Name + ";";
            }
            foreach (Player player in team == 1 ? replay.Team01 : replay.Team02)
            {
                data += "\n";
                foreach (ColumnData cd in settings.Export.Columns_Team)
                {
                    if (cd.Export) data += WRACalc.Eval(player, cd.SortMemberPath.Remove(0, 7)) + ";";
                }
            }
        }

        /// <summary>
        /// Same start sequence as StartWorker, but for the statistics worker; both share
        /// workerarguments and the overlay.
        /// </summary>
        private void StartStatWorker(bool excel, bool completereplay)
        {
            if (worker_stats.IsBusy != true)
            {
                SetProgressOverlayVisibilities(true, true, true, true);
                Border_Loading.Visibility = System.Windows.Visibility.Visible;
                workerarguments = new bool[] { excel, completereplay };
                worker_stats.RunWorkerAsync(workerarguments);
            }
        }

        /// <summary>
        /// Same UserState layout as worker_ProgressChanged: { main text, sub text, taskbar state,
        /// bar indeterminate }.
        /// </summary>
        void worker_stats_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            object[] state = (object[])e.UserState;
            SetProgressBarsType((TaskbarItemProgressState)state[2], (bool)state[3]);
            ProgressBar_Loading.Value = e.ProgressPercentage;
            TaskbarItemInfo.ProgressValue = Convert.ToDouble(e.ProgressPercentage) / 100;
            ProgressTB_Loading.Text = (string)state[0];
            ProgressTB_Sub.Text = (string)state[1];
        }

        /// <summary>
        /// Resets the overlay, then passes success only when the run was neither cancelled nor
        /// failed.
        /// </summary>
        void worker_stats_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBar_Loading.Value = 100;
            SetProgressOverlayVisibilities(false, false, true, false);
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);
            Border_Loading.Visibility = System.Windows.Visibility.Collapsed;

            bool success = !e.Cancelled && e.Error == null;

            if (workerarguments[0] == true)
                HandleWorkerResult_Stats_Excel(success);
        }

        /// <summary>
        /// Builds up to four blocks, in the fixed order total, average, max and min, each enabled
        /// by its own setting. Every block after the total block is preceded by "\n\n", so with the
        /// total block off the text starts with two line breaks.
        /// </summary>
        void worker_stats_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.UICultureName);

            bool[] arguments = (bool[])e.Argument;
            worker_stats.ReportProgress(0, new object[] { Properties.Strings.Text_Loading, "", TaskbarItemProgressState.Indeterminate, false });

            if (arguments[0] == true)
            {
                data_excel = "";
                if (settings.Export.Stats.ExportTotal)
                {
                    // The mode number picks which replay of each stat item is written (0 total, 1
                    // average, 2 max, 3 min). The progress title is the localized file format with
                    // " ({1})" appended, filled with ".csv" and the block name.
                    data_excel = HandleStatsExcelSingleStatitem(data_excel, 0, Properties.Strings.Header_Total, string.Format(Properties.Strings.Export_GeneratingFile + " ({1})", ".csv", Properties.Strings.Title_StatsWindow + ", " + Properties.Strings.Header_Total), Properties.Strings.Export_ParsingItem, arguments, e);
                }
                if (settings.Export.Stats.ExportAverage)
                {
                    data_excel += "\n\n";
                    data_excel = HandleStatsExcelSingleStatitem(data_excel, 1, Properties.Strings.Text_AVG, string.Format(Properties.Strings.Export_GeneratingFile + " ({1})", ".csv", Properties.Strings.Title_StatsWindow + ", " + Properties.Strings.Text_AVG), Properties.Strings.Export_ParsingItem, arguments, e);
                }
                if (settings.Export.Stats.ExportMax)
                {
                    data_excel += "\n\n";
                    data_excel = HandleStatsExcelSingleStatitem(data_excel, 2, Properties.Strings.Header_Max, string.Format(Properties.Strings.Export_GeneratingFile + " ({1})", ".csv", Properties.Strings.Title_StatsWindow + ", " + Properties.Strings.Header_Max), Properties.Strings.Export_ParsingItem, arguments, e);
                }
                if (settings.Export.Stats.ExportMin)
                {
                    data_excel += "\n\n";
                    data_excel = HandleStatsExcelSingleStatitem(data_excel, 3, Properties.Strings.Header_Min, string.Format(Properties.Strings.Export_GeneratingFile + " ({1})", ".csv", Properties.Strings.Title_StatsWindow + ", " + Properties.Strings.Header_Min), Properties.Strings.Export_ParsingItem, arguments, e);
                }
            }

            e.Result = new object[] { arguments };
        }

        /// <summary>
        /// Appends the value of each statistics column marked Export, evaluated on the given
        /// replay, each followed by ';'.
        /// </summary>
        private string AddReplayToStatsExcelString(string current, Replay replay)
        {
            string data = current;
            foreach (ColumnData cd in settings.Export.Stats.Columns)
            {
                if (cd.Export) data += WRACalc.Eval(replay, cd.SortMemberPath) + ";";
            }
            return data;
        }

        /// <summary>
        /// Appends the column names using the same filter and order as AddReplayToStatsExcelString,
        /// so headers and values line up.
        /// </summary>
        private string AddHeaderToStatsExcelString(string current)
        {
            string data = current;
            foreach (ColumnData cd in settings.Export.Stats.Columns)
            {
                if (cd.Export) data += cd.Name + ";";
            }
            return data;
        }

        /// <summary>
        /// Writes one block: a title line, a header line, and then one row per stat item. The
        /// header and each row check the same four option flags in the same order, which keeps the
        /// cells aligned. For example, with wins on and one column "Damage", the header is
        /// "Src;Battles;Wins;Draws;Defeats;Damage;" and a row is "Name;10;50;5;45;1234;".
        /// </summary>
        private string HandleStatsExcelSingleStatitem(string current, double mode, string header, string header_ui, string progesstext_ui, bool[] arguments, DoWorkEventArgs e)
        {
            string tempdata = current;
            tempdata += header + "\n";
            tempdata += statitemsource + ";";
            tempdata += Properties.Strings.Header_Battles;
            if (settings.Export.Stats.ExportWins)
                tempdata += string.Format(";{0};{1};{2}", Properties.Strings.Text_Wins, Properties.Strings.Text_Draws, Properties.Strings.Text_Defeats);
            if (settings.Export.Stats.ExportSurvivedNotSurvived)
                tempdata += string.Format(";{0};{1}", Properties.Strings.Header_Survived, Properties.Strings.Text_NotSurvived);
            if (settings.Export.Stats.ExportPremiumAccount)
                tempdata += string.Format(";{0};{1}", Properties.Strings.Text_PremiumAccount, Properties.Strings.Text_StandardAccount);
            if (settings.Export.Stats.ExportCompleteIncompleteReplays)
                tempdata += string.Format(";{0};{1}", Properties.Strings.Filter_CompleteReplays, Properties.Strings.Filter_IncompleteReplays);
            // The optional groups end without a separator, so ';' is added before the selected
            // columns follow.
            tempdata = AddHeaderToStatsExcelString(tempdata + ";");

            int bttlcount = 1;
            foreach (StatItem stat in statitems)
            {
                worker_stats.ReportProgress(bttlcount * 100 / statitems.Count, new object[] { header_ui, string.Format(progesstext_ui, bttlcount.ToString("N0"), statitems.Count.ToString("N0")), TaskbarItemProgressState.Normal, false });
                Replay r = stat.Total;
                // Total is the default, so any mode other than 1, 2 or 3 also writes the total
                // replay.
                if (mode == 1) r = stat.Average; else if (mode == 2) r = stat.Max; else if (mode == 3) r = stat.Min;
                tempdata += "\n";

                tempdata += string.Format("{0};{1}", stat.Name, stat.Battles);
                if (settings.Export.Stats.ExportWins)
                    tempdata += string.Format(";{0};{1};{2}", stat.Wins.Percentage, stat.Draws.Percentage, stat.Defeats.Percentage);
                if (settings.Export.Stats.ExportSurvivedNotSurvived)
                    tempdata += string.Format(";{0};{1}", stat.Survived.Percentage, stat.NotSurvived.Percentage);
                if (settings.Export.Stats.ExportPremiumAccount)
                    tempdata += string.Format(";{0};{1}", stat.PremiumAccount.Percentage, stat.StandardAccount.Percentage);
                if (settings.Export.Stats.ExportCompleteIncompleteReplays)
                    tempdata += string.Format(";{0};{1}", stat.CompleteBattles.Percentage, stat.IncompleteBattles.Percentage);
                tempdata = AddReplayToStatsExcelString(tempdata + ";", r);

                // On cancel the text built so far is returned and e.Cancel is set, so the
                // completion handler treats the run as failed.
                if (worker_stats.CancellationPending == true)
                {
                    e.Cancel = true;
                    e.Result = new object[] { arguments };
                    return tempdata;
                }
                bttlcount++;
            }

            return tempdata;
        }

        /// <summary>
        /// The suggested file name includes statitemsource when it is not blank; the worker starts
        /// only after the user confirms the dialog.
        /// </summary>
        public void StartStatsExportToExcel()
        {
            vsfd_excel = new VistaSaveFileDialog();
            vsfd_excel.FileName = !string.IsNullOrWhiteSpace(statitemsource) ? string.Format("Replay Stats ({0})", statitemsource) : "Replay Stats";
            vsfd_excel.DefaultExt = ".csv";
            vsfd_excel.Filter = Properties.Strings.FileFormat_CSV;
            bool? result = vsfd_excel.ShowDialog();
            if (result == true)
            {
                StartStatWorker(true, false);
            }
        }

        /// <summary>
        /// Runs on the UI thread after worker_stats completes; the messages report the number of
        /// stat items and the chosen file.
        /// </summary>
        public void HandleWorkerResult_Stats_Excel(bool success)
        {
            if (success == true)
            {
                File.WriteAllText(vsfd_excel.FileName, data_excel);
                MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Stats_Success_Excel, statitems.Count.ToString("N0"), vsfd_excel.FileName), "", MessageBoxButton.OK, MessageBoxImage.Information);
                if (settings.Export.CloseWindowAfterSuccess == true) Close();
            }
            else
            {
                MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Stats_Error_ExportExcel, statitems.Count.ToString("N0"), vsfd_excel.FileName), Properties.Strings.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks for the target file first; only a confirmed dialog starts the replay CSV worker.
        /// </summary>
        public void StartExportToExcel()
        {
            vsfd_excel = new VistaSaveFileDialog();
            vsfd_excel.FileName = "Replay Data";
            vsfd_excel.DefaultExt = ".csv";
            vsfd_excel.Filter = Properties.Strings.FileFormat_CSV;
            bool? result = vsfd_excel.ShowDialog();
            if (result == true)
            {
                StartWorker(true, false);
            }
        }

        /// <summary>
        /// Writes the text the worker built to the file chosen in StartExportToExcel, then reports
        /// the replay count; the window closes only after a successful write and only if that
        /// option is set.
        /// </summary>
        public void HandleWorkerResult_Excel(bool success)
        {
            if (success == true)
            {
                File.WriteAllText(vsfd_excel.FileName, data_excel);
                MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Success_Excel, replays.Count.ToString("N0"), vsfd_excel.FileName), "", MessageBoxButton.OK, MessageBoxImage.Information);
                if (settings.Export.CloseWindowAfterSuccess == true) Close();
            }
            else
            {
                MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Error_ExportExcel, replays.Count.ToString("N0"), vsfd_excel.FileName), "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void HandleWorkerResult_CompleteReplays(bool success)
        {
        }

        /// <summary>
        /// Runs synchronously on the UI thread and requires the configured folder to exist in both
        /// modes. In multiple-file mode each replay is saved as folder\name plus the chosen
        /// extension, and each save's boolean result is counted. A file type other than ".xml" or
        /// ".json" saves nothing and counts every replay as not exported.
        /// </summary>
        public void ExportCompleteReplays()
        {
            if (Directory.Exists(settings.Export.Folder_Replays))
            {
                int replaysexported = 0;
                if (settings.Export.MultipleFiles)
                {
                    foreach (Replay r in replays)
                    {
                        if (settings.Export.Filetype_Replays == ".xml")
                            replaysexported += XMLManager.Save_Replay(r, settings.Export.Folder_Replays + "\\" + Path.GetFileNameWithoutExtension(r.filename) + ".xml") ? 1 : 0;
                        else if (settings.Export.Filetype_Replays == ".json")
                            replaysexported += JSONManager.Save(string.Format("{0}\\{1}.json", settings.Export.Folder_Replays, Path.GetFileNameWithoutExtension(r.filename)), r) ? 1 : 0;
                    }
                    // The message shows exported and not exported counts, the latter being the
                    // list size minus the successes.
                    MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Success_CompleteReplay, replaysexported.ToString("N0"), (replays.Count - replaysexported).ToString("N0")), "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    VistaSaveFileDialog vsfd = new VistaSaveFileDialog();
                    vsfd.FileName = "Exported replays";
                    vsfd.DefaultExt = settings.Export.Filetype_Replays;
                    vsfd.Filter = Properties.Strings.FileFormat_Export_CompleteReplays;
                    bool? result = vsfd.ShowDialog();
                    if (result == true)
                    {
                        // The whole list goes into Replays, so the single Replay slot stays null.
                        ReplayExportData red = new ReplayExportData();
                        red.Replays = replays;
                        red.Replay = null;
                        // The format follows the extension of the name chosen in the dialog, not
                        // the file type setting.
                        string ext = Path.GetExtension(vsfd.FileName);
                        if (ext == ".xml")
                            XMLManager.Save(red, vsfd.FileName);
                        else if (ext == ".json")
                            JSONManager.Save(vsfd.FileName, red);
                        replaysexported = replays.Count;
                        MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Success_CompleteReplay, replaysexported.ToString("N0"), (replays.Count - replaysexported).ToString("N0")), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                // The window closes only when the setting asks for it and at least one replay was
                // exported.
                if (settings.Export.CloseWindowAfterSuccess == true && replaysexported > 0) Close();
            }
            else
            {
                MessageBox.Show(string.Format(Properties.Strings.Error_FolderMissing_Generic, settings.Export.Folder_Replays));
            }
        }

        public void ExportReplayStatsToExcel()
        {
            vsfd_excel = new VistaSaveFileDialog();
            vsfd_excel.FileName = "Replay Data";
            vsfd_excel.DefaultExt = ".csv";
            vsfd_excel.Filter = Properties.Strings.FileFormat_CSV;
            bool? result = vsfd_excel.ShowDialog();
            try
            {
                if (result == true)
                {
                    string data = "";
                    foreach (ColumnData cd in settings.Columns)
                    {
                        if (cd.Export == true)
                        {
                            data += cd.Name + ";";
                        }
                    }
                    foreach (Replay replay in replays)
                    {
                        data += "\n";
                        foreach (ColumnData cd in settings.Columns)
                        {
                            if (cd.Export == true) data += WRACalc.Eval(replay, cd.SortMemberPath) + ";";
                        }

                        if (settings.Export.IncludeTeams == true)
                        {
                            data += "\n";
                            foreach (ColumnData cd in settings.Columns)
                            {
                                if (cd.SortMemberPath.Contains("Player."))
                                {
                                    data += cd.Name + ";";
                                }
                            }
                            foreach (Player player in replay.Team01)
                            {
                                data += "\n";
                                foreach (ColumnData cd in settings.Columns)
                                {
                                    if (cd.SortMemberPath.Contains("Player."))
                                    {
                                        data += WRACalc.Eval(player, cd.SortMemberPath.Remove(0, 7)) + ";";
                                    }
                                }
                            }

                            data += "\n";
                            foreach (ColumnData cd in settings.Columns)
                            {
                                if (cd.SortMemberPath.Contains("Player."))
                                {
                                    data += cd.Name + ";";
                                }
                            }
                            foreach (Player player in replay.Team02)
                            {
                                data += "\n";
                                foreach (ColumnData cd in settings.Columns)
                                {
                                    if (cd.SortMemberPath.Contains("Player."))
                                    {
                                        data += WRACalc.Eval(player, cd.SortMemberPath.Remove(0, 7)) + ";";
                                    }
                                }
                            }
                        }
                    }
                    MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Success_Excel, replays.Count.ToString("N0"), vsfd_excel.FileName), "", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (settings.Export.CloseWindowAfterSuccess == true) Close();
                }
            }
            catch
            {
                MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Error_ExportExcel, replays.Count.ToString("N0"), vsfd_excel.FileName), "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// CancelAsync only sets a request flag that the running DoWork loops poll; RunWorkerAsync
        /// clears that flag, so a request sent to an idle worker does not cancel its next run.
        /// </summary>
        private void BT_Progress_Cancel_Click(object sender, RoutedEventArgs e)
        {
            worker.CancelAsync();
            worker_chat.CancelAsync();
            worker_stats.CancelAsync();
        }

        private void CMItem_Settings_CheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ColumnData cd in LastDatagrid_ColumnData.Items) cd.Export = true;
        }

        private void CMItem_Settings_UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ColumnData cd in LastDatagrid_ColumnData.Items) cd.Export = false;
        }

        private void CMItem_Settings_InvertCheckedItems_Click(object sender, RoutedEventArgs e)
        {
            foreach (ColumnData cd in LastDatagrid_ColumnData.Items) cd.Export = !cd.Export;
        }

        /// <summary>
        /// Sets Export to the IsVisible value of the settings column with the same SortMemberPath;
        /// items with no match keep their current state.
        /// </summary>
        private void CMItem_Settings_VisibleColumns_Click(object sender, RoutedEventArgs e)
        {
            foreach (ColumnData cd in LastDatagrid_ColumnData.Items)
            {
                if (settings.Columns.Any(x => x.SortMemberPath == cd.SortMemberPath)) cd.Export = settings.Columns.First(x => x.SortMemberPath == cd.SortMemberPath).IsVisible;
            }
        }

        /// <summary>
        /// Stores the grid that raised the menu; the as-cast leaves null if the source is not a
        /// DataGrid.
        /// </summary>
        private void DG_Columns_Excel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            LastDatagrid_ColumnData = e.Source as DataGrid;
        }

        private void BT_Export_Chat_Click(object sender, RoutedEventArgs e)
        {
            ExportChat_Pre();
        }

        // Supplementary methods for handling chat and other GUI related stuff.
        #region Export Chat

        private void BT_SelectFolder_Export_Chat_Click(object sender, RoutedEventArgs e)
        {
            SelectChatExportFolder();
        }

        /// <summary>
        /// Shared by the folder button and by the missing-folder prompt; only a confirmed choice
        /// updates the settings and the text box.
        /// </summary>
        private void SelectChatExportFolder()
        {
            VistaFolderBrowserDialog folderdialog = new VistaFolderBrowserDialog();
            folderdialog.SelectedPath = settings.Export.Chat.Folder_Replays;
            if (folderdialog.ShowDialog() == true)
            {
                settings.Export.Chat.Folder_Replays = folderdialog.SelectedPath;
                DTB_Folder_Replays_Chat.SetText(settings.Export.Chat.Folder_Replays);
            }
        }

        /// <summary>
        /// The chat folder must exist before any chat is loaded. If it does not, answering Yes only
        /// opens the folder picker, and the export has to be started again.
        /// </summary>
        public void ExportChat_Pre()
        {
            if (Directory.Exists(settings.Export.Chat.Folder_Replays))
            {
                GetChatWithWorker();
            }
            else
            {
                if (MessageBox.Show(string.Format(Properties.Strings.Error_FolderMissing_Generic_OptionSelect, settings.Export.Chat.Folder_Replays), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    SelectChatExportFolder();
                }
            }
        }

        /// <summary>
        /// The sub text is hidden for chat loading, and the bars are reset to 0 before the worker
        /// starts.
        /// </summary>
        private void GetChatWithWorker()
        {
            if (worker_chat.IsBusy != true)
            {
                SetProgressOverlayVisibilities(true, true, true, false);
                SetProgressBarsType(TaskbarItemProgressState.Normal, false, true);
                Border_Loading.Visibility = System.Windows.Visibility.Visible;
                worker_chat.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Same UserState layout as the other workers: { main text, sub text, taskbar state, bar
        /// indeterminate }.
        /// </summary>
        void worker_chat_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            object[] state = (object[])e.UserState;
            SetProgressBarsType((TaskbarItemProgressState)state[2], (bool)state[3]);
            ProgressBar_Loading.Value = e.ProgressPercentage;
            TaskbarItemInfo.ProgressValue = Convert.ToDouble(e.ProgressPercentage) / 100;
            ProgressTB_Loading.Text = (string)state[0];
            ProgressTB_Sub.Text = (string)state[1];
        }

        void worker_chat_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBar_Loading.Value = 100;
            SetProgressOverlayVisibilities(false, false, true, false);
            SetProgressBarsType(TaskbarItemProgressState.None, false, true);
            Border_Loading.Visibility = System.Windows.Visibility.Collapsed;

            // The export shows a save dialog and message boxes, so it runs here on the UI thread
            // once the chats are loaded. The window closes only when a chat was written.
            if ((!e.Cancelled) && e.Error == null && ExportChat_Post() && (settings.Export.CloseWindowAfterSuccess == true))
                Close();
        }

        /// <summary>
        /// Loads the chat of every replay that does not have one yet. A replay that fails is logged
        /// and gets Chat_Error as its chat, so one bad file does not stop the rest; its
        /// IsChatLoaded stays false, so a later run tries it again.
        /// </summary>
        void worker_chat_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(settings.UICultureName);

            for (int i = 0; i < replays.Count; i++)
            {
                if (worker_chat.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // Convert.ToInt32 rounds the percentage; with 3 replays it reports 33, 67 and
                    // 100.
                    worker_chat.ReportProgress(Convert.ToInt32(((i + 1) / (Convert.ToDouble(replays.Count))) * 100), new object[] { string.Format("{0} ({1:N0}/{2:N0})", Properties.Strings.Text_Loading, (i + 1), replays.Count), "", TaskbarItemProgressState.Normal, false });
                }

                try
                {
                    if (!replays[i].IsChatLoaded)
                    {
                        string json = WRACalc.GetJsonFromReplay(replays[i].filename, true, true);
                        JObject jo = JObject.Parse(json);
                        replays[i].Chat = jo.GetChat();
                        replays[i].IsChatLoaded = true;
                    }
                }
                catch (Exception ex)
                {
                    replays[i].Chat = WRAStatic.Chat_Error;
                    WRALog.WriteError(string.Format("Could not load chat of replay {0}", replays[i].filename), ex);
                }
            }
        }

        /// <summary>
        /// Writes the loaded chats and returns whether at least one was saved, which decides
        /// whether the window may close. In multiple-file mode each replay is written to
        /// folder\name plus the chosen extension, through the HTML or text template with {0} as the
        /// name and {1} as the chat. A failed file is logged and counted as not exported.
        /// </summary>
        public bool ExportChat_Post()
        {
            int successcount = 0;

            if (settings.Export.Chat.MultipleFiles)
            {
                foreach (Replay replay in replays)
                {
                    try
                    {
                        File.WriteAllText(string.Format("{0}\\{1}{2}", settings.Export.Chat.Folder_Replays, Path.GetFileNameWithoutExtension(replay.filename), settings.Export.Chat.Filetype_Replays), string.Format(settings.Export.Chat.Filetype_Replays == ".html" ? WRAStatic.HtmlTemplate_Chat_Export : WRAStatic.TextTemplate_Chat_Export, Path.GetFileNameWithoutExtension(replay.filename), replay.GetChat(settings.Export.Chat.RemoveHTMLTags)));
                        successcount += 1;
                    }
                    catch (Exception ex)
                    {
                        WRALog.WriteError("Error saving chat to file.", ex);
                    }
                }
                MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Success_Chat, successcount.ToString("N0"), (replays.Count - successcount).ToString("N0")), "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                VistaSaveFileDialog vsfd = new VistaSaveFileDialog();
                vsfd.FileName = "Exported replays";
                vsfd.DefaultExt = ".html";
                vsfd.Filter = Properties.Strings.FileFormat_Export_Chat;
                bool? result = vsfd.ShowDialog();
                if (result == true)
                {
                    string data = "";
                    foreach (Replay replay in replays)
                    {
                        if (Path.GetExtension(vsfd.FileName) == ".html")
                        {
                            // With tags removed, the chat's line breaks are turned into <br/> so
                            // the lines still break inside the HTML page.
                            if (!settings.Export.Chat.RemoveHTMLTags) data += string.Format("<p><b><font color=\"#ffffff\">{0} - Chat</font></b><br>{1}</p><hr>", Path.GetFileNameWithoutExtension(replay.filename), replay.GetChat(false));
                            else data += string.Format("<p><b><font color=\"#ffffff\">{0} - Chat</b><br>{1}</font></p><hr>", Path.GetFileNameWithoutExtension(replay.filename), replay.GetChat(true).Replace("\n", "<br/>"));
                        }
                        else data += string.Format("{0}\r{1}\r----\r", Path.GetFileNameWithoutExtension(replay.filename), replay.GetChat(settings.Export.Chat.RemoveHTMLTags));
                    }
                    // The single-file template receives the replay count, the localized replays
                    // header and the combined text, and the template is picked by the chosen
                    // extension.
                    File.WriteAllText(vsfd.FileName, string.Format(Path.GetExtension(vsfd.FileName) == ".html" ? WRAStatic.HtmlTemplate_Chat_Export_SingleFile : WRAStatic.TextTemplate_Chat_Export_SingleFile, replays.Count, Properties.Strings.Header_Replays, data));
                    successcount = replays.Count;
                    MessageBox.Show(string.Format(Properties.Strings.MSG_Export_Success_Chat, successcount.ToString("N0"), (replays.Count - successcount).ToString("N0")), "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            // Zero successes, including a cancelled save dialog, returns false, so the window
            // stays open.
            return successcount > 0;
        }

        #endregion
        #region Supplementary Methods

        /// <summary>
        /// The taskbar state and the window bar's indeterminate mode are set independently; reset
        /// also sets both progress values back to 0.
        /// </summary>
        private void SetProgressBarsType(TaskbarItemProgressState state, bool indeterminate, bool reset = false)
        {
            TaskbarItemInfo.ProgressState = state;
            ProgressBar_Loading.IsIndeterminate = indeterminate;
            if (reset)
            {
                ProgressBar_Loading.Value = 0;
                TaskbarItemInfo.ProgressValue = 0;
            }
        }

        /// <summary>
        /// Each flag shows or collapses one overlay element: the bar, the Cancel button, the main
        /// text or the sub text.
        /// </summary>
        private void SetProgressOverlayVisibilities(bool bar, bool cancelbt, bool maintb, bool subtb)
        {
            ProgressBar_Loading.Visibility = bar == true ? Visibility.Visible : Visibility.Collapsed;
            BT_Progress_Cancel.Visibility = cancelbt == true ? Visibility.Visible : Visibility.Collapsed;
            ProgressTB_Loading.Visibility = maintb == true ? Visibility.Visible : Visibility.Collapsed;
            ProgressTB_Sub.Visibility = subtb == true ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}
