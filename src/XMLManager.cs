/*
 * Persists application state as XML with XmlSerializer in a data folder under the application base
 * directory. Paths are built by GetXMLPath from base names, plus the _backup and _invalid
 * suffixes. Settings, data and filter settings have fixed file names, while replays and replay
 * exports use paths supplied by the caller. The loaders catch failures and fall back: settings try
 * the backup copy and then built-in defaults, while data and filter settings copy the unreadable
 * file aside and write defaults over it. Default filter settings read the English language file,
 * which CreateDefaultLang can write, so that file has to exist first.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Documents;

namespace WRA
{
    public class XMLManager
    {
        /// <summary>
        /// Base file names with no folder or extension; GetXMLPath turns them into full paths. The
        /// derived names add a suffix to the same base, so settings_backup resolves to
        /// data\settings_backup.xml.
        /// </summary>
        public static string file_settings = "settings";
        public static string file_settings_invalid = file_settings + "_invalid";
        public static string file_settings_backup = file_settings + "_backup";

        public static string file_data = "data";
        public static string file_data_invalid = file_data + "_invalid";
        public static string file_data_backup = file_data + "_backup";

        public static string file_filtersettings = "filtersettings";
        public static string file_filtersettings_invalid = file_filtersettings + "_invalid";
        public static string file_filtersettings_backup = file_filtersettings + "_backup";

        /// <summary>
        /// The serializer is built from the runtime type, so a derived object is written under its
        /// own type. StreamWriter overwrites any existing file and needs the data folder to exist.
        /// </summary>
        public static void Save_Xml(string filename, object item)
        {
            XmlSerializer xml = new XmlSerializer(item.GetType());
            TextWriter tw = new StreamWriter(GetXMLPath(filename));
            xml.Serialize(tw, item);
            tw.Close();
        }
        /// <summary>
        /// Same as Save_Xml, but the path is used exactly as given, with no folder or .xml
        /// extension added.
        /// </summary>
        public static void Save(string file, object item)
        {
            XmlSerializer xml = new XmlSerializer(item.GetType());
            TextWriter tw = new StreamWriter(file);
            xml.Serialize(tw, item);
            tw.Close();
        }
        /// <summary>
        /// Typed overloads: the three state objects go to their fixed files, while replay and
        /// export objects are passed on to the path-based overload.
        /// </summary>
        public static void Save(Settings item)
        {
            Save_Xml(file_settings, item);
        }
        public static void Save(Data item)
        {
            Save_Xml(file_data, item);
        }
        public static void Save(FilterSettings item)
        {
            Save_Xml(file_filtersettings, item);
        }
        public static void Save(ReplayExportData red, string path)
        {
            Save(path, (object)red);
        }
        public static void Save(Replay replay, string path)
        {
            Save(path, (object)replay);
        }
        /// <summary>
        /// Writes to data\lang\&lt;filename&gt;.xml under the base directory; the lang folder must
        /// already exist.
        /// </summary>
        public static void Save_Lang(Lang items, string filename)
        {
            XmlSerializer xml = new XmlSerializer(typeof(Lang));
            string Path = AppDomain.CurrentDomain.BaseDirectory + "data\\lang\\" + filename + ".xml";

            TextWriter tw = new StreamWriter(Path);
            xml.Serialize(tw, items);
            tw.Close();
        }
        /// <summary>
        /// Unlike the other loaders, this one catches nothing, so a missing or malformed file
        /// throws to the caller. For filename "en" the path is &lt;base&gt;data\lang\en.xml.
        /// </summary>
        public static Lang Load_Lang(string filename)
        {
            XmlSerializer xml = new XmlSerializer(typeof(Lang));
            string Path = string.Format("{0}data\\lang\\{1}.xml", AppDomain.CurrentDomain.BaseDirectory, filename);
            Lang result;
            using (FileStream fs = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
                result = (Lang)xml.Deserialize(fs);
            // Name is overwritten with the file name after loading, so whatever the file stored
            // for it is replaced.
            result.Name = filename;
            return result;
        }
        public static Settings Load_Settings()
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(Settings));
                Settings result;
                using (FileStream fs = new FileStream(GetXMLPath(file_settings), FileMode.Open, FileAccess.Read, FileShare.Read))
                    result = (Settings)xml.Deserialize(fs);

                // Only a successful read refreshes settings_backup.xml, so the backup holds the
                // last settings file that loaded here. An exception from this copy also lands in
                // the catch block. A file that read fine but could not be copied is therefore
                // still replaced by the backup's contents.
                File.Copy(GetXMLPath(file_settings), GetXMLPath(file_settings_backup), true);
                return result;
            }
            catch (Exception ex)
            {
                WRALog.WriteError($"Failed to load {file_settings}.xml. Loading the backup instead and backing up the invalid one to {file_settings_invalid}.xml. ({ex.Message})");
                return Load_BackUpSettings();
            }
        }
        /// <summary>
        /// Second stage of settings loading. When the backup also fails, it is the backup file, not
        /// the main one, that is copied to settings_invalid.xml. The defaults are then returned
        /// without being saved, so the next start goes through the same fallback unless something
        /// else writes settings.xml.
        /// </summary>
        public static Settings Load_BackUpSettings()
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(Settings));
                Settings result;
                using (FileStream fs = new FileStream(GetXMLPath(file_settings_backup), FileMode.Open, FileAccess.Read, FileShare.Read))
                    result = (Settings)xml.Deserialize(fs);
                return result;
            }
            catch (Exception ex)
            {
                WRALog.WriteError($"Failed to load {file_settings}.xml. Loading the default one instead and backing up the invalid one to {file_settings_invalid}.xml. ({ex.Message})");
                //The backup failed to Load so if there is a .xml to back up, copy it
                if (File.Exists(GetXMLPath(file_settings_backup)))
                    File.Copy(GetXMLPath(file_settings_backup), GetXMLPath(file_settings_invalid), true);

                //Fall back to the default settings
                Settings defsettings = GetDefaultSettings();
                return defsettings;
            }
        }
        /// <summary>
        /// On failure, the unreadable file, if any, is copied to data_invalid.xml and an empty
        /// default Data is written over data.xml. A missing file just skips the copy, so a first
        /// run creates the file.
        /// </summary>
        public static Data Load_Data()
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(Data));
                Data result;
                using (FileStream fs = new FileStream(GetXMLPath(file_data), FileMode.Open, FileAccess.Read, FileShare.Read))
                    result = (Data)xml.Deserialize(fs);
                return result;
            }
            catch (Exception ex)
            {
                WRALog.WriteError($"Failed to load {file_data}.xml. Loading the default one instead and backing up the invalid one to {file_data_invalid}.xml. ({ex.Message})");
                //The original file failed to Load so if there is a .xml to back up, copy it
                if (File.Exists(GetXMLPath(file_data)))
                    File.Copy(GetXMLPath(file_data), GetXMLPath(file_data_invalid), true);

                //Create a new file based on the default settings
                Data def = GetDefaultData();
                // The copy above must come before this save; otherwise data_invalid.xml would
                // receive the fresh defaults instead of the broken file.
                Save(def);
                return def;
            }
        }
        /// <summary>
        /// Same fallback as Load_Data. Building the defaults loads the English language file, and
        /// an exception there escapes the catch block to the caller.
        /// </summary>
        public static FilterSettings Load_FilterSettings()
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(FilterSettings));
                FilterSettings result;
                using (FileStream fs = new FileStream(GetXMLPath(file_filtersettings), FileMode.Open, FileAccess.Read, FileShare.Read))
                    result = (FilterSettings)xml.Deserialize(fs);
                return result;
            }
            catch (Exception ex)
            {
                WRALog.WriteError($"Failed to load {file_filtersettings}.xml. Loading the default one instead and backing up the invalid one to {file_filtersettings_invalid}.xml. ({ex.Message})");
                //The original file failed to Load so if there is a .xml to back up, copy it
                if (File.Exists(GetXMLPath(file_filtersettings)))
                    File.Copy(GetXMLPath(file_filtersettings), GetXMLPath(file_filtersettings_invalid), true);

                //Create a new file based on the default settings
                FilterSettings def = GetDefaultFiltersettings();
                Save(def);
                return def;
            }
        }

        /// <summary>
        /// Reports failure through the return value instead of throwing, and the using block closes
        /// the writer. Any file already at path is overwritten.
        /// </summary>
        public static bool Save_Replay(Replay replay, string path)
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(Replay));
                using (TextWriter tw = new StreamWriter(path))
                    xml.Serialize(tw, replay);
                return true;
            }
            catch (Exception ex)
            {
                WRALog.WriteError("Failed to export replay (" + replay.filename + "): " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// A bad or missing file does not throw. The method logs and returns an empty export whose
        /// Replays list is empty rather than null and whose Replay is null, so callers can iterate
        /// the list without a null check.
        /// </summary>
        public static ReplayExportData Load_ReplayExportData(string path)
        {
            try
            {
                XmlSerializer xml = new XmlSerializer(typeof(ReplayExportData));
                ReplayExportData result;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    result = (ReplayExportData)xml.Deserialize(fs);
                return result;
            }
            catch (Exception ex)
            {
                WRALog.WriteError("Failed to load " + path + " || " + ex.Message);
                ReplayExportData res = new ReplayExportData();
                res.Replays = new List<Replay>();
                res.Replay = null;
                return res;
            }
        }

        /// <summary>
        /// Assumes the Settings constructor creates the Favorites, Replays, ServerRegions, Export,
        /// Stats and Renaming members, since values are assigned into them without their being
        /// created here.
        /// </summary>
        public static Settings GetDefaultSettings()
        {
            Settings settings = new Settings();
            settings.Favorites.Folder = "";
            settings.Replays.Folder = "C:\\Games\\World_of_Tanks\\replays";
            settings.UseShortTankNames = false;
            settings.RememberColumnWidth = false;
            settings.ShowErrorsWhenLoading = false;
            settings.AskBeforeDeletingReplays = true;
            settings.MoveReplaysToRecycleBin = true;
            settings.BackUpReplaysWithErrors = false;
            settings.CacheReplays = true;

            settings.CultureName = "en-GB";
            settings.UICultureName = "en";

            settings.ServerRegions.Add(new ServerRegion("eu", "Europe", "worldoftanks.eu"));
            settings.ServerRegions.Add(new ServerRegion("ru", "Russia", "worldoftanks.ru"));
            settings.ServerRegions.Add(new ServerRegion("sea", "South East Asia", "worldoftanks-sea.com"));
            settings.ServerRegions.Add(new ServerRegion("na", "NA", "worldoftanks.com"));
            // The first region added becomes current, and CurrentRegionID is taken from the same
            // entry so the object and its ID agree.
            settings.CurrentRegion = settings.ServerRegions[0];
            settings.CurrentRegionID = settings.ServerRegions[0].ID;

            settings.Export.TeamList = false;
            settings.Export.SingleFile = true;
            settings.Export.MultipleFiles = false;
            settings.Export.CloseWindowAfterSuccess = true;

            settings.FontSize_DataGridHeader = 12;
            settings.FontSize_DataGridText = 12;

            settings.Stats.UseColumnDisplayIndex = true;
            settings.Stats.UseColumnVisibility = true;

            settings.Renaming.Format = "<battle_starttime>_<tank_nation_id>-<tank_id>_<map_id>";

            settings.Replays.LoadingStartDate = new DateTime(2000, 1, 1);
            settings.Favorites.LoadingStartDate = new DateTime(2000, 1, 1);
            return settings;
        }
        public static Data GetDefaultData()
        {
            Data d = new Data();
            return d;
        }
        /// <summary>
        /// Nations, results, game modes and classes use fixed IDs that match those
        /// CreateDefaultLang writes; results, for example, use 1, 0 and -1. Mastery badges are
        /// fixed too. Finish reasons, death reasons and battle types instead come from the English
        /// language file, so those defaults follow whatever entries that file holds.
        /// </summary>
        public static FilterSettings GetDefaultFiltersettings()
        {
            FilterSettings fs = new FilterSettings();

            fs.Nations.Add(new FilterItem("china"));
            fs.Nations.Add(new FilterItem("france"));
            fs.Nations.Add(new FilterItem("germany"));
            fs.Nations.Add(new FilterItem("uk"));
            fs.Nations.Add(new FilterItem("usa"));
            fs.Nations.Add(new FilterItem("ussr"));

            fs.Results.Add(new FilterItem("1"));
            fs.Results.Add(new FilterItem("0"));
            fs.Results.Add(new FilterItem("-1"));

            fs.Gamemodes.Add(new FilterItem("ctf"));
            fs.Gamemodes.Add(new FilterItem("assault"));
            fs.Gamemodes.Add(new FilterItem("domination"));

            fs.Classes.Add(new FilterItem("ht"));
            fs.Classes.Add(new FilterItem("mt"));
            fs.Classes.Add(new FilterItem("lt"));
            fs.Classes.Add(new FilterItem("td"));
            fs.Classes.Add(new FilterItem("spg"));

            fs.MasteryBadges.Add(new FilterItem("0"));
            fs.MasteryBadges.Add(new FilterItem("1"));
            fs.MasteryBadges.Add(new FilterItem("2"));
            fs.MasteryBadges.Add(new FilterItem("3"));
            fs.MasteryBadges.Add(new FilterItem("4"));

            // Load_Lang throws when en.xml is missing or unreadable, and nothing here catches it.
            Lang cl = Load_Lang("en");
            foreach (Lang_Item li in cl.Lang_FinishReasons)
                fs.FinishReasons.Add(new FilterItem(li.ID));
            foreach (Lang_Item li in cl.Lang_DeathReasons)
                fs.DeathReasons.Add(new FilterItem(li.ID));
            foreach (Lang_Item li in cl.Lang_BattleTypes)
                fs.Gametypes.Add(new FilterItem(li.ID));
            // i runs from 1 to 10, giving ten tier entries; these are the only FilterItems created
            // here with the extra true argument.
            for (int i = 1; i < 11; i++)
                fs.Tiers.Add(new FilterItem(i.ToString(), true));

            //These entries represent Replay properties with a single value
            fs.SingleStatEntries.Add(new FilterValue("Player.CapPoints", false, "=", 0, "=", 0, ""));
            fs.SingleStatEntries.Add(new FilterValue("Player.DecapPoints", false, "=", 0, "=", 0, ""));
            fs.SingleStatEntries.Add(new FilterValue("Player.RolloutCount", false, "=", 0, "=", 0, ""));
            fs.SingleStatEntries.Add(new FilterValue("Player.DeathCount", false, "=", 0, "=", 0, ""));
            fs.SingleStatEntries.Add(new FilterValue("Player.VictoryPoints", false, "=", 0, "=", 0, ""));
            fs.SingleStatEntries.Add(new FilterValue("Player.FlagsDelivered", false, "=", 0, "=", 0, ""));
            fs.SingleStatEntries.Add(new FilterValue("Player.EventCount", false, "=", 0, "=", 0, ""));
            fs.SingleStatEntries.Add(new FilterValue("Player.MissionCount", false, "=", 0, "=", 0, ""));

            //StrongholdResource
            fs.AddSingleStatEntries("Player.StrongholdResource", typeof(StrongholdResource));
            //DamageOut
            fs.AddSingleStatEntries("Player.DamageOut", typeof(DamageOut));
            //DamageIn
            fs.AddSingleStatEntries("Player.DamageIn", typeof(DamageIn));
            //Credits
            fs.AddSingleStatEntries("Player.Credits", typeof(Credits));
            //Gold
            fs.AddSingleStatEntries("Player.Gold", typeof(Gold));
            //XP
            fs.AddSingleStatEntries("Player.XP", typeof(XP));

            // Same shape as the count entries above, but the last argument carries a unit text: s
            // for the two times, m for distance and the Kb suffix constant for file size, while
            // counts leave it empty.
            fs.SingleStatEntries.Add(new FilterValue("Player.LifeTime", false, "=", 0, "=", 0, "s"));
            fs.SingleStatEntries.Add(new FilterValue("Battle.Duration", false, "=", 0, "=", 0, "s"));
            fs.SingleStatEntries.Add(new FilterValue("Player.DistanceMoved", false, "=", 0, "=", 0, "m"));
            fs.SingleStatEntries.Add(new FilterValue("FileSize", false, "=", 0, "=", 0, WRAStatic.Suffix_Filter_Kb));

            fs.Date_End = new DateTime(9999, 1, 1);
            // The start date matches the LoadingStartDate used in GetDefaultSettings.
            fs.Date_Start = new DateTime(2000, 1, 1);

            return fs;
        }
        /// <summary>
        /// Writes the defaults to settings.xml, overwriting any existing file.
        /// </summary>
        public static void CreateDefaultSettings()
        {
            Save(GetDefaultSettings());
        }
        /// <summary>
        /// en.xml must exist before GetDefaultFiltersettings runs, and this method is what writes
        /// it here. It therefore has to run first on a system without that file.
        /// </summary>
        public static void CreateDefaultLang()
        {
            Lang l = new Lang();
            l.Lang_Tanks.Add(new Lang_Tank("id", "name_short", "name_long"));
            l.Lang_Nations.Add(new Lang_Item("china", "China"));
            l.Lang_Nations.Add(new Lang_Item("france", "France"));
            l.Lang_Nations.Add(new Lang_Item("germany", "Germany"));
            l.Lang_Nations.Add(new Lang_Item("uk", "UK"));
            l.Lang_Nations.Add(new Lang_Item("usa", "USA"));
            l.Lang_Nations.Add(new Lang_Item("ussr", "USSR"));

            l.Lang_Results.Add(new Lang_Item("1", "Victory"));
            l.Lang_Results.Add(new Lang_Item("-1", "Defeat"));
            l.Lang_Results.Add(new Lang_Item("0", "Draw"));

            l.Lang_Gamemodes.Add(new Lang_Item("ctf", "Standard"));
            l.Lang_Gamemodes.Add(new Lang_Item("assault", "Assault"));
            l.Lang_Gamemodes.Add(new Lang_Item("domination", "Encounter"));

            l.Lang_TankClasses.Add(new Lang_Item("ht", "Heavy Tank"));
            l.Lang_TankClasses.Add(new Lang_Item("mt", "Medium Tank"));
            l.Lang_TankClasses.Add(new Lang_Item("lt", "Light Tank"));
            l.Lang_TankClasses.Add(new Lang_Item("spg", "SPG"));
            l.Lang_TankClasses.Add(new Lang_Item("td", "Tank destroyer"));

            l.Lang_Maps.Add(new Lang_Item("01_karelia ", " Karelia"));
            l.Lang_Maps.Add(new Lang_Item("02_malinovka ", " Malinovka"));
            l.Lang_Maps.Add(new Lang_Item("03_campania ", " Province"));
            l.Lang_Maps.Add(new Lang_Item("04_himmelsdorf ", " Himmelsdorf"));
            l.Lang_Maps.Add(new Lang_Item("05_prohorovka ", " Prokhorovka"));
            l.Lang_Maps.Add(new Lang_Item("06_ensk ", " Ensk"));
            l.Lang_Maps.Add(new Lang_Item("07_lakeville ", " Lakeville"));
            l.Lang_Maps.Add(new Lang_Item("08_ruinberg ", " Ruinberg"));
            l.Lang_Maps.Add(new Lang_Item("10_hills ", " Mines"));
            l.Lang_Maps.Add(new Lang_Item("11_murovanka ", " Murovanka"));
            l.Lang_Maps.Add(new Lang_Item("13_erlenberg ", " Erlenberg"));
            l.Lang_Maps.Add(new Lang_Item("14_siegfried_line ", " Siegfried Line"));
            l.Lang_Maps.Add(new Lang_Item("15_komarin ", " Komarin"));
            l.Lang_Maps.Add(new Lang_Item("17_munchen ", " Wide Park"));
            l.Lang_Maps.Add(new Lang_Item("18_cliff ", " Cliff"));
            l.Lang_Maps.Add(new Lang_Item("19_monastery ", " Abbey"));
            l.Lang_Maps.Add(new Lang_Item("22_slough ", " Swamp"));
            l.Lang_Maps.Add(new Lang_Item("23_westfeld ", " Westfield"));
            l.Lang_Maps.Add(new Lang_Item("28_desert ", " Sand River"));
            l.Lang_Maps.Add(new Lang_Item("29_el_hallouf ", " El-Hallouf"));
            l.Lang_Maps.Add(new Lang_Item("31_airfield ", " Airfield"));
            l.Lang_Maps.Add(new Lang_Item("33_fjord ", " Fjords"));
            l.Lang_Maps.Add(new Lang_Item("34_redshire ", " Redfield"));
            l.Lang_Maps.Add(new Lang_Item("35_steppes ", " Steppes"));
            l.Lang_Maps.Add(new Lang_Item("36_fishing_bay ", " Fisherman's Bay"));
            l.Lang_Maps.Add(new Lang_Item("37_caucasus ", " Mountain Pass"));
            l.Lang_Maps.Add(new Lang_Item("38_mannerheim_line ", " Arctic Region"));
            l.Lang_Maps.Add(new Lang_Item("39_crimea ", " South Coast"));
            l.Lang_Maps.Add(new Lang_Item("41_north_america ", " Canyon"));
            l.Lang_Maps.Add(new Lang_Item("42_north_america ", " Port"));
            l.Lang_Maps.Add(new Lang_Item("43_north_america ", " North-West"));
            l.Lang_Maps.Add(new Lang_Item("44_north_america ", " Live Oaks"));
            l.Lang_Maps.Add(new Lang_Item("45_north_america ", " Highway"));
            l.Lang_Maps.Add(new Lang_Item("46_north_america ", " Grand Canyon"));
            l.Lang_Maps.Add(new Lang_Item("47_canada_a ", " Serene Coast"));
            l.Lang_Maps.Add(new Lang_Item("48_south_america ", " Black River"));
            l.Lang_Maps.Add(new Lang_Item("51_asia ", " Dragon Ridge"));

            // The map entries above are written with stray spaces on both strings. This loop trims
            // them, so "01_karelia " is saved as "01_karelia" and " Karelia" as "Karelia". Only
            // Lang_Maps is trimmed.
            foreach (Lang_Item li in l.Lang_Maps)
            {
                li.ID = li.ID.Trim();
                li.Name = li.Name.Trim();
            }


            XMLManager.Save_Lang(l, "en");
        }
        /// <summary>
        /// Overwrites filtersettings.xml with fresh defaults; like Load_FilterSettings, it depends
        /// on en.xml being readable.
        /// </summary>
        public static void CreateDefaultFilterSettings()
        {
            Save(GetDefaultFiltersettings());
        }
        /// <summary>
        /// For "settings" this gives &lt;base&gt;data\settings.xml. The concatenation, like the one
        /// in the language methods, relies on BaseDirectory ending with a path separator.
        /// </summary>
        public static string GetXMLPath(string Filename)
        {
            string file = "";
            file = AppDomain.CurrentDomain.BaseDirectory + "data\\" + Filename + ".xml";
            return file;
        }
    }
}
