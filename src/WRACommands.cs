/*
 * Declares the application's shared routed UI commands as static read-only fields. They are
 * created once, when the class is first used, so menus, buttons and command bindings all refer to
 * the same instances. Each command uses one localized string from the resource class as both its
 * display text and its name, and names this class as its owner type. A command given an
 * InputGestureCollection also fires from that keyboard shortcut wherever a matching command
 * binding is in scope. Commands without one run only from controls that reference them.
 */
using System.Windows.Input;

namespace WRA
{
    public static class WRACommands
    {
        /// <summary>
        /// F3 alone triggers Play, and the Control modifier on the next command keeps the two F3
        /// gestures apart.
        /// </summary>
        public static readonly RoutedUICommand Play = new RoutedUICommand(WRA.Properties.Strings.ToolTip_Play, WRA.Properties.Strings.ToolTip_Play, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.F3) });
        public static readonly RoutedUICommand PlayCustomExe = new RoutedUICommand(WRA.Properties.Strings.ToolTip_Play_CustomExe, WRA.Properties.Strings.ToolTip_Play_CustomExe, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.F3, ModifierKeys.Control) });
        public static readonly RoutedUICommand ShowDetails = new RoutedUICommand(WRA.Properties.Strings.ToolTip_ShowDetails, WRA.Properties.Strings.ToolTip_ShowDetails, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.F4) });
        public static readonly RoutedUICommand Delete = new RoutedUICommand(WRA.Properties.Strings.ToolTip_Delete, WRA.Properties.Strings.ToolTip_Delete, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.Delete) });
        /// <summary>
        /// The two favorites commands carry no key gesture, so they can only be invoked through a
        /// control bound to them.
        /// </summary>
        public static readonly RoutedUICommand AddToFavorites = new RoutedUICommand(WRA.Properties.Strings.ToolTip_FavoritesAdd, WRA.Properties.Strings.ToolTip_FavoritesAdd, typeof(WRACommands));
        public static readonly RoutedUICommand RemoveFromFavorites = new RoutedUICommand(WRA.Properties.Strings.ToolTip_FavoritesRemove, WRA.Properties.Strings.ToolTip_FavoritesRemove, typeof(WRACommands));
        /// <summary>
        /// This command binds Control+F, and the ones below bind Control with D, E, S, C and R.
        /// Giving another command one of these letters with Control would put two commands on the
        /// same gesture.
        /// </summary>
        public static readonly RoutedUICommand CopyFilename = new RoutedUICommand(WRA.Properties.Strings.ToolTip_CopyFilename, WRA.Properties.Strings.ToolTip_CopyFilename, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.F, ModifierKeys.Control) });
        public static readonly RoutedUICommand ShowOnDisk = new RoutedUICommand(WRA.Properties.Strings.ToolTip_ShowOnDisk, WRA.Properties.Strings.ToolTip_ShowOnDisk, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.D, ModifierKeys.Control) });
        public static readonly RoutedUICommand Export = new RoutedUICommand(WRA.Properties.Strings.ToolTip_Export, WRA.Properties.Strings.ToolTip_Export, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.E, ModifierKeys.Control) });
        public static readonly RoutedUICommand GetStats = new RoutedUICommand(WRA.Properties.Strings.ToolTip_GetStats, WRA.Properties.Strings.ToolTip_GetStats, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Control) });
        public static readonly RoutedUICommand GetChat = new RoutedUICommand(WRA.Properties.Strings.ToolTip_GetChat, WRA.Properties.Strings.ToolTip_GetChat, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.C, ModifierKeys.Control) });
        /// <summary>
        /// These three take their labels from generic text and header strings instead of tooltip
        /// strings, and they have no shortcuts.
        /// </summary>
        public static readonly RoutedUICommand GetStats_Both = new RoutedUICommand(WRA.Properties.Strings.Text_Both, WRA.Properties.Strings.Text_Both, typeof(WRACommands));
        public static readonly RoutedUICommand GetStats_Replays = new RoutedUICommand(WRA.Properties.Strings.Header_Replays, WRA.Properties.Strings.Header_Replays, typeof(WRACommands));
        public static readonly RoutedUICommand GetStats_Favorites = new RoutedUICommand(WRA.Properties.Strings.Header_Favorites, WRA.Properties.Strings.Header_Favorites, typeof(WRACommands));
        public static readonly RoutedUICommand Rename = new RoutedUICommand(WRA.Properties.Strings.Rename_Rename, WRA.Properties.Strings.Rename_Rename, typeof(WRACommands), new InputGestureCollection() { new KeyGesture(Key.R, ModifierKeys.Control) });
        public static readonly RoutedUICommand Player_OfficialProfile = new RoutedUICommand(WRA.Properties.Strings.ContextMenu_OfficialProfie, WRA.Properties.Strings.ContextMenu_OfficialProfie, typeof(WRACommands));
    }
}
