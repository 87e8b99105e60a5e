/*
 * Fills the filter option lists with display names and with counts taken over the replay and
 * favorite lists, keeps player and clan search lists, switches grouping of the replay and favorite
 * grids, and drives the check, uncheck and invert menus of the filter grids. Most handlers read or
 * change the shared filtersettings object. The filter menu handlers act on currentdg, which only
 * the menu-opening handler sets, so a grid's menu must open before its items are used. The log
 * view splits the log text into rows, and the progress button asks three workers to cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using System.Windows.Input;


namespace WRA {
    public partial class MainWindow : Window {
		#region FILTER
        /// <summary>
        /// Changes fs in place and returns that same instance. For each category it sets Name from
        /// lang and sets Count to the number of replays whose matching field equals the item ID.
        /// Union drops replays that compare equal, so a replay found in both Replays and Favorites
        /// is counted once. Each loop scans every replay for every item.
        /// </summary>
        public FilterSettings SetFilterItemNames(FilterSettings fs, Lang lang, Settings settings) {
            List<Replay> allReplays = Replays.Union(Favorites).ToList();

            //Count occurances of each entry in replay-list and set name
            foreach (var fi in fs.Gamemodes) {
                fi.Name = lang.GetGameModeName(fi.ID);
                fi.Count = allReplays.Count(x => x.GameMode.ID == fi.ID);
            }
            foreach (var fi in fs.Results) {
                fi.Name = lang.GetResultName(fi.ID);
                fi.Count = allReplays.Count(x => x.Result.ID == fi.ID);
            }
            foreach (var fi in fs.Nations) {
                fi.Name = lang.GetNationName(fi.ID);
                fi.Count = allReplays.Count(x => x.Player.Tank.Nation.ID == fi.ID);
            }
            foreach (var fi in fs.Maps) {
                // A map ID that starts with a digit shows only its localized name. Any other ID
                // gets itself appended, so ID "abc" becomes "<name> (abc)".
                fi.Name = WRACalc.StringStartsWithDigit(fi.ID) ? lang.GetMapName(fi.ID) : String.Format("{0} ({1})", lang.GetMapName(fi.ID), fi.ID);
                fi.Count = allReplays.Count(x => x.Map.ID == fi.ID);
            }
            foreach (var fi in fs.Tanks) {
                fi.Name = lang.GetTankName(fi.ID, settings.UseShortTankNames);
                fi.Count = allReplays.Count(x => x.Player.Tank.ID == fi.ID);
            }
            foreach (var fi in fs.RampageTanks02) {
                fi.Name = lang.GetTankName(fi.ID, settings.UseShortTankNames);
                fi.Count = allReplays.Count(x => x.Player.RampageTank02.Tank.ID == fi.ID);
            }
            foreach (var fi in fs.RampageTanks03) {
                fi.Name = lang.GetTankName(fi.ID, settings.UseShortTankNames);
                fi.Count = allReplays.Count(x => x.Player.RampageTank03.Tank.ID == fi.ID);
            }
            foreach (var fi in fs.Players) {
                fi.Name = fi.ID;
                fi.Count = allReplays.Count(x => x.Player.Name == fi.ID);
            }
            foreach (var fi in fs.Killers) {
                fi.Name = fi.ID;
                fi.Count = allReplays.Count(x => x.Player.Killer.Name == fi.ID);
            }
            foreach (var fi in fs.Clans) {
                fi.Name = fi.ID;
                fi.Count = allReplays.Count(x => x.Player.Clan == fi.ID);
            }
            foreach (var fi in fs.Tiers) {
                // The ID is padded with zeros to ten characters so that sorting the grid by Name
                // orders tiers by number. For example, "8" becomes "0000000008", which sorts
                // before "0000000010", whereas plain "10" would sort before "8".
                fi.Name = fi.ID.PadLeft(10, '0');
                // The count compares the tier's unpadded text with the ID, so padding affects only
                // the displayed name.
                fi.Count = allReplays.Count(x => x.Player.Tank.Info.Tier.ToString() == fi.ID);
            }
            foreach (var fi in fs.Classes) {
                fi.Name = lang.GetTankClassName(fi.ID);
                fi.Count = allReplays.Count(x => x.Player.Tank.Info.ClassID == fi.ID);
            }
            foreach (var fi in fs.MasteryBadges) {
                fi.Name = lang.GetMasteryBadgeName(fi.ID);
                fi.Count = allReplays.Count(x => x.Player.MasteryBadge.ToString() == fi.ID);
            }
            foreach (var fi in fs.MarksOnGun) {
                fi.Name = lang.GetMarksOnGunName(fi.ID);
                fi.Count = allReplays.Count(x => x.Player.MarksOnGun.ID.ToString() == fi.ID);
            }
            foreach (var fi in fs.Gametypes) {
                fi.Name = lang.GetBattleTypeName(fi.ID);
                fi.Count = allReplays.Count(x => x.Battle.TypeID == fi.ID);
            }
            foreach (var fi in fs.DeathReasons) {
                fi.Name = lang.GetDeathReasonName(fi.ID);
                fi.Count = allReplays.Count(x => x.Player.DeathReasonID == fi.ID);
            }
            foreach (var fi in fs.FinishReasons) {
                fi.Name = lang.GetFinishReasonName(fi.ID);
                fi.Count = allReplays.Count(x => x.Result.ReasonID == fi.ID);
            }
            foreach (var fi in fs.PersonalMissions) {
                // An empty mission ID gets an empty name. Any other ID shows its SecondaryID in
                // brackets before the localized name, as "[x] name".
                fi.Name = !String.IsNullOrEmpty(fi.ID) ? String.Format("[{0}] {1}", fi.SecondaryID, lang.GetPersonalMissionName(fi.ID)) : "";
                fi.Count = allReplays.Count(x => x.Player.PersonalMission.ID == fi.ID);
            }
            foreach (var fi in fs.Achievements) {
                fi.Name = lang.GetAchievementName(fi.ID, fi.Rank);
                // A replay counts only if one of its achievements matches both the ID and the
                // rank, so each rank of one achievement has its own count.
                fi.Count = allReplays.Count(x => x.Player.Achievements.Any(y => y.ID == fi.ID && y.NumericalValue == fi.Rank));
            }
            foreach (var fval in fs.SingleStatEntries) {
                // Single stat entries get only a name, taken from the header of the replay column
                // with the same SortMemberPath. Entries with no such column show their ID inside
                // double angle brackets, and no count is set for any of them.
                if (DG_Replays.Columns.Any(x => x.SortMemberPath == fval.ID))
                    fval.Name = DG_Replays.Columns.First(x => x.SortMemberPath == fval.ID).Header.ToString();
                else
                    fval.Name = String.Format("<<{0}>>", fval.ID);
            }

            return fs;
        }
        /// <summary>
        /// Copies the Type of the settings column with the same SortMemberPath onto each single
        /// stat entry. Entries with no matching column keep the type they already had.
        /// </summary>
        private void SetSingleStatEntriesGroups(FilterSettings fs) {
            WRALog.WriteInfo("Setting type for each single stat entry in filtersettings");
            foreach (var fv in fs.SingleStatEntries) {
                if (settings.Columns.Any(x => x.SortMemberPath == fv.ID)) {
                    fv.Type = settings.Columns.First(x => x.SortMemberPath == fv.ID).Type;
                }
            }
        }
        /// <summary>
        /// Sorts every filter grid by Name, ascending, except mastery badges, which sort by ID. The
        /// tier grid relies on the zero padding set in SetFilterItemNames.
        /// </summary>
        public void UpdateFilterDataGridsSortDescriptions() {
            WRALog.WriteInfo("Sorting filtersettings data grids by name");
            WRACalc.SetDataGridSortDescription(DG_Filter_Achievements, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Clans, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Classes, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_DeathReasons, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_FinishReasons, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Killers, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Gametypes, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Gamemodes, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_MarksOnGun, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Maps, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_MasteryBadges, "ID", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Nations, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Players, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Results, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Tanks, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_Tiers, "Name", ListSortDirection.Ascending);
            WRACalc.SetDataGridSortDescription(DG_Filter_PersonalMissions, "Name", ListSortDirection.Ascending);
        }
        /// <summary>
        /// Whitespace-only input is ignored. Any other text is added exactly as typed, with no
        /// duplicate check. The box is then cleared and refocused for the next entry.
        /// </summary>
        private void Filter_AddPlayerToSearchList() {
            string idtoadd = TB_Filter_SearchList_Player_AddBox.Text;
            if (!String.IsNullOrWhiteSpace(idtoadd)) {
                filtersettings.SearchList_Player.Add(new FilterItem(idtoadd));
                TB_Filter_SearchList_Player_AddBox.Clear();
                TB_Filter_SearchList_Player_AddBox.Focus();
            }
        }
        /// <summary>
        /// Removes the first selected item and then calls itself until nothing is selected. It
        /// therefore ends only once removed items leave the grid's selection.
        /// </summary>
        private void Filter_RemovePlayerFromSearchList() {
            if (DG_Filter_SearchList_Player.SelectedItems.Count > 0) {
                filtersettings.SearchList_Player.Remove(DG_Filter_SearchList_Player.SelectedItems[0] as FilterItem);
                Filter_RemovePlayerFromSearchList();
            }
        }
        private void BT_Filter_SearchList_Player_Click(object sender, RoutedEventArgs e) {
            Filter_AddPlayerToSearchList();
        }
        private void TB_Filter_SearchList_Player_AddBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return)
                Filter_AddPlayerToSearchList();
        }
        private void DG_Filter_SearchList_Player_KeyDown(object sender, KeyEventArgs e) {
            // Keys that come from a TextBox are skipped, so Delete or Backspace while editing text
            // does not remove rows. Marking the event handled stops other handlers from acting on
            // the key.
            if ((e.Key == Key.Delete || e.Key == Key.Back) && e.OriginalSource.GetType() != typeof(TextBox)) {
                Filter_RemovePlayerFromSearchList();
                e.Handled = true;
            }
        }
        private void CM_Filter_SearchList_Player_MenuItem_Delete_Click(object sender, RoutedEventArgs e) {
            Filter_RemovePlayerFromSearchList();
        }

        /// <summary>
        /// Works like the player version, but clears the box by setting its Text and does not move
        /// focus back to it.
        /// </summary>
        private void Filter_AddClanToSearchList() {
            string tagtoadd = TB_Filter_SearchList_Clan_AddBox.Text;
            if (!String.IsNullOrWhiteSpace(tagtoadd)) {
                filtersettings.SearchList_Clan.Add(new FilterItem(tagtoadd));
                TB_Filter_SearchList_Clan_AddBox.Text = "";
            }
        }
        private void Filter_RemoveClanFromSearchList() {
            if (DG_Filter_SearchList_Clan.SelectedItems.Count > 0) {
                filtersettings.SearchList_Clan.Remove(DG_Filter_SearchList_Clan.SelectedItems[0] as FilterItem);
                Filter_RemoveClanFromSearchList();
            }
        }
        private void BT_Filter_SearchList_Clan_Click(object sender, RoutedEventArgs e) {
            Filter_AddClanToSearchList();
        }
        private void TB_Filter_SearchList_Clan_AddBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return)
                Filter_AddClanToSearchList();
        }
        private void DG_Filter_SearchList_Clan_KeyDown(object sender, KeyEventArgs e) {
            if ((e.Key == Key.Delete || e.Key == Key.Back) && e.OriginalSource.GetType() != typeof(TextBox)) {
                Filter_RemoveClanFromSearchList();
                e.Handled = true;
            }
        }
        private void CM_Filter_SearchList_Clan_MenuItem_Delete_Click(object sender, RoutedEventArgs e) {
            Filter_RemoveClanFromSearchList();
        }
		#endregion FILTER
		
		#region Grouping Replays
        /// <summary>
        /// Reads settings.GroupReplays rather than the checkbox itself. When grouping is on, both
        /// grids are grouped by the chosen property. When it is off, both grids are cleared, but
        /// only if the replay grid has a grouping.
        /// </summary>
        private void CB_Settings_GroupReplays_Click(object sender, RoutedEventArgs e) {
            if (settings.GroupReplays) {
                SetDataGridGrouping(DG_Replays, (string)CB_Grouping_Property.SelectedValue);
                SetDataGridGrouping(DG_Favorites, (string)CB_Grouping_Property.SelectedValue);
            }
            else if (!settings.GroupReplays && DG_Replays.Items.GroupDescriptions.Count > 0) {
                DG_Replays.Items.GroupDescriptions.Clear();
                DG_Favorites.Items.GroupDescriptions.Clear();
            }
        }
        /// <summary>
        /// A new property is applied only while grouping is on. Otherwise the choice waits until
        /// the grouping checkbox is next clicked.
        /// </summary>
        private void CB_Grouping_Property_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (settings.GroupReplays) {
                SetDataGridGrouping(DG_Replays, (string)CB_Grouping_Property.SelectedValue);
                SetDataGridGrouping(DG_Favorites, (string)CB_Grouping_Property.SelectedValue);
            }
        }
        /// <summary>
        /// Clearing first leaves exactly one level of grouping, by the given property path.
        /// </summary>
        private void SetDataGridGrouping(DataGrid dg, string prop) {
            dg.Items.GroupDescriptions.Clear();
            dg.Items.GroupDescriptions.Add(new PropertyGroupDescription(prop));
        }
        /// <summary>
        /// Returns the SortMemberPath of each replay column, in column order, so any grouping
        /// choice is a property path that the grid already sorts by.
        /// </summary>
        private List<string> GetPossibleGroupingProperties() {
            List<string> possibleproperties = new List<string>();

            foreach (var col in DG_Replays.Columns) {
                possibleproperties.Add(col.SortMemberPath);
            }

            return possibleproperties;
        }
		#endregion | Grouping Replays |	
		
		#region Filter ContextMenu
        /// <summary>
        /// Stores the grid whose menu opened in currentdg for the menu item handlers. The grid's
        /// ItemsSource must be a List of FilterItem, or the cast throws. The first menu entry is
        /// enabled only if some item is unchecked, and the second only if some item is checked.
        /// </summary>
        private void DG_Filter_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            currentdg = (DataGrid)sender;
            List<FilterItem> currentli = (List<FilterItem>)currentdg.ItemsSource;

            ContextMenu cm = ((ContextMenu)Resources["CMenu_Filter"]);
            ((MenuItem)cm.Items[0]).IsEnabled = currentli.Any(x => !x.PassesFilter);
            ((MenuItem)cm.Items[1]).IsEnabled = currentli.Any(x => x.PassesFilter);
        }
        /// <summary>
        /// Sets PassesFilter on every item of the grid whose menu opened last.
        /// </summary>
        private void CMItem_Filter_CheckAll_Click(object sender, RoutedEventArgs e) {
            foreach (FilterItem fi in currentdg.ItemsSource)
                fi.PassesFilter = true;
        }
        private void CMItem_Filter_UncheckAll_Click(object sender, RoutedEventArgs e) {
            foreach (FilterItem fi in currentdg.ItemsSource)
                fi.PassesFilter = false;
        }
        /// <summary>
        /// Flips each item on its own, so checked and unchecked items trade places.
        /// </summary>
        private void CMItem_Filter_InvertCheckedItems_Click(object sender, RoutedEventArgs e) {
            foreach (FilterItem fi in currentdg.ItemsSource) 
                fi.PassesFilter = !fi.PassesFilter;
        }
		#endregion | Filter ContextMenu |	
		
		#region | SINGLE STAT FILTER CONTEXTMENU |
		/// <summary>
		/// Each entry is enabled only when it would change something: uncheck needs at least one
		/// filtering entry, and check needs at least one that is not filtering.
		/// </summary>
		private void DG_Filter_SingleEntryStats_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            CMItem_UncheckAll_Single.IsEnabled = filtersettings.SingleStatEntries.Any(x => x.IsFiltering);
            CMItem_CheckAll_Single.IsEnabled = filtersettings.SingleStatEntries.Any(x => !x.IsFiltering);
        }
        /// <summary>
        /// These three handlers act on filtersettings directly, not through currentdg, so they
        /// always apply to the single stat entries.
        /// </summary>
        private void CMItem_InvertCheckedItems_Single_Click(object sender, RoutedEventArgs e) {
            foreach (FilterValue fval in filtersettings.SingleStatEntries) {
                fval.IsFiltering = !fval.IsFiltering;
            }
        }
        private void CMItem_CheckAll_Single_Click(object sender, RoutedEventArgs e) {
            foreach (FilterValue fval in filtersettings.SingleStatEntries) {
                fval.IsFiltering = true;
            }
        }
        private void CMItem_UncheckAll_Single_Click(object sender, RoutedEventArgs e) {
            foreach (FilterValue fval in filtersettings.SingleStatEntries) {
                fval.IsFiltering = false;
            }
        }
		#endregion | SINGLE STAT FILTER CONTEXTMENU |

		#region | LOG |
        private void BT_Log_Update_Click(object sender, RoutedEventArgs e) {
            UpdateLogRTB();
        }
        private void BT_Log_CopyToClipboard_Click(object sender, RoutedEventArgs e) {
            CopyLogToClipboard();
        }
        /// <summary>
        /// Copies the whole log text. If anything throws, the error is written to the log and a
        /// message box tells the user.
        /// </summary>
        private void CopyLogToClipboard() {
            try {
                Clipboard.SetText(WRALog.ReadLog());
            }
            catch (Exception ex) {
                WRALog.WriteError(ex);
                MessageBox.Show(Properties.Strings.MSG_Error_CopyToClipboard, Properties.Strings.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Each non-empty line must hold two bracketed fields followed by text, as in "[t] [INFO]
        /// started", which gives timestamp "t", level "INFO" and message "started". A non-empty
        /// line without these brackets makes Substring throw. The parsed rows replace the grid's
        /// ItemsSource each time.
        /// </summary>
        private void UpdateLogRTB() {
            List<LogItem> lis = new List<LogItem>();
            // Splitting on '\n' leaves any '\r' at the end of each line, which is stripped when
            // the item is built.
            string[] lines = WRALog.ReadLog().Split('\n');
            foreach (String linestr in lines) {
                if (linestr.Length > 0) {
                    int openBracket = linestr.IndexOf('[');
                    int closeBracket = linestr.IndexOf(']');
                    String timestamp = linestr.Substring(openBracket + 1, closeBracket - openBracket - 1);
                    // Both searches start past the first pair, so the second bracketed field is
                    // found even if the same characters occur later in the message.
                    openBracket = linestr.IndexOf('[', openBracket + 1);
                    closeBracket = linestr.IndexOf(']', closeBracket + 1);
                    String level = linestr.Substring(openBracket + 1, closeBracket - openBracket - 1);
                    // Starting two characters after the second closing bracket skips the bracket
                    // and the single separator before the message.
                    String line = linestr.Substring(closeBracket + 2);
                    lis.Add(new LogItem(timestamp, level, line.Replace("\r", "")));
                }
            }
            DG_Log.ItemsSource = lis;
        }
		#endregion | LOG |

		#region | PROGRESS |
        /// <summary>
        /// One click asks all three workers to cancel, whichever of them is running.
        /// </summary>
        private void BT_Progress_Cancel_Click(object sender, RoutedEventArgs e) {
            worker.CancelAsync();
            worker_chat.CancelAsync();
            worker_stats.CancelAsync();
        }
		#endregion | PROGRESS |
    }
}
