/*
 * Builds a maximized statistics window from a set of replays. The first constructor drops
 * incomplete replays, aggregates them into Stats groups (global, per map, per nation and per tank)
 * and sorts them, while the second constructor takes a ready-made Stats. After
 * InitializeComponent, InitControls fills the map, nation and tank grids, four per group for the
 * Total, Average, Max and Min prefixes, with columns built in code: a name column, seven summary
 * columns, then one column per header-mapping entry that is not blacklisted. Cell templates bind
 * back to settings through the window, which is its own DataContext, and settings.Columns then
 * sets column visibility. Menu handlers pass a chosen Stats group to an export window or straight
 * to an Excel export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using WRA.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace WRA
{
    public partial class StatsWindow : Window
    {
        #region Properties

        /// <summary>
        /// Cell templates read this as DataContext.settings, which works because the constructors
        /// set DataContext to the window itself.
        /// </summary>
        public Settings settings { get; set; }
        public Lang lang { get; set; }
        public Stats stats { get; set; }
        public Data data { get; set; }

        /// <summary>
        /// Replays shown in the window; in the first constructor this is the caller's own list,
        /// trimmed in place.
        /// </summary>
        List<Replay> replays = null;
        /// <summary>
        /// Maps a property path key, such as Player.LifeTime, to the header text of its generated
        /// column; the key is joined to a prefix to form the binding path.
        /// </summary>
        Dictionary<string, string> dict_headermapping = null;

        #endregion

        /// <summary>
        /// Only loads the XAML; settings, stats and replays stay null and no grids are built.
        /// </summary>
        public StatsWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Order matters here: DataContext and fields are set before InitializeComponent, stats
        /// exist and are sorted before InitControls reads them, and the tab headers showing each
        /// group's item count are written last.
        /// </summary>
        public StatsWindow(List<Replay> _replays, Settings _settings, Lang _lang, Data _data, int source, Dictionary<string, string> _headermapping)
        {
            this.DataContext = this;

            this.settings = _settings;
            this.lang = _lang;
            this.data = _data;
            this.replays = _replays;
            // RemoveAll changes the caller's list, so incomplete replays are also gone from it and
            // from every count below.
            this.replays.RemoveAll(x => x.IsIncomplete);
            this.dict_headermapping = _headermapping;
            // Uses the data parameter, which is also assigned to the property just above.
            GetStats(data);
            // Needs settings, so it must come after the assignments.
            this.SortStatLists();

            this.InitializeComponent();

            this.InitControls(source);

            ((this.MainTabControl.Items[1] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_Map, this.stats.Maps.Items.Count);
            ((this.MainTabControl.Items[2] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_Nation, this.stats.Nations.Items.Count);
            ((this.MainTabControl.Items[3] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_Tank, this.stats.Tanks.Items.Count);
            ((this.MainTabControl.Items[4] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_MapDistribution, this.stats.Maps.Items.Count);
        }

        /// <summary>
        /// Reuses stats computed elsewhere: the replay list is not filtered here, nothing is
        /// aggregated and nothing is re-sorted, so the caller owns those steps; replays is still
        /// needed for the overview count in InitControls.
        /// </summary>
        public StatsWindow(List<Replay> _replays, Settings _settings, Lang _lang, Data _data, Stats _stats,  int source, Dictionary<string, string> _headermapping)
        {
            this.DataContext = this;

            this.settings = _settings;
            this.lang = _lang;
            this.data = _data;
            this.replays = _replays;
            this.dict_headermapping = _headermapping;

            this.stats = _stats;

            this.InitializeComponent();
            this.InitControls(source);

            ((this.MainTabControl.Items[1] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_Map, this.stats.Maps.Items.Count);
            ((this.MainTabControl.Items[2] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_Nation, this.stats.Nations.Items.Count);
            ((this.MainTabControl.Items[3] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_Tank, this.stats.Tanks.Items.Count);
            ((this.MainTabControl.Items[4] as TabItem)).Header = String.Format("{0} ({1:N0})", Properties.Strings.Header_MapDistribution, this.stats.Maps.Items.Count);
        }

        /// <summary>
        /// Builds one grid's columns in a fixed order: name, seven summary columns, then the mapped
        /// ones. fixedCols records how many columns came before the regular ones, 1 + 7 = 8, and is
        /// passed with the prefix to the settings step.
        /// </summary>
        private void AddColumnsToDataGrid(DataGrid dg, int type, string prefix)
        {
            int fixedCols = 0;

            this.AddNameColumn(dg, type);
            this.AddGenericColumns(dg, prefix);

            fixedCols = dg.Columns.Count;

            this.AddRegularColumns(dg, prefix);

            this.PrepareDataGridColumns(dg, fixedCols, prefix);
        }

        /// <summary>
        /// Builds the first column, sorted by Name. type is the outer index from PrepareDataGrids;
        /// Map and Nation are matched by their int values, and any other value falls through to the
        /// tank layout.
        /// </summary>
        private void AddNameColumn(DataGrid dg, int type)
        {
            DataGridTemplateColumn name = new DataGridTemplateColumn();
            name.SortMemberPath = "Name";

            DataTemplate dt = new DataTemplate();
            FrameworkElementFactory fef;

            if (type == (int)eDataGridTyp.Map)
            {
                name.Header = Properties.Strings.Header_Map;

                fef = new FrameworkElementFactory(typeof(TextBlock));
                // Reuses the sort path as the binding path, so the cell shows the same Name that
                // sorting uses.
                fef.SetBinding(TextBlock.TextProperty, new Binding(name.SortMemberPath));
                fef.SetValue(TextBlock.MarginProperty, new Thickness(2, 0, 2, 0));
                fef.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            }
            else if (type == (int)eDataGridTyp.Nation)
            {
                name.Header = Properties.Strings.Header_Nation;

                fef = new FrameworkElementFactory(typeof(C_DisplayModeTextBlock));
                fef.SetBinding(C_DisplayModeTextBlock.TextProperty, new Binding("Name"));

                Binding nationBinding = new Binding("ID");
                nationBinding.Converter = new NationIDToIMGConverter();
                fef.SetBinding(C_DisplayModeTextBlock.SourceProperty, nationBinding);

                // A cell's DataContext is the row item, so the display mode is reached by walking
                // up to the DataGrid, whose DataContext is the window, and then into settings.
                Binding displaymodebinding = new Binding("DataContext.settings.DisplayModes.Nation.Mode");
                displaymodebinding.RelativeSource = new RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(DataGrid), 1);
                fef.SetBinding(C_DisplayModeTextBlock.DisplayModeProperty, displaymodebinding);
            }
            else
            {
                name.Header = Properties.Strings.Header_Tank;

                // Tank cells draw their image in a box 18 high and 60 wide, scaled uniformly.
                fef = new FrameworkElementFactory(typeof(C_DisplayModeTextBlock));
                fef.SetValue(C_DisplayModeTextBlock.ImageHeightProperty, 18.0);
                fef.SetValue(C_DisplayModeTextBlock.ImageWidthProperty, 60.0);
                fef.SetValue(C_DisplayModeTextBlock.ImageStretchProperty, Stretch.Uniform);

                Binding nationBinding = new Binding("ID");
                nationBinding.Converter = new NationIDToIMGConverter();
                fef.SetBinding(C_DisplayModeTextBlock.SourceProperty, nationBinding);

                Binding displaymodebinding = new Binding("DataContext.settings.DisplayModes.Tank.Mode");
                displaymodebinding.RelativeSource = new RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(DataGrid), 1);
                fef.SetBinding(C_DisplayModeTextBlock.DisplayModeProperty, displaymodebinding);

                // The converter picks the tank image from both ID_Secondary and ID, in that order.
                MultiBinding tankSourceBinding = new MultiBinding();
                tankSourceBinding.Converter = new TankIDToContourIMGConverter();
                tankSourceBinding.Bindings.Add(new Binding("ID_Secondary"));
                tankSourceBinding.Bindings.Add(new Binding("ID"));
                fef.SetBinding(C_DisplayModeTextBlock.SourceProperty, tankSourceBinding);

                // The converter receives the short-name setting first, then Name, then Name_Short;
                // reordering the bindings changes what it gets.
                MultiBinding tankNameBinding = new MultiBinding();
                tankNameBinding.Converter = new TankNameConverter();
                Binding useshorttanknames = new Binding("DataContext.settings.UseShortTankNames");
                useshorttanknames.RelativeSource = new RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(DataGrid), 1);
                tankNameBinding.Bindings.Add(useshorttanknames);
                tankNameBinding.Bindings.Add(new Binding("Name"));
                tankNameBinding.Bindings.Add(new Binding("Name_Short"));
                fef.SetBinding(C_DisplayModeTextBlock.TextProperty, tankNameBinding);
            }

            // FrameworkElementFactory builds a fresh element for each cell from this tree.
            dt.VisualTree = fef;
            name.CellTemplate = dt;
            dg.Columns.Add(name);
        }

        /// <summary>
        /// The three lists are parallel: index i gives a column's header, binding path and format,
        /// so an entry added to one list must go into all three at the same index. For example, i =
        /// 1 gives the win rate header bound to Wins.Percentage with format P2. These paths carry
        /// no prefix, so all four grids of a group bind the same row properties.
        /// </summary>
        private void AddGenericColumns(DataGrid dg, string prefix)
        {
            List<string> l_genericheaders = new List<string>() { Properties.Strings.Header_Battles, Properties.Strings.Header_Winrate, Properties.Strings.Header_Survivalrate, Properties.Strings.Header_Rating_WN6, Properties.Strings.Header_Rating_WN7, Properties.Strings.Header_Rating_WN8, Properties.Strings.Header_Rating_Efficiency };
            List<string> l_properties = new List<string>() {"Battles", "Wins.Percentage", "Survived.Percentage", "Average.Ratings.WN6", "Average.Ratings.WN7", "Average.Ratings.WN8", "Average.Ratings.Efficiency" };
            List<string> l_formatings = new List<string> { "N0", "P2", "P2", "N0", "N0", "N0", "N0" };

            for (int i = 0; i < l_genericheaders.Count; i++)
            {
                DataGridTemplateColumn c_generic_dgtc = new DataGridTemplateColumn();

                DataTemplate c_generic_dt = new DataTemplate();
                FrameworkElementFactory c_generic_fef = new FrameworkElementFactory(typeof(C_ValueBox));

                // The format string goes to C_ValueBox rather than to the binding.
                c_generic_fef.SetBinding(C_ValueBox.ValueProperty, new Binding(l_properties[i]));
                c_generic_fef.SetValue(C_ValueBox.FormattingProperty, l_formatings[i]);

                c_generic_dt.VisualTree = c_generic_fef;
                c_generic_dgtc.CellTemplate = c_generic_dt;

                c_generic_dgtc.Header = l_genericheaders[i];
                // A template column sorts only by an explicit path, here the cell's binding path.
                c_generic_dgtc.SortMemberPath = l_properties[i];

                dg.Columns.Add(c_generic_dgtc);
            }
        }

        /// <summary>
        /// Adds one column per header-mapping entry whose key is not blacklisted, in the
        /// dictionary's enumeration order. The path is the key under the grid's prefix: prefix
        /// Average and key Player.DistanceMoved give Average.Player.DistanceMoved, while an empty
        /// or whitespace prefix leaves the key alone. The first matching branch below picks the
        /// cell type.
        /// </summary>
        private void AddRegularColumns(DataGrid dg, string prefix)
        {
            // Rebuilt on every call, so once per grid.
            List<string> blacklist = GetBlacklistedProperties();

            foreach (KeyValuePair<string,string> pair in this.dict_headermapping.Where(x => !blacklist.Contains(x.Key)))
            {
                DataGridTemplateColumn dgtc = new DataGridTemplateColumn();
                dgtc.Header = pair.Value;
                dgtc.SortMemberPath = (!String.IsNullOrWhiteSpace(prefix)) ? String.Format("{0}.{1}", prefix, pair.Key) : String.Format("{0}", pair.Key);

                DataTemplate dt = new DataTemplate();
                FrameworkElementFactory fef;
                // These two keys are compared exactly against the key, not the path, so they match
                // under every prefix and show converted text instead of a number.
                if (pair.Key == "Player.LifeTime" || pair.Key == "Battle.Duration")
                {
                    fef = new FrameworkElementFactory(typeof(TextBlock));
                    Binding Duration = new Binding(dgtc.SortMemberPath);
                    Duration.Converter = new LifetimeToStringConverter() ;
                    fef.SetBinding(TextBlock.TextProperty, Duration);
                    fef.SetValue(TextBlock.MarginProperty, new Thickness(2, 0, 2, 0));
                    fef.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
                }
                else if (dgtc.SortMemberPath.EndsWith("MasteryBadge"))
                {
                    fef = new FrameworkElementFactory(typeof(C_DisplayModeTextBlock));
                    Binding badgeImageBinding = new Binding(dgtc.SortMemberPath);
                    badgeImageBinding.Converter = new MasteryBadgeIDToIMGConverter();
                    fef.SetBinding(C_DisplayModeTextBlock.SourceProperty, badgeImageBinding);
                    Binding textBinding = new Binding(dgtc.SortMemberPath);
                    // The text shows the badge value with two decimals next to the image.
                    textBinding.StringFormat = "N2";
                    fef.SetBinding(C_DisplayModeTextBlock.TextProperty, textBinding);
                    fef.SetValue(C_DisplayModeTextBlock.ImageHeightProperty, 17.0);
                    fef.SetValue(C_DisplayModeTextBlock.ImageWidthProperty, 17.0);

                    Binding displaymodebinding = new Binding("DataContext.settings.DisplayModes.MasteryBadge.Mode");
                    displaymodebinding.RelativeSource = new RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(DataGrid), 1);
                    fef.SetBinding(C_DisplayModeTextBlock.DisplayModeProperty, displaymodebinding);
                }
                else if (dgtc.SortMemberPath.EndsWith("Player.Tank.Info.Tier"))
                {
                    fef = new FrameworkElementFactory(typeof(C_DisplayModeTextBlock));
                    Binding sourceBinding = new Binding(dgtc.SortMemberPath);
                    sourceBinding.Converter = new TierToIMGConverter();
                    fef.SetBinding(C_DisplayModeTextBlock.SourceProperty, sourceBinding);
                    Binding textBinding = new Binding(dgtc.SortMemberPath);
                    fef.SetBinding(C_DisplayModeTextBlock.TextProperty, textBinding);
                    fef.SetValue(C_DisplayModeTextBlock.ImageHeightProperty, 17.0);
                    fef.SetValue(C_DisplayModeTextBlock.ImageWidthProperty, 24.0);
                    fef.SetValue(C_DisplayModeTextBlock.ImageStretchProperty, Stretch.None);

                    Binding displaymodebinding = new Binding("DataContext.settings.DisplayModes.Tier.Mode");
                    displaymodebinding.RelativeSource = new RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(DataGrid), 1);
                    fef.SetBinding(C_DisplayModeTextBlock.DisplayModeProperty, displaymodebinding);
                }
                else if (dgtc.SortMemberPath.EndsWith("FileSize"))
                {
                    fef = new FrameworkElementFactory(typeof(TextBlock));
                    Binding filesizebinding = new Binding(dgtc.SortMemberPath);
                    filesizebinding.Converter = new FileSizeToStringConverter();
                    // The converter receives the localized kilobyte text as its parameter.
                    filesizebinding.ConverterParameter = Properties.Strings.Text_KB;
                    fef.SetBinding(TextBlock.TextProperty, filesizebinding);
                    fef.SetValue(TextBlock.MarginProperty, new Thickness(2, 0, 2, 0));
                    fef.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                }
                else
                {
                    // Default cell: a C_ValueBox whose type, coloring, prefix, suffix and format
                    // come from substrings of the key. The checks run in order, so a key
                    // containing both Credits. and XP. is treated as credits.
                    fef = new FrameworkElementFactory(typeof(C_ValueBox));
                    fef.SetBinding(C_ValueBox.ValueProperty, new Binding(dgtc.SortMemberPath));

                    if (pair.Key.Contains("Credits."))
                    {
                        fef.SetValue(C_ValueBox.ValueTypeProperty, ValueBoxTypeEnum.Credits);

                        // Credit values get colored text, except for keys ending in Event,
                        // Achievement or Base.
                        if (!pair.Key.EndsWith("Event") && !pair.Key.EndsWith("Achievement") && !pair.Key.EndsWith("Base"))
                            fef.SetValue(C_ValueBox.ColoredForegroundProperty, true);
                    }
                    else if (pair.Key.Contains("XP."))
                    {
                        // Modifier is tested before XP.Free., so a free XP modifier key is shown
                        // as a modifier with an x prefix.
                        if (pair.Key.Contains("Modifier"))
                        {
                            fef.SetValue(C_ValueBox.ValueTypeProperty, ValueBoxTypeEnum.XPModifer);
                            fef.SetValue(C_ValueBox.PrefixProperty, "x");
                        }
                        else if (pair.Key.Contains("XP.Free."))
                            fef.SetValue(C_ValueBox.ValueTypeProperty, ValueBoxTypeEnum.FreeXP);
                        else
                            fef.SetValue(C_ValueBox.ValueTypeProperty, ValueBoxTypeEnum.XP);

                        // Bonus and penalty XP keys get colored text whatever their XP type.
                        if (pair.Key.Contains("Bonus") || pair.Key.Contains("Penalty"))
                            fef.SetValue(C_ValueBox.ColoredForegroundProperty, true);
                    }
                    else if (pair.Key.Contains("Gold."))
                    {
                        fef.SetValue(C_ValueBox.ValueTypeProperty, ValueBoxTypeEnum.Gold);

                        // Gold keys get colored text only when they end in AutoLoad or AutoEquip.
                        if (pair.Key.EndsWith("AutoLoad") || pair.Key.EndsWith("AutoEquip"))
                            fef.SetValue(C_ValueBox.ColoredForegroundProperty, true);
                    }
                    else if (pair.Key.Contains("StrongholdResource."))
                        fef.SetValue(C_ValueBox.ValueTypeProperty, ValueBoxTypeEnum.Resource);

                    // An exact match on this key adds a metre suffix.
                    if (pair.Key == "Player.DistanceMoved")
                        fef.SetValue(C_ValueBox.SuffixProperty, "m");

                    // Only the Average grids switch to two decimals; Total, Max and Min set no
                    // format here.
                    if (prefix == "Average")
                        fef.SetValue(C_ValueBox.FormattingProperty, "N2");
                }

                dt.VisualTree = fef;
                dgtc.CellTemplate = dt;
                dg.Columns.Add(dgtc);
            }
        }

        /// <summary>
        /// Collects keys that get no regular column: fixed paths, plus one entry per public
        /// property of GameMode, Map, Result and Ratings under that type's name. Keys are compared
        /// exactly, so a blacklisted path must match the header-mapping key character for
        /// character.
        /// </summary>
        List<string> GetBlacklistedProperties()
        {
            List<string> l = new List<string>();

            l.Add("Player.Name");
            l.Add("Player.Clan");
            l.Add("Player.Tank.Name_Tank");
            l.Add("Player.Tank.Nation.Name");
            l.Add("Player.Tank.Info.ClassName");
            l.Add("Player.IsPremium");
            l.Add("Player.IsAlive");
            l.Add("Player.IsPlatooned");
            l.Add("Player.DeathReason");
            l.Add("Player.Killer.Name_WoTFormat");
            l.Add("filename");
            l.Add("GameVersion");
            l.Add("Server");
            l.Add("Platoon.Player01.Name");
            l.Add("Platoon.Player02.Name");
            l.Add("Platoon.Count");
            l.Add("Battle.Type");
            l.Add("Battle.EnemyClan");
            l.Add("Battle.StartTime");
            l.Add("Achievements.Count");
            l.Add("Player.RampageTank02.Tank.Name_Tank");
            l.Add("Player.RampageTank02.Tank.Nation.Name");
            l.Add("Player.RampageTank02.Tank.Info.Tier");
            l.Add("Player.RampageTank02.Tank.Info.ClassName");
            l.Add("Player.RampageTank03.Tank.Name_Tank");
            l.Add("Player.RampageTank03.Tank.Nation.Name");
            l.Add("Player.RampageTank03.Tank.Info.Tier");
            l.Add("Player.RampageTank03.Tank.Info.ClassName");
            l.Add("Battle.IsTankLocked");

            // For example, a Map property named X adds the key Map.X.
            AddPropertiesOfTypeToBlackList(l, typeof(GameMode), "GameMode");
            AddPropertiesOfTypeToBlackList(l, typeof(Map), "Map");
            AddPropertiesOfTypeToBlackList(l, typeof(Result), "Result");
            AddPropertiesOfTypeToBlackList(l, typeof(Ratings), "Ratings");

            return l;
        }

        void AddPropertiesOfTypeToBlackList(List<string> list, Type t, string prefix)
        {
            // GetProperties with no flags returns public properties only, instance and static
            // alike, inherited ones included.
            PropertyInfo[] properties = t.GetProperties();
            foreach (PropertyInfo pi in properties)
            {
                list.Add(String.Format("{0}.{1}", prefix, pi.Name));
            }
        }

        /// <summary>
        /// Maximizes the window, shows the replay count and builds the columns of every grid. It
        /// must run after InitializeComponent, because it uses the named controls, and after stats
        /// is set.
        /// </summary>
        void InitControls(int source)
        {
            this.WindowState = WindowState.Maximized;

            TB_Overview_Header.Text = String.Format("{0:N0} {1}", this.replays.Count, Properties.Strings.Header_Replays);

            PrepareDataGrids();

            DG_DeathDistribution_DeathPositionTeam.ItemsSource = stats.DeathDistribution.DeathPositions.Where(x => Convert.ToDouble(x.ID) <= 15);
        }

        /// <summary>
        /// Calls AddColumnsToDataGrid twelve times, three groups by four prefixes. The outer index
        /// x doubles as the grid type, so the group order Maps, Nations, Tanks must line up with
        /// the int values of eDataGridTyp.Map and eDataGridTyp.Nation that AddNameColumn compares
        /// against, with Tanks taking its default branch. The inner order must match the grids in
        /// each group, so DG_Nation_AVG gets the Average prefix.
        /// </summary>
        void PrepareDataGrids()
        {
            List<DataGrid> L_Maps = new List<DataGrid>() { DG_Map_Total, DG_Map_AVG, DG_Map_Max, DG_Map_Min };
            List<DataGrid> L_Nations = new List<DataGrid>() { DG_Nation_Total, DG_Nation_AVG, DG_Nation_Max, DG_Nation_Min };
            List<DataGrid> L_Tanks = new List<DataGrid>() { DG_Tank_Total, DG_Tank_AVG, DG_Tank_Max, DG_Tank_Min };

            List<string> L_HeadersPrefix = new List<string>() { "Total", "Average", "Max", "Min" };

            List<List<DataGrid>> L_LDG = new List<List<DataGrid>>() { L_Maps, L_Nations, L_Tanks };

            for (int x = 0; x < L_LDG.Count; x++)
            {
                for (int y = 0; y < L_HeadersPrefix.Count; y++)
                {
                    AddColumnsToDataGrid(L_LDG[x][y], x, L_HeadersPrefix[y]);
                }
            }
        }

        /// <summary>
        /// Applies settings.Columns to columns that are already built. An entry takes part only if
        /// its path does not start with Ratings. and the grid has a column whose path is the prefix
        /// plus the entry's path; prefix Max and entry Player.DistanceMoved match column
        /// Max.Player.DistanceMoved. The Ratings. exclusion also keeps out the generic
        /// Average.Ratings columns, which the Average prefix would otherwise match. Columns with no
        /// entry keep their default visibility.
        /// </summary>
        private void PrepareDataGridColumns(DataGrid dg, int startindex, string prefix)
        {
            int currentindex = 0;

            foreach (ColumnData cd in this.settings.Columns.Where(z => !z.SortMemberPath.StartsWith("Ratings.") && dg.Columns.Any(x => x.SortMemberPath == String.Format("{0}.{1}", prefix, z.SortMemberPath))).OrderBy(y => y.DisplayIndex))
            {
                // First cannot fail here, because the filter above already required a matching
                // column.
                DataGridColumn dgc = dg.Columns.First(x => x.SortMemberPath == String.Format("{0}.{1}", prefix, cd.SortMemberPath));
                if (this.settings.Stats.UseColumnVisibility)
                    dgc.Visibility = (cd.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
                
                currentindex++;
            }
        }

        /// <summary>
        /// Starts a new Stats and feeds each replay to four groups: Global under a single empty ID,
        /// and maps, nations and tanks keyed by their IDs. Values are calculated only after every
        /// replay has been added.
        /// </summary>
        public void GetStats(Data data)
        {
            this.stats = new Stats();

            foreach (Replay r in this.replays)
            {
                HandleStatItemUpdateOfList(this.stats.Global, r, "", "", "");
                HandleStatItemUpdateOfList(this.stats.Maps, r, r.Map.ID, r.Map.Name, r.Map.Name);
                HandleStatItemUpdateOfList(this.stats.Nations, r, r.Player.Tank.Nation.ID, r.Player.Tank.Nation.Name, r.Player.Tank.Nation.Name);
                HandleStatItemUpdateOfList(this.stats.Tanks, r, r.Player.Tank.ID, r.Player.Tank.Name_Tank, r.Player.Tank.Name_Tank_Short);
            }

            HandeStatItemAverageUpdate(this.stats.Global, data);
            HandeStatItemAverageUpdate(this.stats.Maps, data);
            HandeStatItemAverageUpdate(this.stats.Nations, data);
            HandeStatItemAverageUpdate(this.stats.Tanks, data);
        }

        /// <summary>
        /// Tanks sort by average tier, then by the name the grid shows, short or full per the
        /// setting; maps sort by name. Nations keep the order in which they were first seen. Items
        /// is replaced by a new list rather than sorted in place.
        /// </summary>
        public void SortStatLists()
        {
            if (settings.UseShortTankNames)
                this.stats.Tanks.Items = this.stats.Tanks.Items.OrderBy(x => x.Average.Player.Tank.Info.Tier).ThenBy(x => x.Name_Short).ToList();
            else
                this.stats.Tanks.Items = this.stats.Tanks.Items.OrderBy(x => x.Average.Player.Tank.Info.Tier).ThenBy(x => x.Name).ToList();

            this.stats.Maps.Items = this.stats.Maps.Items.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Adds the replay to the group and to the child for id, creating the child the first time
        /// that id appears; with duplicate IDs, the first match wins. Example: three replays on two
        /// maps give two children holding 2 and 1 replays, while the group holds all 3.
        /// </summary>
        public void HandleStatItemUpdateOfList(StatItem st, Replay replay, string id, string name, string name_short)
        {
            if (!st.Items.Any(x => x.ID == id))
                st.Items.Add(new StatItem(id, name, name_short));

            st.AddReplay(replay);
            st.Items.First(x => x.ID == id).AddReplay(replay);
        }

        /// <summary>
        /// CalcValues runs on the group first and then on each child, all with the same data.
        /// </summary>
        public void HandeStatItemAverageUpdate(StatItem st, Data data)
        {
            st.CalcValues(data);
            st.Items.ForEach(x => x.CalcValues(data));
        }

        #region EventHandler

        /// <summary>
        /// The global export leaves out child items; the other groups include them.
        /// </summary>
        private void MenuItem_Export_Global_Click(object sender, RoutedEventArgs e)
        {
            OpenExportWindow(this.stats.Global, false);
        }

        private void MenuItem_Export_Map_Click(object sender, RoutedEventArgs e)
        {
            OpenExportWindow(this.stats.Maps);
        }

        private void MenuItem_Export_NationClick(object sender, RoutedEventArgs e)
        {
            OpenExportWindow(this.stats.Nations);
        }

        private void MenuItem_Export_Tank_Click(object sender, RoutedEventArgs e)
        {
            OpenExportWindow(this.stats.Tanks);
        }

        private void MenuItem_Export_MapDistribution_Click(object sender, RoutedEventArgs e)
        {
            // Map distribution goes straight to the Excel export, without the export window.
            WRAExport.Export_Excel(stats.MapDistribution);
        }
        #endregion

        void OpenExportWindow(StatItem statitem)
        {
            OpenExportWindow(statitem, true);
        }

        /// <summary>
        /// The header is chosen by reference: each of the three groups gets its own header, and
        /// anything else gets the global one. ShowDialog blocks until the export window closes.
        /// </summary>
        void OpenExportWindow(StatItem statitem, bool includeitems)
        {
            string header = Properties.Strings.Header_Global;
            if (statitem == this.stats.Maps)
                header = Properties.Strings.Header_Map;
            else if (statitem == this.stats.Nations)
                header = Properties.Strings.Header_Nation;
            else if (statitem == this.stats.Tanks)
                header = Properties.Strings.Header_Tank;

            ExportWindow ew = new ExportWindow(statitem, header, includeitems, settings, lang);
            ew.ShowDialog();
        }
    }
}
