/*
 * Backs the settings and filter tabs of the main window. The subfolder checkboxes reload replays
 * once the user confirms, and the column context menu sets the visibility of every column at once.
 * ApplyFilter installs ReplayFilter as the predicate on the default views of Replays and
 * Favorites. WPF then calls ReplayFilter for each replay, and it reads the shared filtersettings
 * field on every call. UpdateFilterRes brings the pick lists in filtersettings in line with the
 * loaded replays, and UpdateFilter then names and sorts those lists. PassesSingleFilter judges one
 * numeric stat against up to two operator and value slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shell;
using System.Windows.Threading;
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System.ComponentModel.Design;

namespace WRA
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void CB_IncludeSubfolders_Replays_Click(object sender, RoutedEventArgs e)
        {

            // Only a Yes answer reloads. This handler passes true in the first flag of
            // LoadReplays, where the favorites handler passes it in the second.
            if (MessageBox.Show(Properties.Strings.MSG_Settings_IncludeSubfoldersChanged_Replays, "", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                LoadReplays(true, false, false, false);
            }
        }
        private void CB_IncludeSubfolders_Favorites_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Strings.MSG_Settings_IncludeSubfoldersChanged_Favorites, "", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                LoadReplays(false, true, false, false);
            }
        }

        #region " Settings (Tab) "

        private void CMItem_Settings_CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Every flag is set before UpdateColumnVisibility runs, so it is called once for the
            // whole batch.
            foreach (ColumnData cd in settings.Columns)
            {
                cd.IsVisible = true;
            }
            UpdateColumnVisibility();
        }

        private void CMItem_Settings_UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ColumnData cd in settings.Columns)
            {
                cd.IsVisible = false;
            }
            UpdateColumnVisibility();
        }

        private void CMItem_Settings_InvertCheckedItems_Click(object sender, RoutedEventArgs e)
        {
            foreach (ColumnData cd in settings.Columns)
            {
                // Each column is flipped on its own, so a mix of visible and hidden columns swaps
                // its states rather than becoming uniform.
                cd.IsVisible = !cd.IsVisible;
            }
            UpdateColumnVisibility();
        }

        #endregion

        #region " Filter (Tab) "

        private void BT_Filter_Update_Click(object sender, RoutedEventArgs e)
        {
            UpdateFilter();
        }
        private void BT_Filter_Apply_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilter();
        }
        private void BT_Filter_Reset_Click(object sender, RoutedEventArgs e)
        {
            ResetFilter(filtersettings);
        }

        private bool ReplayFilter(object o)
        {
            // The collection view calls this for each item, and the first criterion that rejects
            // returns false. The order of the checks only affects how much work is done.
            Replay r = o as Replay;


            // With false, only complete replays pass, and with true only incomplete ones. Any
            // value other than true or false lets both through, and the same pattern holds for the
            // premium, survived and tank-locked pairs below.
            if (filtersettings.IncompleteReplays == false && r.IsIncomplete) return false;
            if (filtersettings.IncompleteReplays == true && !r.IsIncomplete) return false;

            if (filtersettings.PremiumAccount == true && r.Player.IsPremium == false) return false;
            if (filtersettings.PremiumAccount == false && r.Player.IsPremium == true) return false;

            // Survival is not tested on incomplete replays, so they pass this pair whatever the
            // setting.
            if (filtersettings.Survived == false && r.Player.IsAlive == true && !r.IsIncomplete) return false;
            if (filtersettings.Survived == true && r.Player.IsAlive == false && !r.IsIncomplete) return false;
            if (filtersettings.IsTankLocked == false && r.Battle.IsTankLocked == true) return false;
            if (filtersettings.IsTankLocked == true && r.Battle.IsTankLocked == false) return false;
            if (r.Battle.StartTime < filtersettings.Date_Start) return false;
            // Adding one day makes the end date inclusive. For example, a Date_End of the 10th at
            // 00:00 gives an EndTime of the 11th at 00:00, so a battle on the 10th at 23:59
            // passes.
            DateTime EndTime = filtersettings.Date_End.AddDays(1);
            if (r.Battle.StartTime > EndTime) return false;

            if (filtersettings.Platoon.Platoon == false && r.Platoon.Count > 0) return false;
            if (filtersettings.Platoon.Platoon == true)
            {
                if (r.Platoon.Count == 0)
                {
                    return false;
                }
                else
                {
                    // With only Players_2 set, just platoons of 2 pass, and with only Players_3
                    // set, just platoons of 3. With both set, any non-empty platoon passes. With
                    // neither set, counts 2 and 3 are rejected and other counts such as 1 pass.
                    if (filtersettings.Platoon.Players_2 == false && r.Platoon.Count == 2) return false;
                    if (filtersettings.Platoon.Players_2 == true && filtersettings.Platoon.Players_3 == false && r.Platoon.Count != 2) return false;

                    if (filtersettings.Platoon.Players_3 == false && r.Platoon.Count == 3) return false;
                    if (filtersettings.Platoon.Players_3 == true && filtersettings.Platoon.Players_2 == false && r.Platoon.Count != 3) return false;                 
                }
            }
            else
            {
                if (filtersettings.Platoon.Platoon == false)
                {
                    if (r.Platoon.Count > 0) return false;
                }
            }

            // Only entries with IsFiltering are checked. A suffix of "s" reads the stat as a time
            // span in seconds, and both kinds compare the absolute value, so -90 s is tested as
            // 90.
            foreach (FilterValue fval in filtersettings.SingleStatEntries)
            {
                if (fval.IsFiltering)
                {
                    if (fval.Suffix == "s")
                    {
                        if (!PassesSingleFilter(Math.Abs(WRACalc.EvalTimeSpan(r, fval.ID).TotalSeconds), fval)) return false;
                    }
                    else
                    {
                        if (!PassesSingleFilter(Math.Abs(WRACalc.EvalDouble(r, fval.ID)), fval)) return false;
                    }
                }
            }

            // A replay passes a list only if its value has an item there that has PassesFilter
            // set. A value with no item at all is rejected, so the lists must already hold every
            // value present, which UpdateFilterRes provides.
            if (!filtersettings.Clans.Any(x => x.Name == r.Player.Clan && x.PassesFilter)) return false;
            if (!filtersettings.Classes.Any(x => x.ID == r.Player.Tank.Info.ClassID && x.PassesFilter)) return false;
            if (!filtersettings.DeathReasons.Any(x => x.ID == r.Player.DeathReasonID && x.PassesFilter)) return false;
            if (!filtersettings.FinishReasons.Any(x => x.ID == r.Result.ReasonID && x.PassesFilter)) return false;
            if (!filtersettings.Gamemodes.Any(x => x.ID == r.GameMode.ID && x.PassesFilter)) return false;
            if (!filtersettings.Gametypes.Any(x => x.ID == r.Battle.TypeID && x.PassesFilter)) return false;
            // The killer is checked only for dead players, which matches UpdateFilterRes adding
            // killer items only from replays where the player died.
            if (!r.Player.IsAlive && !filtersettings.Killers.Any(x => x.Name == r.Player.Killer.Name && x.PassesFilter)) return false;
            if (!filtersettings.Maps.Any(x => x.ID == r.Map.ID && x.PassesFilter)) return false;
            if (!filtersettings.MarksOnGun.Any(x => x.ID == r.Player.MarksOnGun.ID.ToString() && x.PassesFilter)) return false;
            if (!filtersettings.MasteryBadges.Any(x => x.ID == r.Player.MasteryBadge.ToString() && x.PassesFilter)) return false;
            if (!filtersettings.Nations.Any(x => x.ID == r.Player.Tank.Nation.ID && x.PassesFilter)) return false;
            if (!filtersettings.Players.Any(x => x.Name == r.Player.Name && x.PassesFilter)) return false;
            // Replays with an empty result ID skip this check, because UpdateFilterRes adds no
            // item for an empty result.
            if (!filtersettings.Results.Any(x => x.ID == r.Result.ID && x.PassesFilter) && !string.IsNullOrEmpty(r.Result.ID)) return false;
            if (!filtersettings.Tanks.Any(x => x.ID == r.Player.Tank.ID && x.PassesFilter)) return false;
            // The two rampage tank lists filter only while their own flags are on.
            if (filtersettings.FilterRampageTanks02 && !filtersettings.RampageTanks02.Any(x => x.ID == r.Player.RampageTank02.Tank.ID && x.PassesFilter)) return false;
            if (filtersettings.FilterRampageTanks03 && !filtersettings.RampageTanks03.Any(x => x.ID == r.Player.RampageTank03.Tank.ID && x.PassesFilter)) return false;
            
            if (!filtersettings.Tiers.Any(x => x.ID == r.Player.Tank.Info.Tier.ToString() && x.PassesFilter)) return false;
            // A mission passes if any of its items with that ID passes, whatever the reward name
            // those items carry as SecondaryID.
            if (!filtersettings.PersonalMissions.Any(x => r.Player.PersonalMission.ID == x.ID && x.PassesFilter)) return false;
            // Items are keyed by achievement ID and rank, so a passing item must match both.
            if (filtersettings.FilterAchievements && !filtersettings.Achievements.Any(x => r.Player.Achievements.Any(y => y.ID == x.ID && y.NumericalValue == x.Rank) && x.PassesFilter)) return false;

            // An empty search list imposes nothing. Otherwise the replay must contain at least one
            // of the listed players or clans.
            if (!filtersettings.SearchList_Player.Any(x => r.ContainsPlayer(x.ID)) && filtersettings.SearchList_Player.Count > 0) return false;
            if (!filtersettings.SearchList_Clan.Any(x => r.ContainsClan(x.ID)) && filtersettings.SearchList_Clan.Count > 0) return false;

            return true;

        }
        private bool PassesSingleFilter(double val, FilterValue fval)
        {
            // When exactly one slot is active, it decides alone. When both or neither are active,
            // ConnectionType decides, and it is compared with the localized And and Or texts, so
            // it must hold text from the current resources. Any other value rejects.
            if (fval.Slot01.IsActive && !fval.Slot02.IsActive)
            {
                return PassesSingleFilterWithSingleItem(val, fval.Suffix, fval.Slot01);
            }
            else if (!fval.Slot01.IsActive && fval.Slot02.IsActive)
            {
                return PassesSingleFilterWithSingleItem(val, fval.Suffix, fval.Slot02);
            }
            else if (fval.ConnectionType == Properties.Strings.Text_And)
            {
                if (PassesSingleFilterWithSingleItem(val, fval.Suffix, fval.Slot01) && PassesSingleFilterWithSingleItem(val, fval.Suffix, fval.Slot02)) return true;
            }
            else if (fval.ConnectionType == Properties.Strings.Text_Or)
            {
                if (PassesSingleFilterWithSingleItem(val, fval.Suffix, fval.Slot01) || PassesSingleFilterWithSingleItem(val, fval.Suffix, fval.Slot02)) return true;
            }
            return false;
        }
        /// <summary>
        /// Scales the raw stat into the unit shown to the user before comparing. A stat of 0.253
        /// with "%" becomes 25.3, and 2048 with "KB" becomes 2. "=" and "&lt;&gt;" compare doubles
        /// exactly. An unknown operator rejects.
        /// </summary>
        private bool PassesSingleFilterWithSingleItem(double val, string suffix, FilterValueSubItem fvsi)
        {
            double orgval = val;
            if (suffix == "%") orgval *= 100d;
            else if (suffix == WRAStatic.Suffix_Filter_Kb) orgval /= 1024d;

            if (fvsi.Operator == ">" && orgval > fvsi.Value) return true;
            if (fvsi.Operator == ">=" && orgval >= fvsi.Value) return true;
            if (fvsi.Operator == "=" && orgval == fvsi.Value) return true;
            if (fvsi.Operator == "<>" && orgval != fvsi.Value) return true;
            if (fvsi.Operator == "<=" && orgval <= fvsi.Value) return true;
            if (fvsi.Operator == "<" && orgval < fvsi.Value) return true;
            return false;
        }
        public void ApplyFilter(bool showoverlay = false)
        {
            // The overlay shows a text-only filtering message with the progress bar hidden and the
            // taskbar set to indeterminate.
            WRALog.WriteInfo(string.Format("Applying filter, showoverlay: {0}", showoverlay));
            if (showoverlay)
            {
                ProgressTB_Loading.Text = Properties.Strings.PopUp_Filtering;
                ProgressBar_Loading.Visibility = Visibility.Collapsed;
                Border_Loading.Visibility = Visibility.Visible;
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;              
                // Invoking an empty delegate at Background priority lets queued higher-priority
                // work, such as rendering, run first. This way the overlay appears before
                // filtering holds the UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            }
            WRALog.WriteInfo("Applying filter to Replays");
            // GetDefaultView returns the view shared by every binding to Replays. Setting Filter
            // refreshes it, which runs ReplayFilter over each replay.
            var viewReplays = System.Windows.Data.CollectionViewSource.GetDefaultView(Replays);
            viewReplays.Filter = ReplayFilter;
            DG_Replays.ItemsSource = viewReplays;
            
            WRALog.WriteInfo("Applying filter to favorites");
            var viewFavs = System.Windows.Data.CollectionViewSource.GetDefaultView(Favorites);
            viewFavs.Filter = ReplayFilter;
            DG_Favorites.ItemsSource = viewFavs;

            if (showoverlay)
            {
                // The overlay is put back into its loading-replays state so it can be reused for
                // loading.
                Border_Loading.Visibility = Visibility.Collapsed;
                ProgressTB_Loading.Text = Properties.Strings.PopUp_LoadingReplays;
                ProgressBar_Loading.Visibility = Visibility.Visible;
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            }
            UpdateDetails();

        }
        private void UpdateFilter()
        {
            // UpdateFilterRes changes filtersettings in place and returns it. The lists are
            // rebuilt before SetFilterItemNames runs, so new items also get names before the grids
            // are sorted again.
            filtersettings = SetFilterItemNames(UpdateFilterRes(filtersettings), lang, settings);
            UpdateFilterDataGridsSortDescriptions();
        }
        private void ResetFilter(FilterSettings filtersettings)
        {
            WRALog.WriteInfo("Resetting filtersettings to default");
            // The filtersettings parameter hides the field of the same name, and callers pass the
            // field. ApplyFilter always filters by the field, so resetting any other object would
            // not change the result.
            filtersettings.Reset();
            ApplyFilter();
        }



        public FilterSettings UpdateFilterRes(FilterSettings fs)
        {
            
            // Union drops replays that are equal under Replay's equality, so a replay found in
            // both collections is checked once.
            List<Replay> replays = Replays.Union(Favorites).ToList();
            
            //Remove unneeded filteritems
            fs.Gamemodes.RemoveAll(x => !replays.Any(y => y.GameMode.ID == x.ID));
            // Removal runs before adding, so items for values no longer loaded disappear while
            // surviving items keep their PassesFilter state.
            fs.Results.RemoveAll(x => !replays.Any(y => y.Result.ID == x.ID));
            fs.Nations.RemoveAll(x => !replays.Any(y => y.Player.Tank.Nation.ID == x.ID));
            fs.Maps.RemoveAll(x => !replays.Any(y => y.Map.ID == x.ID));
            fs.Tanks.RemoveAll(x => !replays.Any(y => y.Player.Tank.ID == x.ID));
            fs.RampageTanks02.RemoveAll(x => !replays.Any(y => y.Player.RampageTank02.Tank.ID == x.ID));
            fs.RampageTanks03.RemoveAll(x => !replays.Any(y => y.Player.RampageTank03.Tank.ID == x.ID));
            // Player, killer and clan items are matched by ID here, while ReplayFilter matches the
            // same lists by Name.
            fs.Players.RemoveAll(x => !replays.Any(y => y.Player.Name == x.ID));
            fs.Killers.RemoveAll(x => !replays.Any(y => y.Player.Killer.Name == x.ID));
            fs.Clans.RemoveAll(x => !replays.Any(y => y.Player.Clan == x.ID));
            fs.Tiers.RemoveAll(x => !replays.Any(y => y.Player.Tank.Info.Tier.ToString() == x.ID));
            fs.Classes.RemoveAll(x => !replays.Any(y => y.Player.Tank.Info.ClassID == x.ID));
            fs.MasteryBadges.RemoveAll(x => !replays.Any(y => y.Player.MasteryBadge.ToString() == x.ID));
            fs.MarksOnGun.RemoveAll(x => !replays.Any(y => y.Player.MarksOnGun.ID.ToString() == x.ID));
            fs.Gametypes.RemoveAll(x => !replays.Any(y => y.Battle.TypeID == x.ID));
            fs.DeathReasons.RemoveAll(x => !replays.Any(y => y.Player.DeathReasonID == x.ID));
            fs.FinishReasons.RemoveAll(x => !replays.Any(y => y.Result.ReasonID == x.ID));
            // Personal mission items are keyed by mission ID together with the reward name held in
            // SecondaryID.
            fs.PersonalMissions.RemoveAll(x => !replays.Any(y => y.Player.PersonalMission.ID == x.ID && y.Player.PersonalMission.RewardName == x.SecondaryID));
            // Achievement items are kept only if some replay has that achievement at that exact
            // rank.
            fs.Achievements.RemoveAll(x => !replays.Any(y => y.Player.Achievements.Any(z => z.ID == x.ID && z.NumericalValue == x.Rank)));

            //Add missing filteritems
            foreach (Replay replay in replays)
            {
                // Each check scans the whole list, so the work grows with the number of replays
                // times the number of items.
                if (!fs.Gamemodes.Any(x => x.ID == replay.GameMode.ID)) fs.Gamemodes.Add(new FilterItem(replay.GameMode.ID));
                // Empty result IDs and tank IDs get no item. Killers are added only when the
                // player died, which keeps every list in step with the exceptions in ReplayFilter.
                if (!fs.Results.Any(x => x.ID == replay.Result.ID) && !string.IsNullOrEmpty(replay.Result.ID)) fs.Results.Add(new FilterItem(replay.Result.ID));
                if (!fs.Nations.Any(x => x.ID == replay.Player.Tank.Nation.ID)) fs.Nations.Add(new FilterItem(replay.Player.Tank.Nation.ID));
                if (!fs.Maps.Any(x => x.ID == replay.Map.ID)) fs.Maps.Add(new FilterItem(replay.Map.ID));
                if (!fs.Tanks.Any(x => x.ID == replay.Player.Tank.ID) && !string.IsNullOrEmpty(replay.Player.Tank.ID)) fs.Tanks.Add(new FilterItem(replay.Player.Tank.ID, replay.Player.Tank.Nation.ID));
                if (!fs.RampageTanks02.Any(x => x.ID == replay.Player.RampageTank02.Tank.ID) && !string.IsNullOrEmpty(replay.Player.RampageTank02.Tank.ID)) fs.RampageTanks02.Add(new FilterItem(replay.Player.RampageTank02.Tank.ID, replay.Player.RampageTank02.Tank.Nation.ID));
                if (!fs.RampageTanks03.Any(x => x.ID == replay.Player.RampageTank03.Tank.ID) && !string.IsNullOrEmpty(replay.Player.RampageTank03.Tank.ID)) fs.RampageTanks03.Add(new FilterItem(replay.Player.RampageTank03.Tank.ID, replay.Player.RampageTank03.Tank.Nation.ID));
                if (!fs.Players.Any(x => x.ID == replay.Player.Name)) fs.Players.Add(new FilterItem(replay.Player.Name));
                if (!fs.Killers.Any(x => x.ID == replay.Player.Killer.Name) && !replay.Player.IsAlive) fs.Killers.Add(new FilterItem(replay.Player.Killer.Name));
                if (!fs.Clans.Any(x => x.ID == replay.Player.Clan)) fs.Clans.Add(new FilterItem(replay.Player.Clan));
                if (!fs.Tiers.Any(x => x.ID == replay.Player.Tank.Info.Tier.ToString())) fs.Tiers.Add(new FilterItem(replay.Player.Tank.Info.Tier.ToString()));
                if (!fs.Classes.Any(x => x.ID == replay.Player.Tank.Info.ClassID)) fs.Classes.Add(new FilterItem(replay.Player.Tank.Info.ClassID));
                if (!fs.MasteryBadges.Any(x => x.ID == replay.Player.MasteryBadge.ToString())) fs.MasteryBadges.Add(new FilterItem(replay.Player.MasteryBadge.ToString()));
                if (!fs.MarksOnGun.Any(x => x.ID == replay.Player.MarksOnGun.ID.ToString())) fs.MarksOnGun.Add(new FilterItem(replay.Player.MarksOnGun.ID.ToString()));
                if (!fs.Gametypes.Any(x => x.ID == replay.Battle.TypeID)) fs.Gametypes.Add(new FilterItem(replay.Battle.TypeID));
                if (!fs.DeathReasons.Any(x => x.ID == replay.Player.DeathReasonID)) fs.DeathReasons.Add(new FilterItem(replay.Player.DeathReasonID));
                if (!fs.FinishReasons.Any(x => x.ID == replay.Result.ReasonID)) fs.FinishReasons.Add(new FilterItem(replay.Result.ReasonID));
                if (!fs.PersonalMissions.Any(x => x.ID == replay.Player.PersonalMission.ID && x.SecondaryID == replay.Player.PersonalMission.RewardName)) fs.PersonalMissions.Add(new FilterItem(replay.Player.PersonalMission.ID, replay.Player.PersonalMission.RewardName));
                
                foreach (Achievement achievement in replay.Player.Achievements)
                {
                    // Each pair of achievement ID and rank becomes its own item, so one
                    // achievement seen at two ranks yields two items.
                    if (!fs.Achievements.Any(x => x.ID == achievement.ID && x.Rank == achievement.NumericalValue)) fs.Achievements.Add(new FilterItem(achievement.ID) { Rank = achievement.NumericalValue });
                }
            }
            // The instance passed in is returned, after it has been changed in place.
            return fs;
        }

        #endregion
    }
}
