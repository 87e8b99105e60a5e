/*
 * A WPF dialog where the user builds a file-name pattern from placeholders, sees it applied to one
 * sample replay, and then renames every given replay file with that pattern. Pattern edits and
 * bool-mode changes refresh the preview, and the preview text decides whether the Rename button is
 * enabled. Renaming moves each file within its own folder, logs and counts failures, reports both
 * counts and closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace WRA
{
    public partial class RenameWindow : Window
    {
        List<Replay> replays;
        WRARename Renaming;

        public Settings settings { get; set; }

        public RenameWindow(List<Replay> _replays, Settings _settings)
        {
            // DataContext and settings are assigned before InitializeComponent, so XAML bindings
            // that are created during it already have their source.
            DataContext = this;
            replays = _replays;
            settings = _settings;

            InitializeComponent();
            Renaming = new WRARename(settings);

            RB_BoolMode_OneTwo.Content = "1 & 2";
            RB_BoolMode_TrueFalse.Content = String.Format("{0} & {1}", Properties.Strings.Text_True, Properties.Strings.Text_False);

            DG_Placeholder.ItemsSource = Renaming.Placeholders;

            // Sorting by Group and then ID, plus grouping by Group, shows the placeholders in
            // group sections, ordered by ID inside each section.
            DG_Placeholder.Items.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
            DG_Placeholder.Items.SortDescriptions.Add(new SortDescription("ID", ListSortDirection.Ascending));
            DG_Placeholder.Items.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void TB_Syntax_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Change handlers can fire while the window is still being built. This guard skips
            // those calls, and Window_Loaded draws the first preview.
            if (IsLoaded)
            {
                // The sample is the first complete replay, or replays[0] when every replay is
                // incomplete, so the list must hold at least one item.
                TB_Preview.Text = Renaming.ReplacePlaceholders(settings.Renaming.Format, replays.Any(x => !x.IsIncomplete) ? replays.First(x => !x.IsIncomplete) : replays[0]) + ".wotreplay";
                UpdateErrorMode();
            }
        }

        private void EnableErrorMode()
        {
            TB_Syntax_Border.BorderBrush = Brushes.Orange;
            TB_Error.Visibility = Visibility.Visible;
            BT_Rename.IsEnabled = false;
        }

        private void DisableErrorMode()
        {
            TB_Syntax_Border.BorderBrush = Brushes.Transparent;
            TB_Error.Visibility = Visibility.Collapsed;
            BT_Rename.IsEnabled = true;
        }

        private void UpdateErrorMode()
        {
            if (IsFormattingStringValid())
            {
                DisableErrorMode();
            }
            else
            {
                EnableErrorMode();
            }
        }

        private bool IsFormattingStringValid()
        {
            // The check reads the preview, so it covers only the sample replay. For example, a
            // pattern containing ':' puts that character into the preview and turns error mode on.
            return !String.IsNullOrWhiteSpace(settings.Renaming.Format) && TB_Preview.Text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private string GetStringFromBool(bool b, RenameSettings renamesettings)
        {
            if (renamesettings.Mode_Bool_OneTwo)
            {
                return b ? "1" : "0";
            }
            else if (renamesettings.Mode_Bool_TrueFalse)
            {
                return b ? Properties.Strings.Text_True : Properties.Strings.Text_False;
            }
            else
            {
                return b.ToString();
            }
        }

        private void BT_Rename_Click(object sender, RoutedEventArgs e)
        {
            int done = 0;
            int error = 0;
            foreach (Replay replay in replays)
            {
                string filename_orig = replay.filename;
                // The new name keeps the original folder and gets the extension appended, so each
                // file is renamed in place.
                string filename_new = Path.GetDirectoryName(replay.filename) + @"\" + Renaming.ReplacePlaceholders(settings.Renaming.Format, replay) + ".wotreplay";

                try
                {
                    // If the move throws, for example because the target already exists, the catch
                    // logs it and counts an error. The stored filename changes only after a
                    // successful move.
                    File.Move(filename_orig, filename_new);
                    replay.filename = filename_new;
                    done++;
                }
                catch (Exception ex)
                {
                    WRALog.WriteError(@"Error renaming replay (" + filename_orig + @")", ex);
                    error++;
                }
            }

            // Both counts are formatted with N0 before being shown.
            MessageBox.Show(String.Format(Properties.Strings.MSG_Rename_Result, done.ToString("N0"), error.ToString("N0")), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            Close();
        }

        private void BT_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DG_Placeholder_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DG_Placeholder.SelectedItem != null)
            {
                // Appends a space and the selected placeholder's ID to the end of the stored
                // pattern.
                settings.Renaming.Format += " " + ((Placeholder)DG_Placeholder.SelectedItem).ID;
            }
        }

        private void RB_ModeBool_Handler(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }
    }
}
