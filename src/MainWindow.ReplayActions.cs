/*
 * Implements the replay actions of the main window: play, details, delete, favorites, show on
 * disk, export, rename, statistics, copying file names, system tray handling and the context menu
 * links. Toolbar clicks, routed commands and grid events are thin wrappers that fetch the current
 * selection with GetCurrentReplays and pass it to a list-level method. Each list-level method
 * shows a "no replay selected" message when the list is empty and otherwise calls a per-replay
 * method. Moves and deletes change the file on disk first and then the Replays or Favorites
 * collection, picked by the TabControl_DG index (0 for replays, 1 for favorites). The context menu
 * link handlers read currentdg_replays, which is set only when a grid's context menu opens.
 */
using WRA.Properties;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WRA
{
    public partial class MainWindow : Window
    {
        #region Constructor Functions

        #region StatsColumns

        /// <summary>
        /// Rebuilds the export column list for statistics from settings.Columns, keeping only
        /// columns whose SortMemberPath is not in the excluded list. Each kept column is a new
        /// ColumnData copying Name, SortMemberPath, Type and DisplayIndex, so later edits to the
        /// export list do not touch settings.Columns.
        /// </summary>
        private void CreateStatsColumnData()
        {
            // Cleared first so that calling this more than once does not add the same columns
            // twice.
            settings.Export.Stats.Columns.Clear();
            List<string> excluded = new List<string>() {
                "Player.Name",
                "Player.Clan",
                "Player.Tank.Name_Tank",
                "Player.Tank.Nation.Name",
                "Player.Tank.Info.ClassName",
                "Player.IsPremium",
                "Player.IsPlatooned",
                "Player.IsAlive",
                "Player.DeathReason",
                "Player.Killer.Name_WoTFormat",
                "Battle.StartTime",
                "Map.Name",
                "Map.Spawn",
                "GameMode.Name",
                "Battle.Type",
                "Battle.EnemyClan",
                "Result.Name",
                "Result.Reason",
                "Platoon.Player01.Name",
                "Platoon.Player02.Name",
                "filename",
                "GameVersion",
                "Server"
            };
            // Example: a column with SortMemberPath "Map.Name" is copied but not added, while a
            // column with any path not in the list is added with its DisplayIndex unchanged. The
            // match is exact and case-sensitive.
            foreach (ColumnData cd in settings.Columns)
            {
                ColumnData exportColumn = new ColumnData();
                exportColumn.Name = cd.Name;
                exportColumn.SortMemberPath = cd.SortMemberPath;
                exportColumn.Type = cd.Type;
                exportColumn.DisplayIndex = cd.DisplayIndex;
                // The copy is built for every column but only added when no excluded entry equals
                // its SortMemberPath.
                if (!excluded.Any(x => cd.SortMemberPath == x))
                    settings.Export.Stats.Columns.Add(exportColumn);
            }
        }

        #endregion

        #region DataGrids

        /// <summary>
        /// Applies each column's IsVisible setting to both grids, matching columns by position.
        /// This depends on DG_Replays and DG_Favorites having at least settings.Columns.Count
        /// columns in the same order as settings.Columns; a shorter grid throws on the index.
        /// </summary>
        private void UpdateColumnVisibility()
        {
            for (int i = 0; i < settings.Columns.Count; i++)
            {
                ColumnData cd = settings.Columns[i];
                //Got it from here: http://stackoverflow.com/a/3099597
                DG_Replays.Columns[i].Visibility = BoolToVis(cd.IsVisible);
                // Both grids get the same value, so the replays and favorites tabs always show the
                // same set of columns.
                DG_Favorites.Columns[i].Visibility = BoolToVis(cd.IsVisible);
            }
        }

        #endregion

        #endregion

        #region Functions

        #region Details

        /// <summary>
        /// Shows the details of the specified replay(s).
        /// </summary>
        /// <param name="replay">The selected replay(s) to show the details from.</param>
        private void ShowDetailsOfReplay(Replay replay, bool isFavorite)
        {
            // Non-modal, so several details windows can be open at once and the main window stays
            // usable.
            DetailsWindow dw = new DetailsWindow(replay, settings, lang, isFavorite);
            dw.Show();
        }

        /// <summary>
        /// Whether the replay counts as a favorite is taken from the selected tab: index 1 means
        /// favorites, any other index means replays.
        /// </summary>
        private void ShowDetailsOfReplay(Replay replay)
        {
            bool favorite = TabControl_DG.SelectedIndex == 1;
            ShowDetailsOfReplay(replay, favorite);
        }

        /// <summary>
        /// Opens one details window per replay in the list. An empty list shows the "no replay
        /// selected" message instead.
        /// </summary>
        private void ShowDetailsOfReplay(List<Replay> replays)
        {
            if (replays.Count > 0)
            {
                replays.ForEach(x => ShowDetailsOfReplay(x));
            }
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// The selection comes from GetCurrentReplays, so only the rows chosen in the active grid
        /// are shown.
        /// </summary>
        private void ShowDetailsOfSelectedReplays()
        {
            ShowDetailsOfReplay(GetCurrentReplays());
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the replay file either permanently or into the recycle bin, depending on
        /// settings.MoveReplaysToRecycleBin, then removes it from the collection of the active tab.
        /// If the file delete throws, the collection is left unchanged.
        /// </summary>
        public void DeleteReplay(Replay replay)
        {
            // The recycle bin path uses the VisualBasic FileSystem helper with OnlyErrorDialogs,
            // so only error dialogs appear during the move.
            if (!settings.MoveReplaysToRecycleBin)
                File.Delete(replay.filename);
            else Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(replay.filename, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
            // The collection is picked by the tab, not by where the replay came from, so the
            // replay must belong to the tab that is currently shown.
            if (TabControl_DG.SelectedIndex == 0)
                Replays.Remove(replay);
            else Favorites.Remove(replay);

            // Refreshes the details after each single delete, so callers deleting many replays
            // trigger this once per replay.
            UpdateDetails();
        }

        /// <summary>
        /// Deletes all selected replays, asking first when settings.AskBeforeDeletingReplays is
        /// set. The message text depends on the recycle bin setting.
        /// </summary>
        private void DeleteSelectedReplays()
        {
            //Get the selected replays
            List<Replay> selectedreplays = GetCurrentReplays();
            // An empty selection shows the "no replay selected" message and deletes nothing.
            if (selectedreplays.Count > 0)
            {
                //Show a message to ask wether the user really wants to delete his replains
                string message = string.Format(settings.MoveReplaysToRecycleBin ? Strings.MSG_DeleteReplay_RecycleBin : Strings.MSG_DeleteReplay_Permanent, selectedreplays.Count);
                // Example: with 3 replays selected, the count 3 is formatted into the message.
                // Answering anything but Yes deletes nothing.
                if (settings.AskBeforeDeletingReplays)
                {
                    if (MessageBox.Show(message, "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        foreach (Replay replay in selectedreplays)
                        {
                            DeleteReplay(replay);
                        }
                    }
                }
                else
                {
                    foreach (Replay replay in selectedreplays)
                    {
                        DeleteReplay(replay);
                    }
                }
                // Runs even when the user answered No, after the per-replay updates done by
                // DeleteReplay.
                UpdateDetails();
            }
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region Play

        /// <summary>
        /// Starts a replay either by opening the file itself or by passing its path to a program
        /// the user picks. The custom branch does not check for a running game process.
        /// </summary>
        public void PlayReplay(Replay replay, bool custom = false)
        {
            if (!custom)
            {
                //Check if World of Tanks is already running
                if (Process.GetProcessesByName("WorldOfTanks").Length == 0)
                {
                    // Only runs when no process named WorldOfTanks exists; otherwise nothing
                    // happens. Process.Start on the file path lets the shell open it with the
                    // program associated with its extension.
                    Process.Start(replay.filename);
                }
            }
            else
            {
                //Use this dialog because there is a checkbox in it
                VistaOpenFileDialog ofd = new VistaOpenFileDialog();
                // The filter is the two localized format strings joined with "|", so each string
                // must be a valid description|pattern pair.
                ofd.AddExtension = true;
                ofd.CheckPathExists = true;
                ofd.DefaultExt = ".exe";
                ofd.ValidateNames = true;
                ofd.Filter = Strings.FileFormat_Exe + "|" + Strings.FileFormat_Batch;
                // If the dialog is cancelled, nothing is started.
                if (ofd.ShowDialog().Value)
                {
                    string executableFile = ofd.FileName;
                    // The replay path is wrapped in quotes so a path with spaces reaches the
                    // chosen program as a single argument.
                    Process.Start(executableFile, "\"" + replay.filename + "\"");
                }
            }
        }

        /// <summary>
        /// Only the first selected replay is played, even when several rows are selected.
        /// </summary>
        private void PlaySelectedReplays(bool custom = false)
        {
            List<Replay> selectedreplays = GetCurrentReplays();
            if (selectedreplays.Count > 0)
            {
                PlayReplay(selectedreplays.First(), custom);
            }
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region Favorites

        #region Add

        /// <summary>
        /// Moves the replay file into the favorites folder and moves the Replay object from Replays
        /// to Favorites. Example: folder "C:\Fav" and file "C:\In\a.rep" give the target
        /// "C:\Fav\a.rep".
        /// </summary>
        public void AddReplayToFavorites(Replay replay)
        {
            string newfilename = settings.Favorites.Folder + @"\" + Path.GetFileName(replay.filename);
            // When a file with that name already exists in the favorites folder, nothing is moved
            // and a warning names the file and the favorites header.
            if (!File.Exists(newfilename))
            {
                // The file is moved before the object is changed, so if File.Move throws, the
                // replay keeps its old path and stays in Replays.
                File.Move(replay.filename, newfilename);
                // The stored path is updated before the collections change, so the favorites grid
                // shows the new location.
                replay.filename = newfilename;
                Replays.Remove(replay);
                Favorites.Add(replay);
                UpdateDetails();
            }
            else
            {
                MessageBox.Show(string.Format(Strings.MSG_ReplaysExistsIn, Path.GetFileName(replay.filename), Strings.Header_Favorites), Strings.MSG_CannotAddReplaysToFavorites, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Checks that the favorites folder exists before moving anything, because
        /// AddReplayToFavorites builds target paths from it.
        /// </summary>
        private void AddSelectedReplaysToFavorites()
        {
            if (Directory.Exists(settings.Favorites.Folder))
            {
                List<Replay> selectedreplays = GetCurrentReplays();
                if (selectedreplays.Count > 0)
                {
                    // Each replay is handled on its own, so a name clash on one replay shows a
                    // warning for it while the others are still moved.
                    foreach (Replay replay in selectedreplays)
                    {
                        AddReplayToFavorites(replay);
                    }
                }
                else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // On Yes the folder picker opens with the current setting as its start; the
                // selected replays are not moved in this case, and the action has to be run again.
                if (MessageBox.Show(Strings.MSG_Error_FolderMissingFavorites, "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    SelectFolder_Favorites(settings.Favorites.Folder);
                }
            }
        }

        #endregion

        #region Remove

        /// <summary>
        /// Mirror of AddReplayToFavorites: moves the file back into settings.Replays.Folder and the
        /// object from Favorites to Replays, with the same existing-name check and the same order
        /// of file move before collection change.
        /// </summary>
        public void RemoveReplayFromFavorites(Replay replay)
        {
            string newfilename = settings.Replays.Folder + @"\" + Path.GetFileName(replay.filename);
            if (!File.Exists(newfilename))
            {
                File.Move(replay.filename, newfilename);
                replay.filename = newfilename;
                Favorites.Remove(replay);
                Replays.Add(replay);
                UpdateDetails();
            }
            else
            {
                MessageBox.Show(string.Format(Strings.MSG_ReplaysExistsIn, Path.GetFileName(replay.filename), Strings.Header_Replays), Strings.MSG_CannotRemoveReplaysFromFavorites, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Same flow as AddSelectedReplaysToFavorites, but checks the replays folder and offers
        /// SelectFolder_Replays when it is missing.
        /// </summary>
        private void RemoveSelectedReplaysFromFavorites()
        {
            if (Directory.Exists(settings.Replays.Folder))
            {
                List<Replay> selectedreplays = GetCurrentReplays();
                if (selectedreplays.Count > 0)
                {
                    foreach (Replay replay in selectedreplays)
                    {
                        RemoveReplayFromFavorites(replay);
                    }
                }
                else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                if (MessageBox.Show(Strings.MSG_Error_FolderMissingReplays, "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    SelectFolder_Replays(settings.Replays.Folder);
                }
            }
        }

        #endregion

        #endregion

        #region ShowOnDisk

        /// <summary>
        /// Opens Explorer with the file highlighted through its /select switch. The path is quoted
        /// so spaces in it do not split the argument.
        /// </summary>
        public void ShowReplayInFolder(Replay replay)
        {
            Process.Start("explorer.exe", "/select, \"" + replay.filename + "\"");
        }

        /// <summary>
        /// Passes args to /select unchanged, so the caller must add quotes around paths with
        /// spaces.
        /// </summary>
        public void ShowReplayInFolder(string args)
        {
            Process.Start("explorer.exe", "/select, " + args);
        }

        public void ShowSelectedReplaysInFolder()
        {
            List<Replay> selectedreplays = GetCurrentReplays();
            if (selectedreplays.Count > 0)
            {
                // Only the last selected replay is shown, since one Explorer window can highlight
                // a single file this way.
                ShowReplayInFolder(selectedreplays[selectedreplays.Count - 1]);
            }
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region Export

        /// <summary>
        /// Opens the export dialog modally for the current selection, so the main window waits
        /// until the dialog closes.
        /// </summary>
        public void ExportReplays()
        {
            List<Replay> replays = GetCurrentReplays();
            if (replays.Count > 0)
            {
                ExportWindow ew = new ExportWindow(replays, settings, lang);
                ew.ShowDialog();
            }
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region Rename

        /// <summary>
        /// Opens the rename dialog modally and refreshes both grids afterwards.
        /// </summary>
        public void RenameReplays()
        {
            List<Replay> replays = GetCurrentReplays();
            if (replays.Count > 0)
            {
                RenameWindow rw = new RenameWindow(replays, settings);
                rw.ShowDialog();
                // Refreshing both grids after the dialog closes redraws rows with any values the
                // dialog changed, whichever tab is active.
                DG_Replays.Items.Refresh();
                DG_Favorites.Items.Refresh();
            }
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region Statistics

        public void ShowStatsOfReplays()
        {
            ShowStatsOfReplays(GetCurrentReplays());
        }

        /// <summary>
        /// Passes the active tab index to StartStatsWorker together with the replays. An empty list
        /// shows the "no replay selected" message instead.
        /// </summary>
        public void ShowStatsOfReplays(List<Replay> replays)
        {
            if (replays.Count > 0)
            {
                StartStatsWorker(replays, TabControl_DG.SelectedIndex);
            }
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region CopyFilename

        /// <summary>
        /// Copies the full path stored in replay.filename, not only the file name.
        /// </summary>
        public void CopyFilenameToClipboard(Replay replay)
        {
            WRACalc.CopyTextToClipboard(replay.filename);
        }

        /// <summary>
        /// Only the first replay of the list is copied.
        /// </summary>
        private void CopyFilenameToClipboard(List<Replay> replays)
        {
            if (replays.Count > 0)
                CopyFilenameToClipboard(replays[0]);
            else MessageBox.Show(Strings.MSG_NoReplaySelected, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        #endregion

        #region SystemTray

        /// <summary>
        /// Creates the tray icon from the "app" .ico image, uses the window title as its tooltip
        /// text and hooks double-click to reopen the window. It must run before
        /// MinimizeToSystemTray or OpenWindowFromSystemTray, which use notifyicon directly.
        /// </summary>
        private void InitializeNotifyIcon()
        {
            notifyicon = new System.Windows.Forms.NotifyIcon();
            notifyicon.Icon = new Icon(WRACalc.GetImagePath("app", ".ico"));
            notifyicon.Text = Title;
            notifyicon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(Handler_NotifyIcon_DoubleClick);
        }

        /// <summary>
        /// Signature takes EventArgs, which is compatible with the MouseEventHandler it is attached
        /// to.
        /// </summary>
        void Handler_NotifyIcon_DoubleClick(object sender, EventArgs e)
        {
            OpenWindowFromSystemTray();
        }

        /// <summary>
        /// See "MinimizeToSystemTray(string title, string message, System.Windows.Forms.ToolTipIcon tooltipicon)".
        /// </summary>
        private void MinimizeToSystemTray()
        {
            // Uses the window title and the localized "minimized" text with an info icon for the
            // balloon.
            MinimizeToSystemTray(Title, Strings.SystemTray_Text_Minimized, System.Windows.Forms.ToolTipIcon.Info);
        }

        /// <summary>
        /// Hides the main window and displays the notifyicon with balloontip.
        /// </summary>
        private void MinimizeToSystemTray(string title, string message, System.Windows.Forms.ToolTipIcon tooltipicon)
        {
            // Minimizing and hiding the taskbar entry leave the tray icon as the only way back to
            // the window.
            WindowState = WindowState.Minimized;
            ShowInTaskbar = false;
            notifyicon.Visible = true;
            // The 1000 is the balloon timeout in milliseconds, passed through to the Windows Forms
            // NotifyIcon.
            notifyicon.ShowBalloonTip(1000, title, message, tooltipicon);
        }

        /// <summary>
        /// Hides the notifyicon and displays the main window.
        /// </summary>
        private void OpenWindowFromSystemTray()
        {
            // The taskbar entry is restored before the state change so the window reappears in the
            // taskbar when it is shown.
            ShowInTaskbar = true;
            notifyicon.Visible = false;
            WindowState = WindowState.Normal;
            Activate();
            // Setting Topmost to true and straight back to false brings the window in front of
            // other windows without leaving it always on top.
            Topmost = true;
            Topmost = false;
            this.Focus();
        }

        #endregion

        #endregion

        #region Event Handlers

        #region ToolBar

        /// <summary>
        /// Toolbar handlers from here on only forward to the list-level actions, which handle the
        /// selection and the empty case.
        /// </summary>
        private void BT_TB_Play_Click(object sender, RoutedEventArgs e)
        {
            PlaySelectedReplays();
        }

        private void BT_TB_Play_Custom_Click(object sender, RoutedEventArgs e)
        {
            PlaySelectedReplays(true);
        }

        private void BT_TB_ShowDetails_Click(object sender, RoutedEventArgs e)
        {
            ShowDetailsOfSelectedReplays();
        }

        private void BT_TB_Delete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedReplays();
        }

        private void BT_TB_AddToFavorites_Click(object sender, RoutedEventArgs e)
        {
            AddSelectedReplaysToFavorites();
        }

        private void BT_TB_RemoveFromFavorites_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedReplaysFromFavorites();
        }

        private void BT_TB_ShowFileOnDisk_Click(object sender, RoutedEventArgs e)
        {
            ShowSelectedReplaysInFolder();
        }

        private void BT_TB_CopyFilename_Click(object sender, RoutedEventArgs e)
        {
            CopyFilenameToClipboard(GetCurrentReplays());
        }

        private void BT_TB_Rename_Click(object sender, RoutedEventArgs e)
        {
            RenameReplays();
        }

        private void BT_TB_ExportReplay_Click(object sender, RoutedEventArgs e)
        {
            ExportReplays();
        }

        private void BT_TB_GetStats_Click(object sender, RoutedEventArgs e)
        {
            ShowStatsOfReplays();
        }

        #endregion

        #region DataGrids

        #region Sorting

        /// <summary>
        /// A column with no sort direction yet is marked Ascending. The DataGrid's built-in sort
        /// then runs and turns an Ascending column to Descending, so a first click on an unsorted
        /// column sorts it descending.
        /// </summary>
        private void DG_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            e.Column.SortDirection = e.Column.SortDirection ?? ListSortDirection.Ascending;
        }

        #endregion

        #region ColumnReordered

        /// <summary>
        /// Mirrors a user's column move onto the other grid by position. This relies on both grids
        /// holding their columns in the same order, so the index from one grid names the same
        /// column in the other.
        /// </summary>
        private void DG_Favorites_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            //Get the indexes of the columns which were changed and set the DisplayIndex to the new one.
            DG_Replays.Columns[DG_Favorites.Columns.IndexOf(e.Column)].DisplayIndex = e.Column.DisplayIndex;
        }

        private void DG_Replays_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            //Get the indexes of the columns which were changed and set the DisplayIndex to the new one.
            DG_Favorites.Columns[DG_Replays.Columns.IndexOf(e.Column)].DisplayIndex = e.Column.DisplayIndex;
        }

        #endregion

        #region MouseWheel

        /// <summary>
        /// The grid's ScrollViewer is looked up in the visual tree on the first wheel event and
        /// cached in sv_replays, so later events skip the search.
        /// </summary>
        private void DG_Replays_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sv_replays == null)
                sv_replays = WRACalc.GetVisualChild<ScrollViewer>(DG_Replays);
            HandleDatagridMouseWheel(sv_replays, e);
        }

        /// <summary>
        /// Same lazy lookup as for the replays grid, cached separately in sv_favorites.
        /// </summary>
        private void DG_Favorites_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sv_favorites == null)
                sv_favorites = WRACalc.GetVisualChild<ScrollViewer>(DG_Favorites);
            HandleDatagridMouseWheel(sv_favorites, e);
        }

        #endregion

        #region MouseDoubleClick

        /// <summary>
        /// A double-click plays the first selected replay, like the play button.
        /// </summary>
        private void DG_Replays_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlaySelectedReplays();
        }

        #endregion

        #region ContexMenu

        /// <summary>
        /// GetCurrentDataGrid is called twice here; the null check keeps the action from running
        /// when no grid is active.
        /// </summary>
        private void CM_DG_SelectAll_Click(object sender, RoutedEventArgs e)
        { if (WRACalc.GetCurrentDataGrid(this) != null) WRACalc.GetCurrentDataGrid(this).SelectAll(); }

        private void CM_DG_UnselectAll_Click(object sender, RoutedEventArgs e)
        { if (WRACalc.GetCurrentDataGrid(this) != null) WRACalc.GetCurrentDataGrid(this).UnselectAll(); }

        #endregion

        #region ContextMenuOpening

        /// <summary>
        /// Stores the grid whose menu is opening in currentdg_replays, which every player and clan
        /// link handler below reads. The menu must therefore open on a grid before any of those
        /// handlers can find players.
        /// </summary>
        private void DG_Replays_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // "Select all" is disabled once every row is selected. Example: with 5 of 5 rows
            // selected it is disabled, and with 4 of 5 it is enabled.
            currentdg_replays = (DataGrid)sender;
            /* "Select all" item */
            WRACalc.GetMenuItemFromItemCollection(this, "CM_DG", "CM_DG_SelectAll").IsEnabled = currentdg_replays.SelectedItems.Count < currentdg_replays.Items.Count;
            /* "Clan" item */
            //If it returns true, then there is at least one replay with clan attribute, hence enable the clan menu item.
            WRACalc.GetMenuItemFromItemCollection(this, "CM_DG", "CM_DG_Item_Clan").IsEnabled = WRACalc.CheckSelectedReplayPlayerHasClan(currentdg_replays);
        }

        #endregion

        #region HandleClick

        #region Player
        /// <summary>
        /// Each player handler passes the settings and the players from the selected rows of
        /// currentdg_replays to one WRAWeb method, which opens the matching web profile.
        /// </summary>
        private void CM_DG_Player_OfficialProfile_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WG(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_vBAddict_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_vBAddict(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_Noobmeter_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_Noobmeter(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_Feldzug_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_Feldzug(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_Wotlabs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTLabs(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_Wotnews_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_Wotnews(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_WoTcs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTcs(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_WoTStats_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTStats(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_WoTInfo_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTInfo(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Player_WoTLife_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTLife(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Replay_Player_WotreplaysCom_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Replay_Player_WotreplaysCom(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        #endregion

        #region Clan
        /// <summary>
        /// Clan handlers work the same way as the player handlers, passing players to the WRAWeb
        /// clan methods, which take the clan from each player.
        /// </summary>
        private void CM_DG_Clan_OfficialProfile_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WG(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Clan_vBAddict_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_vBAddict(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Clan_Noobmeter_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_Noobmeter(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Clan_Wotlabs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTLabs(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Clan_Wotnews_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_Wotnews(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Clan_WoTcs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTcs(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Clan_WoTInfo_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTInfo(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Clan_WoTLife_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTLife(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }

        private void CM_DG_Replay_Clan_WotreplaysCom_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Replay_Clan_WotreplaysCom(settings, WRACalc.GetPlayersFromSelectedReplays(currentdg_replays));
        }
        #endregion

        #endregion

        #endregion

        #region Command Handler

        /// <summary>
        /// Used for commands that are enabled regardless of the tab or selection.
        /// </summary>
        private void GenericCommand_AlwaysCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PlayCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PlaySelectedReplays();
        }

        private void PlayCustomExeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PlaySelectedReplays(true);
        }

        private void ShowDetailsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowDetailsOfSelectedReplays();
        }

        private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteSelectedReplays();
        }

        private void AddToFavoritesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AddSelectedReplaysToFavorites();
        }

        /// <summary>
        /// Adding to favorites is only possible on the replays tab (index 0).
        /// </summary>
        private void AddToFavoritesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TabControl_DG.SelectedIndex == 0;
        }

        private void RemoveFromFavoritesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RemoveSelectedReplaysFromFavorites();
        }

        /// <summary>
        /// Removing from favorites is only possible on the favorites tab (index 1).
        /// </summary>
        private void RemoveFromFavoritesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = TabControl_DG.SelectedIndex == 1;
        }

        private void CopyFilenameCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyFilenameToClipboard(GetCurrentReplays());
        }

        private void ShowOnDiskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowSelectedReplaysInFolder();
        }

        private void ExportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportReplays();
        }

        private void GetStatsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowStatsOfReplays();
        }

        /// <summary>
        /// These three commands pass an explicit index to GetCurrentReplays, 2, 0 or 1, instead of
        /// using the active tab.
        /// </summary>
        private void GetStats_BothCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowStatsOfReplays(GetCurrentReplays(2));
        }

        private void GetStats_ReplaysCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowStatsOfReplays(GetCurrentReplays(0));
        }

        private void GetStats_FavoritesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowStatsOfReplays(GetCurrentReplays(1));
        }

        private void GetChatCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadChatWithWorker();
        }

        private void RenameCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RenameReplays();
        }

        /// <summary>
        /// Uses the overload of GetPlayersFromSelectedReplays that takes the window, so it does not
        /// depend on currentdg_replays having been set by a context menu.
        /// </summary>
        private void Player_OfficialProfileCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WRAWeb.Open_Player_WG(settings, WRACalc.GetPlayersFromSelectedReplays(this));
        }

        #endregion

        #region Button_Click

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            StartShutdownWorker();
        }

        private void BT_LoadChat_Click(object sender, RoutedEventArgs e)
        {
            LoadChatWithWorker();
        }

        #endregion

        #region DragAndDrop

        private void DTB_Folder_Replays_Drop(object sender, DragEventArgs e)
        {
        }

        private void GroupBox_DragEnter(object sender, DragEventArgs e)
        {
        }

        #endregion

        #endregion
    }
}
