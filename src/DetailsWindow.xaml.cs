/*
 * A WPF window that shows the results of one battle replay. The main constructor fills the team
 * grids, death lists, engaged-player list, result images, tab headers and chat from a Replay, and
 * it hides or relabels parts for incomplete and Rampage replays. Grid selection and focus handlers
 * push the chosen player's figures into the player detail panel, while two tank combo boxes switch
 * between per-tank and whole-battle figures in Rampage battles. Context menu clicks act on the
 * grid stored in CurrentDG when the menu opened, and the toolbar buttons hand the replay to the
 * running MainWindow.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using WRA.Properties;

namespace WRA
{
    /// <summary>
    /// Interaction logic for DetailsWindow.xaml
    /// </summary>
    public partial class DetailsWindow : Window
    {
        // Properties
        // Lang
        public Lang lang { get; set; }
        // Replay
        public Replay replay { get; set; }
        // Settings
        public Settings settings { get; set; }
        // Current Datagrid
        public DataGrid CurrentDG { get; set; }

        /// <summary>
        /// Player last taken from any team or death-list grid by the selection or focus handlers;
        /// the team-tab tank combo reads it when its "total" entry is chosen, and it stays null
        /// until a grid first reports a selected row.
        /// </summary>
        public Player SelectedPlayer_PlayerTeam { get; set; }

        //Fields
        private bool favorite;
        /// <summary>
        /// Tank choices for the recording player's own tanks, rebuilt in the constructor by
        /// GetRampageTankSelectionList, so its first entry is always the synthetic "total" entry.
        /// </summary>
        private List<RampageTank> RampageTanks = new List<RampageTank>();



        // Constructor
        public DetailsWindow()
        {
            // Builds only the controls declared in XAML; no replay, settings or language is
            // assigned here, so none of the grids or panels get data from this constructor.
            InitializeComponent();
        }

        /// <summary>
        /// Fills the whole window in one pass: favorites buttons, team grids and their sorting,
        /// engaged players, the incomplete-replay layout, the overview images, tab headers, death
        /// lists, Rampage tank selection and chat. The replay field is assigned before any grid
        /// selection is made, because the selection handlers read replay to decide between Rampage
        /// and normal detail views.
        /// </summary>
        public DetailsWindow(Replay _replay, Settings _settings, Lang _lang, bool _favorite)
        {
            InitializeComponent();
            // WPF bindings format numbers and dates with the element's Language, which is en-US
            // unless set, so this makes bound values follow the user's current culture.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            // Bindings in the XAML resolve against this window itself, which is how they reach the
            // lang, replay and settings properties.
            DataContext = this;

            replay = _replay;
            settings = _settings;
            lang = _lang;
            // The favorite flag decides which of the two favorites buttons starts enabled;
            // afterwards the click handlers keep exactly one of them enabled.
            favorite = _favorite;

            //Favorites
            if (_favorite)
            {
                // Already a favorite: only removal is offered.
                BT_AddToFavorites.IsEnabled = false;
                BT_RemoveFromFavorites.IsEnabled = true;
            }
            else
            {
                // Not a favorite yet: only adding is offered.
                BT_AddToFavorites.IsEnabled = true;
                BT_RemoveFromFavorites.IsEnabled = false;
            }


            // ==============================================================================================================================
            //
            // TEAMS
            // 

            //order teams to have own team first
            if (replay.Player.Team == 1)
            {
                // DG_Team01 always shows the recording player's own team. For a player on team 1
                // the collections keep their order; for a player on team 2, Team02 goes to the
                // first grid and Team01 to the second.
                DG_Team01.ItemsSource = replay.Team01;
                DG_Team02.ItemsSource = replay.Team02;
            }
            else
            {
                // Swapped order for a player on team 2, so the own team still appears in the first
                // grid.
                DG_Team01.ItemsSource = replay.Team02;
                DG_Team02.ItemsSource = replay.Team01;
            }

            // sortings
            AddSortsToTeams(DG_Team01);
            // Sorting is set up before the first row is selected, so SelectedIndex 0 on DG_Team01
            // refers to the top row of the sorted view: a living player with the highest tier,
            // with ties ordered by tank name.
            AddSortsToTeams(DG_Team02);

            //initial highlight
            DG_Team01.SelectedIndex = 0;

            // ==============================================================================================================================
            //
            // Engaged Player
            //

            List<Player> engagedPlayers = new List<Player>();

            // EngagedTanks holds vehicle IDs. Each ID is looked up in both teams and the first
            // matching player of each team is added, so an ID found in neither team adds nothing,
            // and an ID matched in both teams would add two players.
            foreach (var item in replay.Player.EngagedTanks)
            {
                // Any runs before First so that First is only called when a match exists in that
                // team.
                if (replay.Team01.Any(x => x.Tank.VehicleID == item))
                    engagedPlayers.Add(replay.Team01.First(x => x.Tank.VehicleID == item));
                if (replay.Team02.Any(x => x.Tank.VehicleID == item))
                    engagedPlayers.Add(replay.Team02.First(x => x.Tank.VehicleID == item));
            }

            // The grid gets a deferred query over the finished list, ordered from the highest tier
            // down.
            DG_EngagedPlayer.ItemsSource = engagedPlayers.OrderByDescending(x => x.Tank.Info.Tier);

            // ==============================================================================================================================
            //
            // INCOMPLETE REPLAY CHECK
            //

            if (this.replay.Battle.TypeID != "10") { this.DG_Team01.Columns[6].Visibility = Visibility.Collapsed; this.DG_Team02.Columns[6].Visibility = Visibility.Collapsed; }

            // Incomplete replays keep only the first three columns (indexes 0 to 2) of both team
            // grids. The result ribbon, action counts, achievements and player detail areas are
            // removed or hidden, and the result text is replaced.
            if (replay.IsIncomplete)
            {
                // The loop reaches every column from index 3 up, so it also covers column 6, which
                // may already have been collapsed by the battle type check above.
                for (int i = 3; i < DG_Team01.Columns.Count; i++)
                {
                    DG_Team01.Columns[i].Visibility = Visibility.Collapsed;
                    DG_Team02.Columns[i].Visibility = Visibility.Collapsed;
                }

                // Hidden keeps the space these overview elements take in the layout, while the
                // detail group box and tab below are Collapsed and give up their space entirely.
                Grid_ActionCounts.Visibility = Visibility.Hidden;
                Grid_AchievementCanvas.Visibility = Visibility.Hidden;
                IMG_Result_Ribbon.Visibility = Visibility.Hidden;
                SP_Ribbon_XPCredits.Visibility = Visibility.Hidden;

                // This literal replaces the result text that would otherwise describe the battle
                // outcome.
                TB_Result.Text = "Incomplete!";

                // Hiding the details tab and the player group box keeps the user away from figures
                // an incomplete replay cannot fill.
                GB_PlayerDetails.Visibility = Visibility.Collapsed;
                TabItem_Details.Visibility = Visibility.Collapsed;


            }

            // ==============================================================================================================================
            //
            // OVERVIEW
            //

            TB_Name_Player.Text = !string.IsNullOrWhiteSpace(replay.Player.Clan) ? string.Format("{0} [{1}]", replay.Player.Name, replay.Player.Clan) : replay.Player.Name;

            //Map
            IMG_Map.Source = WRACalc.LoadImageFromURI("maps\\" + replay.Map.ID, ".png");

            //Result
            if (replay.Result.ID == "1")
            {
                // The result ID is compared as a string: "1" shows the victory images, "-1" the
                // defeat images, and every other value, including unexpected ones, falls through
                // to the draw images.
                IMG_Result_Main.Source = WRACalc.LoadImageFromURI("result\\victory_large", ".png");
                IMG_Result_Ribbon.Source = WRACalc.LoadImageFromURI("result\\ribbon_victory", ".png");

            }
            else if (replay.Result.ID == "-1")
            {
                // Defeat uses the same pair of images (large result and ribbon) as the other
                // branches, just with the defeat names.
                IMG_Result_Main.Source = WRACalc.LoadImageFromURI("result\\defeat_large", ".png");
                IMG_Result_Ribbon.Source = WRACalc.LoadImageFromURI("result\\ribbon_defeat", ".png");
            }
            else
            {
                // Any result ID other than "1" and "-1" ends up here.
                IMG_Result_Main.Source = WRACalc.LoadImageFromURI("result\\draw_large", ".png");
                IMG_Result_Ribbon.Source = WRACalc.LoadImageFromURI("result\\ribbon_draw", ".png");

            }


            // Achievements
            WRACalc.LoadAchievementsIntoStackpanel(SP_Achievements, SP_Achievements_Secondary, replay.Player.Achievements, 56.0);

            // ==============================================================================================================================
            //
            // MISSIONS
            //
            TabItem_Missions.Header = String.Format("{0} ({1})", WRA.Properties.Strings.Header_Missions, replay.Player.Missions.Count);

            // ==============================================================================================================================
            //
            // EVENTS
            //
            TabItem_Events.Header = string.Format("{0} ({1})", WRA.Properties.Strings.Header_Events, this.replay.GetEventCount());

            // ==============================================================================================================================
            //
            // DEATH LIST
            //
            DG_DeathList.ItemsSource = replay.Team01.Union(replay.Team02).Where(x => x.IsAlive == false);
            // The combined list holds the dead players of both teams; LINQ Union also drops any
            // player that compares equal to one already yielded. Sorting by DeathPosition_Total
            // lists deaths in battle-wide order, while the two per-team lists below sort by
            // DeathPosition_Team.
            DG_DeathList.Items.SortDescriptions.Add(new SortDescription("DeathPosition_Total", ListSortDirection.Ascending));

            // The own-team death list uses the same team test as the team grids, so it matches the
            // players in DG_Team01.
            DG_DeathList_PlayerTeam.ItemsSource = (replay.Player.Team == 1) ? replay.Team01.Where(x => x.IsAlive == false) : replay.Team02.Where(x => x.IsAlive == false);
            DG_DeathList_PlayerTeam.Items.SortDescriptions.Add(new SortDescription("DeathPosition_Team", ListSortDirection.Ascending));
            // The condition is negated here, so the enemy list always gets the team the recording
            // player is not on. Both lists are deferred Where queries over the team collections.
            DG_DeathList_EnemyTeam.ItemsSource = (replay.Player.Team != 1) ? replay.Team01.Where(x => x.IsAlive == false) : replay.Team02.Where(x => x.IsAlive == false);
            DG_DeathList_EnemyTeam.Items.SortDescriptions.Add(new SortDescription("DeathPosition_Team", ListSortDirection.Ascending));


            // ==============================================================================================================================
            //
            // RAMPAGE SUPPORT
            //

            // set tankdata
            UpdateFirstTabData(replay.Player.Tank, replay.Player.DamageOut);

            // tank selection
            RampageTanks = GetRampageTankSelectionList(replay.Player);
            // The combo box shows the recording player's tanks behind the leading "total" entry.
            // Selecting index 0 picks that entry, whose selection handler refreshes the first-tab
            // tank data and fills the details tab with the player's whole-battle figures.
            CB_Rampage_TankSelect.ItemsSource = RampageTanks;
            // Index 0 is always the "total" entry, because GetRampageTankSelectionList inserts it
            // at position 0.
            CB_Rampage_TankSelect.SelectedIndex = 0;

            // clear stuff if not playing Rampage
            ToggleVisibilityOfRampageItems(replay.IsRampageReplay());


        #region CHAT
        // An empty or whitespace-only chat disables the chat tab and leaves the browser control
        // without content.
        if (String.IsNullOrWhiteSpace(this.replay.Chat))
            this.TabItem_Chat.IsEnabled = false;
        else
        {
            // The tab is enabled explicitly here, so it does not depend on the state set in XAML.
            this.TabItem_Chat.IsEnabled = true;
            // The chat text is placed into the HTML template through String.Format, and the
            // resulting markup is loaded straight into the embedded browser without any file or
            // URL.
            this.Browser_Chat.NavigateToString(String.Format(WRAStatic.HtmlTemplate_Chat, this.replay.Chat));
        }
            #endregion
        }


        // ==============================================================================================================================
        //
        // USER INTERFACE
        //

        private void ToggleVisibilityOfRampageItems(Boolean showRampage)
        {
            // One visibility value drives every Rampage-only element: Visible for Rampage replays,
            // Collapsed otherwise.
            Visibility showVisibility = (showRampage) ? (Visibility.Visible) : (Visibility.Collapsed);

            // switch on
            this.Grid_Teams_Tank.Visibility = (showRampage) ? (Visibility.Collapsed) : (Visibility.Visible);

            // Grid_Teams_Tank above gets the opposite value: it shows only in normal battles,
            // while the tank selection combo boxes take its place in Rampage battles.
            this.CB_Teams_RampageTankSelection.Visibility = showVisibility;
            this.CB_Rampage_TankSelect.Visibility = showVisibility;
            this.Grid_Teams_RamageSpecific.Visibility = showVisibility;
            // The details-tab labels and value boxes for death count, flags, rollouts and victory
            // points appear only for Rampage; their values are still written by UpdateDetailsTab
            // in every case.
            this.TB_Details_DeathCount.Visibility = showVisibility;
            this.TB_Details_FlagsDelivered.Visibility = showVisibility;
            this.TB_Details_Rollouts.Visibility = showVisibility;
            this.TB_Details_VictoryPoints.Visibility = showVisibility;
            this.CVB_Details_DeathCount.Visibility = showVisibility;
            this.CVB_Details_FlagsDelivered.Visibility = showVisibility;
            this.CVB_Details_Rollouts.Visibility = showVisibility;
            this.CVB_Details_VictoryPoints.Visibility = showVisibility;

        }


        // ==============================================================================================================================
        //
        // 1st TAB -> CONTEXT MENU
        //

        private void CM_DG_Player_OfficialProfile_Click(object sender, RoutedEventArgs e)
        {
            // Each of these menu handlers passes the settings and the players selected in
            // CurrentDG to one WRAWeb method. CurrentDG is set by Handle_ContextMenuOpening just
            // before the menu shows, so the handlers act on whichever grid the menu was opened
            // from.
            WRAWeb.Open_Player_WG(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_vBAddict_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_vBAddict(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_Noobmeter_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_Noobmeter(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_Feldzug_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_Feldzug(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_Wotlabs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTLabs(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_Wotnews_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_Wotnews(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_WoTcs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTcs(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_WoTStats_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTStats(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_WoTInfo_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTInfo(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Player_WoTLife_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Player_WoTLife(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Replay_Player_WotreplaysCom_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the player profile handlers, but this one goes to a replay listing
            // for the selected players.
            WRAWeb.Open_Replay_Player_WotreplaysCom(settings, CurrentDG.GetSelectedPlayers());
        }


        /// <summary>
        /// The clan handlers follow the same pattern; Handle_ContextMenuOpening enables the clan
        /// menu entry only when at least one selected player has a clan.
        /// </summary>
        private void CM_DG_Clan_OfficialProfile_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WG(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Clan_vBAddict_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_vBAddict(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Clan_Noobmeter_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_Noobmeter(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Clan_Wotlabs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTLabs(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Clan_Wotnews_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_Wotnews(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Clan_WoTcs_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTcs(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Clan_WoTInfo_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTInfo(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Clan_WoTLife_Click(object sender, RoutedEventArgs e)
        {
            WRAWeb.Open_Clan_WoTLife(settings, CurrentDG.GetSelectedPlayers());
        }

        private void CM_DG_Replay_Clan_WotreplaysCom_Click(object sender, RoutedEventArgs e)
        {
            // Replay listing for the clans of the selected players, passed on in the same way as
            // the other handlers.
            WRAWeb.Open_Replay_Clan_WotreplaysCom(settings, CurrentDG.GetSelectedPlayers());
        }


        /// <summary>
        /// Unlike the handlers above, this one walks SelectedItems itself and calls a WRAWeb
        /// overload once per selected player, passing the region's base address, the clan's
        /// database ID and its tag; two selected players from the same clan lead to two calls.
        /// </summary>
        private void CMItem_Clan_WG_Click(object sender, RoutedEventArgs e)
        {
            foreach (Player player in CurrentDG.SelectedItems)
            {
                // The region comes from settings.CurrentRegion at click time, not from the replay.
                WRAWeb.Open_Clan_WG(settings.CurrentRegion.Url_WoT, player.ClanDBID, player.Clan);
            }
        }





        /// <summary>
        /// Each team grid and each death-list grid passes itself, so the menu acts on the grid it was opened from.
        /// </summary>
        private void DG_Team01_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Handle_ContextMenuOpening(sender, e, DG_Team01);
        }

        private void DG_Team02_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Handle_ContextMenuOpening(sender, e, DG_Team02);
        }

        private void DG_DeathList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The death-list grids share this handler, and the grid raising the event passes
            // itself, so each of them can become CurrentDG.
            Handle_ContextMenuOpening(sender, e, (DataGrid)sender);
        }

        /// <summary>
        /// Stores the grid the menu belongs to and then enables or disables the entries of the
        /// "CMenu_Teams" menu, which every grid shares, to match its selection. With an empty
        /// selection both flags are false, so the clan, clan clipboard and player entries are all
        /// disabled.
        /// </summary>
        private void Handle_ContextMenuOpening(object sender, ContextMenuEventArgs e, DataGrid sourcegrid)
        {

            // Must happen first: every menu click handler reads CurrentDG rather than the event
            // sender.
            this.CurrentDG = sourcegrid;

            List<Player> SelectedPlayer = CurrentDG.GetSelectedPlayers();
            // The two flags are computed separately, so the clan entries are enabled when some
            // selected player has a clan and some selected player is not a bot, even if these are
            // different players.
            Boolean IsClan = SelectedPlayer.Any(x => x.HasClan());
            Boolean IsSelectedPlayer = SelectedPlayer.Any(x => x.IsBot == false);

            // clan
            MenuItem menuitem = WRACalc.GetMenuItemFromItemCollection(this, "CMenu_Teams", "CM_DG_Item_Clan");
            // Menu items are located by name within the shared context menu, so the names here
            // must match those declared in XAML.
            menuitem.IsEnabled = IsClan && IsSelectedPlayer;
            menuitem = WRACalc.GetMenuItemFromItemCollection(this, "CMenu_Teams", "CM_DG_Item_Clipboard_Clan");
            menuitem.IsEnabled = IsClan && IsSelectedPlayer;


            // player
            menuitem = WRACalc.GetMenuItemFromItemCollection(this, "CMenu_Teams", "CM_DG_Item_Player");
            // The player submenu only needs a non-bot player in the selection; clan membership
            // plays no part here.
            menuitem.IsEnabled = IsSelectedPlayer;

        }


        //copy name and clan to clipboard
        private void CM_DG_Clipboard_PlayerName_Click(object sender, RoutedEventArgs e)
        {
            // Only the first player returned by GetSelectedPlayers is copied, even when several
            // rows are selected.
            WRACalc.CopyTextToClipboard(CurrentDG.GetSelectedPlayers()[0].Name);
        }

        private void CM_DG_Clipboard_ClanTag_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clan tag of that same first player.
            WRACalc.CopyTextToClipboard(CurrentDG.GetSelectedPlayers()[0].Clan);
        }

        // ==============================================================================================================================
        // 
        // SIDE-ACTIONS / BINDINGS
        // 

        private MainWindow GetMainWindow()
        {
            // Scans every open window of the application and returns the first whose exact type is
            // MainWindow; a subclass would not match because the types are compared directly, not
            // tested with is.
            foreach (Window item in Application.Current.Windows)
            {
                if (item.GetType() == typeof(MainWindow))
                    return (MainWindow)item;
            }

            // Reached only when no MainWindow is open.
            return null;

        }

        private void BT_PlayReplay_Click(object sender, RoutedEventArgs e)
        {
            // The second argument is passed as false to MainWindow.PlayReplay for this replay.
            GetMainWindow().PlayReplay(replay, false);
        }

        private void BT_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Show confirmation
            if (settings.AskBeforeDeletingReplays == true)
            {
                // The message text depends on whether replays go to the recycle bin or are deleted
                // for good; the '1' fills the count placeholder because exactly one replay is
                // affected.
                MessageBoxResult result = MessageBox.Show(string.Format(settings.MoveReplaysToRecycleBin ? WRA.Properties.Strings.MSG_DeleteReplay_RecycleBin : WRA.Properties.Strings.MSG_DeleteReplay_Permanent, '1'), "", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                // Only an explicit Yes deletes; No or closing the box leaves the replay and this
                // window untouched.
                if (result == MessageBoxResult.Yes)
                {
                    // delete
                    GetMainWindow().DeleteReplay(replay);
                    // The window closes only after the deletion call returns, since it would
                    // otherwise keep showing a replay that no longer exists.
                    this.Close();
                }
            }
            else
            {
                // delete
                GetMainWindow().DeleteReplay(replay);
                // Without the confirmation setting, deletion and closing happen at once.
                this.Close();
            }
        }

        private void BT_AddToFavorites_Click(object sender, RoutedEventArgs e)
        {
            // MainWindow performs the change first; the buttons are then swapped so only the
            // opposite action stays available.
            GetMainWindow().AddReplayToFavorites(replay);
            BT_AddToFavorites.IsEnabled = false;
            BT_RemoveFromFavorites.IsEnabled = true;
        }

        private void BT_RemoveFromFavorites_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the add handler: after removal only adding is enabled again.
            GetMainWindow().RemoveReplayFromFavorites(replay);
            BT_AddToFavorites.IsEnabled = true;
            BT_RemoveFromFavorites.IsEnabled = false;
        }

        private void BT_ShowFileOnDisk_Click(object sender, RoutedEventArgs e)
        {
            // Opening the folder is left to MainWindow, which receives this window's replay.
            GetMainWindow().ShowReplayInFolder(replay);
        }

        // EXPORT
        private void BT_Export_Click(object sender, RoutedEventArgs e)
        {
            // ExportWindow takes a list, so the single replay is wrapped in a one-element list.
            List<Replay> replays = new List<Replay> { this.replay };
            ExportWindow subW = new ExportWindow(replays, this.settings, this.lang);
            // ShowDialog blocks this window until the export window is closed.
            subW.ShowDialog();
        }

        // ==============================================================================================================================
        //
        // TEAMS
        //

        private void DG_Team_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // generic selection change
            DataGrid dg = (DataGrid)sender;
            // All team and death-list grids share this handler. SelectedPlayer_PlayerTeam
            // therefore holds the last selection from whichever grid raised it, which can be a
            // player from either team. An emptied selection keeps the current panel.
            if (dg.SelectedItem != null)
            {
                // The cast assumes every row in these grids is a Player, which holds for all the
                // ItemsSource lists set in the constructor.
                SelectedPlayer_PlayerTeam = (Player)dg.SelectedItem;
                UpdatePlayerDetails(SelectedPlayer_PlayerTeam);
            }
        }

        /// <summary>
        /// Selecting a row in a grid whose selection has not changed raises no SelectionChanged
        /// event, so focusing a grid re-reads its selected row. This lets a click on the other
        /// team's grid switch the detail panel back to its player.
        /// </summary>
        private void DG_Team_GotFocus(object sender, RoutedEventArgs e)
        {
            // generic focus - changes second teams with a click!
            DataGrid dg = (DataGrid)sender;
            if (dg.SelectedItem != null)
            {
                SelectedPlayer_PlayerTeam = (Player)dg.SelectedItem;
                UpdatePlayerDetails(SelectedPlayer_PlayerTeam);
            }
        }

        /// <summary>
        /// Handles the tank combo in the team tab, whose list is rebuilt for each player by
        /// UpdatePlayerDetails.
        /// </summary>
        private void CB_Teams_RampageTankSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combobox = (ComboBox)sender;
            RampageTank rampageTank = (RampageTank)combobox.SelectedItem;

            // The selected item becomes null while the combo's item list is being replaced, before
            // SelectedIndex is set again; that intermediate change is ignored.
            if (rampageTank != null)
            {
                if (rampageTank.ID == WRAStatic.RampageTankTotalID)
                {
                    // The "total" entry shows the whole-battle figures of the player last shown
                    // from a grid. It does not use a tank entry, because the "total" entry carries
                    // no per-player data.
                    UpdatePlayerDetailsNonRampage(SelectedPlayer_PlayerTeam);
                }
                else
                {
                    // A real tank entry shows only that tank's figures; the vehicle image, names
                    // and achievements stay as the last full update left them.
                    UpdatePlayerDetailsRampage(rampageTank);
                }
            }
        }


        /// <summary>
        /// Three sort levels apply in order: living players first (true sorts above false when
        /// descending), then tier from high to low, then tank name alphabetically. For example, two
        /// living tier 8 tanks are ordered by name. The name key follows UseShortTankNames so the
        /// order matches the name the grid shows.
        /// </summary>
        private void AddSortsToTeams(DataGrid dg)
        {
            dg.Items.SortDescriptions.Add(new SortDescription("IsAlive", ListSortDirection.Descending));
            dg.Items.SortDescriptions.Add(new SortDescription("Tank.Info.Tier", ListSortDirection.Descending));
            // The tank name sort must match the name the grid shows, so it follows the same
            // setting as the tank name column.
            if (settings.UseShortTankNames)
                dg.Items.SortDescriptions.Add(new SortDescription("Tank.Name_Tank_Short", ListSortDirection.Ascending));
            else
                dg.Items.SortDescriptions.Add(new SortDescription("Tank.Name_Tank", ListSortDirection.Ascending));
        }

        /// <summary>
        /// For a Rampage replay the player's tank list replaces the team-tab combo's items and
        /// index 0, the "total" entry, is selected; the combo's selection handler then shows the
        /// player's whole-battle figures. Other replays fill the panel directly.
        /// </summary>
        public void UpdatePlayerDetails(Player player)
        {
            if (replay.IsRampageReplay())
            {
                CB_Teams_RampageTankSelection.ItemsSource = GetRampageTankSelectionList(player);
                // Selecting index 0 after the list is replaced raises a selection change with the
                // "total" entry, which is what fills the panel in Rampage battles.
                CB_Teams_RampageTankSelection.SelectedIndex = 0;
            }
            else
            {
                UpdatePlayerDetailsNonRampage(player);
            }
        }



        /// <summary>
        /// The player panel shows only the base credits; the full breakdown is filled by
        /// UpdateDetailsTab.
        /// </summary>
        public void UpdatePlayerDetails_Credits(Credits credits)
        {
            CVB_Teams_PlayerDetails_Credits.Value = credits.Base;
        }

        /// <summary>
        /// Only base XP is shown in the player panel, in the same way as credits.
        /// </summary>
        public void UpdatePlayerDetails_XP(XP xp)
        {
            CVB_Teams_PlayerDetails_XP.Value = xp.Base;
        }

        /// <summary>
        /// Copies the received-damage figures one to one; rates are taken as already computed by
        /// DamageIn, not worked out here.
        /// </summary>
        public void UpdatePlayerDetails_DamageIn(DamageIn dmgIn)
        {
            CVB_Teams_PlayerDetails_HitsReceived.Value = dmgIn.Hits;
            CVB_Teams_PlayerDetails_HitsHEReceived.Value = dmgIn.Hits_HE;
            CVB_Teams_PlayerDetails_PenetrationsReceived.Value = dmgIn.Penetrations;
            CVB_Teams_PlayerDetails_NonPenetrationsReceived.Value = dmgIn.NonPenetrations;
            CVB_Teams_PlayerDetails_NonPenetrationRateReceived.Value = dmgIn.NonPenetrationRate;
            CVB_Teams_PlayerDetails_PenetrationRateReceived.Value = dmgIn.PenetrationRate;
            CVB_Teams_PlayerDetails_DMG_Received.Value = dmgIn.Damage;
            CVB_Teams_PlayerDetails_DMGReceivedPotential.Value = dmgIn.Potential;
            CVB_Teams_PlayerDetails_HP.Value = dmgIn.HP;
            CVB_Teams_PlayerDetails_DMGBlockedByArmor.Value = dmgIn.BlockedByArmor;
        }

        /// <summary>
        /// Copies the dealt-damage figures one to one, including team damage and the counts of
        /// damaged, destroyed and spotted tanks.
        /// </summary>
        public void UpdatePlayerDetails_DamageOut(DamageOut dmgOut)
        {
            CVB_Teams_PlayerDetails_ShotsFired.Value = dmgOut.Shots;
            CVB_Teams_PlayerDetails_Hits.Value = dmgOut.Hits;
            CVB_Teams_PlayerDetails_Penetrations.Value = dmgOut.Penetrations;
            CVB_Teams_PlayerDetails_HitsHE.Value = dmgOut.Hits_HE;
            CVB_Teams_PlayerDetails_Accuracy.Value = dmgOut.Accuracy;
            CVB_Teams_PlayerDetails_PenetrationRate.Value = dmgOut.PenetrationRate;
            CVB_Teams_PlayerDetails_DMGDealt.Value = dmgOut.Damage;
            CVB_Teams_PlayerDetails_DMG_Sniper.Value = dmgOut.Sniper;
            CVB_Teams_PlayerDetails_DMG_CombatReserves.Value = dmgOut.Damage_CombatReserve;
            CVB_Teams_PlayerDetails_DMGAssisted.Value = dmgOut.Assist;
            CVB_Teams_PlayerDetails_DMGAssisted_Spotted.Value = dmgOut.Assist_Spot;
            CVB_Teams_PlayerDetails_DMGAsssisted_Tacked.Value = dmgOut.Assist_Track;
            CVB_Teams_PlayerDetails_THits.Value = dmgOut.TeamHits;
            CVB_Teams_PlayerDetails_TKills.Value = dmgOut.TeamKills;
            CVB_Teams_PlayerDetails_TDMG.Value = dmgOut.TeamDamage;
            CVB_Teams_PlayerDetails_TanksDamaged.Value = dmgOut.TanksDamaged;
            CVB_Teams_PlayerDetails_TanksDestroyed.Value = dmgOut.TanksDestroyed;
            CVB_Teams_PlayerDetails_TanksSpotted.Value = dmgOut.TanksSpotted;
        }

        /// <summary>
        /// Fills the value boxes and the boolean indicators with what the selected player did, as
        /// recorded in the tank's PlayerAction. The damage indicator receives both a flag (Damaged)
        /// and a count (Penetrations). The three list boxes are bound straight to the module and
        /// crew lists, so they show whatever those collections hold.
        /// </summary>
        public void UpdatePlayerDetails_PlayerAction(PlayerAction playerAction)
        {
            // playeraction
            CVB_Teams_PlayerDetails_PA_DMGAssisted_Spotted.Value = playerAction.DMG_Assisted_Spotted;
            CVB_Teams_PlayerDetails_PA_DMGAssistedTracked.Value = playerAction.DMG_Assisted_Tracked;
            CVB_Teams_PlayerDetails_PA_DMGDealt.Value = playerAction.DMG_Dealt;
            CVB_Teams_PlayerDetails_PA_Hits.Value = playerAction.Hits;
            CVB_Teams_PlayerDetails_PA_HitsHE.Value = playerAction.Hits_HE;
            CVB_Teams_PlayerDetails_PA_Penetrations.Value = playerAction.Penetrations;
            // playeractionboolean
            CPAB_Teams_PlayerDetails_Crits.Value01 = playerAction.Crits;
            CPAB_Teams_PlayerDetails_Destroyed.HasValue01 = playerAction.Destroyed;
            CPAB_Teams_PlayerDetails_DMG.HasValue01 = playerAction.Damaged;
            CPAB_Teams_PlayerDetails_DMG.Value01 = playerAction.Penetrations;
            CPAB_Teams_PlayerDetails_DMGAssisted.HasValue01 = playerAction.Assisted;
            CPAB_Teams_PlayerDetails_Spotted.HasValue01 = playerAction.Spotted;
            // lb's
            LB_Teams_DamagedModules.ItemsSource = playerAction.DamagedModules;
            LB_Teams_DestroyedModules.ItemsSource = playerAction.DestroyedModules;
            LB_Teams_KilledCrewMember.ItemsSource = playerAction.KilledCrewMembers;
        }

        /// <summary>
        /// Fills the same panel fields as UpdatePlayerDetailsNonRampage, but from one tank of a
        /// Rampage battle. The tier and tank images, names and achievements are not touched, so
        /// they keep what the last full update set.
        /// </summary>
        public void UpdatePlayerDetailsRampage(RampageTank rampageTank)
        {
            // rampage specific
            CVB_Teams_PlayerDetails_CapPoints.Value = rampageTank.CapPoints;
            CVB_Teams_PlayerDetails_DecapPoints.Value = rampageTank.DecapPoints;
            CVB_Teams_PlayerDetails_DistanceTraveled.Value = rampageTank.DistanceMoved;
            CVB_Teams_PlayerDetails_Rollouts.Value = rampageTank.RolloutCount;
            CVB_Teams_PlayerDetails_DeathCount.Value = rampageTank.DeathCount;
            CVB_Teams_PlayerDetails_VictoryPoints.Value = rampageTank.VictoryPoints;
            CVB_Teams_PlayerDetails_FlagsCaptured.Value = rampageTank.FlagsDelivered;
            // Lifetime is shown as two-digit minutes and seconds from the TimeSpan's Minutes and
            // Seconds parts, e.g. 7 minutes 5 seconds gives "07:05".
            CVB_Teams_PlayerDetails_LifeTime.Text = String.Format("{0}:{1}", rampageTank.LifeTime.Minutes.ToString().PadLeft(2, '0'), rampageTank.LifeTime.Seconds.ToString().PadLeft(2, '0'));
            CVB_Teams_PlayerDetails_DeathReason.Text = rampageTank.DeathReason;

            // generic stuff
            UpdatePlayerDetails_DamageIn(rampageTank.DamageIn);
            UpdatePlayerDetails_DamageOut(rampageTank.DamageOut);
            // PlayerAction comes from the tank's own data, just as the non-Rampage path reads it
            // from player.Tank.
            UpdatePlayerDetails_PlayerAction(rampageTank.Tank.PlayerAction);
            UpdatePlayerDetails_XP(rampageTank.XP);
            UpdatePlayerDetails_Credits(rampageTank.Credits);
        }

        /// <summary>
        /// Fills the whole player panel from one player's whole-battle figures: the values also
        /// shown for Rampage, the shared damage, action, XP and credit parts, and the tier and tank
        /// images, player and tank names and achievements. The converters are called directly with
        /// null parameter and culture, so they do the same mapping the XAML bindings would.
        /// </summary>
        public void UpdatePlayerDetailsNonRampage(Player player)
        {
            // rampage specific
            CVB_Teams_PlayerDetails_CapPoints.Value = player.CapPoints;
            CVB_Teams_PlayerDetails_DecapPoints.Value = player.DecapPoints;
            CVB_Teams_PlayerDetails_DistanceTraveled.Value = player.DistanceMoved;
            CVB_Teams_PlayerDetails_Rollouts.Value = player.RolloutCount;
            CVB_Teams_PlayerDetails_DeathCount.Value = player.DeathCount;
            CVB_Teams_PlayerDetails_VictoryPoints.Value = player.VictoryPoints;
            CVB_Teams_PlayerDetails_FlagsCaptured.Value = player.FlagsDelivered;
            // Same two-digit minutes:seconds format as the Rampage path, e.g. 12 minutes 40
            // seconds gives "12:40".
            CVB_Teams_PlayerDetails_LifeTime.Text = String.Format("{0}:{1}", player.LifeTime.Minutes.ToString().PadLeft(2, '0'), player.LifeTime.Seconds.ToString().PadLeft(2, '0'));
            CVB_Teams_PlayerDetails_DeathReason.Text = player.DeathReason;

            // generic stuff
            UpdatePlayerDetails_DamageIn(player.DamageIn);
            UpdatePlayerDetails_DamageOut(player.DamageOut);
            UpdatePlayerDetails_PlayerAction(player.Tank.PlayerAction);
            UpdatePlayerDetails_XP(player.XP);
            UpdatePlayerDetails_Credits(player.Credits);

            // vehicle specific
            IMG_Teams_PlayerDetails_Tier.Source = ((BitmapImage)new TierToIMGConverter().Convert(player.Tank.Info.Tier, null, null, null));
            // The tank image converter takes the nation ID and the tank ID as a two-element string
            // array, in that order.
            IMG_Teams_PlayerDetails_Tank.Source = ((BitmapImage)new TankIDToSmallIMGConverter().Convert(new String[] { player.Tank.Nation.ID, player.Tank.ID }, null, null, null));
            TB_Teams_PlayerDetails_PlayerName.Text = ((string)new PlayerClanToWotNameFormatConverter().Convert(new String[] { player.Name, player.Clan }, null, null, null));
            // Same setting as the team grid sort, so the panel name matches the grid.
            TB_Teams_PlayerDetails_TankName.Text = (settings.UseShortTankNames) ? (player.Tank.Name_Tank_Short) : (player.Tank.Name_Tank);

            // achievements
            WRACalc.LoadAchievementsIntoStackpanel(SP_Teams_Achievements, SP_Teams_Achievements, player.Achievements, 48);
            // The separator shows only when the player has at least one achievement. The same
            // stack panel is passed as both the primary and the secondary target, and 48 is used
            // instead of the 56 of the overview.
            this.SP_Teams_Separator_Achievements.Visibility = (player.Achievements.Count > 0) ? (Visibility.Visible) : (Visibility.Collapsed);
        }


        // ==============================================================================================================================
        //
        // 2nd TAB -> DETAILS
        // 


        private String GetBonusModifierToolTip(Double modifier)
        {
            // Formats a bonus factor as a percentage with two decimals; P2 multiplies by 100, so
            // 0.15 gives "+15.00%" with spacing and separators following the current culture. Only
            // positive values get an explicit plus, negative values carry the minus from the
            // format, and zero shows no sign.
            if (modifier > 0)
                return String.Format("+{0:P2}", modifier);
            else
                return String.Format("{0:P2}", modifier);
        }

        /// <summary>
        /// Pairs a value box with the factor that produced its value, so hovering shows the bonus
        /// percentage behind the figure.
        /// </summary>
        private void SetValueBoxValueAndToolTip(C_ValueBox valueBox, Double value, Double modifier)
        {
            valueBox.Value = value;
            valueBox.ToolTip = GetBonusModifierToolTip(modifier);
        }

        /// <summary>
        /// The UpdateDetailsTab overloads each fill one area of the details tab; the Player and
        /// RampageTank overloads call the part overloads and then set the battle values. This one
        /// fills the credits area, and only the personal reserve and stronghold bonus values get a
        /// factor tooltip.
        /// </summary>
        private void UpdateDetailsTab(Credits credits)
        {
            this.CVB_Details_Credits_Achievement.Value = credits.Achievement;
            this.CVB_Details_Credits_AutoEquip.Value = credits.AutoEquip;
            this.CVB_Details_Credits_AutoLoad.Value = credits.AutoLoad;
            this.CVB_Details_Credits_Base.Value = credits.Base;
            this.CVB_Details_Credits_ContributionIn.Value = credits.ContributionIn;
            this.CVB_Details_Credits_ContributionOut.Value = credits.ContributionOut;
            this.CVB_Details_Credits_Event.Value = credits.Event;
            this.CVB_Details_Credits_Penalty.Value = credits.Penalty;
            this.CVB_Details_Credits_Profit.Value = credits.Profit;
            this.CVB_Details_Credits_Repair.Value = credits.AutoRepair;
            this.SetValueBoxValueAndToolTip(this.CVB_Details_Credits_PersonalReserve, credits.PersonalReserve, credits.PersonalReserveModifier);
            this.SetValueBoxValueAndToolTip(this.CVB_Details_Credits_StrongholdBonus,credits.StrongholdBonus,credits.StrongholdBonusModifier);
            this.CVB_Details_Modifier_Credits.Value = credits.Modifier;
            this.CVB_Details_Modifier_CreditsPremium.Value = credits.PremiumModifier;
        }

        /// <summary>
        /// Fills vehicle, crew and free XP. Personal reserve and stronghold bonus carry factor
        /// tooltips in all three groups, and premium vehicle and platoon carry them for vehicle XP
        /// only.
        /// </summary>
        private void UpdateDetailsTab(XP xp)
        {
            this.CVB_Details_XP_Achievement.Value = xp.Achievement;
            this.CVB_Details_XP_Base.Value = xp.Base;
            this.CVB_Details_XP_Event.Value = xp.Event;
            this.CVB_Details_XP_Penalty.Value = xp.Penalty;
            this.SetValueBoxValueAndToolTip( this.CVB_Details_XP_PersonalReserve , xp.PersonalReserve, xp.PersonalReserveModifier);
            this.SetValueBoxValueAndToolTip(this.CVB_Details_XP_PremiumVehicle, xp.PremiumVehicle, xp.PremiumVehicleModifier);
            this.SetValueBoxValueAndToolTip(this.CVB_Details_XP_StrongholdBonus,xp.StrongholdBonus,xp.StrongholdBonusModifier);
            this.SetValueBoxValueAndToolTip(this.CVB_Details_XP_Platoon, xp.Platoon, xp.PlatoonModifier);
            this.CVB_Details_XP_Total.Value = xp.Total;

            // crew
            this.CVB_Details_CrewXP_Achievement.Value = xp.Crew.Achievement;
            this.CVB_Details_CrewXP_Base.Value = xp.Crew.Base;
            this.CVB_Details_CrewXP_Event.Value = xp.Crew.Event;
            this.CVB_Details_CrewXP_Penalty.Value = xp.Crew.Penalty;
            this.SetValueBoxValueAndToolTip(this.CVB_Details_CrewXP_PersonalReserve, xp.Crew.PersonalReserve, xp.Crew.PersonalReserveModifier);
            this.SetValueBoxValueAndToolTip(this.CVB_Details_CrewXP_StrongholdBonus,xp.Crew.StrongholdBonus,xp.Crew.StrongholdBonusModifier);
            this.CVB_Details_CrewXP_Total.Value = xp.Crew.Total;

            // free
            this.CVB_Details_FreeXP_Achievement.Value = xp.Free.Achievement;
            this.CVB_Details_FreeXP_Base.Value = xp.Free.Base;
            this.CVB_Details_FreeXP_Event.Value = xp.Free.Event;
            this.CVB_Details_FreeXP_Penalty.Value = xp.Free.Penalty;
            this.CVB_Details_FreeXP_Total.Value = xp.Free.Total;
            this.SetValueBoxValueAndToolTip(this.CVB_Details_FreeXP_PersonalReserve,xp.Free.PersonalReserve, xp.Free.PersonalReserveModifier);
            this.SetValueBoxValueAndToolTip(this.CVB_Details_FreeXP_StrongholdBonus,xp.Free.StrongholdBonus, xp.Free.StrongholdBonusModifier);

            // modifier
            this.CVB_Details_Modifier_XP.Value = xp.Modifier;
            this.CVB_Details_Modifier_XPPremium.Value = xp.PremiumModifier;
            this.CVB_Details_Modifier_XPRecruit.Value = xp.RecruitModifier;
        }

        /// <summary>
        /// Copies every dealt-damage figure into the details tab, including the on-move and
        /// combat-reserve counts not shown in the player panel.
        /// </summary>
        private void UpdateDetailsTab(DamageOut dmgOut)
        {
            this.CVB_Details_DMGOut_Accuracy.Value = dmgOut.Accuracy;
            this.CVB_Details_DMGOut_Assist.Value = dmgOut.Assist;
            this.CVB_Details_DMGOut_AssistSpot.Value = dmgOut.Assist_Spot;
            this.CVB_Details_DMGOut_AssistTrack.Value = dmgOut.Assist_Track;
            this.CVB_Details_DMGOut_DamageCombatReserve.Value = dmgOut.Damage_CombatReserve;
            this.CVB_Details_DMGOut_Damage.Value = dmgOut.Damage;
            this.CVB_Details_DMGOut_Damaged.Value = dmgOut.TanksDamaged;
            this.CVB_Details_DMGOut_DamagedOnMove.Value = dmgOut.Damaged_OnMove;
            this.CVB_Details_DMGOut_DamagedCombatReserve.Value = dmgOut.Damaged_CombatReserve;
            this.CVB_Details_DMGOut_DamageSniper.Value = dmgOut.Sniper;
            this.CVB_Details_DMGOut_HEHits.Value = dmgOut.Hits_HE;
            this.CVB_Details_DMGOut_Hits.Value = dmgOut.Hits;
            this.CVB_Details_DMGOut_KillAssists.Value = dmgOut.Assist_Kills;
            this.CVB_Details_DMGOut_Kills.Value = dmgOut.TanksDestroyed;
            this.CVB_Details_DMGOut_KillsOnMove.Value = dmgOut.Kills_OnMove;
            this.CVB_Details_DMGOut_KillsCombatReserve.Value = dmgOut.Kills_CombatReserve;
            this.CVB_Details_DMGOut_PenetrationRate.Value = dmgOut.PenetrationRate;
            this.CVB_Details_DMGOut_Penetrations.Value = dmgOut.Penetrations;
            this.CVB_Details_DMGOut_Shots.Value = dmgOut.Shots;
            this.CVB_Details_DMGOut_Spotted.Value = dmgOut.TanksSpotted;
            this.CVB_Details_DMGOut_DamagedMovingEnemies.Value = dmgOut.Damaged_MovingEnemies;
            this.CVB_Details_DMGOut_DamageRegular.Value = dmgOut.Damage_Regular;
            this.CVB_Details_DMGOut_MovingAverage.Value = dmgOut.Damage_MovingAverage;
            this.CVB_Details_DMGOut_DamageDoneBeforeTeamDamaged.Value = dmgOut.Damage_BeforeTeamWasDamaged;
            this.CVB_Details_DMGOut_KillsAndDamagedByPlatoon.Value = dmgOut.KillsAndDamagedByCompletePlatoon;
            this.CVB_Details_DMGOut_KillsDoneBeforeTeamDamaged.Value = dmgOut.Kills_BeforeTeamDamaged;
            this.CVB_Details_DMGOut_TDMG.Value = dmgOut.TeamDamage;
            this.CVB_Details_DMGOut_THits.Value = dmgOut.TeamHits;
            this.CVB_Details_DMGOut_TKills.Value = dmgOut.TeamKills;
        }

        /// <summary>
        /// Copies the received-damage figures, including damage from unseen tanks and the damage
        /// rating not shown in the player panel.
        /// </summary>
        private void UpdateDetailsTab(DamageIn dmgIn)
        {
            this.CVB_Details_DMGIn_BlockedDamage.Value = dmgIn.BlockedByArmor;
            this.CVB_Details_DMGIn_Damage.Value = dmgIn.Damage;
            this.CVB_Details_DMGIn_Damage_Invisible.Value = dmgIn.DamageFromInvisbleTanks;
            this.CVB_Details_DMGIn_DamageRating.Value = dmgIn.DamageRating;
            this.CVB_Details_DMGIn_HEHits.Value = dmgIn.Hits_HE;
            this.CVB_Details_DMGIn_Hits.Value = dmgIn.Hits;
            this.CVB_Details_DMGIn_HP.Value = dmgIn.HP;
            this.CVB_Details_DMGIn_NonPenetrationRate.Value = dmgIn.NonPenetrationRate;
            this.CVB_Details_DMGIn_NonPenetrations.Value = dmgIn.NonPenetrations;
            this.CVB_Details_DMGIn_PenetrationRate.Value = dmgIn.PenetrationRate;
            this.CVB_Details_DMGIn_Penetrations.Value = dmgIn.Penetrations;
            this.CVB_Details_DMGIn_PotentialDamage.Value = dmgIn.Potential;
        }

        /// <summary>
        /// The stronghold resource area shows base, event, bonus with its factor tooltip, and
        /// total.
        /// </summary>
        private void UpdateDetailsTab(StrongholdResource resource)
        {
            this.CVB_Details_StrongholdResource_Base.Value = resource.Base;
            this.CVB_Details_StrongholdResource_Event.Value = resource.Event;
            this.SetValueBoxValueAndToolTip( this.CVB_Details_StrongholdResource_StrongholdBonus ,  resource.StrongholdBonus , resource.StrongholdBonusModifier);
            this.CVB_Details_StrongholdResource_Total.Value = resource.Total;
        }

        private void UpdateDetailsTab(Replay replay)
        {
            // Battle length goes through the same converter used for lifetimes, so both read
            // alike.
            this.CVB_Details_BattleDuration.Text = (string)new LifetimeToStringConverter().Convert(replay.Battle.Duration, null, null, null);
        }

        /// <summary>
        /// Whole-battle details for one player; the constructor passes only the recording player
        /// here, through the "total" entry of the Rampage combo.
        /// </summary>
        private void UpdateDetailsTab(Player player)
        {
            this.UpdateDetailsTab(player.Credits);
            this.UpdateDetailsTab(player.XP);
            this.UpdateDetailsTab(player.DamageIn);
            this.UpdateDetailsTab(player.DamageOut);
            this.UpdateDetailsTab(player.StrongholdResource);

            this.CVB_Details_CapPoints.Value = player.CapPoints;
            this.CVB_Details_DeathCount.Value = player.DeathCount;
            this.CVB_Details_DecapPoints.Value = player.DecapPoints;
            this.CVB_Details_DistanceMoved.Value = player.DistanceMoved;
            this.CVB_Details_FlagsDelivered.Value = player.FlagsDelivered;
            this.CVB_Details_LifeTime.Text = (string)new LifetimeToStringConverter().Convert(player.LifeTime, null, null, null);
            this.CVB_Details_Rollouts.Value = player.RolloutCount;
            this.CVB_Details_VictoryPoints.Value = player.VictoryPoints;

        }

        /// <summary>
        /// Details for one Rampage tank. It has no stronghold resource, so a freshly constructed
        /// StrongholdResource is written instead, which replaces figures left from an earlier
        /// selection with that object's defaults.
        /// </summary>
        private void UpdateDetailsTab(RampageTank rampageTank)
        {
            this.UpdateDetailsTab(rampageTank.Credits);
            this.UpdateDetailsTab(rampageTank.XP);
            this.UpdateDetailsTab(rampageTank.DamageIn);
            this.UpdateDetailsTab(rampageTank.DamageOut);
            // Writing an empty resource, rather than skipping the call, is what clears the
            // stronghold boxes when switching from the total to a single tank.
            this.UpdateDetailsTab(new StrongholdResource());

            this.CVB_Details_CapPoints.Value = rampageTank.CapPoints;
            this.CVB_Details_DeathCount.Value = rampageTank.DeathCount;
            this.CVB_Details_DecapPoints.Value = rampageTank.DecapPoints;
            this.CVB_Details_DistanceMoved.Value = rampageTank.DistanceMoved;
            this.CVB_Details_FlagsDelivered.Value = rampageTank.FlagsDelivered;
            this.CVB_Details_LifeTime.Text = (string)new LifetimeToStringConverter().Convert(rampageTank.LifeTime, null, null, null);
            this.CVB_Details_Rollouts.Value = rampageTank.RolloutCount;
            this.CVB_Details_VictoryPoints.Value = rampageTank.VictoryPoints;

        }

        /// <summary>
        /// Handles the details-tab tank combo. The "total" entry shows the recording player's own
        /// tank and whole-battle figures, and any other entry shows the chosen tank; both paths
        /// refresh the battle duration.
        /// </summary>
        private void CB_Rampage_TankSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combobox = (ComboBox)sender;

            if (combobox.SelectedItem != null)
            {
                RampageTank rampageTank = ((RampageTank)combobox.SelectedItem);
                if (rampageTank.ID == WRAStatic.RampageTankTotalID)
                {
                    // update tankdata
                    UpdateFirstTabData(replay.Player.Tank, replay.Player.DamageOut);
                    // The player overload must come before the replay overload only by convention;
                    // they write to different boxes, so either order gives the same result.
                    this.UpdateDetailsTab(this.replay.Player);
                    this.UpdateDetailsTab(this.replay);
                }
                else
                {
                    // update tankdata
                    UpdateFirstTabData(rampageTank.Tank, rampageTank.DamageOut);
                    // A single tank feeds the details tab through the RampageTank overload, which
                    // writes an empty stronghold resource.
                    this.UpdateDetailsTab(rampageTank);
                    this.UpdateDetailsTab(this.replay);
                }
            }
        }

        /// <summary>
        /// Refreshes the overview's tank block: image paths are built from IDs, e.g. "vehicles\\" +
        /// nation ID + "-" + tank ID, and "nations\\background_details\\" + nation ID, both with a
        /// ".png" extension. The destroyed, damaged and spotted counts come from the given
        /// DamageOut, so the constructor and the tank combo can feed either whole-battle or
        /// per-tank figures.
        /// </summary>
        private void UpdateFirstTabData(Tank tank, DamageOut dmgOut)
        {
            // tankdata
            IMG_Tank.Source = WRACalc.LoadImageFromURI(("vehicles\\" + tank.Nation.ID + "-" + tank.ID), ".png");
            IMG_Nation.Source = WRACalc.LoadImageFromURI(("nations\\background_details\\" + tank.Nation.ID), ".png");
            IMG_ResultScreen_TankTier.Source = ((BitmapImage)new TierToIMGConverter().Convert(tank.Info.Tier, null, null, null));
            IMG_ResultScreen_TankClass.Source = ((BitmapImage)new TankClassToIMGConverter().Convert(tank.Info.ClassID, null, null, null));

            // Both long and short names are written; the XAML decides which one shows.
            TB_ResultScreen_TankNameLong.Text = tank.Name_Tank;
            TB_ResultScreen_TankNameShort.Text = tank.Name_Tank_Short;

            // actionCount
            CVB_ResultScreen_TanksDestroyed.Value = dmgOut.TanksDestroyed;
            CVB_ResultScreen_TanksDamaged.Value = dmgOut.TanksDamaged;
            CVB_ResultScreen_TanksSpotted.Value = dmgOut.TanksSpotted;
        }

        /// <summary>
        /// Returns the player's Rampage tanks with a synthetic first entry, marked by
        /// RampageTankTotalID and labelled with the localized "Total" header in both name fields.
        /// Both combo handlers recognize it by that ID and show whole-battle figures instead of a
        /// tank's.
        /// </summary>
        private List<RampageTank> GetRampageTankSelectionList(Player player)
        {
            List<RampageTank> rampageTanks = player.GetRampageTanks();
            RampageTank rampageTank = new RampageTank();
            rampageTank.ID = WRAStatic.RampageTankTotalID;
            rampageTank.Tank.Name_Tank = WRA.Properties.Strings.Header_Total;
            rampageTank.Tank.Name_Tank_Short = WRA.Properties.Strings.Header_Total;
            // Position 0 is what both constructors and UpdatePlayerDetails rely on when they
            // select index 0.
            rampageTanks.Insert(0, rampageTank);
            return rampageTanks;
        }

    }
}
