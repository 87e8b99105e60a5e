/*
 * Shared application settings live as public static fields on one static class: file locations
 * built from the application base directory, fixed name lists, placeholder type names, format
 * strings and chat templates. None of the fields is const or readonly, so any code can reassign
 * them at run time and every later reader sees the new value. The initializers run once, when the
 * class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

namespace WRA
{
    public static class WRAStatic
    {
        /// <summary>
        /// The concatenation adds no separator of its own and relies on BaseDirectory ending with
        /// one. The result ends in a backslash, so a file name such as ParserFile can be appended
        /// to it directly.
        /// </summary>
        public static string Folder_PythonParser = AppDomain.CurrentDomain.BaseDirectory + @"python\";
        public static string ParserFile = "wotrp2j.exe";
        public static string CacheFile_Replays               = AppDomain.CurrentDomain.BaseDirectory + @"data\cache_replays.xml";
        public static string CacheFile_Favorites             = AppDomain.CurrentDomain.BaseDirectory + @"data\cache_favorites.xml";
        /// <summary>
        /// The entries are read from localized resources only once, when the class is initialized.
        /// A later change of UI culture does not update this list.
        /// </summary>
        public static List<string> DisplayModes = new List<string>()
        {
            Properties.Strings.DisplayMode_ImageAndText,
            Properties.Strings.DisplayMode_Image,
            Properties.Strings.DisplayMode_Text
        };
        public static List<string> TankModules_Crew = new List<string>()
        {
            "commander",
            "driver",
            "radioman",
            "gunner",
            "loader"
        };
        public static List<string> TankModules_Module = new List<string>()
        {
            "engine",
            "ammoBay",
            "fuelTank",
            "radio",
            "track",
            "gun",
            "turretRotator",
            "surveyingDevice"
        };

        public static string WIPVersion = "WIP #1";
        public static string Chat_Error = "<<Error>>";
        public static string Unknown = "unknown";
        public static string None = "none";
        public static string PlaceholderType_Double = "double";
        public static string PlaceholderType_String = "string";
        public static string PlaceholderType_Int = "int";
        public static string PlaceholderType_Bool = "bool";
        public static string PlaceholderType_DateTime = "datetime";
        public static string PlaceholderType_TimeSpan = "timespan";
        /// <summary>
        /// Zero-padded four-digit year, month and day, then an underscore, then the 24-hour hour
        /// and the minutes, with no separators in between.
        /// </summary>
        public static string DefaultDateTimeFormattingString = "yyyyMMdd_HHmm";
        /// <summary>
        /// As a TimeSpan format this keeps only the minutes and seconds parts. For example, 7 min 5
        /// s gives "0705", and 1 h 2 min 3 s gives "0203" because the hours are dropped.
        /// </summary>
        public static string DefaultTimeSpanFormattingString = "mmss";
        public static string LanguageSwitchExecutableName = "WoT Replay Analyzer Language Switch";
        public static string LogType_Error = "Error";
        public static string LogType_Info = "Info";
        public static string Suffix_Filter_Kb = "KB";
        public static string RampageTankTotalID = "total";

        public static string Url_SourceThread = "http://forum.example/index.php?/topic/100000-tool-thread/";

        /// <summary>
        /// Meant for string.Format with three arguments filled into {0}, {1} and {2}.
        /// </summary>
        public static string Error_JsonParsing_PropertyNotFound = "Cannot get property ({0}) of type {1} from {2}";
        public static string Error_JsonParsing_JPropertyParsing = "Error trying to parse JProperty ({0}) as {1}";

        /// <summary>
        /// In a verbatim string each doubled quote yields one quote character. The single {0}
        /// receives the chat body, which is shown on a black page.
        /// </summary>
        public static string HtmlTemplate_Chat = @"<html><meta http-equiv=""content-type"" content=""text/html;charset=utf-8"" /><head/><body bgcolor=""#000000"">{0}</body></html>";
        public static string HtmlTemplate_Chat_Export = @"<html><meta http-equiv=""content-type"" content=""text/html;charset=utf-8"" /><title>{0}</title><head/><body bgcolor=""#000000"">{1}</body></html>";
        /// <summary>
        /// The two parts are joined by a lone carriage return, not by CR LF.
        /// </summary>
        public static string TextTemplate_Chat_Export = "{0}\r{1}";
        public static string HtmlTemplate_Chat_Export_SingleFile = @"<html><meta http-equiv=""content-type"" content=""text/html;charset=utf-8"" /><title>Chat of {0} {1}</title><head/><body bgcolor=""#000000"">{2}</body></html>";
        public static string TextTemplate_Chat_Export_SingleFile = "Chat of {0} {1}\r\r{2}";

        /// <summary>
        /// The IDs are stored as text, so any lookup must compare them against the string form of a
        /// battle type ID.
        /// </summary>
        public static string[] BattleTypeIDsWithEnemyTeam = new string[] { "5", "10", "13", "11" };
        public static string[] DefaultVisibleSortMemberPaths = new string[]
        {
            "Battle.StartTime",
            "Player.Name",
            "Map.Name",
            "Player.Clan",
            "Player.Tank.Name_Tank",
            "GameMode.Name",
            "Result.Name",
            "Player.DamageOut.TanksDestroyed",
            "Player.DamageOut.TanksSpotted",
            "Player.DamageOut.Damage",
            "Player.DamageOut.Assist",
            "Player.Credits.Profit",
            "Player.XP.Total"
        };
    }
}
