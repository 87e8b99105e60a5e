/*
 * Dialog that edits a FilterSettings object in place through data binding, with the window itself
 * as DataContext. OK closes with DialogResult true, Cancel only closes, and Apply reruns the
 * filter in every open MainWindow while a loading overlay is shown. Context menus check, uncheck
 * or invert every row of a list grid (FilterItem.PassesFilter) or of the single-stat grid
 * (IsFiltering). Changes land on the shared object at once, so Cancel itself restores nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace WRA
{
    /// <summary>
    /// Interaction logic for FilterWindow.xaml
    /// </summary>
    public partial class FilterWindow : Window
    {
        public FilterSettings filtersettings { get; set; }
        private DataGrid currentdg { get; set; }

        public FilterWindow(FilterSettings _filtersettings)
        {
            // The DataContext and filtersettings are both set before InitializeComponent, so the
            // bindings created while the XAML loads find the settings already in place. The
            // property raises no change notification, so assigning it later would not reach those
            // bindings.
            this.DataContext = this;
            filtersettings = _filtersettings;

            InitializeComponent();
        }

        private void BT_OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
        private void BT_Apply_Click(object sender, RoutedEventArgs e)
        {
            this.Border_Loading.Visibility = Visibility.Visible;
            // Pumping an empty delegate at Background priority lets queued render work run first,
            // so the overlay is actually drawn before ApplyFilter blocks the UI thread.
            App.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
            foreach (Window w in App.Current.Windows)
            {
                // Exact type comparison, so a subclass of MainWindow would not be matched.
                if (w.GetType() == typeof(MainWindow))
                    ((MainWindow)w).ApplyFilter(false);
            }
            this.Border_Loading.Visibility = Visibility.Hidden;
        }
        private void BT_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DG_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The grid is remembered so the three menu item handlers, which share one menu
            // resource, act on the grid that opened it. Its ItemsSource must be a List<FilterItem>
            // for the cast to work. The first menu item is enabled only when some row is unchecked
            // and the second only when some row is checked, so the code relies on that item order
            // in the resource.
            currentdg = (DataGrid)sender;
            var ilist = (List<FilterItem>)currentdg.ItemsSource;
            ContextMenu cm = (ContextMenu)this.Resources["CMenu_Filter"];
            ((MenuItem)cm.Items[0]).IsEnabled = ilist.Any(x => !x.PassesFilter);
            ((MenuItem)cm.Items[1]).IsEnabled = ilist.Any(x => x.PassesFilter);
        }
        private void CMItem_CheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (FilterItem to_filter in currentdg.ItemsSource)
            {
                to_filter.PassesFilter = true;
            }
            // Refresh redraws the rows so the changed check boxes show up; the loop alone only
            // changes the data.
            currentdg.Items.Refresh();
        }
        private void CMItem_UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (FilterItem to_filter in currentdg.ItemsSource)
            {
                to_filter.PassesFilter = false;
            }
            currentdg.Items.Refresh();
        }
        private void CMItem_InvertCheckedItems_Click(object sender, RoutedEventArgs e)
        {
            foreach (FilterItem to_filter in currentdg.ItemsSource)
            {
                to_filter.PassesFilter = !to_filter.PassesFilter;
            }
            currentdg.Items.Refresh();
        }

        private void DG_SingleEntryStats_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Same enabling rule as the list grids, but applied to
            // filtersettings.SingleStatEntries and their IsFiltering flag.
            CMItem_UncheckAll_Single.IsEnabled = filtersettings.SingleStatEntries.Any(x => x.IsFiltering == true);
            CMItem_CheckAll_Single.IsEnabled = filtersettings.SingleStatEntries.Any(x => x.IsFiltering == false);
        }
        private void CMItem_InvertCheckedItems_Single_Click(object sender, RoutedEventArgs e)
        {
            foreach (var to_flip in filtersettings.SingleStatEntries)
            {
                to_flip.IsFiltering = !to_flip.IsFiltering;
            }
            DG_SingleEntryStats.Items.Refresh();
        }
        private void CMItem_CheckAll_Single_Click(object sender, RoutedEventArgs e)
        {
            foreach (var to_flip in filtersettings.SingleStatEntries)
            {
                to_flip.IsFiltering = true;
            }
            DG_SingleEntryStats.Items.Refresh();
        }
        private void CMItem_UncheckAll_Single_Click(object sender, RoutedEventArgs e)
        {
            foreach (var to_flip in filtersettings.SingleStatEntries)
            {
                to_flip.IsFiltering = false;
            }
            DG_SingleEntryStats.Items.Refresh();
        }

    }
}
