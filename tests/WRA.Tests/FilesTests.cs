/*
 * Each test writes one of the program's files through XMLManager at its fixed path beside the
 * executable, reads it back, and checks the values and the fallback taken when the file is missing
 * or unreadable. A finally block deletes what the test wrote, so the next test starts without it.
 * The tests share these paths with each other, which is why parallel runs are switched off for the
 * assembly. ShippedData.Place restores data.xml and the English language file that the filter
 * defaults and the parse need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WRA;
using Xunit;

namespace WRA.Tests
{
    /// <summary>
    /// The files the program keeps beside its executable: replay caches, filter settings, data and
    /// settings, with their fallbacks.
    /// </summary>
    public class FilesTests
    {
        [Fact]
        public void ReplayCacheKeepsTheReplaysWithTheirPlayers()
        {
            string path = WRAStatic.CacheFile_Replays;
            try
            {
                Replay replay = new Replay();
                replay.filename = "a.wotreplay";
                Player player = new Player();
                player.Name = "Alpha";
                player.Tank.ID = "ussr-R04_T-34";
                replay.Team01.Add(player);

                // As Window_Closing fills the cache.
                ReplayExportData replaydata = new ReplayExportData();
                // Replays and FailedReplaysIDs are checked after the round trip; Replay is left
                // null, as in the program's cache, and nothing below reads it.
                replaydata.Replay = null;
                replaydata.Replays = new List<Replay> { replay };
                replaydata.FailedReplaysIDs = new List<string> { "b.wotreplay" };
                XMLManager.Save(replaydata, path);

                ReplayExportData loaded = XMLManager.Load_ReplayExportData(path);

                // Assert.Single fails on any count other than one and returns that element. The
                // checks on Team01 and Tank.ID then show that nested objects and lists were
                // written and read back, not only the top-level attributes.
                Replay back = Assert.Single(loaded.Replays);
                Assert.Equal("a.wotreplay", back.filename);
                Player backplayer = Assert.Single(back.Team01);
                Assert.Equal("Alpha", backplayer.Name);
                Assert.Equal("ussr-R04_T-34", backplayer.Tank.ID);
                Assert.Equal(new[] { "b.wotreplay" }, loaded.FailedReplaysIDs);

                // No cache yet (first start): an empty list the loader can prune, not a failure.
                File.Delete(path);
                Assert.Empty(XMLManager.Load_ReplayExportData(path).Replays);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FilterSettingsSaveLoadAndResetLetEveryReplayThrough()
        {
            // This is the path the finally block deletes, so the stored filter file does not reach
            // the other tests.
            string file = XMLManager.GetXMLPath(XMLManager.file_filtersettings);
            try
            {
                ShippedData.Place();
                FilterSettings defaults = XMLManager.GetDefaultFiltersettings();
                // The check passes only for an end date later than midnight at the start of
                // yesterday, which a default of today or later meets. The same check after Reset
                // shows that Reset restores such a date.
                Assert.True(defaults.Date_End.AddDays(1) > DateTime.Today);

                // A changed item tells the stored file from the defaults Load_FilterSettings falls back to.
                defaults.Nations[0].PassesFilter = false;
                XMLManager.Save(defaults);
                FilterSettings filtersettings = XMLManager.Load_FilterSettings();

                Assert.False(filtersettings.Nations[0].PassesFilter);
                // The IDs are compared as sequences, so a reordered list fails as well as a
                // missing item.
                Assert.Equal(defaults.Nations.Select(x => x.ID), filtersettings.Nations.Select(x => x.ID));
                Assert.Equal(defaults.Tiers.Count, filtersettings.Tiers.Count);
                Assert.NotEmpty(filtersettings.FinishReasons);
                // ID and Suffix are joined, so two entries with the same ID but different suffixes
                // are still told apart.
                Assert.Equal(defaults.SingleStatEntries.Select(x => x.ID + x.Suffix), filtersettings.SingleStatEntries.Select(x => x.ID + x.Suffix));
                Assert.Equal(defaults.Date_End, filtersettings.Date_End);

                // Index 9 needs at least ten tiers in the stored settings; with fewer, this throws
                // before Reset is reached.
                filtersettings.Tiers[9].PassesFilter = false;
                filtersettings.FinishReasons[0].PassesFilter = false;
                filtersettings.SingleStatEntries[0].IsFiltering = true;
                filtersettings.Date_End = new DateTime(2020, 1, 1);
                filtersettings.Reset();

                // Reflection picks every public property of type exactly List<FilterItem>, so a
                // further filter list of that type is checked without changing the test. The
                // message names the property and the item that failed.
                Assert.All(typeof(FilterSettings).GetProperties().Where(p => p.PropertyType == typeof(List<FilterItem>)),
                    p => Assert.All((List<FilterItem>)p.GetValue(filtersettings), x => Assert.True(x.PassesFilter, p.Name + " " + x.ID)));
                Assert.All(filtersettings.SingleStatEntries, x => Assert.False(x.IsFiltering));
                Assert.True(filtersettings.Date_End.AddDays(1) > DateTime.Today);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void BrokenDataFileIsKeptAsInvalidAndDefaultsAreUsed()
        {
            string file = XMLManager.GetXMLPath(XMLManager.file_data);
            string invalid = XMLManager.GetXMLPath(XMLManager.file_data_invalid);
            try
            {
                // The XML is cut off with unclosed elements, so reading it must fail.
                File.WriteAllText(file, "<Data><Tanks>");

                Data data = XMLManager.Load_Data();

                Assert.Empty(data.Tanks);
                Assert.Equal("<Data><Tanks>", File.ReadAllText(invalid));
                // data.xml now holds the defaults, so the next start reads it without a fallback.
                File.Delete(invalid);
                Assert.Empty(XMLManager.Load_Data().Tanks);
                Assert.False(File.Exists(invalid));
            }
            finally
            {
                // Place overwrites data.xml with the shipped copy, because the test leaves a
                // defaults file without tanks there and the parse test needs the shipped tanks.
                File.Delete(invalid);
                ShippedData.Place();
            }
        }

        [Fact]
        public void SettingsFallBackToTheBackupThenToDefaults()
        {
            // The method group GetXMLPath maps the three file names to full paths, in the order
            // file, backup, invalid.
            string[] files = new[] { XMLManager.file_settings, XMLManager.file_settings_backup, XMLManager.file_settings_invalid }
                .Select(XMLManager.GetXMLPath).ToArray();
            string file = files[0], backup = files[1], invalid = files[2];
            try
            {
                // Deleting all three first keeps a backup or invalid file from an earlier run from
                // changing which fallback is taken.
                Array.ForEach(files, File.Delete);
                Settings settings = XMLManager.GetDefaultSettings();
                settings.Replays.Folder = "stored";
                XMLManager.Save(settings);

                // A good load refreshes the backup.
                Assert.Equal("stored", XMLManager.Load_Settings().Replays.Folder);

                // With the main file broken, the load still gives "stored", which the backup
                // refreshed by the previous good load supplies.
                File.WriteAllText(file, "junk");
                Assert.Equal("stored", XMLManager.Load_Settings().Replays.Folder);

                // Now both files are broken. The load falls back to defaults, and the backup's
                // text is kept in the invalid file.
                File.WriteAllText(backup, "junk backup");
                // The expected folder is taken from a fresh GetDefaultSettings rather than a
                // literal, so the test holds whatever the default folder is.
                Assert.Equal(XMLManager.GetDefaultSettings().Replays.Folder, XMLManager.Load_Settings().Replays.Folder);
                Assert.Equal("junk backup", File.ReadAllText(invalid));
            }
            finally
            {
                Array.ForEach(files, File.Delete);
            }
        }
    }
}
