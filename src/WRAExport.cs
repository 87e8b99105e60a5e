/*
 * Builds a semicolon-separated table of map statistics and writes it to a file that the user picks
 * in a save dialog, which defaults to a .csv extension. The extension method formats the table,
 * and Export_Excel(MapDistribution) hands it, along with a localized default file name, to the
 * dialog overload.
 */
using System;
using System.Linq;
using System.IO;
using Ookii.Dialogs.Wpf;

namespace WRA
{
    public static class WRAExport
    {
        #region Excel exporting/printing

        public static void Export_Excel(string data, string default_filename)
        {
            var sfd = new VistaSaveFileDialog();
            sfd.FileName = default_filename;
            sfd.DefaultExt = ".csv";
            sfd.Filter = Properties.Strings.FileFormat_CSV;

            // ShowDialog returns a nullable bool, so comparing with true skips writing both on
            // cancel (false) and on null; File.WriteAllText replaces any existing file, and IO
            // errors propagate to the caller.
            if (sfd.ShowDialog() == true)
            {
                File.WriteAllText(sfd.FileName, data);
            }
        }

        public static void Export_Excel(this MapDistribution md)
        {
            Export_Excel(md.GetExportString_Excel(), Properties.Strings.Header_MapDistribution);
        }

        public static string GetExportString_Excel(this MapDistribution md)
        {
            string result = "";

            // Header columns line up with the data rows below: Battles sits over Count, and each
            // "Spawn A/B" title sits over its count, which leaves the percentage columns,
            // including the trailing one, untitled.
            result += string.Format("{0};{1};;{2} A;;{2} B;\n", Properties.Strings.Header_Map, Properties.Strings.Header_Battles, Properties.Strings.Header_Map_Spawn);

            foreach (MapDistributionItem map in md.Maps)
            {
                // N0 prints counts with the current culture's group separators and no decimals
                // (1234 becomes "1,234" in en-US), while percentages use their default ToString.
                result += string.Format("{0};{1:N0};{2};{3:N0};{4};{5:N0};{6}\n", map.Name, map.Count, map.Percentage, map.Count_A, map.Percentage_A, map.Count_B, map.Percentage_B);
            }

            return result;
        }

        #endregion
    }
}
