/*
 * Connects the main window's lifecycle events and the events of its buttons, combo boxes, data
 * grids, text boxes and context menu items to handler methods of the same class. All of this
 * wiring happens inside HookUpEventHandlers, which only subscribes handlers and runs none of them
 * itself. Several controls share one handler, notably the replay and favorites grids and most
 * filter grids, so a change to a shared handler affects every control listed with it.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
namespace WRA
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each += adds a further subscription without removing earlier ones, so calling this
        /// method more than once would make every handler run once per call; it must also run only
        /// after the named controls exist, since each line dereferences one.
        /// </summary>
        private void HookUpEventHandlers()
        {
            // Closing is raised before the window closes and can be cancelled through its event
            // arguments; Loaded is raised once the window has been laid out and rendered.
            Closing += Window_Closing;
            Loaded += Window_Loaded;

            BT_Progress_Cancel.Click += BT_Progress_Cancel_Click;

            // The toolbar's reload and update buttons reuse the handlers named for menu items, so
            // both entry points run the same code.
            BT_TS_ReloadAllReplays.Click += BT_Menu_ReloadAll_Click;
            BT_TS_UpdateReplays.Click += BT_Menu_UpdateAll_Click;
            BT_TS_CloseAllDetailsWindows.Click += BT_TS_CloseAllDetailsWindows_Click;
            BT_TS_ResetColumnWidth.Click += BT_TS_ResetColumnWidth_Click;
            BT_TS_ResetColumnOrder.Click += BT_TS_ResetColumnOrder_Click;
            BT_TS_OpenExportFolder.Click += BT_TS_OpenExportFolder_Click;
            // BT_Test is the only control wired to the generically named Button_Click.
            BT_Test.Click += Button_Click;

            // The replays grid and the favorites grid share the context menu, sorting and
            // double-click handlers, which therefore serve whichever grid is the sender; mouse
            // wheel and column reordering get a separate handler per grid.
            DG_Replays.ContextMenuOpening += DG_Replays_ContextMenuOpening;
            // PreviewMouseWheel tunnels, so the handler sees the wheel before the grid's own
            // scrolling does.
            DG_Replays.PreviewMouseWheel += DG_Replays_MouseWheel;
            DG_Replays.ColumnReordered += DG_Replays_ColumnReordered;
            DG_Replays.Sorting += DG_Sorting;
            DG_Replays.MouseDoubleClick += DG_Replays_MouseDoubleClick;

            DG_Favorites.ContextMenuOpening += DG_Replays_ContextMenuOpening;
            DG_Favorites.PreviewMouseWheel += DG_Favorites_MouseWheel;
            DG_Favorites.Sorting += DG_Sorting;
            DG_Favorites.ColumnReordered += DG_Favorites_ColumnReordered;
            DG_Favorites.MouseDoubleClick += DG_Replays_MouseDoubleClick;

            // The replays and favorites folders can each be picked by dialog or read from the
            // registry, while the clan icon folder has only the dialog button.
            BT_SelectFolder_Replays.Click += BT_SelectFolder_Replays_Click;
            BT_GetFolderFromRegistry_Replays.Click += BT_GetFolderFromRegistry_Replays_Click;
            BT_SelectFolder_Favorites.Click += BT_SelectFolder_Favorites_Click;
            BT_GetFolderFromRegistry_Favorites.Click += BT_GetFolderFromRegistry_Favorites_Click;
            BT_SelectFolder_ClanIcon.Click += BT_SelectFolder_ClanIcon_Click;

            // SelectionChanged also fires when the selection is set from code, not only when the
            // user picks an item.
            CB_CurrentRegion.SelectionChanged += CB_CurrentRegion_SelectionChanged;
            CB_CurrentCulture.SelectionChanged += CB_CurrentCulture_SelectionChanged;
            CB_CurrentUICulture.SelectionChanged += CB_CurrentUICulture_SelectionChanged;

            CMItem_Settings_CheckAll.Click += CMItem_Settings_CheckAll_Click;
            CMItem_Settings_UncheckAll.Click += CMItem_Settings_UncheckAll_Click;
            CMItem_Settings_InvertCheckedItems.Click += CMItem_Settings_InvertCheckedItems_Click;

            CB_Grouping_Property.SelectionChanged += CB_Grouping_Property_SelectionChanged;

            BT_Filter_Update.Click += BT_Filter_Update_Click;
            BT_Filter_Apply.Click += BT_Filter_Apply_Click;
            BT_Filter_Reset.Click += BT_Filter_Reset_Click;

            // Every filter grid from here down shares DG_Filter_ContextMenuOpening, except
            // DG_Filter_SingleEntryStats, which has its own handler.
            DG_Filter_Results.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_FinishReasons.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_MasteryBadges.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_MarksOnGun.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_PersonalMissions.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_DeathReasons.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Nations.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Classes.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Tiers.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Tanks.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_RampageTanks02.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_RampageTanks03.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Players.ContextMenuOpening += DG_Filter_ContextMenuOpening;

            // Players and clans each get the same three-part wiring: the add box reacts to
            // KeyDown, the button to Click, and the search list grid to tunnelling PreviewKeyDown,
            // which runs before the grid's own key handling.
            TB_Filter_SearchList_Player_AddBox.KeyDown += TB_Filter_SearchList_Player_AddBox_KeyDown;
            BT_Filter_SearchList_Player.Click += BT_Filter_SearchList_Player_Click;
            DG_Filter_SearchList_Player.PreviewKeyDown += DG_Filter_SearchList_Player_KeyDown;

            DG_Filter_Clans.ContextMenuOpening += DG_Filter_ContextMenuOpening;

            TB_Filter_SearchList_Clan_AddBox.KeyDown += TB_Filter_SearchList_Clan_AddBox_KeyDown;
            BT_Filter_SearchList_Clan.Click += BT_Filter_SearchList_Clan_Click;
            DG_Filter_SearchList_Clan.PreviewKeyDown += DG_Filter_SearchList_Clan_KeyDown;

            DG_Filter_Killers.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Gamemodes.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Gametypes.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_Maps.ContextMenuOpening += DG_Filter_ContextMenuOpening;
            DG_Filter_SingleEntryStats.ContextMenuOpening += DG_Filter_SingleEntryStats_ContextMenuOpening;

            // The check, uncheck and invert items ending in _Single are wired separately from the
            // settings items with the same actions above.
            CMItem_CheckAll_Single.Click += CMItem_CheckAll_Single_Click;
            CMItem_UncheckAll_Single.Click += CMItem_UncheckAll_Single_Click;
            CMItem_InvertCheckedItems_Single.Click += CMItem_InvertCheckedItems_Single_Click;

            DG_Filter_Achievements.ContextMenuOpening += DG_Filter_ContextMenuOpening;

            // Adding to and removing from favorites use two distinct handlers, unlike the grid
            // events above that share one.
            BT_TB_AddToFavorites.Click += BT_TB_AddToFavorites_Click;
            BT_TB_RemoveFromFavorites.Click += BT_TB_RemoveFromFavorites_Click;
        }
    }
}
