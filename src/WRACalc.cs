/*
 * Static helpers shared by the WPF windows. They compare numeric strings and format file sizes for
 * grids, search visual and menu trees, and launch the external Python parser that turns a replay
 * into JSON. They also build nametag placeholders by reflecting over Replay, load images from disk
 * or application resources with fallbacks, and handle format strings, the clipboard, DataGrid
 * selections, platoon numbering and binding paths evaluated in code. GetPlaceholderList drives
 * AddPlaceholdersFromType and GetColumnType, and the image loaders call one another for fallbacks.
 * The three Eval methods share the single attached DummyProperty as their binding target.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WRA
{
    public static class WRACalc
    {
        public static int CompareStringsAsDoubles(string a, string b, ListSortDirection direction)
        {
            double firstitem = Convert.ToDouble(a);
            double seconditem = Convert.ToDouble(b);

            if (direction == ListSortDirection.Ascending)
            {
                if (firstitem == seconditem)
                    return 0;
                else if (firstitem > seconditem)
                    return 1;
                else
                    return -1;
            }
            else //ListSortDirection.Descending
            {
                if (firstitem == seconditem)
                    return 0;
                else if (firstitem > seconditem)
                    return -1;
                else
                    return 1;
            }
        }

        /// <summary>
        /// Size is in bytes and format must equal one of the localized unit strings to be scaled.
        /// For example, 3072 with the KB text gives "3 KB", and 2097152 with the MB text gives
        /// "2.00 MB". Any other unit string prints the raw byte count with that unit appended.
        /// </summary>
        public static string GetFileSizeFromDouble(double size, string format)
        {
            if (format == WRA.Properties.Strings.Text_KB)
                return (size / 1024.0).ToString("N0") + " " + format;

            else if (format == WRA.Properties.Strings.Text_MB)
                return (size / Math.Pow(1024, 2)).ToString("N2") + " " + format;
            else
                return size.ToString("N0") + " " + format;
        }

        // Finds a Child of a given item in the visual tree. 
        // Provided by http://msdn.com/en-us/library/bb613579(VS.85).aspx#
        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);

            // Depth-first search: each child is tested before its own descendants, and the loop
            // stops at the first match. When nothing in the subtree matches, default(T), which is
            // null, is returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Starts a python script that converts the binary WoT replay to a JSON string
        /// </summary>
        public static string GetJsonFromReplay(string file, bool consoleoutput, bool includechat)
        {
            // Each switch appends a space-prefixed flag, so a call with both set gives the
            // arguments "<quoted file> -c -chat".
            string JSONParserParam = consoleoutput ? " -c" : "";
            JSONParserParam += includechat ? " -chat" : "";

            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = WRAStatic.Folder_PythonParser + WRAStatic.ParserFile;
            // The replay path is wrapped in quotes so a path containing spaces reaches the script
            // as a single argument.
            start.Arguments = "\"" + file + "\"" + JSONParserParam;

            start.WindowStyle = ProcessWindowStyle.Hidden;
            start.CreateNoWindow = true;

            // Redirecting standard output requires UseShellExecute to be false. The UTF8 encoding
            // makes non-ASCII text in the parser output, such as player names, decode correctly.
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.StandardOutputEncoding = System.Text.Encoding.UTF8;

            if (consoleoutput)
            {
                string result = "";

                Process process = Process.Start(start);
                // All output is read to the end before WaitForExit, so the child never blocks on a
                // full output pipe while this thread waits for it to exit.
                result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Close();

                return result;
            }
            else
            {
                // Without console output the parser is started and only the process handle is
                // released; the call neither waits for the process nor reads from it, and it
                // returns an empty string.
                Process.Start(start).Close();
                return "";
            }
        }

        /// <summary>
        /// Generates a list of placeholder using Reflection. Requires the column headers for naming. Used for the nametag window
        /// </summary>
        public static List<Placeholder> GetPlaceholderList(ObservableCollection<DataGridColumn> columns)
        {
            List<Placeholder> allplaceholders = new List<Placeholder>();
            // Reflection starts at the root Replay type with an empty base path. The listed dotted
            // paths are skipped at whatever depth they occur, together with everything beneath
            // them.
            AddPlaceholdersFromType(allplaceholders, "", typeof(Replay), "Player.Tank.PlayerAction", "Platoon.Player01", "Platoon.Player02", "Player.Killer");  // PlayerAction not used. Killer is broken

            foreach (Placeholder holder in allplaceholders)
            {
                // The display name comes from the header of the DataGrid column whose
                // SortMemberPath equals the property path. Properties without a matching column
                // keep the empty name given when they were created.
                if (columns.Any(x => x.SortMemberPath == holder.Property))
                    holder.Name = columns.First(x => x.SortMemberPath == holder.Property).Header.ToString();

                holder.Group = GetColumnType(holder.Property);
                // The ID drops every "Player." segment, turns dots into underscores and lowercases
                // the rest. For example, "Player.DamageOut.Total" becomes "<damageout_total>".
                holder.ID = string.Format("<{0}>", holder.Property.Replace("Player.", "").Replace(".", "_").ToLower());
            }

            return allplaceholders;
        }

        /// <summary>
        /// Adds a placeholder for each supported property of a given type, runs recursively through nested types
        /// </summary>
        private static void AddPlaceholdersFromType(List<Placeholder> list, string basepath, Type t, params string[] ignoredpaths)
        {
            // The initial value is never used, because every loop iteration assigns
            // placeholdertype before testing it.
            string placeholdertype = "double";

            foreach (PropertyInfo property in t.GetProperties())
            {
                string path = string.IsNullOrWhiteSpace(basepath) ? property.Name : string.Format("{0}.{1}", basepath, property.Name);

                if (ignoredpaths.Contains(path))
                    continue;

                if (property.PropertyType == typeof(double))
                    placeholdertype = WRAStatic.PlaceholderType_Double;
                else if (property.PropertyType == typeof(string))
                    placeholdertype = WRAStatic.PlaceholderType_String;
                else if (property.PropertyType == typeof(int))
                    placeholdertype = WRAStatic.PlaceholderType_Int;
                else if (property.PropertyType == typeof(bool))
                    placeholdertype = WRAStatic.PlaceholderType_Bool;
                else if (property.PropertyType == typeof(DateTime))
                    placeholdertype = WRAStatic.PlaceholderType_DateTime;
                else if (property.PropertyType == typeof(TimeSpan))
                    placeholdertype = WRAStatic.PlaceholderType_TimeSpan;
                else
                {
                    placeholdertype = "INVALID";

                    // Types other than the six recognised simple ones are descended into with the
                    // extended path instead of being listed. Properties named Killer and types
                    // from System.Collections.Generic, such as lists, are not descended into.
                    if (property.Name != "Killer" && property.PropertyType.Namespace != "System.Collections.Generic")
                        AddPlaceholdersFromType(list, path, property.PropertyType, ignoredpaths);
                }

                if (placeholdertype != "INVALID")
                    list.Add(new Placeholder("", path, placeholdertype));
            }
        }

        /// <summary>
        /// Extracts the column name from a given sortmemberpath string
        /// </summary>
        /// <param name="sortpath">The sortmemberpath that should be checked</param>
        public static string GetColumnType(string sortpath)
        {
            // Order matters: the specific "Player.X." prefixes must come before the catch-all
            // "Player." test. For example, "Player.Tank.Name" gives the Tank category, while
            // "Player.Name" falls through to the Player category.
            if (sortpath.StartsWith("Player.Credits."))
                return WRA.Properties.Strings.ColumnType_Credits;

            if (sortpath.StartsWith("Player.Gold."))
                return WRA.Properties.Strings.ColumnType_Gold;

            if (sortpath.StartsWith("Player.XP."))
                return WRA.Properties.Strings.ColumnType_XP;

            if (sortpath.StartsWith("Player.DamageOut."))
                return WRA.Properties.Strings.ColumnType_DamageDealt;

            if (sortpath.StartsWith("Player.DamageIn."))
                return WRA.Properties.Strings.ColumnType_DamageReceived;

            if (sortpath.StartsWith("Player.Tank."))
                return WRA.Properties.Strings.ColumnType_Tank;

            if (sortpath.StartsWith("Player.StrongholdResource."))
                return WRA.Properties.Strings.ColumnType_Ressource;

            if (sortpath.StartsWith("Player."))
                return WRA.Properties.Strings.ColumnType_Player;

            if (sortpath.StartsWith("Ratings."))
                return WRA.Properties.Strings.ColumnType_Rating;

            // "filename" and "FileSize" must match exactly, since this test uses no prefix.
            if (new List<string>() { "filename", "FileSize" }.Contains(sortpath))
                return WRA.Properties.Strings.ColumnType_File;

            if (sortpath.StartsWith("Battle.") || sortpath.StartsWith("Result.") || sortpath.StartsWith("Map.") || sortpath.StartsWith("GameMode."))
                return WRA.Properties.Strings.ColumnType_Match;

            if (sortpath.StartsWith("Platoon."))
                return WRA.Properties.Strings.ColumnType_Platoon;

            // Any path that matches none of the prefixes above gets the Misc category.
            return WRA.Properties.Strings.ColumnType_Misc;
        }

        /// <summary>
        /// Loads achievements into the stackpanel in the Statistic window
        /// </summary>
        public static void LoadAchievementsIntoStackpanel(StackPanel sp, StackPanel sp_secondary, List<Achievement> achievements, double scaleh = 71)
        {
            // These are the native pixel size of an achievement image. They keep the aspect ratio
            // when images are scaled to a given height.
            double _img_original_width_CLEAR = 67;
            double _img_original_height_CLEAR = 71;

            AchievementToIMGConverter cnv = new AchievementToIMGConverter();
            // Only sp is cleared here. sp_secondary is not emptied before new images are added to
            // it.
            sp.Children.Clear();

            foreach (Achievement item in achievements)
            {
                Image AchievementImage = new Image();
                // The converter is called directly with the achievement ID and numerical value as
                // its two multi-binding inputs. Its result is kept only when it is a BitmapImage;
                // otherwise Source becomes null.
                AchievementImage.Source = cnv.Convert(new object[] { item.ID, item.NumericalValue }, null, null, null) as BitmapImage;
                AchievementImage.ToolTip = item.Name;

                AchievementImage.Height = scaleh;
                // Width follows height at the native 67:71 ratio. For example, scaleh 35.5 gives a
                // width of 35.5 / 71 × 67 = 33.5.
                AchievementImage.Width = (scaleh / _img_original_height_CLEAR) * _img_original_width_CLEAR;
                AchievementImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                AchievementImage.Stretch = System.Windows.Media.Stretch.Uniform;
                AchievementImage.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                if (item.IsSecondaryAchievement())
                    sp_secondary.Children.Add(AchievementImage);     // Hold to the right
                else
                    sp.Children.Add(AchievementImage);                // Placed to the left, next to the first number attribute
            }
        }

        #region LOAD BITMAP
        public static string Folder_BackUpFailingReplay = AppDomain.CurrentDomain.BaseDirectory + "\\failed_replays\\";

        /// <summary>
        /// Builds an absolute path under the application folder's data\images directory. The uri
        /// argument is a relative name without its extension.
        /// </summary>
        public static string GetImagePath(string uri, string filetype = ".png")
        {
            return AppDomain.CurrentDomain.BaseDirectory + "data\\images\\" + uri + filetype;
        }

        /// <summary>
        /// Loads an image from a URI
        /// </summary>
        public static BitmapImage LoadImageFromURI(string uri, string filetype = ".png")
        {
            // Passes an empty fallback, so a missing image yields null after the error is logged.
            return LoadImageFromURI(uri, "", filetype);
        }

        /// <summary>
        /// Tries the image under data\images first. If it is missing or loading throws, the error
        /// is logged and fallbackuri is loaded once with the same file type through the
        /// single-fallback overload, so the chain stops after one retry. A null uri returns null
        /// without logging.
        /// </summary>
        public static BitmapImage LoadImageFromURI(string uri, string fallbackuri, string filetype = ".png")
        {
            if (uri != null)
            {
                try
                {
                    if (File.Exists(GetImagePath(uri, filetype)))
                    {
                        BitmapImage bmp = new BitmapImage(new Uri(GetImagePath(uri, filetype)));
                        // Freezing makes the bitmap read-only, so it can be shared and used from
                        // threads other than the one that created it.
                        bmp.Freeze();
                        return bmp;
                    }
                    else
                    {
                        WRALog.WriteError("Cannot find image (" + GetImagePath(uri, filetype) + "), loading fallback image");
                        if (!string.IsNullOrWhiteSpace(fallbackuri))
                            return LoadImageFromURI(fallbackuri, filetype);
                        else
                            return null;
                    }
                }
                catch
                {
                    WRALog.WriteError("Cannot find image (" + GetImagePath(uri, filetype) + "), loading fallback image");
                    if (!string.IsNullOrWhiteSpace(fallbackuri))
                        return LoadImageFromURI(fallbackuri, filetype);
                    else
                        return null;
                }

            }
            else
                return null;
        }

        /// <summary>
        /// Here uri is a full path without its extension, not a name under data\images. A missing
        /// file returns null quietly, and only an exception while loading is logged.
        /// </summary>
        public static BitmapImage LoadImageFromFile(string uri, string filetype = ".png")
        {
            try
            {
                if (File.Exists(uri + filetype))
                {
                    BitmapImage bmp = new BitmapImage(new Uri(uri + filetype));
                    bmp.Freeze();
                    return bmp;
                }
                return null;
            }
            catch
            {
                WRALog.WriteError("Cannot find image (" + new Uri(uri + filetype) + ")");
                return null;
            }
        }

        /// <summary>
        /// This overload does not check that the file exists, so any failure to create the bitmap
        /// triggers the fallback. The fallback is always loaded as .png, whatever filetype was
        /// passed, and returns null if it is also missing.
        /// </summary>
        public static BitmapImage LoadImageFromFile(string uri, string fallbackuri, string filetype = ".png")
        {
            try
            {
                BitmapImage bmp = new BitmapImage(new Uri(uri + filetype));
                bmp.Freeze();

                return bmp;
            }
            catch
            {
                WRALog.WriteError("Cannot find image (" + new Uri(uri + filetype) + "), loading fallback image");
                return LoadImageFromFile(fallbackuri, ".png");
            }
        }

        public static BitmapImage LoadImageFromApplication(string uri, string filetype = ".png")
        {
            try
            {
                // Loads from the application's own resources under /icons/ through a WPF pack URI,
                // so no file on disk is involved.
                BitmapImage bmp = new BitmapImage(new Uri("pack://application:,,,/icons/" + uri + filetype, UriKind.Absolute));
                bmp.Freeze();
                return bmp;
            }
            catch
            {
                WRALog.WriteError("Cannot find image (pack://application:,,,/icons/" + uri + filetype + ")");
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Checks if a string can be used as a dateformat
        /// </summary>
        public static bool IsValidDateTimeFormatString(string format)
        {
            // A fixed sample date is formatted with the candidate string. The check only confirms
            // that formatting does not throw; it does not confirm that the output is meaningful.
            DateTime checkdate = new DateTime(2013, 1, 1, 1, 1, 1);

            try
            {
                string checktime = checkdate.ToString(format);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a string can be used as a timespanformat
        /// </summary>
        public static bool IsValidTimeSpanFormatString(string format)
        {
            // Same probe for TimeSpan patterns. TimeSpan custom formats reject unescaped literal
            // characters with a FormatException, so strings that pass the DateTime check can still
            // fail here.
            TimeSpan checktime = new TimeSpan(1, 1, 1, 1, 1);

            try
            {
                string checkformat = checktime.ToString(format);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to copy a given string to the clipboard, will show an error dialog if failed
        /// </summary>
        /// <param name="text">The string to be copied to the clipboard</param>
        public static void CopyTextToClipboard(string text)
        {
            if (text != null)
            {
                try
                {
                    // Clipboard.SetText can throw, for example when another process holds the
                    // clipboard. That failure is shown to the user and logged instead of
                    // propagating.
                    Clipboard.SetText(text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(WRA.Properties.Strings.MSG_Error_CopyToClipboard, WRA.Properties.Strings.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    WRALog.WriteError(string.Format("Could not copy string ({0}) to clipboard", text), ex);
                }
            }
            else
            {
                WRALog.WriteError("Trying to copy null string to clipboard");
            }
        }

        /// <summary>
        /// Checks if a given string starts with a digit (0-9)
        /// </summary>
        public static bool StringStartsWithDigit(string s)
        {
            // Examines only the first character. An empty string throws
            // ArgumentOutOfRangeException, and char.IsNumber also accepts Unicode numeric
            // characters beyond 0-9.
            return char.IsNumber(s, 0);
        }

        /// <summary>
        /// Tries to convert a string to a boolean
        /// </summary>
        public static bool? GetNullableBoolFromString(string s)
        {
            // Case-insensitive, so "TRUE" gives true while "yes" or "1" gives null. A null
            // argument throws when ToLower is called.
            if (s.ToLower() == "true")
                return true;
            else if (s.ToLower() == "false")
                return false;
            else
                return null;
        }

        /// <summary>
        /// Returns the selected items of a given datagrid as Replay Objects
        /// </summary>
        public static List<Replay> GetSelectedReplays(DataGrid dg)
        {
            List<Replay> selectedreplays = new List<Replay>();

            if (dg != null)
            {
                for (int i = 0; i < dg.SelectedItems.Count; i++)
                {
                    // Every selected item is cast to Replay, so the grid's items must be Replay
                    // objects. A null grid gives an empty list.
                    selectedreplays.Add((Replay)dg.SelectedItems[i]);
                }
            }

            return selectedreplays;
        }

        /// <summary>
        /// Extension-method form for grids whose rows are Player objects rather than replays.
        /// </summary>
        public static List<Player> GetSelectedPlayers(this DataGrid dg)
        {
            List<Player> selectedplayers = new List<Player>();

            if (dg != null)
            {
                for (int i = 0; i < dg.SelectedItems.Count; i++)
                {
                    selectedplayers.Add((Player)dg.SelectedItems[i]);
                }
            }

            return selectedplayers;
        }

        /// <summary>
        /// Returns the selected players of a given datagrid as Player Objects
        /// </summary>
        public static List<Player> GetPlayersFromSelectedReplays(MainWindow mw)
        {
            return GetPlayersFromSelectedReplays(GetCurrentDataGrid(mw));
        }

        public static DataGrid GetCurrentDataGrid(MainWindow mw)
        {
            // Tab 0 shows all replays and tab 1 the favorites. Any other tab gives null, which the
            // overload below turns into an empty player list.
            if (mw.TabControl_DG.SelectedIndex == 0)
                return mw.DG_Replays;
            else if (mw.TabControl_DG.SelectedIndex == 1)
                return mw.DG_Favorites;
            else
                return null;
        }

        public static List<Player> GetPlayersFromSelectedReplays(DataGrid dg)
        {
            List<Player> selectedplayers = new List<Player>();

            if (dg != null)
            {
                for (int i = 0; i < dg.SelectedItems.Count; i++)
                {
                    // Takes the Player property of each selected replay.
                    selectedplayers.Add(((Replay)dg.SelectedItems[i]).Player);
                }
            }

            return selectedplayers;
        }

        /// <summary>
        /// Removes existing SortDescriptions, then adds a new SortDescription with given parameters to a given datagrid
        /// </summary>
        public static void SetDataGridSortDescription(DataGrid dg, string sortdescription, ListSortDirection lsd = ListSortDirection.Ascending)
        {
            // Clearing first leaves the grid sorted by this single key rather than adding it as a
            // secondary sort.
            dg.Items.SortDescriptions.Clear();
            dg.Items.SortDescriptions.Add(new SortDescription(sortdescription, lsd));
        }

        public static List<string> GetPreBattleIDs(List<Player> players)
        {
            List<string> ids = new List<string>();

            foreach (Player item in players)
            {
                // Collects distinct prebattle IDs in first-seen order, skipping blank values and
                // "0".
                if (!string.IsNullOrWhiteSpace(item.PreBattleID) && item.PreBattleID != "0" && !ids.Contains(item.PreBattleID))
                    ids.Add(item.PreBattleID);
            }

            return ids;
        }

        public static void SetPlatoons(List<Player> players)
        {
            List<string> platoon_ids = new List<string>();

            foreach (Player item in players)
            {
                // Blank IDs and "0" mean no platoon. Their players keep whatever Platoon value
                // they already have.
                if (!string.IsNullOrWhiteSpace(item.PlatoonID) && item.PlatoonID != "0" && !platoon_ids.Contains(item.PlatoonID))
                    platoon_ids.Add(item.PlatoonID);
            }

            for (int i = 0; i < platoon_ids.Count; i++)
            {
                // The platoon number is the ID's first-seen index plus one, and groups with four
                // or more members are left unnumbered. For example, IDs A (2 players), B (5) and C
                // (3) give A→1 and C→3, while B keeps its old value and number 2 goes unused.
                double count = players.Count(x => x.PlatoonID == platoon_ids[i]);

                foreach (Player p in players.Where(x => x.PlatoonID == platoon_ids[i]))
                {
                    if (count < 4)
                        p.Platoon = i + 1;
                }
            }
        }
        #region CONTEXTMENU
        /// <summary>
        /// Returns a menu item from a given window and a given menu name
        /// </summary>
        public static MenuItem GetMenuItemFromItemCollection(Window w, string menu, string item)
        {
            // The named resource must be a ContextMenu, or the cast throws. A missing key yields
            // null, and then enumerating its items throws.
            ContextMenu cm = (ContextMenu)w.Resources[menu];

            return GetMenuItemFromItemCollection(cm.Items, item);
        }

        /// <summary>
        /// Returns a menu item from a given ItemCollection, runs recursively looking for menu with given name (Name cannot be null)
        /// </summary>
        public static MenuItem GetMenuItemFromItemCollection(ItemCollection Items, string item)
        {
            // Depth-first: each menu item's name is checked before its submenu is searched, and
            // the first match wins. Entries that are not MenuItems, such as separators, are
            // skipped.
            foreach (var itm in Items)
            {
                if (itm is System.Windows.Controls.MenuItem)
                {
                    MenuItem mitem = (System.Windows.Controls.MenuItem)itm;

                    if (mitem.Name == item)
                        return mitem;

                    MenuItem result = GetMenuItemFromItemCollection(mitem.Items, item);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }
        #endregion
        #region SPECIAL MULTIBINDING
        // ----------------------------------------------------------------------
        // ---[ Helpers ]--------------------------------------------------------

        /// <summary>
        /// Check if a selected replay has a clan
        /// </summary>
        public static bool CheckSelectedReplayPlayerHasClan(DataGrid dg)
        {
            List<Replay> lr = WRACalc.GetSelectedReplays(dg);

            // True when at least one selected replay's player has a clan; false when nothing is
            // selected.
            return lr.Any(x => x.Player.HasClan());
        }

        // Using a DependencyProperty as the backing store for DummyProperty.
        // This enables animation, styling, binding, etc...
        private static readonly DependencyProperty DummyProperty =
 DependencyProperty.RegisterAttached("Dummy",
       typeof(object), typeof(WRACalc), new UIPropertyMetadata(null));

        // Evaluate an expression against a data context
        public static object Eval(object container, string expression)
        {
            // The binding path is resolved against container through a fresh DependencyObject, and
            // GetValue returns the bound value at once. If the path cannot be resolved, the
            // property keeps its null default.
            Binding b = new Binding(expression) { Source = container };
            DependencyObject d = new DependencyObject();
            BindingOperations.SetBinding(d, DummyProperty, b);

            return d.GetValue(DummyProperty);
        }

        public static double EvalDouble(object container, string expression)
        {
            Binding b = new Binding(expression) { Source = container };
            DependencyObject d = new DependencyObject();
            BindingOperations.SetBinding(d, DummyProperty, b);

            // The unboxing cast needs the resolved value to be a boxed double; an int, a string or
            // null throws here.
            return (double)d.GetValue(DummyProperty);
        }

        public static TimeSpan EvalTimeSpan(object container, string expression)
        {
            Binding b = new Binding(expression) { Source = container };
            DependencyObject d = new DependencyObject();
            BindingOperations.SetBinding(d, DummyProperty, b);

            // Likewise, the value at the path must be a TimeSpan for this cast to succeed.
            return (TimeSpan)d.GetValue(DummyProperty);
        }
        #endregion
    }
}
