/*
 * Opens player, clan and replay pages on external statistics sites in the default browser by
 * filling URL templates with the current region and the player's name, account ID or clan data.
 * Most sites follow one chain: a list overload skips bots and calls the per-player overload, which
 * drops null players and reads the region from Settings, and that calls a string overload that
 * formats the template and passes it to Process.Start. The templates are public static mutable
 * fields, so assigning one changes every later call. Several clan lookups fall back from a clan-ID
 * page to a search by clan name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;

namespace WRA
{
    public static class WRAWeb
    {
        #region Player

        /// <summary>
        /// {0} is the region host taken from CurrentRegion.Url_WoT rather than the region ID, and
        /// {1} is the account DB ID.
        /// </summary>
        public static string UrlTemplate_Player_WG = "http://{0}/community/accounts/{1}";

        /// <summary>
        /// The list and its elements must be non-null, because IsBot is read before the per-player
        /// overload gets to check for null; each non-bot player opens a separate page.
        /// </summary>
        public static void Open_Player_WG(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_WG(settings, player);
            }
        }

        /// <summary>
        /// Logs an error for a null player; every other per-player overload in this class just
        /// returns silently on null.
        /// </summary>
        public static void Open_Player_WG(Settings settings, Player player)
        {
            if (player != null) Open_Player_WG(settings.CurrentRegion.Url_WoT, player.AccountDBID);
            else WRALog.WriteError("Trying to open WG official profile of null player");
        }

        public static void Open_Player_WG(string wot_url, string accountid)
        {
            // Process.Start with a URL relies on the shell to open it with the default browser;
            // any failure there propagates as an exception.
            Process.Start(string.Format(UrlTemplate_Player_WG, wot_url, accountid));
        }

        /// <summary>
        /// {0} is the lower-cased player name and {1} the region ID.
        /// </summary>
        public static string UrlTemplate_Player_vBaddict = "http://www.vbaddict.net/player/{0}-{1}";

        public static void Open_Player_vBAddict(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_vBAddict(settings, player);
            }
        }

        public static void Open_Player_vBAddict(Settings settings, Player player)
        {
            // The string overload takes the name first and the region second, the reverse of most
            // overloads here.
            if (player != null) Open_Player_vBAddict(player.Name, settings.CurrentRegion.ID);
        }

        public static void Open_Player_vBAddict(string playername, string serverid)
        {
            // ToLower uses the current culture, so the name can lower-case differently under some
            // cultures.
            Process.Start(string.Format(UrlTemplate_Player_vBaddict, playername.ToLower(), serverid));
        }

        /// <summary>
        /// {0} is the region ID and {1} the account name, matching the string overload's parameter
        /// order.
        /// </summary>
        public static string UrlTemplate_Player_Noobmeter = "http://www.noobmeter.com/player/{0}/{1}";

        public static void Open_Player_Noobmeter(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_Noobmeter(settings, player);
            }
        }

        public static void Open_Player_Noobmeter(Settings settings, Player player)
        {
            if (player != null) Open_Player_Noobmeter(settings.CurrentRegion.ID, player.Name);
        }

        public static void Open_Player_Noobmeter(string serverregionid, string accountname)
        {
            Process.Start(string.Format(UrlTemplate_Player_Noobmeter, serverregionid, accountname));
        }

        /// <summary>
        /// Same placeholder order as the Noobmeter template: region ID, then account name.
        /// </summary>
        public static string UrlTemplate_Player_Wotnews = "http://wot-news.com/index.php/stat/pstat/{0}/{1}";

        public static void Open_Player_Wotnews(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_Wotnews(settings, player);
            }
        }

        public static void Open_Player_Wotnews(Settings settings, Player player)
        {
            if (player != null) Open_Player_Wotnews(settings.CurrentRegion.ID, player.Name);
        }

        public static void Open_Player_Wotnews(string serverregionid, string accountname)
        {
            Process.Start(string.Format(UrlTemplate_Player_Wotnews, serverregionid, accountname));
        }

        /// <summary>
        /// Here the placeholders run name first, then region ID, so the two values are joined with
        /// a dot in that order.
        /// </summary>
        public static string UrlTemplate_Player_Feldzug = "http://www.feldzug.net/wot/player/{0}.{1}/";

        public static void Open_Player_Feldzug(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_Feldzug(settings, player);
            }
        }

        public static void Open_Player_Feldzug(Settings settings, Player player)
        {
            if (player != null) Open_Player_Feldzug(settings.CurrentRegion.ID, player.Name);
        }

        public static void Open_Player_Feldzug(string serverregionid, string accountname)
        {
            // accountname is deliberately passed before serverregionid to match the template's
            // {0}.{1} order, although the parameters list the region first.
            Process.Start(string.Format(UrlTemplate_Player_Feldzug, accountname, serverregionid));
        }

        public static string UrlTemplate_Player_WoTLabs = "http://wotlabs.net/{0}/player/{1}";

        public static void Open_Player_WoTLabs(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_WoTLabs(settings, player);
            }
        }

        public static void Open_Player_WoTLabs(Settings settings, Player player)
        {
            if (player != null) Open_Player_WoTLabs(settings.CurrentRegion.ID, player.Name);
        }

        public static void Open_Player_WoTLabs(string serverregionid, string accountname)
        {
            Process.Start(string.Format(UrlTemplate_Player_WoTLabs, serverregionid, accountname));
        }

        /// <summary>
        /// Only an account ID is needed; this site's URL has no region part.
        /// </summary>
        public static string UrlTemplate_Player_WoTcs = "http://wotcs.com/player.php?wid={0}";

        public static void Open_Player_WoTcs(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_WoTcs(settings, player);
            }
        }

        public static void Open_Player_WoTcs(Settings settings, Player player)
        {
            // settings is accepted for a signature consistent with the other sites but is not
            // used.
            if (player != null) Open_Player_WoTcs(player.AccountDBID);
        }

        public static void Open_Player_WoTcs(string accountid)
        {
            Process.Start(string.Format(UrlTemplate_Player_WoTcs, accountid));
        }

        /// <summary>
        /// Region ID goes into the server query value and the account name into playername.
        /// </summary>
        public static string UrlTemplate_Player_WoTInfo = "http://www.wotinfo.net/en/efficiency?server={0}&playername={1}";

        public static void Open_Player_WoTInfo(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_WoTInfo(settings, player);
            }
        }

        public static void Open_Player_WoTInfo(Settings settings, Player player)
        {
            if (player != null) Open_Player_WoTInfo(settings.CurrentRegion.ID, player.Name);
        }

        public static void Open_Player_WoTInfo(string serverregionid, string accountname)
        {
            Process.Start(string.Format(UrlTemplate_Player_WoTInfo, serverregionid, accountname));
        }
                
        /// <summary>
        /// Same region/name order as the others, with the name lower-cased by the string overload.
        /// </summary>
        public static string UrlTemplate_Player_WoTStats = "http://www.wotstats.org/stats/{0}/{1}/";

        public static void Open_Player_WoTStats(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_WoTStats(settings, player);
            }
        }

        public static void Open_Player_WoTStats(Settings settings, Player player)
        {
            if (player != null) Open_Player_WoTStats(settings.CurrentRegion.ID, player.Name);
        }

        public static void Open_Player_WoTStats(string serverregionid, string accountname)
        {
            Process.Start(string.Format(UrlTemplate_Player_WoTStats, serverregionid, accountname.ToLower()));
        }

        /// <summary>
        /// Region ID, then the player name as given, without lower-casing.
        /// </summary>
        public static string UrlTemplate_Player_WoTLife = "http://wot-life.com/{0}/player/{1}/";

        public static void Open_Player_WoTLife(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Player_WoTLife(settings, player);
            }
        }

        public static void Open_Player_WoTLife(Settings settings, Player player)
        {
            if (player != null) Open_Player_WoTLife(settings.CurrentRegion.ID, player.Name);
        }

        public static void Open_Player_WoTLife(string serverregionid, string accountname)
        {
            Process.Start(string.Format(UrlTemplate_Player_WoTLife, serverregionid, accountname));
        }

        #endregion

        #region Clan

        #region Clan

        /// <summary>
        /// Direct clan page used when a clan ID is known; {0} is the region ID placed in the host
        /// name.
        /// </summary>
        public static string UrlTemplate_Clan_WG = "https://{0}.wargaming.net/clans/wot/{1}/";

        /// <summary>
        /// Search page used when no clan ID is known; {1} carries the clan name as the search term.
        /// </summary>
        public static string UrlTemplate_SearchClan_WG = "https://{0}.wargaming.net/clans/wot/search/#wgsearch&search={1}&type=clans";

        public static void Open_Clan_WG(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_WG(settings, player);
            }
        }

        public static void Open_Clan_WG(Settings settings, Player player)
        {
            // This per-player overload also rejects bots itself, so a single bot passed in
            // directly opens nothing, unlike the other per-player overloads.
            if (player != null && !player.IsBot) Open_Clan_WG(settings.CurrentRegion.ID, player.ClanDBID, player.Clan);
        }

        public static void Open_Clan_WG(string regionPrefix, string clanDBID, string clanName)
        {
            // Null, empty or "0" all count as no clan ID; for example, "0" opens the search page
            // with the clan name instead of a clan page.
            if (!string.IsNullOrEmpty(clanDBID) && clanDBID != "0")
                Process.Start(string.Format(UrlTemplate_Clan_WG, regionPrefix, clanDBID));
            else
                Process.Start(string.Format(UrlTemplate_SearchClan_WG, regionPrefix, clanName));
        }

        public static string UrlTemplate_Clan_vBAddict = "http://www.vbaddict.net/clan/{0}/{1}/clan";

        public static void Open_Clan_vBAddict(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_vBAddict(settings, player);
            }
        }

        public static void Open_Clan_vBAddict(Settings settings, Player player)
        {
            // Passes the region host (Url_WoT) instead of the region ID.
            if (player != null) Open_Clan_vBAddict(settings.CurrentRegion.Url_WoT, player.ClanDBID, player.Clan);
        }

        public static void Open_Clan_vBAddict(string serverregionurl, string clandbid, string clanname)
        {
            // This site has no search fallback: without a usable clan ID nothing opens, and
            // clanname is never used.
            if (!string.IsNullOrEmpty(clandbid) && clandbid != "0")
                Process.Start(string.Format(UrlTemplate_Clan_vBAddict, serverregionurl, clandbid));
        }

        public static string UrlTemplate_Clan_WoTcs = "http://wotcs.com/clan.php?wid={0}";
        /// <summary>
        /// The placeholders appear out of order: {1} (clan name) comes first in the query and {0}
        /// (region index) after it.
        /// </summary>
        public static string UrlTemplate_SearchClan_WoTcs = "http://wotcs.com/search.php?search={1}&region={0}&t=clans";

        /// <summary>
        /// "eu", "na", "ru", "sea"
        /// </summary>
        public static List<string> IDList_ServerRegion_WoTcs = new List<string>() { "eu", "na", "ru", "sea" };

        public static void Open_Clan_WoTcs(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_WoTcs(settings, player);
            }
        }

        public static void Open_Clan_WoTcs(Settings settings, Player player)
        {
            if (player != null) Open_Clan_WoTcs(settings.CurrentRegion.ID, player.ClanDBID, player.Clan);
        }

        public static void Open_Clan_WoTcs(string serverregionid, string clandbid, string clanname)
        {
            // Same clan-ID test as the other clan methods; the clan-page URL needs only the ID.
            if (!string.IsNullOrEmpty(clandbid) && clandbid != "0")
                Process.Start(string.Format(UrlTemplate_Clan_WoTcs, clandbid));
            else
                Process.Start(string.Format(UrlTemplate_SearchClan_WoTcs, IDList_ServerRegion_WoTcs.IndexOf(serverregionid), clanname));
        }

        /// <summary>
        /// Clan page by region ID and clan DB ID.
        /// </summary>
        public static string UrlTemplate_Clan_Wotnews = "http://wot-news.com/stat/clanstat/{0}/{1}";
        /// <summary>
        /// Search fallback keyed by region ID and clan name.
        /// </summary>
        public static string UrlTemplate_SearchClan_Wotnews = "http://wot-news.com/index.php/stat/clan/{0}/{1}/main";

        public static void Open_Clan_Wotnews(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_Wotnews(settings, player);
            }
        }

        public static void Open_Clan_Wotnews(Settings settings, Player player)
        {
            if (player != null) Open_Clan_Wotnews(settings.CurrentRegion.ID, player.ClanDBID, player.Clan);
        }

        public static void Open_Clan_Wotnews(string serverregionid, string clandbid, string clanname)
        {
            if (!string.IsNullOrEmpty(clandbid) && clandbid != "0")
                Process.Start(string.Format(UrlTemplate_Clan_Wotnews, serverregionid, clandbid));
            else
                Process.Start(string.Format(UrlTemplate_SearchClan_Wotnews, serverregionid, clanname));
        }

        /// <summary>
        /// Uses the clan tag only, with no clan-ID test and no search fallback; an empty tag still
        /// opens a URL.
        /// </summary>
        public static string UrlTemplate_Clan_Noobmeter = "http://www.noobmeter.com/clan/{0}/{1}";

        public static void Open_Clan_Noobmeter(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_Noobmeter(settings, player);
            }
        }

        public static void Open_Clan_Noobmeter(Settings settings, Player player)
        {
            // player.Clan is passed as the tag; ClanDBID is not consulted here.
            if (player != null) Open_Clan_Noobmeter(settings.CurrentRegion.ID, player.Clan);
        }

        public static void Open_Clan_Noobmeter(string serverregionid, string clantag)
        {
            Process.Start(string.Format(UrlTemplate_Clan_Noobmeter, serverregionid, clantag));
        }

        /// <summary>
        /// Region ID, then clan tag; like Noobmeter, there is no ID check.
        /// </summary>
        public static string UrlTemplate_Clan_WoTLabs = "http://wotlabs.net/{0}/clan/{1}";

        public static void Open_Clan_WoTLabs(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_WoTLabs(settings, player);
            }
        }

        public static void Open_Clan_WoTLabs(Settings settings, Player player)
        {
            if (player != null) Open_Clan_WoTLabs(settings.CurrentRegion.ID, player.Clan);
        }

        public static void Open_Clan_WoTLabs(string serverregionid, string clantag)
        {
            Process.Start(string.Format(UrlTemplate_Clan_WoTLabs, serverregionid, clantag));
        }

        /// <summary>
        /// The clan ID comes first in the query ({0}) and the server second ({1}), so the call
        /// below passes clandbid before serverregionid.
        /// </summary>
        public static string UrlTemplate_Clan_WoTInfo = "http://www.wotinfo.net/en/clanoverview?id={0}&server={1}";
        /// <summary>
        /// Search fallback with server first and name second, matching the call's argument order.
        /// </summary>
        public static string UrlTemplate_SearchClan_WoTInfo = "http://www.wotinfo.net/en/clans?server={0}&name={1}";

        public static void Open_Clan_WoTInfo(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_WoTInfo(settings, player);
            }
        }

        public static void Open_Clan_WoTInfo(Settings settings, Player player)
        {
            if (player != null) Open_Clan_WoTInfo(settings.CurrentRegion.ID, player.ClanDBID, player.Clan);
        }

        public static void Open_Clan_WoTInfo(string serverregionid, string clandbid, string clanname)
        {
            if (!string.IsNullOrEmpty(clandbid) && clandbid != "0")
                Process.Start(string.Format(UrlTemplate_Clan_WoTInfo, clandbid, serverregionid));
            else
                Process.Start(string.Format(UrlTemplate_SearchClan_WoTInfo, serverregionid, clanname));
        }

        /// <summary>
        /// Region ID, then clan tag; the string overload opens the page unconditionally.
        /// </summary>
        public static string UrlTemplate_Clan_WoTLife = "http://wot-life.com/{0}/clan/{1}//";

        public static void Open_Clan_WoTLife(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                if (!player.IsBot) Open_Clan_WoTLife(settings, player);
            }
        }

        public static void Open_Clan_WoTLife(Settings settings, Player player)
        {
            if (player != null) Open_Clan_WoTLife(settings.CurrentRegion.ID, player.Clan);
        }

        public static void Open_Clan_WoTLife(string serverregionid, string clantag)
        {
            Process.Start(string.Format(UrlTemplate_Clan_WoTLife, serverregionid, clantag));
        }
        #endregion

        #endregion

        #region Replay

        /// <summary>
        /// {0} is a domain suffix derived from the region host, not the region ID, and {1} is the
        /// player name.
        /// </summary>
        public static string UrlTemplate_Replay_Player_WotreplaysCom = "http://wotreplays.{0}/player/{1}";

        /// <summary>
        /// These list overloads do not skip bots, so a bot in the list opens a page as well.
        /// </summary>
        public static void Open_Replay_Player_WotreplaysCom(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                Open_Replay_Player_WotreplaysCom(settings, player);
            }
        }

        public static void Open_Replay_Player_WotreplaysCom(Settings settings, Player player)
        {
            if (player != null)
            {
                // Url_WoT must contain at least one dot; otherwise index 1 is out of range and
                // Split throws IndexOutOfRangeException.
                string suffix = settings.CurrentRegion.Url_WoT.Split('.')[1]; // wargaming.net -> net | wargaming.eu -> eu
                Open_Replay_Player_WotreplaysCom(suffix, player.Name);
            }
        }

        public static void Open_Replay_Player_WotreplaysCom(string serverregiondomain, string playername)
        {
            Process.Start(string.Format(UrlTemplate_Replay_Player_WotreplaysCom, serverregiondomain, playername));
        }

        /// <summary>
        /// Same domain-suffix scheme as the player template, with the clan name in {1}.
        /// </summary>
        public static string UrlTemplate_Replay_Clan_WotreplaysCom = "http://wotreplays.{0}/clan/{1}";

        public static void Open_Replay_Clan_WotreplaysCom(Settings settings, List<Player> players)
        {
            foreach (Player player in players)
            {
                Open_Replay_Clan_WotreplaysCom(settings, player);
            }
        }

        public static void Open_Replay_Clan_WotreplaysCom(Settings settings, Player player)
        {
            if (player != null)
            {
                // Same suffix derivation and dot requirement as the player variant.
                string suffix = settings.CurrentRegion.Url_WoT.Split('.')[1]; // wargaming.net -> net | wargaming.eu -> eu
                // Passes the clan tag from player.Clan; an empty tag still opens a URL ending in
                // "/clan/".
                Open_Replay_Clan_WotreplaysCom(suffix, player.Clan);
            }
        }

        public static void Open_Replay_Clan_WotreplaysCom(string serverregiondomain, string clanname)
        {
            Process.Start(string.Format(UrlTemplate_Replay_Clan_WotreplaysCom, serverregiondomain, clanname));
        }

        #endregion

        #region WN8 expected values

        /// <summary>
        /// Addresses for the WN8 expected-value tables that CalcWN8 reads through Data; only the
        /// JSON template below has a {0} placeholder, which its caller fills.
        /// </summary>
        public static string Url_WN8ExpectedValues_Source_Xml = "http://www.wnefficiency.net/exp/expected_tank_values_latest.xml";
        public static string Url_WN8ExpectedValues_Source_Json = "http://www.wnefficiency.net/exp/expected_tank_values_{0}.json";
        public static string Url_WN8ExpectedValues_Source_Json_Latest = "http://www.wnefficiency.net/exp/expected_tank_values_latest.json";
        /// <summary>
        /// A fixed, complete address needing no formatting, unlike the templated JSON address.
        /// </summary>
        public static string Url_WN8ExpectedValues_Source_Json_Fallback = "http://www.wnefficiency.net/exp/expected_tank_values_22.json";

        #endregion
    }
}
