/*
 * Extension and static helpers that read replay JSON (Newtonsoft JObjects) into the replay, player
 * and reward models, fold replays into statistics, look up display names in a Lang table, and
 * handle a few WPF grid and timing chores. The typed getters take several alternative property
 * names, use the first present one, and otherwise return a fallback, in some cases logging through
 * WRALog; the Parse_ methods build on them. Statistics run in two phases: AddReplay sums or
 * compares each replay into the Total, Average, Max and Min replays of a StatItem by reflecting
 * over double and TimeSpan properties. CalcValues then divides the Average by the completed-battle
 * count and fills the percentages.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Globalization;

namespace WRA
{
    /// <summary>
    /// Most members are extension methods, so callers write jo.GetDouble(...) or
    /// replay.UpdateLang(lang); the reflection helpers, CopyReplayInfos, GetStatUpdateDictionary
    /// and the StatCountItem CalcPercentages are plain statics called by name.
    /// </summary>
    public static class WRAExtensions
    {
        #region Replay JSON parsing

        /// <summary>
        /// True when at least one listed name is a key of jo, whatever its value; a key holding
        /// JSON null still counts, and an empty name list gives false. jt only exists to satisfy
        /// TryGetValue's out parameter.
        /// </summary>
        public static bool ExistsValue(this JObject jo, params string[] properties)
        {
            JToken jt;
            if (properties.Any(x => jo.TryGetValue(x, out jt))) return true;

            return false; 
        }
       
        /// <summary>
        /// Returns false as soon as one listed key exists with a non-blank string form, otherwise
        /// true. JSON null turns into an empty string, so {"fortResource": null} and
        /// {"fortResource": ""} both count as missing. GetString is only reached for keys that
        /// exist, so it logs nothing here.
        /// </summary>
        public static bool ValueIsNullOrMissing(this JObject jo, params string[] properties)
        {
            JToken jt;
            if (properties.Any(x => jo.TryGetValue(x, out jt) && !String.IsNullOrWhiteSpace(jo.GetString(x) ) ) ) return false;
            
            return true;
        }

        /// <summary>
        /// Needs a listed key whose token has children (JToken.HasValues), i.e. a non-empty array
        /// or object. {"autoEquipCost": 50} gives false, {"autoEquipCost": [50, 0]} gives true. The
        /// Credits and Gold parsers use this test before indexing [0] or [1].
        /// </summary>
        public static bool ExistsAndHasValue(this JObject jo, params string[] properties)
        {
            bool result = jo.ExistsValue(properties);
            if (result) if (properties.Where(x => jo.ExistsValue(x)).Any(x => jo[x].HasValues)) return true; else return false;
            return false;
        }

        #region GetString

        /// <summary>
        /// Both overloads fall back to an empty string; the one without a flag always logs when
        /// none of the names exist.
        /// </summary>
        public static string GetString(this JObject jo, bool logonerror, params string[] properties) { return jo.GetStringWithFallback("", logonerror, properties); }
        public static string GetString(this JObject jo, params string[] properties) { return jo.GetStringWithFallback("", true, properties); }

        /// <summary>
        /// Names are tried in order and the first existing token is returned via ToString, which
        /// yields "" for JSON null and JSON text for arrays and objects. The log message gets the
        /// joined names, the target type "string" and the whole object.
        /// </summary>
        public static string GetStringWithFallback(this JObject jo, string fallback, bool logonerror, params string[] properties)
        {
            foreach (var item in properties) { if (jo.ExistsValue(item)) return jo[item].ToString(); }

            //fallback
            if (logonerror) WRALog.WriteError(string.Format(WRAStatic.Error_JsonParsing_PropertyNotFound, string.Join(", ", properties), "string", jo.ToString()));
            return fallback;
        }
         /// <summary>
         /// Fallback overload that never logs, used where a missing key is normal (server name,
         /// game mode, platoon id).
         /// </summary>
         public static string GetStringWithFallback(this JObject jo, string fallback, params string[] properties) { return jo.GetStringWithFallback(fallback, false, properties); }

        #endregion

        #region GetDouble

        /// <summary>
        /// Parses the property value with Double.TryParse. A blank value gives 0 without logging;
        /// any other value that fails to parse is logged and also gives 0, so callers cannot tell a
        /// real 0 from a failure.
        /// </summary>
        public static double GetDouble(this JProperty jp)
        {
            string temp = jp.Value.ToString();
            double result;

            if (Double.TryParse(temp, out result)) return result;
            else if (String.IsNullOrWhiteSpace(temp)) return 0;
            else
            {
                WRALog.WriteError(string.Format(WRAStatic.Error_JsonParsing_JPropertyParsing, jp.ToString(), "double"));
                return 0;
            }
        }

        /// <summary>
        /// Reads the string without logging, so a missing key becomes "" and then 0 silently. Only
        /// a present but non-numeric value is logged, e.g. "abc" or a JSON boolean whose text is
        /// "True".
        /// </summary>
        public static double GetDouble(this JObject jo, string property)
        {
            string temp = jo.GetString(false, property);
            double result;

            if (Double.TryParse(temp, out result)) return result;
            else if (String.IsNullOrWhiteSpace(temp)) return 0;
            else
            {
                WRALog.WriteError(string.Format(WRAStatic.Error_JsonParsing_PropertyNotFound, property, "double", jo.ToString()));
                return 0;
            }
        }

        /// <summary>
        /// The first existing name wins even when its value is blank or null, which yields 0 rather
        /// than fallbackvalue. Example: {"kills": null} with fallback 5 returns 0, while {} returns
        /// 5.
        /// </summary>
        public static double GetDouble(this JObject jo, double fallbackvalue, params string[] properties)
        {
            foreach (var item in properties) { if (jo.ExistsValue(item)) return jo.GetDouble(item); }
            return fallbackvalue;
        }

        /// <summary>
        /// Same search with 0 as the fallback, so a missing key and a zero value look the same.
        /// </summary>
        public static double GetDouble(this JObject jo, params string[] properties) { return jo.GetDouble(0, properties); }

        #endregion

        #region GetBool

        /// <summary>
        /// Lower-cases the text and accepts only "true" or "1"; a JSON true prints as "True", so it
        /// passes. "0", "false", other text and a missing key (which is also logged by GetString)
        /// all give false.
        /// </summary>
        public static bool GetBool(this JObject jo, string property)
        {
            string value = jo.GetString(property).ToLower();
            if (value == "true" || value == "1") return true;
            return false;
        }

        /// <summary>
        /// The first existing name decides the result; fallbackvalue is used only when no listed
        /// name exists at all.
        /// </summary>
        public static bool GetBool(this JObject jo, bool fallbackvalue, params string[] properties)
        {
            foreach (var item in properties) { if (jo.ExistsValue(item)) return jo.GetBool(item); }
            return fallbackvalue;
        }

        /// <summary>
        /// Same as the fallback overload with false as the fallback.
        /// </summary>
        public static bool GetBool(this JObject jo, params string[] properties)
        {
            foreach (var item in properties) { if (jo.ExistsValue(item)) return jo.GetBool(item); }
            return false;
        }

        #endregion

        #region GetDateTime

        /// <summary>
        /// Parses with the German culture's date format, not the current culture. TryParse only
        /// tests the text, and Convert.ToDateTime then parses it again to produce the value. On
        /// failure it logs and returns default(DateTime), i.e. year 1.
        /// </summary>
        public static DateTime GetDateTime(this JObject jo, string property)
        {
            string temp = jo.GetString(property);
            DateTime result;
         
            if (DateTime.TryParse(temp, CultureInfo.GetCultureInfo("de").DateTimeFormat, DateTimeStyles.None, out result)) return Convert.ToDateTime(temp, CultureInfo.GetCultureInfo("de").DateTimeFormat);
            else
            {
                WRALog.WriteError(string.Format(WRAStatic.Error_JsonParsing_PropertyNotFound, property, "DateTime", jo.ToString()));
                return new DateTime();
            } 
        }

        /// <summary>
        /// The first existing name is parsed, even if it is unparseable, in which case the default
        /// DateTime comes back instead of fallbackvalue.
        /// </summary>
        public static DateTime GetDateTime(this JObject jo, DateTime fallbackvalue, params string[] properties)
        {
            foreach (var item in properties) { if (jo.ExistsValue(item)) return jo.GetDateTime(item); }
            return fallbackvalue;
        }

        /// <summary>
        /// Falls back to default(DateTime) when none of the names exist.
        /// </summary>
        public static DateTime GetDateTime(this JObject jo, params string[] properties) { return jo.GetDateTime( new DateTime(), properties); }

        #endregion

        #region GetTimeSpan

         /// <summary>
         /// The value is a number of seconds: whole seconds come from Math.Floor, and the fraction
         /// becomes milliseconds through Convert.ToInt32, which rounds. Example: 312.25 gives 312 s
         /// + 250 ms. A missing key reads as 0 and gives a zero span.
         /// </summary>
         public static TimeSpan GetTimeSpan(this JObject jo, string property)
        {
            double temp = jo.GetDouble(property);
            TimeSpan result = new TimeSpan(0, 0, 0,Convert.ToInt32(Math.Floor(temp)),Convert.ToInt32(1000 * (temp - Math.Floor(temp))));
            return result;
        }

        /// <summary>
        /// Uses fallbackvalue only when no listed name exists; a present blank value gives a zero
        /// span.
        /// </summary>
        public static TimeSpan GetTimeSpan(this JObject jo, TimeSpan fallbackvalue, params string[] properties)
        {
            foreach (var item in properties) { if (jo.ExistsValue(item)) return jo.GetTimeSpan(item); }
            return fallbackvalue;
        }

        /// <summary>
        /// Falls back to a zero TimeSpan.
        /// </summary>
        public static TimeSpan GetTimeSpan(this JObject jo, params string[] properties) { return jo.GetTimeSpan( new TimeSpan(), properties); }

        #endregion

        /// <summary>
        /// Expects an array of [id, percent] pairs and divides the percent by 100, so ["ev", 50]
        /// becomes EventBonusItem("ev", 0.5). An entry that fails to convert is logged and skipped
        /// while the rest continue. A missing key or empty array yields an empty list.
        /// </summary>
        public static List<EventBonusItem> GetEventBonusDictionary(this JObject jo, string property)
        {
            List<EventBonusItem> result = new List<EventBonusItem>();
            if (jo.ExistsValue(property) && jo[property].HasValues)
            {
                foreach (var temp in jo[property].Children())
                {
                    try
                    {
                        result.Add(new EventBonusItem(temp[0].ToString(), (Convert.ToDouble(temp[1].ToString())/100)));
                    }
                    catch(Exception ex)
                    {
                        WRALog.WriteError("Failed to parse event bonus list", ex);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Decodes the raw "chat" string. &amp;nbsp; is dropped and the two-character text \'
        /// becomes a double quote before the escape pass.
        /// </summary>
        public static string GetChat(this JObject jo)
        {
            #region chat cleanup

            string result = jo.GetString("chat").Replace("&nbsp;", "").Replace(@"\'", @"""");

            // Replaces each textual escape \xNN, in all-lower and all-upper hex, with the char of
            // code NN, e.g. \x41 becomes A. An escape written in mixed case, such as \xAb, matches
            // neither pattern and stays as text.
            for (int i = 0; i < 256; i++)
            {
                result = result.Replace(@"\x" + i.ToString("X").PadLeft(2, '0').ToLower(), Convert.ToChar(i).ToString());
                result = result.Replace(@"\x" + i.ToString("X").PadLeft(2, '0').ToUpper(), Convert.ToChar(i).ToString());
            }

            // The loop above turned each escaped byte into a single char. Turning those chars back
            // into bytes through Latin-1, which maps each char back to its own byte value, and
            // decoding the bytes as UTF-8 rejoins multibyte sequences, so \xc3\xa9 ends up as é.
            string newResult = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding(28591).GetBytes(result));


            // Returns the UTF-8 decoded form; the intermediate single-byte string is discarded.
            return newResult; 
            #endregion
        }

        /// <summary>
        /// Fills the replay header. GameMode.ID keeps its current value and Server becomes "-" when
        /// those keys are missing, while the map, player id and name log and become "" when absent.
        /// The vehicle string is split into nation and tank using the replay version.
        /// </summary>
        public static void Parse_BasicInformation(this Replay replay, JObject jo)
        {
            replay.Battle.StartTime = jo.GetDateTime("dateTime");
            replay.GameMode.ID = jo.GetStringWithFallback(replay.GameMode.ID,"gameplayID");
            replay.Server = jo.GetStringWithFallback("-","serverName");
            replay.Map.ID = jo.GetString("mapName");
            replay.Player.AccountDBID = jo.GetString("playerID");
            replay.Player.Name = jo.GetString("playerName");
            replay.Player.Tank.SetTankAndNationID(jo.GetString("playerVehicle"),replay.version);
        }

        /// <summary>
        /// Reads battle-wide values. Duration is in seconds through GetTimeSpan, and vehLockMode
        /// counts as locked only when its text is "true" or "1".
        /// </summary>
        public static void Parse_CommonPart(this Replay replay, JObject jo)
        {
            replay.Battle.TypeID = jo.GetString("bonusType");
            replay.Battle.WinnerTeam = jo.GetDouble("winnerTeam");
            replay.Battle.Duration = jo.GetTimeSpan("duration");
            replay.Result.ReasonID = jo.GetString("finishReason");
            replay.Battle.IsTankLocked = jo.GetBool("vehLockMode");
        }

        /// <summary>
        /// Absent keys leave the current field value untouched, which matters because
        /// Parse_2ndBlockPlayerStats runs this again on a second block. Every cost, outflow and
        /// penalty is stored as -|value|, so the sign in the JSON does not matter.
        /// </summary>
        public static void Parse_JObject(this Credits credits, JObject jo)
        {
            // "repair" is checked later than "autoRepairCost", so when both exist "repair" wins.
            if (jo.ExistsValue("autoRepairCost")) credits.AutoRepair = (-1) * Math.Abs(jo.GetDouble("autoRepairCost"));
            // Each cost array holds the credit amount at index 0; Gold's parser reads index 1 of
            // the same arrays.
            if (jo.ExistsAndHasValue("autoEquipCost")) credits.AutoEquip =  (-1) * Convert.ToDouble(jo["autoEquipCost"][0].ToString());
            if (jo.ExistsAndHasValue("autoLoadCost")) credits.AutoLoad = (-1) * Convert.ToDouble(jo["autoLoadCost"][0].ToString());
            if (jo.ExistsValue("repair")) credits.AutoRepair = (-1) * Math.Abs(jo.GetDouble("repair")) ;
            if (jo.ExistsValue("creditsContributionIn")) credits.ContributionIn = jo.GetDouble("creditsContributionIn");
            if (jo.ExistsValue("creditsContributionOut")) credits.ContributionOut = (-1) * Math.Abs(jo.GetDouble("creditsContributionOut"));
            if (jo.ExistsValue("creditsPenalty")) credits.Penalty = (-1) * Math.Abs(jo.GetDouble("creditsPenalty"));
            // Factor10 values are tenths: 10 becomes 1.0 and 15 becomes 1.5.
            if (jo.ExistsValue("aogasFactor10")) credits.Modifier = jo.GetDouble("aogasFactor10") / 10;
            if (jo.ExistsValue("premiumCreditsFactor10")) credits.PremiumModifier = jo.GetDouble("premiumCreditsFactor10") / 10;
            if (jo.ExistsValue("eventCredits")) credits.Event = jo.GetDouble("eventCredits");
            if (jo.ExistsValue("achievementCredits")) credits.Achievement = jo.GetDouble("achievementCredits");
            if (jo.ExistsValue("orderCredits")) credits.StrongholdBonus = jo.GetDouble("orderCredits");
            if (jo.ExistsValue("creditsToDraw")) credits.ToDraw = jo.GetDouble("creditsToDraw");

            //extended details (boosters, stronghold, credit factors)
            credits.PersonalReserve = jo.GetDouble(0, "boosterCredits");
            // Factor100 values are hundredths; a missing key resets the ratio to 0 rather than
            // keeping the previous one.
            credits.PersonalReserveModifier = jo.GetDouble(0, "boosterCreditsFactor100") / 100;
            credits.StrongholdBonusModifier = jo.GetDouble(0, "orderCreditsFactor100") / 100;
            // Replaced on every call, unlike the conditional fields above.
            credits.EventBonusDictionary = jo.GetEventBonusDictionary("eventCreditsFactor100List");

            // Without originalCredits the base is rebuilt from the total. ContributionOut and
            // Penalty are already negative here, so subtracting them adds them back. Example:
            // credits 30000, ContributionIn 0, ContributionOut -2000, Penalty -500 gives Base =
            // 30000 - (-2500) = 32500.
            if (jo.ExistsValue("originalCredits")) credits.Base = jo.GetDouble("originalCredits");
            else credits.Base = jo.GetDouble("credits") - (credits.ContributionIn + credits.ContributionOut + credits.Penalty);
        }

        /// <summary>
        /// Reads index 1 of the shared cost arrays, stored as negative gold; Event and Base change
        /// only when their keys exist.
        /// </summary>
        public static void Parse_JObject(this Gold gold, JObject jo)
        {
            if (jo.ExistsAndHasValue("autoEquipCost")) gold.AutoEquip =  (-1) * Convert.ToDouble(jo["autoEquipCost"][1].ToString());
            if (jo.ExistsAndHasValue("autoLoadCost")) gold.AutoLoad = (-1) * Convert.ToDouble(jo["autoLoadCost"][1].ToString());
            if (jo.ExistsValue("eventGold")) gold.Event = jo.GetDouble("eventGold");
            if (jo.ExistsValue("gold")) gold.Base = jo.GetDouble("gold");
  
            // Adds onto the existing Profit, so a second call on the same object adds the costs
            // again; CalculateFinalGold later assigns Profit from scratch.
            gold.Profit += (gold.AutoEquip + gold.AutoLoad);

            // Replaced on every call.
            gold.EventBonusDictionary = jo.GetEventBonusDictionary("eventGoldFactor100List");
        }

        /// <summary>
        /// Missing multiplier keys fall back to 1 for the daily and recruit factors and to 1.5 for
        /// the premium factor, instead of keeping earlier values.
        /// </summary>
        public static void Parse_JObject(this XP xp, JObject jo, bool isprem)
        {
            if (jo.ExistsValue("dailyXPFactor10")) xp.Modifier = jo.GetDouble("dailyXPFactor10") / 10; else xp.Modifier = 1;
            if (jo.ExistsValue("premiumXPFactor10")) xp.PremiumModifier = jo.GetDouble("premiumXPFactor10") / 10; else xp.PremiumModifier = 1.5;
            if (jo.ExistsValue("refSystemXPFactor10")) xp.RecruitModifier = jo.GetDouble("refSystemXPFactor10") / 10; else xp.RecruitModifier = 1;

            // Combined multiplier used only to bring the penalty back to base units. Example:
            // premium account, xpPenalty 300, Modifier 2, PremiumModifier 1.5 gives multi 3 and
            // Penalty -100.
            double multi = isprem ? xp.Modifier * xp.PremiumModifier : xp.Modifier;

            // Crew and free XP read only their own keys, so they can run before the main XP
            // fields.
            xp.Crew.Parse_JObject_CrewXP(jo);
            xp.Free.Parse_JObject_FreeXP(jo);

            // The XP penalty is stored negative and already divided by the multiplier, so it is
            // comparable with Base.
            if (jo.ExistsValue("xpPenalty")) xp.Penalty = (-1) * Math.Abs(jo.GetDouble("xpPenalty")) / multi;
            if (jo.ExistsValue("eventXP")) xp.Event = jo.GetDouble("eventXP");
            if (jo.ExistsValue("achievementXP")) xp.Achievement = jo.GetDouble("achievementXP");
            if (jo.ExistsValue("premiumVehicleXP")) xp.PremiumVehicle = jo.GetDouble("premiumVehicleXP");
            // Prefers the Factor10 key; otherwise uses the Factor100 key, and 0 when neither
            // exists.
            if (jo.ExistsValue("premiumVehicleXPFactor10")) xp.PremiumVehicleModifier = jo.GetDouble(0, "premiumVehicleXPFactor10") / 10; else xp.PremiumVehicleModifier = jo.GetDouble(0, "premiumVehicleXPFactor100") / 100;

            //extended details (boosters, stronghold)
            xp.PersonalReserve = jo.GetDouble(0, "boostXP");
            // The personal-reserve, platoon and stronghold values below reset to 0 when their keys
            // are missing.
            xp.PersonalReserveModifier = jo.GetDouble(0, "boosterXPFactor100") / 100;
            xp.Platoon = jo.GetDouble(0, "squadXP");
            xp.PlatoonModifier = jo.GetDouble(0, "squadXPFactor100") / 100;
            xp.StrongholdBonus = jo.GetDouble(0, "orderXP");
            xp.StrongholdBonusModifier = jo.GetDouble(0, "orderXPFactor100") / 100;

            // With originalXP present, Base is originalXP minus the negative Penalty, so the
            // penalty is added back, and Total is the reported xp. Example: originalXP 800,
            // Penalty -100 gives Base 900.
            if (jo.ExistsValue("originalXP"))
            {
                xp.Base = jo.GetDouble("originalXP") - xp.Penalty;
                xp.Total = jo.GetDouble("xp");
            }
            else
            {
                xp.Base = jo.GetDouble("xp");
                // Without originalXP, Total is rebuilt. For premium the premium factor is applied
                // and floored before the daily factor. Example: Base 801, PremiumModifier 1.5,
                // Modifier 2, no extras gives floor(1201.5) * 2 = 2402.
                if (isprem) xp.Total = (Math.Floor(xp.Base * xp.PremiumModifier) * xp.Modifier) + xp.Achievement + xp.Event + xp.Penalty;
                else xp.Total = xp.Base * xp.Modifier + xp.Achievement + xp.Event + xp.Penalty;
            }

            // Replaced on every call.
            xp.EventBonusDictionary = jo.GetEventBonusDictionary("eventXPFactor100List");

            // Each child is a [crew id, xp] array. Entries are appended, so parsing a second block
            // that also has xpByTmen adds them again.
            if (jo.ExistsAndHasValue("xpByTmen"))
            {
                foreach (var item in jo["xpByTmen"].Children<JArray>())
                {
                    xp.CrewMembers.Add(new XPCrewMember(item[0].ToString(), Convert.ToDouble(item[1])));
                }
            }
        }

        /// <summary>
        /// Each getter uses the current field as its fallback, so missing keys keep values from an
        /// earlier block. The two booster names are tried in order.
        /// </summary>
        public static void Parse_JObject_FreeXP(this XPType xptype, JObject jo)
        {
            xptype.Total = jo.GetDouble(xptype.Total, "freeXP");
            xptype.Event = jo.GetDouble(xptype.Event, "eventFreeXP");
            xptype.Achievement = jo.GetDouble(xptype.Achievement, "achievementFreeXP");
            xptype.PersonalReserve = jo.GetDouble(xptype.PersonalReserve, "boostFreeXP", "boosterFreeXP");
            // The current ratio is scaled by 100 before the shared /100, so a missing key leaves
            // it unchanged: 0.5 becomes 50, then 0.5 again.
            xptype.PersonalReserveModifier = jo.GetDouble(xptype.PersonalReserveModifier * 100, "boosterFreeXPFactor100") / 100;

            // Without originalFreeXP, the base is Total minus the achievement and event shares.
            // Example: Total 100, Achievement 10, Event 20 gives Base 70.
            if (jo.ExistsValue("originalFreeXP"))
            {
                xptype.Base = jo.GetDouble("originalFreeXP");
            }
            else xptype.Base = xptype.Total - (xptype.Achievement + xptype.Event);

            xptype.StrongholdBonus = jo.GetDouble(xptype.StrongholdBonus, "orderFreeXP");
            // Unlike the neighbouring fields, this ratio resets to 0 when its key is missing.
            xptype.StrongholdBonusModifier = jo.GetDouble(0, "orderFreeXPFactor100") / 100;

            // Replaced on every call.
            xptype.EventBonusDictionary = jo.GetEventBonusDictionary("eventFreeXPFactor100List");
        }

        /// <summary>
        /// Crew XP uses the same keep-if-missing pattern as free XP, but its Base is simply Total
        /// with no deductions.
        /// </summary>
        public static void Parse_JObject_CrewXP(this XPType xptype, JObject jo)
        {
            xptype.Total = jo.GetDouble(xptype.Total, "tmenXP");
            xptype.Event = jo.GetDouble(xptype.Event, "eventTMenXP");
            xptype.StrongholdBonus = jo.GetDouble(xptype.StrongholdBonus, "orderTMenXP");
            xptype.StrongholdBonusModifier = jo.GetDouble(0, "orderTMenXPFactor100") / 100;

            xptype.PersonalReserve = jo.GetDouble(xptype.PersonalReserve, "boostTMenXP", "boosterTMenXP");
            // Scaled by 100 before the /100 so a missing key keeps the current ratio.
            xptype.PersonalReserveModifier = jo.GetDouble(xptype.PersonalReserveModifier * 100, "boosterTMenXPFactor100") / 100;

            xptype.Base = xptype.Total;

            // Replaced on every call.
            xptype.EventBonusDictionary = jo.GetEventBonusDictionary("eventTMenXPFactor100List");
        }

        /// <summary>
        /// Each pair of names covers two spellings of the same field, and the first present one is
        /// used. Damage, hits, non-penetrations and penetrations reset to 0 when absent, while HP,
        /// rating, potential, blocked damage and damage from unseen tanks keep their previous
        /// values.
        /// </summary>
        public static void Parse_JObject(this DamageIn dmg,JObject jo)
        {
            if (jo.ExistsValue("health")) dmg.HP = jo.GetDouble("health");
            dmg.Damage = jo.GetDouble("damageReceived");
            dmg.Hits = jo.GetDouble("shotsReceived", "directHitsReceived");
            dmg.Hits_HE = jo.GetDouble("heHitsReceived", "explosionHitsReceived");
            dmg.NonPenetrations = jo.GetDouble("noDamageShotsReceived", "noDamageDirectHitsReceived");
            dmg.Penetrations = jo.GetDouble("piercedReceived", "piercingsReceived");

            // Uses the current value as fallback so a block without this key does not erase it.
            dmg.DamageFromInvisbleTanks = jo.GetDouble(dmg.DamageFromInvisbleTanks, "damageReceivedFromInvisibles");

            if(jo.ExistsValue("damageRating")) dmg.DamageRating= jo.GetDouble("damageRating");
            if (jo.ExistsValue("potentialDamageReceived")) dmg.Potential = jo.GetDouble("potentialDamageReceived");
            if (jo.ExistsValue("damageBlockedByArmor")) dmg.BlockedByArmor = jo.GetDouble("damageBlockedByArmor");
        }

        /// <summary>
        /// Shot, hit, damage and spotting counts reset to 0 when absent. Kills and team hits keep
        /// their current value through the fallback overload, and the two moving-kill/damage fields
        /// change only when present.
        /// </summary>
        public static void Parse_JObject(this DamageOut dmg,JObject jo)
        {
            dmg.Shots = jo.GetDouble("shots");
            dmg.Hits_HE = jo.GetDouble("he_hits", "explosionHits");
            dmg.Hits = jo.GetDouble("hits", "directHits");
            dmg.Penetrations = jo.GetDouble("pierced", "piercings");
            dmg.Damage_Regular = jo.GetDouble("damageDealt");
            dmg.Sniper = jo.GetDouble(0, "sniperDamageDealt");
            dmg.Damage_BeforeTeamWasDamaged = jo.GetDouble(0, "damageBeforeTeamWasDamaged");
            dmg.KillsAndDamagedByCompletePlatoon = jo.GetDouble(0, "killedAndDamagedByAllSquadmates");
            dmg.Kills_BeforeTeamDamaged = jo.GetDouble(0, "killsBeforeTeamWasDamaged");
            dmg.Damage_MovingAverage = jo.GetDouble(0, "movingAvgDamage");
            // The percent fields are stored as ratios, e.g. 35 becomes 0.35.
            dmg.Ratio_TotalTeamDamage = jo.GetDouble(0, "percentFromTotalTeamDamage") / 100;
            dmg.Ratio_SecondBestDamage = jo.GetDouble(0, "percentFromSecondBestDamage") / 100;

            dmg.TanksDestroyed = jo.GetDouble(dmg.TanksDestroyed, "kills");
            dmg.TanksDamaged = jo.GetDouble("damaged");
            dmg.TanksSpotted = jo.GetDouble("spotted");
            dmg.TeamDamage = jo.GetDouble("tdamageDealt");
            dmg.TeamHits = jo.GetDouble(dmg.TeamHits, "tHits", "directTeamHits");
            dmg.TeamKills = jo.GetDouble("tKills");

            if (jo.ExistsValue("damaged_while_moving")) dmg.Damaged_OnMove = jo.GetDouble("damaged_while_moving");
            dmg.Damaged_MovingEnemies = jo.GetDouble(0, "damagedWhileEnemyMoving");
            if (jo.ExistsValue("killed_while_moving")) dmg.Kills_OnMove = jo.GetDouble("killed_while_moving");

            // A single damageAssisted value goes entirely to Assist_Spot. Only without it are the
            // radio and track keys read separately, and each missing one of the pair becomes 0.
            if (jo.ExistsValue("damageAssisted")) dmg.Assist_Spot = jo.GetDouble("damageAssisted");
            else if (jo.ExistsValue("damageAssistedRadio","damageAssistedTrack"))
            {
                dmg.Assist_Spot = jo.GetDouble("damageAssistedRadio");
                dmg.Assist_Track = jo.GetDouble("damageAssistedTrack");
            }

            // Kept unchanged when absent.
            if (jo.ExistsValue("assistedKills")) dmg.Assist_Kills = jo.GetDouble("assistedKills");
        }

        /// <summary>
        /// Base and bonus update only when their text is non-blank, so a null in a later block does
        /// not zero them; the event share resets to 0 when missing.
        /// </summary>
        public static void Parse_JObject(this StrongholdResource shres, JObject jo)
        {
            if (!jo.ValueIsNullOrMissing("fortResource")) shres.Base = jo.GetDouble("fortResource");
            if (!jo.ValueIsNullOrMissing("orderFortResource")) shres.StrongholdBonus = jo.GetDouble("orderFortResource");
            shres.Event = jo.GetDouble(0, "eventFortResource");

            shres.EventBonusDictionary = jo.GetEventBonusDictionary("eventFortResourceFactor100List");
        }

        /// <summary>
        /// Stores each booster factor as a ratio, e.g. 50 becomes 0.5, with 0 when the key is
        /// missing.
        /// </summary>
        public static void Parse_JObject(this PersonalReserves pers, JObject jo)
        {
            pers.CreditsBonusPercentage = jo.GetDouble(0, "boosterCreditsFactor100") / 100;
            pers.XPBonusPercentage = jo.GetDouble(0, "boosterXPFactor100") / 100;
            pers.FreeXPBonusPercentage = jo.GetDouble(0, "boosterFreeXPFactor100") / 100;
            pers.CrewXPBonusPercentage = jo.GetDouble(0, "boosterTMenXPFactor100") / 100;
            
        }

        /// <summary>
        /// An accountDBID of "0" is ignored so a known id is not overwritten. BattleCount is -1
        /// when battleNum is missing.
        /// </summary>
        public static void Parse_Stats(this Player player, JObject jo)
        {
            if (jo.GetString("accountDBID") != "0") player.AccountDBID = jo.GetString("accountDBID");
            player.BattleCount = jo.GetDouble(-1, "battleNum");
            player.CapPoints = jo.GetDouble("capturePoints");
            player.DecapPoints = jo.GetDouble("droppedCapturePoints");
            // IsPremium must be read before the XP parse below, since the XP multiplier and the
            // Total formula depend on it.
            player.IsPremium = jo.GetBool(player.IsPremium, "isPremium");

            // The six component parsers all read this same flat object.
            player.Credits.Parse_JObject(jo);
            player.Gold.Parse_JObject(jo);
            player.XP.Parse_JObject(jo, player.IsPremium);
            player.DamageIn.Parse_JObject(jo);
            player.DamageOut.Parse_JObject(jo);
            player.StrongholdResource.Parse_JObject(jo);

            // A deathReason of "-1" marks the player as alive; without the key IsAlive stays as it
            // was.
            if (jo.ExistsValue("deathReason")) player.IsAlive = (jo.GetString("deathReason") == "-1");

            player.Team = jo.GetDouble("team");
            player.IsWinner = jo.GetBool(player.IsWinner, "won");
            player.IsPrematureLeave = jo.GetBool(player.IsPrematureLeave, "isPrematureLeave");
            player.LifeTime = jo.GetTimeSpan("lifeTime");
            player.VehicleLockTime = jo.GetTimeSpan(player.VehicleLockTime, "vehTypeLockTime");
            player.KillerID = jo.GetString( "killerID");
            player.MasteryBadge = jo.GetDouble(player.MasteryBadge, "markOfMastery");
            // Keeps the current death reason id when the key is missing, unlike KillerID just
            // above, which becomes "" and logs.
            player.DeathReasonID = jo.GetStringWithFallback(player.DeathReasonID, "deathReason");
            player.DistanceMoved = jo.GetDouble("mileage");
            player.IsTeamKiller = jo.GetBool("isTeamKiller");
            player.IsSucide = jo.GetBool(false, "committedSuicide");
            player.RolloutCount = jo.GetDouble(0, "rolloutsCount");
            player.DeathCount = jo.GetDouble(0, "deathCount");
            player.VictoryPoints = jo.GetDouble(0, "winPoints");
            player.FlagsDelivered = jo.GetDouble(0, "flagCapture");
        }

        /// <summary>
        /// Reruns the component parsers on another block so that its present keys override or
        /// extend the first pass. IsPremium is not re-read here and comes from the earlier
        /// Parse_Stats call. The win flag is read from "isWinner" instead of "won".
        /// </summary>
        public static void Parse_2ndBlockPlayerStats(this Player player, JObject jo)
        {
            player.Credits.Parse_JObject(jo);
            player.Gold.Parse_JObject(jo);
            player.XP.Parse_JObject(jo, player.IsPremium);
            player.DamageIn.Parse_JObject(jo);
            player.DamageOut.Parse_JObject(jo);
            player.StrongholdResource.Parse_JObject(jo);
            player.CapPoints = jo.GetDouble("capturePoints");
            player.DecapPoints = jo.GetDouble("droppedCapturePoints");
            player.LifeTime = jo.GetTimeSpan(player.LifeTime, "lifeTime");
            player.KillerID = jo.GetString("killerID");
            player.IsWinner = jo.GetBool(player.IsWinner, "isWinner");
            player.IsPrematureLeave = jo.GetBool(player.IsPrematureLeave, "isPrematureLeave");
            player.MasteryBadge = jo.GetDouble(player.MasteryBadge, "markOfMastery");
        }

        /// <summary>
        /// Fills the per-vehicle action record. The four incoming-damage values reset to 0 when
        /// missing, and the crit lists are appended to, not cleared.
        /// </summary>
        public static void Parse_PlayerAction(this Player player, JObject jo, string GameVersion)
        {    
            player.Tank.PlayerAction.DamageIn.BlockedByArmor = jo.GetDouble(0, "damageBlockedByArmor");
            player.Tank.PlayerAction.DamageIn.Damage = jo.GetDouble(0, "damageTaken");
            player.Tank.PlayerAction.DamageIn.NonPenetrations = jo.GetDouble(0, "noDamageDirectHitsReceived");
            player.Tank.PlayerAction.DamageIn.Ricochets = jo.GetDouble(0, "rickochetsReceived");


            //crits processing, i hate it

            string tempcrit = jo.GetString("crits");

            // Newer data carries three explicit lists. GetString returns the token's JSON text, so
            // JsonConvert can turn it back into a string list, and each id becomes a CritItem. The
            // count is read directly from critsCount.
            if (jo.ExistsValue("critsCriticalDevicesList") && jo.ExistsValue("critsDestroyedDevicesList") && jo.ExistsValue("critsDestroyedTankmenList"))
            {
                //replay is recent enough that we can use proper jsonconvert

                JsonConvert.DeserializeObject<List<string>>(jo.GetString("critsCriticalDevicesList")).ForEach(x => { player.Tank.PlayerAction.DamagedModules.Add(new CritItem(x)); });
                JsonConvert.DeserializeObject<List<string>>(jo.GetString("critsDestroyedDevicesList")).ForEach(x => { player.Tank.PlayerAction.DestroyedModules.Add(new CritItem(x)); });
                JsonConvert.DeserializeObject<List<string>>(jo.GetString("critsDestroyedTankmenList")).ForEach(x => { player.Tank.PlayerAction.KilledCrewMembers.Add(new CritItem(x)); });

                player.Tank.PlayerAction.Crits = jo.GetDouble("critsCount");
            }
            else
            {
                // Older data packs crits into one integer, which is only decoded when GameVersion
                // is set and the number is positive; otherwise the plain crits number is stored.
                if (!string.IsNullOrWhiteSpace(GameVersion) && Convert.ToDouble(tempcrit) > 0)
                {
                    // Bits 24-31 mark crew, bits 12-23 damaged modules and bits 0-11 destroyed
                    // modules. Example: 16789508 (0x01003004) gives crew bit 0, damaged bits 0 and
                    // 1, destroyed bit 2, so the crit count below is 4.
                    int[] tempCritArray = new int[3] { (Convert.ToInt32(tempcrit) >> 24) & 0xFF, (Convert.ToInt32(tempcrit) >> 12) & 0xFFF, Convert.ToInt32(tempcrit) & 0xFFF };

                    // Bit i maps to the i-th list entry, so only as many bits are checked as the
                    // crew and module lists have entries.
                    for (int i = 0; i < WRAStatic.TankModules_Crew.Count; i++)
                    {
                        if ((1 << i & tempCritArray[0]) != 0) player.Tank.PlayerAction.KilledCrewMembers.Add(new CritItem((WRAStatic.TankModules_Crew[i])));
                    }
                    for (int i = 0; i < WRAStatic.TankModules_Module.Count; i++)
                    {
                        if ((1 << i & tempCritArray[1]) != 0) player.Tank.PlayerAction.DamagedModules.Add(new CritItem(WRAStatic.TankModules_Module[i]));
                        if ((1 << i & tempCritArray[2]) != 0) player.Tank.PlayerAction.DestroyedModules.Add(new CritItem(WRAStatic.TankModules_Module[i]));
                    }

                    // The count is derived from the decoded lists, so items already in the lists
                    // from an earlier call are counted too.
                    player.Tank.PlayerAction.Crits = player.Tank.PlayerAction.KilledCrewMembers.Count + player.Tank.PlayerAction.DestroyedModules.Count + player.Tank.PlayerAction.DamagedModules.Count;
                }
                else
                {
                    player.Tank.PlayerAction.Crits = jo.GetDouble("crits");
                }
            }

            // As in DamageOut, a single damageAssisted value goes to the spotted figure; otherwise
            // radio and track are read separately.
            if (jo.ExistsValue("damageAssisted"))player.Tank.PlayerAction.DMG_Assisted_Spotted = jo.GetDouble("damageAssisted");
            else
            {
                player.Tank.PlayerAction.DMG_Assisted_Spotted = jo.GetDouble("damageAssistedRadio");
                player.Tank.PlayerAction.DMG_Assisted_Tracked = jo.GetDouble("damageAssistedTrack");
            }

            player.Tank.PlayerAction.DMG_Dealt = jo.GetDouble("damageDealt");
            player.Tank.PlayerAction.Hits_HE = jo.GetDouble("he_hits", "explosionHits");
            player.Tank.PlayerAction.Hits = jo.GetDouble("hits", "directHits");
            player.Tank.PlayerAction.Penetrations = jo.GetDouble("pierced", "piercings");
            player.Tank.PlayerAction.SetOnFire = jo.GetBool("fire");

            // deathReason runs second, so when both keys exist it overrides "killed"; any value
            // other than "-1" counts as destroyed.
            if (jo.ExistsValue("killed")) player.Tank.PlayerAction.Destroyed = jo.GetBool("killed");
            if (jo.ExistsValue("deathReason")) player.Tank.PlayerAction.Destroyed = (jo.GetString("deathReason") != "-1");

            // Derived flags: assisted means any spotting or tracking damage, damaged means any
            // damage dealt.
            player.Tank.PlayerAction.Assisted = ((player.Tank.PlayerAction.DMG_Assisted_Spotted + player.Tank.PlayerAction.DMG_Assisted_Tracked) > 0);
            player.Tank.PlayerAction.Damaged = player.Tank.PlayerAction.DMG_Dealt > 0;
            player.Tank.PlayerAction.Spotted = jo.GetBool("spotted") ;
        }

        /// <summary>
        /// Each item is a property "vehicleId": { ... }; temp.First is its value object. Every
        /// entry creates a new Player, and nothing is merged with existing players.
        /// </summary>
        public static List<Player> GetPlayerList(this JEnumerable<JToken> source, int[] version)
        {
            List<Player> result = new List<Player>();
            foreach (var temp in source)
            {
                Player player = new Player();
                JObject player_info = JObject.Parse(temp.First.ToString());

                player.Tank.SetTankAndNationID(player_info.GetString("vehicleType"), version);

                string vehicletemp = temp.ToString();
                // The id is cut from the property's JSON text between the first and second quote.
                // Example: "12345": {...} gives 12345.
                player.Tank.VehicleID = vehicletemp.Substring(1, vehicletemp.IndexOf("\"", 1) - 1);

                player.Clan = player_info.GetString("clanAbbrev");
                player.IsAlive = player_info.GetBool("isAlive");
                player.IsTeamKiller = player_info.GetBool("isTeamKiller");
                player.Name = player_info.GetString("name");
                player.Team = player_info.GetDouble("team");
                // Defaults to false when the key is missing.
                player.IsDynamicPlatoonBlocked = player_info.GetBool(false, "forbidInBattleInvitations");

                result.Add(player);
            }

            return result;
        }

        /// <summary>
        /// Merges a block of vehicle entries into playerlist. Players are matched by vehicle id
        /// first, then by name, and unmatched entries are appended as new Players.
        /// </summary>
        public static void UpdatePlayerList(this JEnumerable<JToken> source, List<Player> playerlist, Lang lang, int[] version)
        {
            foreach (var temp in source)
            {
                JObject player_info = JObject.Parse(temp.First.ToString());

                string vehicletemp = temp.ToString();
                string ID = vehicletemp.Substring(1, vehicletemp.IndexOf("\"", 1) - 1);

                bool list01contains = playerlist.Any(x => x.Tank.VehicleID == ID);
                bool list02contains = playerlist.Any(x => x.Name == player_info.GetString("name"));

                Player player = new Player();
                if (list01contains) player = playerlist.First(x => x.Tank.VehicleID == ID);
                else if (list02contains) player = playerlist.First(x => x.Name == player_info.GetString("name"));

                if (player_info.ExistsValue("vehicleType")) player.Tank.SetTankAndNationID(player_info.GetString("vehicleType"), version);
                // On a vehicle-id match the key stays the vehicle id; on a name match or a new
                // entry the same key is stored as the account id.
                if (list01contains) player.Tank.VehicleID = ID;
                else player.AccountDBID = ID;

                player.Clan = player_info.GetString("clanAbbrev");
                // The platoon id comes from platoonID, else prebattleID, else "0". ClanDBID,
                // IsAlive and IsTeamKiller keep their current values when absent, while clan, name
                // and team are always overwritten.
                player.PlatoonID = player_info.GetStringWithFallback("0", "platoonID", "prebattleID");
                player.ClanDBID = player_info.GetStringWithFallback(player.ClanDBID, "clanDBID");
                player.IsAlive = player_info.GetBool(player.IsAlive, "isAlive");
                player.IsTeamKiller = player_info.GetBool(player.IsTeamKiller, "isTeamKiller");
                player.Name = player_info.GetString("name");
                player.Team = player_info.GetDouble("team");

                // A matched player is edited in place through the reference, so only unmatched
                // entries need adding.
                if (!list02contains && !list01contains ) playerlist.Add(player);
            }
        }

        /// <summary>
        /// Here the property name is the account id. Matching tries vehicle id, then name, then
        /// account id, and only a name match copies the account id onto the existing player.
        /// </summary>
        public static void UpdatePlayerListFromBattleResultPart(this JEnumerable<JProperty> source, List<Player> playerlist, Lang lang,int[] version)
        {
            foreach (var plyr in source)
            {
                JObject player_info = (JObject)plyr.Value;
                string accountDBID = plyr.Name;

                bool list01contains = playerlist.Any(x => x.Tank.VehicleID == accountDBID);
                bool list02contains = playerlist.Any(x => x.Name == player_info.GetString("name"));
                bool list03contains = playerlist.Any(x => x.AccountDBID == accountDBID);

                Player player = new Player();
                if (list01contains) player = playerlist.First(x => x.Tank.VehicleID == accountDBID);
                else if (list02contains) player = playerlist.First(x => x.Name == player_info.GetString("name"));
                else if (list03contains) player = playerlist.First(x => x.AccountDBID == accountDBID);
               

                // The tank is reset only when vehicleType is present, so entries without it keep
                // the tank set elsewhere.
                if (player_info.ExistsValue("vehicleType")) player.Tank.SetTankAndNationID(player_info.GetString("vehicleType"), version);
                if (list02contains) player.AccountDBID = accountDBID;

                player.Clan = player_info.GetString("clanAbbrev");
                player.PlatoonID = player_info.GetStringWithFallback("0", "platoonID", "prebattleID");
                player.ClanDBID = player_info.GetStringWithFallback(player.ClanDBID, "clanDBID");
                player.IsAlive = player_info.GetBool(player.IsAlive, "isAlive");
                player.IsTeamKiller = player_info.GetBool(player.IsTeamKiller, "isTeamKiller");
                player.Name = player_info.GetString("name");
                player.Team = player_info.GetDouble("team");

                // New players are added only when none of the three lookups matched.
                if (!list03contains && !list01contains && !list02contains) playerlist.Add(player);

            }
        }

        /// <summary>
        /// Fills in tank and nation for players whose tank id is empty or Unknown. The value may be
        /// an array, in which case its first element is the player object.
        /// </summary>
        public static void UpdateTankIDs(this JEnumerable<JToken> source, List<Player> playerlist, Data data)
        {
            foreach (var temp in source)
            {
                JObject player_info;

                // An array-valued entry is unwrapped to its first element before parsing.
                if (temp.First.Type == JTokenType.Array) player_info = JObject.Parse(temp.First.First.ToString());
                else player_info = JObject.Parse(temp.First.ToString());

                string vehicletemp = temp.ToString();
                string ID = vehicletemp.Substring(1, vehicletemp.IndexOf("\"", 1) - 1);

                // Matches by vehicle id, then by account id. If neither matches, the fresh Player
                // is never added, so the entry has no effect.
                bool list01contains = playerlist.Any(x => x.Tank.VehicleID == ID);
                bool list02contains = playerlist.Any(x => x.AccountDBID == player_info.GetString("accountDBID"));

                Player player = new Player();
                if (list01contains) player = playerlist.First(x => x.Tank.VehicleID == ID);
                else if (list02contains) player = playerlist.First(x => x.AccountDBID == player_info.GetString("accountDBID"));

                if (String.IsNullOrEmpty(player.Tank.ID) || player.Tank.ID == WRAStatic.Unknown)
                {
                    // typeCompDescr packs the tank id in bits 8-23 and the nation id in bits 4-7.
                    // Example: 4657 (0x1231) gives tank 18 and nation 3.
                    int typeCompDescr = Convert.ToInt32(player_info.GetDouble("typeCompDescr"));
                    int tankID = (typeCompDescr >> 8) & 0xFFFF;
                    int nationID = (typeCompDescr >> 4) & 0xF;

                    player.Tank.SetIDsFromNumIDs(data, tankID.ToString(), nationID.ToString());
                }
            }
        }
        #endregion
        #region Statistics Calculations

        /// <summary>
        /// Every replay counts toward Battles, results and account type. Only complete replays add
        /// to survival and to Total/Average/Max/Min; Average only collects sums here, and
        /// CalcValues divides it later.
        /// </summary>
        public static void AddReplay(this StatItem st, Replay replay)
        {
            st.Battles++;

            if (replay.IsIncomplete)
            {
                st.IncompleteBattles.Count++;
            }
            else
            {
                st.CompleteBattles.Count++;

                st.Survived.Count += replay.Player.IsAlive ? 1 : 0;
                st.NotSurvived.Count += replay.Player.IsAlive ? 0 : 1;

                HandleUpdateOfStatReplay(st.Total, replay);
                HandleUpdateOfStatReplay(st.Average, replay);

                HandleUpdateOfStatReplay_Max(st.Max, replay);
                HandleUpdateOfStatReplay_Min(st.Min, replay);
            }

            // Result ids "1", "0" and "-1" count as win, draw and defeat; any other id counts
            // toward none.
            st.Wins.Count += replay.Result.ID == "1" ? 1 : 0;
            st.Draws.Count += replay.Result.ID == "0" ? 1 : 0;
            st.Defeats.Count += replay.Result.ID == "-1" ? 1 : 0;

            st.PremiumAccount.Count += replay.Player.IsPremium ? 1 : 0;
            st.StandardAccount.Count += replay.Player.IsPremium ? 0 : 1;

            // Copies the tank identity into all four stat replays, so they show the tank of the
            // last replay added.
            st.GetStatReplays().ForEach(x => CopyReplayInfos(x, replay));
        }

        /// <summary>
        /// Bins the lowest tier, highest tier and their spread across both teams, keyed by the
        /// number's string form. Example: tiers 6 to 8 gives bottom "6", top "8", spread "2". Both
        /// teams together must hold at least one player, since Min on an empty list throws. Unknown
        /// tanks take part with tier -1.
        /// </summary>
        public static void AddReplayToMMInformation(this StatItem st, Replay replay)
        {
            List<double> temp = replay.GetTierList();

            double mintier = temp.Min();

            if (st.MM.BottomTierDistribution.Any(x => x.ID == mintier.ToString())) st.MM.BottomTierDistribution.First(x => x.ID == mintier.ToString()).Count++;
            else st.MM.BottomTierDistribution.Add(new MatchmakingItem(mintier.ToString(), mintier.ToString()));

            double maxtier = temp.Max();

            if (st.MM.TopTierDistribution.Any(x => x.ID == maxtier.ToString())) st.MM.TopTierDistribution.First(x => x.ID == maxtier.ToString()).Count++;
            else st.MM.TopTierDistribution.Add(new MatchmakingItem(maxtier.ToString(), maxtier.ToString()));

            double topbottomspread = maxtier - mintier;

            if (st.MM.TopBottomSpreadDistribution.Any(x => x.ID == topbottomspread.ToString())) st.MM.TopBottomSpreadDistribution.First(x => x.ID == topbottomspread.ToString()).Count++;
            else st.MM.TopBottomSpreadDistribution.Add(new MatchmakingItem(topbottomspread.ToString(), topbottomspread.ToString()));

            st.MM.BattleCount++;
        }

        /// <summary>
        /// Any spawn other than "A" counts as B. A map seen for the first time gets a new item
        /// built with its spawn flag, and later battles on it increment the counts.
        /// </summary>
        public static void AddReplayToMapDistribution(this MapDistribution md, Replay replay)
        {
            md.BattleCount++;

            md.Spawns.Count++;

            if (replay.Map.Spawn == "A") md.Spawns.Count_A++; else md.Spawns.Count_B++;


            if (md.Maps.Any(x => x.ID == replay.Map.ID))
            {
                MapDistributionItem mdi = md.Maps.First(x => x.ID == replay.Map.ID);
                mdi.Count++;
                if (replay.Map.Spawn == "A") mdi.Count_A++; else mdi.Count_B++;
            }
            else md.Maps.Add(new MapDistributionItem(replay.Map.ID, replay.Map.Name, replay.Map.Spawn == "A"));
        }

        /// <summary>
        /// Only a battle where the recording player died adds to BattleCount and the position
        /// tallies. ClearAndRefillList must have run first, since First throws when a position id
        /// is missing.
        /// </summary>
        public static void AddReplay(this DeathDistribution dd, Replay replay)
        {
            if (!replay.Player.IsAlive)
            {
                dd.BattleCount++;

                dd.DeathPositions.First(x => x.ID == replay.Player.DeathPosition_Team.ToString()).Count_Team++;
                dd.DeathPositions.First(x => x.ID == replay.Player.DeathPosition_Total.ToString()).Count_Total++;
            }

            // Every dead teammate with a total position from 1 to 30 is tallied per position and
            // per name. Plunkett_Team only holds positions 1 to 15, so each such player's team
            // position must fall in that range.
            foreach (Player player in replay.Player.Team == 1 ? replay.Team01 : replay.Team02)
            {
                if (!player.IsAlive && player.DeathPosition_Total > 0 && player.DeathPosition_Total < 31)
                {
                    DeathDistributionPlayerItem ddpi =
                        dd.Plunkett_Total.First(x => x.ID == player.DeathPosition_Total.ToString());
                    ddpi.Count++;
                    if (ddpi.Players.Any(x => x.ID == player.Name)) ddpi.Players.First(x => x.ID == player.Name).Count++;
                    else ddpi.Players.Add(new DeathDistributionPlayerSubItem(player.Name, player.Name));

                    ddpi = dd.Plunkett_Team.First(x => x.ID == player.DeathPosition_Team.ToString());
                    ddpi.Count++;
                    if (ddpi.Players.Any(x => x.ID == player.Name)) ddpi.Players.First(x => x.ID == player.Name).Count++;
                    else ddpi.Players.Add(new DeathDistributionPlayerSubItem(player.Name, player.Name));
                }
            }
        }

        /// <summary>
        /// Lists tiers of both teams, with -1 for unknown tanks.
        /// </summary>
        public static List<double> GetTierList(this Replay replay)
        {
            List<double> tiers = new List<double>();

            replay.Team01.ForEach(x => tiers.Add(x.Tank.Info.Tier));
            replay.Team02.ForEach(x => tiers.Add(x.Tank.Info.Tier));

            return tiers;
        }

        /// <summary>
        /// Orders each distribution by its Name read as a number, descending, so "10" comes before
        /// "9".
        /// </summary>
        public static void SortItems(this Matchmaking mm)
        {
            mm.GetMMDistributionLists().ForEach(x => x.Sort((y, z) => WRACalc.CompareStringsAsDoubles(y.Name, z.Name, ListSortDirection.Descending)));
        }

        /// <summary>
        /// Must run once after all AddReplay calls, since it divides the Average sums in place and
        /// a second call would divide them again. The win percentage is computed before the ratings
        /// loop because the ratings use it.
        /// </summary>
        public static void CalcValues(this StatItem st, Data data)
        {
            HandleUpdateOfStatReplay_Average(st.Average, st.CompleteBattles.Count);
            CalcPercentages(new List<StatCountItem> { st.CompleteBattles, st.IncompleteBattles });
            CalcPercentages(new List<StatCountItem> { st.Wins, st.Draws, st.Defeats });
            CalcPercentages(new List<StatCountItem> { st.PremiumAccount, st.StandardAccount });
            CalcPercentages(new List<StatCountItem> { st.Survived, st.NotSurvived });

            st.Average.Player.CalculateFinalDamageIn();
            st.Average.Player.CalculateFinalDamageOut();

            st.Total.Player.CalculateFinalDamageIn();
            st.Total.Player.CalculateFinalDamageOut();

            foreach (Replay replay in st.GetStatReplays())
            {
                replay.Ratings.WN6 = WRARating.CalcWN6(replay.Player,st.Wins.Percentage, st.CompleteBattles.Count);
                replay.Ratings.WN7 = WRARating.CalcWN7(replay.Player, st.Wins.Percentage, st.CompleteBattles.Count);
                replay.Ratings.Efficiency = WRARating.CalcEfficiency(replay.Player);
            }
        }

        /// <summary>
        /// Turns map and spawn counts into shares of the map's battles and of all battles.
        /// </summary>
        public static void CalcValues(this MapDistribution md)
        {
            foreach (MapDistributionItem mdi in md.Maps)
            {
                mdi.Percentage_A = mdi.Count_A/mdi.Count;
                mdi.Percentage_B = mdi.Count_B/mdi.Count;
                mdi.Percentage = mdi.Count/md.BattleCount;
            }

            md.Spawns.Percentage_A = md.Spawns.Count_A / md.Spawns.Count;
            md.Spawns.Percentage_B = md.Spawns.Count_B / md.Spawns.Count;
            md.Spawns.Percentage = md.Spawns.Count / md.BattleCount;
        }

        /// <summary>
        /// Position shares are relative to battles where the player died, each player's share is
        /// relative to its position's count, and each position's share is relative to the sum over
        /// all positions.
        /// </summary>
        public static void CalcValues(this DeathDistribution dd)
        {
            foreach (DeathDistributionItem ddi in dd.DeathPositions)
            {
                ddi.Percentage_Team = ddi.Count_Team/dd.BattleCount;
                ddi.Percentage_Total = ddi.Count_Total/dd.BattleCount;
            }

            double total = dd.Plunkett_Team.Sum(x => x.Count);
            dd.Plunkett_Team.ForEach(x => x.Players.ForEach(y => y.Percentage = y.Count/x.Count));
            dd.Plunkett_Team.ForEach(x => x.Percentage = x.Count/total);

            total = dd.Plunkett_Total.Sum(x => x.Count);
            dd.Plunkett_Total.ForEach(x => x.Players.ForEach(y => y.Percentage = y.Count/x.Count));
            dd.Plunkett_Total.ForEach(x => x.Percentage = x.Count/total);
        }

        /// <summary>
        /// Example: counts 3 and 1 give 0.75 and 0.25; an all-zero group gets 0 everywhere instead
        /// of dividing by zero.
        /// </summary>
        public static void CalcPercentages(List<StatCountItem> items)
        {
            double total = items.Sum(x => x.Count);
            items.ForEach(x => x.Percentage = total != 0 ? x.Count / total : 0);
        }

        /// <summary>
        /// Converts each of the three tier distributions to shares of its own total.
        /// </summary>
        public static void CalcMMValues(this Matchmaking mm)
        {
            mm.GetMMDistributionLists().ForEach(x => x.CalcPercentages());
        }

        /// <summary>
        /// A total of 0 yields 0 for every item.
        /// </summary>
        public static void CalcPercentages(this List<MatchmakingItem> items)
        {
            double total = items.Sum(x => x.Count);
            items.ForEach(x => x.Percentage = total > 0 ? x.Count / total : 0);
        }

        /// <summary>
        /// Rebuilds 30 death positions and 30 total slots, but only 15 team slots, with ids "1"
        /// onward; AddReplay looks them up by these ids.
        /// </summary>
        public static void ClearAndRefillList(this DeathDistribution dd)
        {
            dd.DeathPositions.Clear();
            dd.Plunkett_Team.Clear();
            dd.Plunkett_Total.Clear();

            for (int i = 1; i < 31; i++)
            {
                dd.DeathPositions.Add(new DeathDistributionItem(i.ToString(), i.ToString()));
                if (i <= 15) dd.Plunkett_Team.Add(new DeathDistributionPlayerItem(i.ToString(), i.ToString()));
                dd.Plunkett_Total.Add(new DeathDistributionPlayerItem(i.ToString(), i.ToString()));
            }

        }

        /// <summary>
        /// Replaces each Players list with a new list ordered by count, highest first.
        /// </summary>
        public static void SortItems(this DeathDistribution dd)
        {
            dd.Plunkett_Team.ForEach(x => x.Players = x.Players.OrderByDescending(y => y.Count).ToList());
            dd.Plunkett_Total.ForEach(x => x.Players = x.Players.OrderByDescending(y => y.Count).ToList());
        }

        /// <summary>
        /// Copies only the tank id, both names and the nation id; tier, class and numeric ids are
        /// not copied.
        /// </summary>
        public static void CopyReplayInfos(Replay target, Replay source)
        {
            target.Player.Tank.ID = source.Player.Tank.ID;
            target.Player.Tank.Name_Tank = source.Player.Tank.Name_Tank;
            target.Player.Tank.Name_Tank_Short = source.Player.Tank.Name_Tank_Short;
            target.Player.Tank.Nation.ID = source.Player.Tank.Nation.ID;
        }

        /// <summary>
        /// Adds every public double and TimeSpan property of getobj onto setobj and ignores other
        /// types, so nested objects need their own pair, supplied by GetStatUpdateDictionary.
        /// Properties come from setobj's type and are read from getobj as well, so both must be the
        /// same type and the properties writable.
        /// </summary>
        public static void HandlePropertyUpdate(object setobj, object getobj)
        {
            WRAExtensions.HandlePropertyUpdate(setobj.GetType().GetProperties(), setobj, getobj);
        }

        public static void HandlePropertyUpdate(PropertyInfo[] properties, object setobj, object getobj)
        {
            foreach (PropertyInfo pi in properties)
            {
                if (pi.PropertyType == typeof(double))
                {
                    pi.SetValue(setobj, (double)pi.GetValue(setobj, null) + (double)pi.GetValue(getobj, null), null);
                }
                else if (pi.PropertyType == typeof(TimeSpan))
                {
                    pi.SetValue(setobj, (TimeSpan)pi.GetValue(setobj, null) + (TimeSpan)pi.GetValue(getobj, null), null);
                }
            }
        }

        public static void HandlePropertyUpdate_Max(object setobj, object getobj)
        {
            WRAExtensions.HandlePropertyUpdate_Max(setobj.GetType().GetProperties(), setobj, getobj);
        }

        /// <summary>
        /// For doubles, keeps the value farthest from zero on the current value's side: positive
        /// set takes a larger get, negative set takes a smaller get, and zero set always takes get.
        /// Example: set -500, get -800 gives -800; set 100, get -50 keeps 100. TimeSpans keep the
        /// longer one.
        /// </summary>
        public static void HandlePropertyUpdate_Max(PropertyInfo[] properties, object setobj, object getobj)
        {
            foreach (PropertyInfo pi in properties)
            {
                if (pi.PropertyType == typeof(double))
                {
                    double temp = 0;
                    double set = (double)pi.GetValue(setobj, null);
                    double get = (double)pi.GetValue(getobj, null);

                    if( ((get > set &&  Math.Sign(set) == 1  ) || (get < set && System.Math.Sign(set) == -1)  ) || (set == 0 ) ) temp = get;
                    else temp = set;

                    pi.SetValue(setobj, temp, null);
                }
                else if (pi.PropertyType == typeof(TimeSpan))
                {
                    pi.SetValue(setobj, new TimeSpan(Math.Max(((TimeSpan)pi.GetValue(setobj, null)).Ticks, ((TimeSpan)pi.GetValue(getobj, null)).Ticks)), null);
                }
            }
        }

        public static void HandlePropertyUpdate_Min(object setobj, object getobj)
        {
            WRAExtensions.HandlePropertyUpdate_Min(setobj.GetType().GetProperties(), setobj, getobj);
        }
        /// <summary>
        /// Zero means no value yet: a zero set takes get, and a zero get is ignored. Otherwise a
        /// negative set moves up to any larger get and a positive set moves down to any smaller
        /// get. Example: set -500, get -200 gives -200; set 300, get -100 gives -100. TimeSpans
        /// keep the shorter non-zero one.
        /// </summary>
        public static void HandlePropertyUpdate_Min(PropertyInfo[] properties, object setobj, object getobj)
        {
            foreach (PropertyInfo pi in properties)
            {
                if (pi.PropertyType == typeof(double))
                {
                    double set = (double)pi.GetValue(setobj, null);
                    double get = (double)pi.GetValue(getobj, null);

                    if (set == 0) pi.SetValue(setobj, get, null);
                    else if (get == 0) pi.SetValue(setobj, set, null);
                    else if ((set < 0 && get > set) || (set > 0 && get < set)) pi.SetValue(setobj, get, null); 
                    else pi.SetValue(setobj, set, null);
                }
                else if (pi.PropertyType == typeof(TimeSpan))
                {
                    long set = ((TimeSpan)pi.GetValue(setobj, null)).Ticks;
                    long get = ((TimeSpan)pi.GetValue(getobj, null)).Ticks;

                    if (set == 0) pi.SetValue(setobj, new TimeSpan(get), null);
                    else if (get == 0) pi.SetValue(setobj, new TimeSpan(set), null);
                    else pi.SetValue(setobj, new TimeSpan(Math.Min(set, get)), null);
                }
            }
        }

        /// <summary>
        /// Divides each double and TimeSpan property of setobj by battles; with 0 battles it sets
        /// them to 0 instead. TimeSpan ticks are divided as doubles and rounded back to whole
        /// ticks.
        /// </summary>
        public static void HandlePropertyUpdate_Average(object setobj, double battles)
        {
            WRAExtensions.HandlePropertyUpdate_Average(setobj.GetType().GetProperties(), setobj, battles);
        }

        public static void HandlePropertyUpdate_Average(PropertyInfo[] properties, object setobj, double battles)
        {
            foreach (PropertyInfo pi in properties)
            {
                if (pi.PropertyType == typeof(double))
                {
                    if (battles != 0) pi.SetValue(setobj, (double)pi.GetValue(setobj, null) / battles, null);
                    else pi.SetValue(setobj, (double)0, null);
                }
                else if (pi.PropertyType == typeof(TimeSpan))
                {
                    if (battles != 0) pi.SetValue(setobj, new TimeSpan(Convert.ToInt64(((TimeSpan)pi.GetValue(setobj, null)).Ticks / battles)), null);
                    else pi.SetValue(setobj, new TimeSpan(0), null);
                }
            }
        }

        /// <summary>
        /// Pairs each summable part of replay with the same part of updater. The sum, max, min and
        /// average passes all iterate this dictionary, so a part added here is aggregated by all
        /// four. Adding the same object twice would make Dictionary.Add throw.
        /// </summary>
        public static Dictionary<object,object> GetStatUpdateDictionary(Replay replay, Replay updater)
        {
            Dictionary<object, object> dict = new Dictionary<object, object>();

            dict.Add(replay, updater);

            dict.Add(replay.Player, updater.Player);

            dict.Add(replay.Player.Credits, updater.Player.Credits);
            dict.Add(replay.Player.Gold, updater.Player.Gold);
            dict.Add(replay.Player.XP, updater.Player.XP);
            dict.Add(replay.Player.XP.Free, updater.Player.XP.Free);
            dict.Add(replay.Player.XP.Crew, updater.Player.XP.Crew);
            dict.Add(replay.Player.StrongholdResource, updater.Player.StrongholdResource);

            dict.Add(replay.Player.DamageIn, updater.Player.DamageIn);
            dict.Add(replay.Player.DamageOut, updater.Player.DamageOut);

            dict.Add(replay.Player.Tank.Info, updater.Player.Tank.Info);

            dict.Add(replay.Player.MarksOnGun, updater.Player.MarksOnGun);

            dict.Add(replay.Battle, updater.Battle);

            dict.Add(replay.Ratings, updater.Ratings);

            return dict;
        }

        /// <summary>
        /// Order of the four stat replays; AddReplay and CalcValues apply the same step to each.
        /// </summary>
        public static List<Replay> GetStatReplays(this StatItem st)
        {
            return new List<Replay> { st.Average, st.Total, st.Max, st.Min };
        }

        /// <summary>
        /// The four statistic groups held by Stats.
        /// </summary>
        public static List<StatItem> GetStatItems(this Stats stats)
        {
            return new List<StatItem> { stats.Global, stats.Maps, stats.Nations, stats.Tanks };
        }

        /// <summary>
        /// The three distributions that SortItems and CalcMMValues process together.
        /// </summary>
        public static List<List<MatchmakingItem>> GetMMDistributionLists(this Matchmaking mm)
        {
            return new List<List<MatchmakingItem>> { mm.TopTierDistribution, mm.BottomTierDistribution, mm.TopBottomSpreadDistribution };
        }

        /// <summary>
        /// Sums each paired part of updater into replay through reflection.
        /// </summary>
        public static void HandleUpdateOfStatReplay(Replay replay, Replay updater)
        {
            foreach (KeyValuePair<object ,object> kvp in WRAExtensions.GetStatUpdateDictionary(replay,updater))
            {
                HandlePropertyUpdate(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Applies the sign-aware maximum rule to each paired part.
        /// </summary>
        public static void HandleUpdateOfStatReplay_Max(Replay replay, Replay updater)
        {
            foreach (KeyValuePair<object, object> kvp in WRAExtensions.GetStatUpdateDictionary(replay, updater))
            {
                HandlePropertyUpdate_Max(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Applies the zero-skipping minimum rule to each paired part.
        /// </summary>
        public static void HandleUpdateOfStatReplay_Min(Replay replay, Replay updater)
        {
            foreach (KeyValuePair<object, object> kvp in WRAExtensions.GetStatUpdateDictionary(replay, updater))
            {
                HandlePropertyUpdate_Min(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// A fresh Replay is passed only so the dictionary yields the same keys; its values are
        /// never read, and each key is divided by battles.
        /// </summary>
        public static void HandleUpdateOfStatReplay_Average(Replay replay, double battles)
        {
            foreach (KeyValuePair<object, object> kvp in WRAExtensions.GetStatUpdateDictionary(replay, new Replay()))
            {
                HandlePropertyUpdate_Average(kvp.Key, battles);
            }
        }
        #endregion
        #region Filter Settings Reset

        /// <summary>
        /// Null clears each three-state filter, and the date range is widened to its outer bounds.
        /// Every readable and writable List&lt;FilterItem&gt; property is found through reflection
        /// and marked as passing.
        /// </summary>
        public static void Reset(this FilterSettings filtersettings)
        {
            filtersettings.Survived = null;
            filtersettings.PremiumAccount = null;
            filtersettings.IncompleteReplays = null;
            filtersettings.IsTankLocked = null;
            filtersettings.FilterAchievements = false;
            filtersettings.FilterRampageTanks02 = false;
            filtersettings.FilterRampageTanks03 = false;
            filtersettings.Date_Start = new DateTime(2010, 1, 1);
            filtersettings.Date_End = new DateTime(9999, 1, 1);

            foreach (FilterValue filtervalue in filtersettings.SingleStatEntries)
            {
                filtervalue.IsFiltering = false;
                filtervalue.Slot01.Reset();
                filtervalue.Slot02.Reset();
            }

            foreach (PropertyInfo pi in filtersettings.GetType().GetProperties())
            {
                if (pi.CanRead && pi.CanWrite && pi.PropertyType == typeof(List<FilterItem>))
                {
                    ((List<FilterItem>)pi.GetValue(filtersettings, null)).ForEach(x => x.PassesFilter = true);
                }
            }

            filtersettings.SearchList_Player.Clear();
            filtersettings.SearchList_Clan.Clear();
            
        }

        /// <summary>
        /// Returns a single slot to inactive with operator "=" and value 0.
        /// </summary>
        public static void Reset(this FilterValueSubItem fvsi)
        {
            fvsi.IsActive = false;
            fvsi.Operator = "=";
            fvsi.Value = 0;
        }
        #endregion
        #region Replay Calculations

        public static bool HasClan(this Player p)
        {
            // Whitespace-only clan tags count as no clan.
            if (!String.IsNullOrWhiteSpace(p.Clan)) return true;
            return false;
        }

        public static bool HasClanDBID(this Player p)
        {
            // Both "0" and blank mean no clan database id.
            if (p.ClanDBID != "0" && !String.IsNullOrWhiteSpace(p.ClanDBID)) return true;
            return false;
        }

        public static bool HasKiller(this Player p)
        {
            // "0" and empty mean no killer; unlike HasClan, whitespace is not treated as empty.
            if (p.KillerID != "0" && !String.IsNullOrEmpty(p.KillerID)) return true;
            return false;
        }

        public static bool IsSecondaryAchievement(this Achievement a)
        {
            // Numerical ids 517 to 528 inclusive count as secondary.
            if (a.NumericalID >= 517 && a.NumericalID <= 528) return true;
            return false;
        }

        public static bool ContainsPlayer(this Replay r, string name)
        {
            // Exact, case-sensitive match against both teams.
            return r.Team01.Any(x => x.Name == name) || r.Team02.Any(x => x.Name == name);
        }

        public static bool ContainsClan(this Replay r, string name)
        {
            // Exact, case-sensitive clan tag match against both teams.
            return r.Team01.Any(x => x.Clan == name) || r.Team02.Any(x => x.Clan == name);
        }

        public static bool IsRampageReplay(this Replay replay)
        {
            // Compares the raw battle type id with "9".
            return replay.Battle.TypeID == "9";
        }

        /// <summary>
        /// Runs each final calculation on the player's sub-objects; the XP step currently does
        /// nothing.
        /// </summary>
        public static void CalculateFinalValues(this Player player)
        {
            player.CalculateFinalCredits();
            player.CalculateFinalGold();
            player.CalculateFinalXP();
            player.CalculateFinalDamageIn();
            player.CalculateFinalDamageOut();
            player.CalculateFinalStrongholdRessource();
        }

        /// <summary>
        /// Premium scaling is applied in place to Base, contributions and penalty, so calling this
        /// twice scales them twice. Profit is then floor(Base * Modifier) plus all signed terms.
        /// Example: Base 20000, premium factor 1.5, Modifier 1, AutoRepair -5000 and nothing else
        /// gives Profit 25000.
        /// </summary>
        public static void CalculateFinalCredits(this Player player)
        {

            if(player.IsPremium)
            {
                player.Credits.Base *= player.Credits.PremiumModifier;
                player.Credits.ContributionIn *= player.Credits.PremiumModifier;
                player.Credits.ContributionOut *= player.Credits.PremiumModifier;
                player.Credits.Penalty *= player.Credits.PremiumModifier;
            }

            player.Credits.Profit = Math.Floor(player.Credits.Base * player.Credits.Modifier) + player.Credits.AutoEquip + player.Credits.AutoLoad + player.Credits.AutoRepair;
            player.Credits.Profit += player.Credits.Penalty;
            player.Credits.Profit += player.Credits.ContributionIn + player.Credits.ContributionOut;
            player.Credits.Profit += player.Credits.Event + player.Credits.Achievement; 
            player.Credits.Profit += player.Credits.StrongholdBonus + player.Credits.PersonalReserve;
        }

        public static void CalculateFinalGold(this Player player)
        {
            // Assigns Profit afresh as base plus event plus the negative equip and load costs.
            player.Gold.Profit = player.Gold.Base + player.Gold.Event + (player.Gold.AutoEquip + player.Gold.AutoLoad);
        }

        /// <summary>
        /// Empty; XP totals are already set while parsing.
        /// </summary>
        public static void CalculateFinalXP(this Player player)
        {

        }

        public static void CalculateFinalDamageIn(this Player player)
        {
            // Both rates are fractions of hits received, and 0 when no hits were received.
            player.DamageIn.NonPenetrationRate = player.DamageIn.Hits > 0 ? player.DamageIn.NonPenetrations / player.DamageIn.Hits : 0;
            player.DamageIn.PenetrationRate = player.DamageIn.Hits > 0 ? player.DamageIn.Penetrations / player.DamageIn.Hits : 0;
            // RicochetRate is 0 when there are no ricochets.
            player.DamageIn.RicochetRate = player.DamageIn.Ricochets > 0 ? player.DamageIn.Ricochets/player.DamageIn.Hits : 0;

        }

        public static void CalculateFinalDamageOut(this Player player)
        {
            player.DamageOut.CalculateFinalValues();
        }

        public static void CalculateFinalStrongholdRessource(this Player player)
        {
            player.StrongholdResource.Total = player.StrongholdResource.Base + player.StrongholdResource.StrongholdBonus;
        }

        /// <summary>
        /// Example: 10 shots, 8 hits, 6 penetrations gives Accuracy 0.8 and PenetrationRate 0.75.
        /// Total damage adds combat-reserve damage to regular damage.
        /// </summary>
        public static void CalculateFinalValues(this DamageOut dmgOut)
        {
            dmgOut.Accuracy = dmgOut.Shots > 0 ? dmgOut.Hits/dmgOut.Shots : 0;
            dmgOut.PenetrationRate = dmgOut.Hits > 0 ? dmgOut.Penetrations/dmgOut.Hits : 0;
            dmgOut.Assist = dmgOut.Assist_Spot + dmgOut.Assist_Track;
            dmgOut.Damage = dmgOut.Damage_Regular + dmgOut.Damage_CombatReserve;
        }

        /// <summary>
        /// Rampage tanks get the same steps as players, except that no stronghold step runs.
        /// </summary>
        public static void CalculateFinalValues(this RampageTank rampageTank, bool isPremium)
        {
            rampageTank.CalculateFinalCredits(isPremium);
            rampageTank.CalculateFinalGold();
            rampageTank.CalculateFinalXP();
            rampageTank.CalculateFinalDamageIn();
            rampageTank.CalculateFinalDamageOut();
        }

        /// <summary>
        /// Scales in place for premium like the player version; its Profit leaves out penalty,
        /// stronghold bonus and personal reserve.
        /// </summary>
        public static void CalculateFinalCredits(this RampageTank rampageTank, bool isPremium)
        {
            if(isPremium)
            {
                rampageTank.Credits.Base *= rampageTank.Credits.PremiumModifier;
                rampageTank.Credits.ContributionIn *= rampageTank.Credits.PremiumModifier;
                rampageTank.Credits.ContributionOut *= rampageTank.Credits.PremiumModifier;
                rampageTank.Credits.Penalty *= rampageTank.Credits.PremiumModifier;
            }

            rampageTank.Credits.Profit = Math.Floor(rampageTank.Credits.Base * rampageTank.Credits.Modifier) + rampageTank.Credits.AutoEquip + rampageTank.Credits.AutoLoad + rampageTank.Credits.AutoRepair;
            rampageTank.Credits.Profit += rampageTank.Credits.ContributionIn + rampageTank.Credits.ContributionOut;
            rampageTank.Credits.Profit += rampageTank.Credits.Event + rampageTank.Credits.Achievement; 
            
        }

        /// <summary>
        /// Same gold formula as for the player.
        /// </summary>
        public static void CalculateFinalGold(this RampageTank rampageTank)
        {
            rampageTank.Gold.Profit = rampageTank.Gold.Base + rampageTank.Gold.Event + (rampageTank.Gold.AutoEquip + rampageTank.Gold.AutoLoad);
        }

        /// <summary>
        /// Empty, as for players.
        /// </summary>
        public static void CalculateFinalXP(this RampageTank rampageTank)
        {

        }

        /// <summary>
        /// Same rate rules as CalculateFinalDamageIn for players.
        /// </summary>
        public static void CalculateFinalDamageIn(this RampageTank rampageTank)
        {
            rampageTank.DamageIn.NonPenetrationRate = rampageTank.DamageIn.Hits > 0 ? rampageTank.DamageIn.NonPenetrations / rampageTank.DamageIn.Hits : 0;
            rampageTank.DamageIn.PenetrationRate = rampageTank.DamageIn.Hits > 0 ? rampageTank.DamageIn.Penetrations / rampageTank.DamageIn.Hits : 0;
            rampageTank.DamageIn.RicochetRate = rampageTank.DamageIn.Ricochets > 0 ? rampageTank.DamageIn.Ricochets / rampageTank.DamageIn.Hits : 0;

        }

        /// <summary>
        /// Delegates to the shared DamageOut calculation.
        /// </summary>
        public static void CalculateFinalDamageOut(this RampageTank rampageTank)
        {
            rampageTank.DamageOut.CalculateFinalValues();
        }

        /// <summary>
        /// Empty.
        /// </summary>
        public static void CalculateFinalStrongholdRessource(this RampageTank rampageTankr)
        {

        }
        #endregion
        #region Lang Handling

        /// <summary>
        /// Resolves ids to names for the replay and then for every player and each player's Killer,
        /// so Killer must be non-null on all of them.
        /// </summary>
        public static void UpdateLang(this Replay r,Lang lang)
        {
            r.GameMode.Name = lang.GetGameModeName(r.GameMode.ID);
            r.Map.Name = lang.GetMapName(r.Map.ID);
            r.Result.Name = lang.GetResultName(r.Result.ID);
            r.Result.Reason = lang.GetFinishReasonName(r.Result.ReasonID);
            r.Battle.Type = lang.GetBattleTypeName(r.Battle.TypeID);

            r.Player.UpdateLang(lang);
            r.Player.Killer.UpdateLang(lang);

            foreach (Player p in r.Team01)
            {
                p.UpdateLang(lang);
                p.Killer.UpdateLang(lang);
            }

            foreach (Player p in r.Team02)
            {
                p.UpdateLang(lang);
                p.Killer.UpdateLang(lang);
            }
        }

        /// <summary>
        /// Translates the tank, every rampage tank that has an id, badges, death reason,
        /// achievements, crit items and missions.
        /// </summary>
        public static void UpdateLang(this Player p,Lang lang)
        {
            p.Tank.UpdateNames(lang);
            foreach(RampageTank rt in p.GetRampageTanks())
            {
                rt.Tank.UpdateNames(lang);
                rt.DeathReason = lang.GetDeathReasonName(rt.DeathReasonID);
            }
           
            p.MasteryBadgeName = lang.GetMasteryBadgeName(p.MasteryBadge);
            p.MarksOnGun.Name = lang.GetMarksOnGunName(p.MarksOnGun.ID);
            p.DeathReason = lang.GetDeathReasonName(p.DeathReasonID);
            p.Achievements.ForEach(x => x.Name = lang.GetAchievementName(x));
            // All three crit lists share the crit module table.
            p.Tank.PlayerAction.DamagedModules.ForEach(x => x.Name = lang.GetCritModuleName(x.ID));
            p.Tank.PlayerAction.DestroyedModules.ForEach(x => x.Name = lang.GetCritModuleName(x.ID));
            p.Tank.PlayerAction.KilledCrewMembers.ForEach(x => x.Name = lang.GetCritModuleName(x.ID));
            p.Missions.ForEach(x => x.UpdateLang(lang));
        }

        public static void UpdateLang(this Mission m, Lang lang)
        {
            // Each mission property id is mapped through the fixed table in
            // GetMissionPropertyItemName.
            m.Properties.ForEach(x => x.Name = lang.GetMissionPropertyItemName(x.ID));
        }

        /// <summary>
        /// A blank id is looked up as Unknown. On a miss the names become "&lt;&lt;id&gt;&gt;" and
        /// the nation is forced to Unknown, so the nation name below is looked up for Unknown; the
        /// tank id itself is not changed in that branch.
        /// </summary>
        public static void UpdateNames(this Tank tank, Lang lang)
        {
            string tankid = !String.IsNullOrWhiteSpace(tank.ID) ? tank.ID : WRAStatic.Unknown;

            if (lang.Lang_Tanks.Any(x => x.ID == tankid))
            {
                Lang_Tank tank_lang = lang.Lang_Tanks.First(x => x.ID == tankid);

                tank.ID = tankid;
                tank.Name_Tank_Short = tank_lang.Name_Short;
                tank.Name_Tank = tank_lang.Name_Long;
            }
            else
            {
                tank.Name_Tank = "<<" + tank.ID + ">>";
                tank.Name_Tank_Short = "<<" + tank.ID + ">>";
                tank.Nation.ID = WRAStatic.Unknown;
                WRALog.WriteError(string.Format("Cannot find Tank ID ({0}) in lang file ({1})", tank.ID, lang.Name));
            }

            tank.Info.ClassName = lang.GetTankClassName(tank.Info.ClassID);
            tank.Nation.Name = lang.GetNationName(tank.Nation.ID);
        }

        public static string GetAchievementName(this Lang lang, Achievement achv)
        {
            // The numerical value is passed as the rank.
            return lang.GetAchievementName(achv.ID, achv.NumericalValue);
        }

        public static string GetAchievementName(this Lang lang, string id, double rank)
        {
            // The achievement text is a format string whose {0} becomes "(rank name)", or "" for
            // rank 0; Trim removes the space left behind. Example: "Name {0}" with rank 0 gives
            // "Name".
            return String.Format(lang.GetNameFromIDInList(id, lang.Lang_Achievements, "Achievement ID"), (rank != 0 ? string.Format("({0})", lang.GetRankName(rank)) : "")).Trim();
        }

        public static string GetMasteryBadgeName(this Lang lang, double masterybadge)
        {
            // 0 becomes "0" and returns "" without a lookup.
            string id = masterybadge.ToString();

            if (String.IsNullOrEmpty(id) || id == "0") return "";
            return lang.GetNameFromIDInList(id, lang.Lang_MasteryBadges, "Mastery Badge ID");
        }

        public static string GetTankName(this Lang lang, string VehicleID, bool shortname)
        {
            // A blank id is looked up as Unknown, but the "<<...>>" fallback shows the original
            // value.
            string id = !String.IsNullOrWhiteSpace(VehicleID) ? VehicleID : WRAStatic.Unknown;

            if (lang.Lang_Tanks.Any(x => x.ID == id))
            {
                if (shortname) return lang.Lang_Tanks.First(x => x.ID == id).Name_Short;
                else return lang.Lang_Tanks.First(x => x.ID == id).Name_Long;
            }
            else
            {
                WRALog.WriteError(string.Format("Cannot find Tank ID ({0}) in lang file ({1})", VehicleID, lang.Name));
                return "<<" + VehicleID + ">>";
            }
        }

        public static string GetTankClassName(this Lang lang, string id)
        {
            // Looks the class id up in the tank class table.
            return lang.GetNameFromIDInList(id, lang.Lang_TankClasses, "Class ID");
        }

        public static string GetMapName(this Lang lang, string id)
        {
            // Ids that start with a digit must match exactly. Other ids match the first entry
            // whose id ends with them, e.g. "harbor" finds "07_harbor". "north_america" is mapped
            // to the exact id "44_north_america".
            if (WRACalc.StringStartsWithDigit(id))
                return lang.GetNameFromIDInList(id, lang.Lang_Maps, "Map ID");
            else if (id != "north_america") return lang.GetNameFromIDInList(id, lang.Lang_Maps, "Map ID", x => x.ID.EndsWith(id));
            else return lang.GetNameFromIDInList("44_north_america", lang.Lang_Maps, "Map ID");
        }

        public static string GetResultName(this Lang lang, string id)
        {
            // Looks the result id up in the result table.
            return lang.GetNameFromIDInList(id, lang.Lang_Results, "Result ID");
        }

        public static string GetGameModeName(this Lang lang, string id)
        {
            // Looks the game mode id up in the game mode table.
            return lang.GetNameFromIDInList(id, lang.Lang_Gamemodes, "Gamemode ID");
        }

        public static string GetNationName(this Lang lang, string id)
        {
            // Looks the nation id up in the nation table.
            return lang.GetNameFromIDInList(id, lang.Lang_Nations, "Nation ID");
        }

        public static string GetBattleTypeName(this Lang lang, string id)
        {
            // An empty id gives "" without logging.
            if (String.IsNullOrEmpty(id)) return "";
            return lang.GetNameFromIDInList(id, lang.Lang_BattleTypes, "Battle Type ID");
        }

        public static string GetFinishReasonName(this Lang lang, string id)
        {
            // An empty id gives "" without logging.
            if (String.IsNullOrEmpty(id)) return "";
            return lang.GetNameFromIDInList(id, lang.Lang_FinishReasons, "Finish Reason ID");
        }

        public static string GetMasteryBadgeName(this Lang lang, string id)
        {
            // "0" and empty both mean no badge.
            if (String.IsNullOrEmpty(id) || id == "0") return "";
            return lang.GetNameFromIDInList(id, lang.Lang_MasteryBadges, "Mastery Badge ID");
        }

        public static string GetMarksOnGunName(this Lang lang, double id)
        {
            // The number is turned into its string form, so 0 becomes "0" and then "".
            return lang.GetMarksOnGunName(id.ToString());
        }

        public static string GetMarksOnGunName(this Lang lang, string id)
        {
            // "0" and empty both mean no marks.
            if (String.IsNullOrEmpty(id) || id == "0") return "";
            return lang.GetNameFromIDInList(id, lang.Lang_MarksOnGun, "Marks on Gun ID");
        }

        public static string GetDeathReasonName(this Lang lang, string id)
        {
            // An empty id gives "" without logging.
            if (String.IsNullOrEmpty(id)) return "";
            return lang.GetNameFromIDInList(id, lang.Lang_DeathReasons, "Death reason ID");
        }

        public static string GetCritModuleName(this Lang lang, string id)
        {
            // Looks the crit id up in the crit table.
            return lang.GetNameFromIDInList(id, lang.Lang_Crits, "Crit Module ID");
        }

        public static string GetRankName(this Lang lang, double rank)
        {
            // Rank 0 means no rank and gives "" without a lookup.
            if (rank == 0) return "";
            return lang.GetNameFromIDInList(rank.ToString(), lang.Lang_Ranks, "Rank ID");
        }

        public static string GetMissionPropertyItemName(this Lang lang, string id)
        {
            // Only these mission property ids have local headers; any other id is returned
            // unchanged.
            if (id == "damageAssistedRadio") return WRA.Properties.Strings.Header_DMGAssistedSpotted;
            else if (id == "damageDealt") return WRA.Properties.Strings.Header_DMGDealt;
            else if (id == "kills") return WRA.Properties.Strings.Header_Kills;
            else if (id == "originalXP") return WRA.Properties.Strings.Header_XPBase;
            else if (id == "xp") return WRA.Properties.Strings.ColumnType_XP;
            else if (id == "battlesCount") return WRA.Properties.Strings.Header_Battles;
            else if (id == "capturePoints") return WRA.Properties.Strings.Header_CapPoints;
            else if (id == "droppedCapturePoints") return WRA.Properties.Strings.Header_DecapPoints;
            else return id;
        }

        public static string GetMissionName(this Lang lang, string id)
        {
            // Returns the id unchanged; no lookup is done.
            return id;
        }

        public static string GetPersonalMissionName(this Lang lang, string id)
        {
            // First throws when the id is not in the table, so a non-empty id must exist there.
            if(!String.IsNullOrEmpty(id))return lang.Lang_PersonalMissions.First(x => x.ID == id).Name;
            return "";
        }

        public static string GetNameFromIDInList(this Lang lang, string id, List<Lang_Item> list, string type)
        {
            // A null or empty id is searched as Unknown and shown as such in the fallback.
            string ID = !String.IsNullOrEmpty(id) ? id : WRAStatic.Unknown;

            return lang.GetNameFromIDInList(ID, list, type, x => x.ID == ID);
        }

        public static string GetNameFromIDInList(this Lang lang, string id, List<Lang_Item> list, string type, Func<Lang_Item, bool> predicate)
        {
            // The first match wins. A miss is logged with the type label and id, and "<<id>>" is
            // returned so the gap is visible in the UI.
            if (list.Any(predicate))
            {
                return list.First(predicate).Name;
            }
            else
            {
                WRALog.WriteError(string.Format("Cannot find {0} ({1}) in lang file ({2})", type, id, lang.Name));
                return "<<" + id + ">>";
            }
        }

        public static string GetNameFromIDInList(this Lang lang, string id, List<Lang_Achievement> list, string type)
        {
            // Same fallback rules as the Lang_Item overload, for the achievement table.
            id = !String.IsNullOrEmpty(id) ? id : WRAStatic.Unknown;

            if (list.Any(x => x.ID == id))
            {
                return list.First(x => x.ID == id).Name;
            }
            else
            {
                WRALog.WriteError(string.Format("Cannot find {0} ({1}) in lang file ({2})", type, id, lang.Name));
                return "<<" + id + ">>";
            }
        }
        #endregion
        #region WRAData Updates

        /// <summary>
        /// Expects "nation:tank" and uses only the first two parts; a blank string or one without
        /// ':' leaves the tank unchanged.
        /// </summary>
        public static void SetTankAndNationID(this Tank tank, string idstring,int[] version)
        {
            if (!String.IsNullOrWhiteSpace(idstring) && idstring.Contains(':'))
            {
                string[] temp = idstring.Split(new char[] { ':' });

                if (temp[1] != "T49")
                {
                    tank.Nation.ID = temp[0];
                    tank.ID = temp[1];
                }
                else
                {
                    tank.Nation.ID = temp[0];

                    if (IsReplayAfterT49Change(version)) tank.ID = "T49";
                    else tank.ID = "T67";
                }
            }
        }

        public static void UpdateInfo(this Replay r, Data data)
        {
            // The map is updated first and takes its spawn from the recording player's team; then
            // each listed player's tank data is filled in.
            r.Map.UpdateInfo(data,r.Player);

            foreach (Player p in r.Team01)
            {
                p.UpdateAndSetStuff(data);
            }

            foreach (Player p in r.Team02)
            {
                p.UpdateAndSetStuff(data);
            }
        }

        public static void UpdateTankInfo(this Tank tank, Data data)
        {
            // A blank id is replaced by Unknown before lookup and stays that way.
            tank.ID = String.IsNullOrWhiteSpace(tank.ID) ? WRAStatic.Unknown : tank.ID;

            if (data.Tanks.Any(x => x.ID == tank.ID))
            {
                DataTank dt = data.Tanks.First(x => x.ID == tank.ID);
                tank.Info.Tier = dt.Tier;
                tank.Info.ClassID = dt.Type;
                tank.NumID = dt.NumID;
                tank.Nation.NumID = dt.NumID_Nation;
            }
            else
            {
                // On a miss, tier becomes -1 and the class Unknown, while the numeric ids keep
                // their previous values.
                tank.Info.ClassID = WRAStatic.Unknown;
                tank.Info.Tier = -1;

                WRALog.WriteError("Cannot find Tank ID (" + tank.ID + ") in data file");
            }
        }

        public static void UpdateAndSetStuff(this Player p, Data data)
        {
            p.Tank.UpdateTankInfo(data);
            // A platoon id of "0" or blank means not in a platoon.
            p.IsPlatooned = !String.IsNullOrWhiteSpace(p.PlatoonID) && p.PlatoonID != "0";
        }

        public static void UpdateInfo(this Map map, Data data, Player player)
        {
            if (data.Maps.Any(x => x.ID == map.ID))
            {
                // Unknown maps get Unknown as their numeric id.
                map.NumID = data.Maps.First(x => x.ID == map.ID).NumID;
            }
            else
            {
                map.NumID = WRAStatic.Unknown;
            }

            // Team 1 spawns at A; any other team number counts as B.
            map.Spawn = player.Team == 1 ? "A" : "B";
        }

        public static void SetPlatoon(this Replay r)
        {
            List<Player> temp = new List<Player>();

            // Collects teammates with the same platoon id, excluding the player by account id.
            if (r.Player.Team == 1) temp = r.Team01.Where(x => x.PlatoonID == r.Player.PlatoonID && x.AccountDBID != r.Player.AccountDBID).ToList();
            else temp = r.Team02.Where(x => x.PlatoonID == r.Player.PlatoonID && x.AccountDBID != r.Player.AccountDBID).ToList();

            // Exactly one or two matches set a platoon of 2 or 3; any other count leaves Platoon
            // as it was.
            if (temp.Count == 1)
            {
                r.Platoon.Count = 2;
                r.Platoon.Player01 = temp[0];
            }
            else if (temp.Count == 2)
            {
                r.Platoon.Count = 3;
                r.Platoon.Player01 = temp[0];
                r.Platoon.Player02 = temp[1];
            }
        }

        public static bool IsReplayAfterT49Change(this Replay replay)
        {
            return IsReplayAfterT49Change(replay.version);
        }

        public static bool IsReplayAfterT49Change(int[] version)
        {
            int[] referenceversion = new int[] { 0, 9, 3, 0 };
            return recursiveVersionCheck(0, referenceversion, version);
        }

        private static bool recursiveVersionCheck(int level, int[] refversion, int[] version)
        {
            // The last part decides with >=, and earlier parts stop at the first difference.
            // Example: {0,10,0,0} is true at part 1, and {0,9,2,5} is false at part 2.
            if (level == refversion.Length - 1) return version[level] >= refversion[level];
            else
            {
                if (version[level] > refversion[level]) return true;
                else if (version[level] < refversion[level]) return false;
                else return recursiveVersionCheck(level + 1, refversion, version);
            }
        }

        public static List<Player> GetPlayerTeam(this Replay replay)
        {
            // Team 1 maps to Team01 and any other value to Team02.
            if (replay.Player.Team == 1) return replay.Team01;
            else return replay.Team02;
        }

        public static List<Player> GetEnemyTeam(this Replay replay)
        {
            // Returns the list opposite to GetPlayerTeam.
            if (replay.Player.Team == 1) return replay.Team02;
            else return replay.Team01;
        }

        public static string GetChat(this Replay replay, bool removeHTMLTags)
        {
            // Without tag removal, the stored chat text is returned unchanged.
            if (!removeHTMLTags) return replay.Chat;
            else
            {
                string result = "";

                bool first = true;

                // Turns line breaks and the basic HTML entities into text before splitting into
                // lines.
                string[] chatsplit = replay.Chat.Replace("<br/>", "\n").Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", "<").Split(new char[] { '\n' });

                foreach (string s in chatsplit)
                {
                    
                    // Adds a newline between lines, but not before the first one.
                    if (first) first = false; else result += "\n";

                    string temp = WRA.Properties.Strings.Header_Platoon;

                    // The opening font color picks the sender group: the first color gives Ally,
                    // the second Enemy, and anything else Platoon.
                    if (s.StartsWith("<font color=\"#80D63A\">")) temp = WRA.Properties.Strings.Header_Ally;
                    else if (s.StartsWith("<font color=\"#DA0400\">")) temp = WRA.Properties.Strings.Header_Enemy;

                    temp += " | ";

                    // The color after the name picks the channel: the green one gives team, the
                    // white one all, and anything else platoon.
                    if (s.Contains(": </font><font color=\"#80D63A\">")) temp += WRA.Properties.Strings.Text_Chat_Team;
                    else if (s.Contains(": </font><font color=\"#FFFFFF\">")) temp += WRA.Properties.Strings.Text_Chat_All;
                    else temp += WRA.Properties.Strings.Text_Chat_Platoon;

                    result += temp + ": " + s;
                }

                // Strips every tag and &nbsp;, then turns any run of two or more whitespace
                // characters, including line breaks, into one space.
                result = Regex.Replace(result, "<[^>]+>|&nbsp;", "").Trim();
                return Regex.Replace(result, @"\s{2,}", " ");
            }

        }

        public static double GetEventCount(this Player player)
        {
            // Counts the event bonus entries over credits, XP, free XP and crew XP.
            return player.Credits.EventBonusDictionary.Count + player.XP.EventBonusDictionary.Count + player.XP.Free.EventBonusDictionary.Count + player.XP.Crew.EventBonusDictionary.Count;
        }

        public static double GetEventCount(this Replay replay)
        {
            // Same count for the replay's recording player.
            return replay.Player.Credits.EventBonusDictionary.Count + replay.Player.XP.EventBonusDictionary.Count + replay.Player.XP.Free.EventBonusDictionary.Count + replay.Player.XP.Crew.EventBonusDictionary.Count;
        }

        public static RampageTank GetRampageTank(this Player player, int index)
        {
            // Indexes 1 to 3 map to the three slots; any other index throws ArgumentException.
            if (index == 1)
            {
                return player.RampageTank01;
            }
            else if (index == 2) return player.RampageTank02;
            else if (index == 3) return player.RampageTank03;

            throw new ArgumentException("Rampage tank index out of bounds (1-3)", "index");
        }

        public static List<RampageTank> GetRampageTanks(this Player player)
        {
            List<RampageTank> temp = new List<RampageTank>();

            // Only slots that are non-null and have a non-empty id are returned.
            if (player.RampageTank01 != null && !String.IsNullOrEmpty(player.RampageTank01.ID)) temp.Add(player.RampageTank01);
            if (player.RampageTank02 != null && !String.IsNullOrEmpty(player.RampageTank02.ID)) temp.Add(player.RampageTank02);
            if (player.RampageTank03 != null && !String.IsNullOrEmpty(player.RampageTank03.ID)) temp.Add(player.RampageTank03);

            return temp;
        }
        #endregion
        #region WRAData

        public static string GetTankIDFromTypeCompDescr(this Data data, int typeCompDescr)
        {
            // Same bit layout as in UpdateTankIDs: tank id in bits 8-23, nation id in bits 4-7. A
            // miss logs and returns Unknown.
            int tankID = (typeCompDescr >> 8) & 0xFFFF;
            int nationID = (typeCompDescr >> 4) & 0xF;

            if (data.Tanks.Any(x => x.NumID == tankID.ToString() && x.NumID_Nation == nationID.ToString()))
                return data.Tanks.First(x => x.NumID == tankID.ToString() && x.NumID_Nation == nationID.ToString()).ID;
            else
            {
                WRALog.WriteError(string.Format("Cannot find tank in data file (tankID: {0}, nationID: {1}", tankID, nationID));
                return WRAStatic.Unknown;
            }
        }

        public static string GetNationIDFromNumericID(this Data data, string numID)
        {
            // Looks up the nation whose numeric id matches; a miss logs and returns Unknown.
            if (data.Nations.Any(x => x.NumID == numID))
                return data.Nations.First(x => x.NumID == numID).ID;
            else
            {
                WRALog.WriteError(string.Format("Cannot find nation in data file (nationID: {0}", numID));
                return WRAStatic.Unknown;
            }
        }

        public static void SetIDsFromNumIDs(this Tank tank, Data data, string numid, string numid_nation)
        {
            // The nation and the tank are resolved independently, and the tank needs both numeric
            // ids to match. Each miss sets that part's id and numeric id to Unknown.
            if (data.Nations.Any(x => x.NumID == numid_nation))
            {
                tank.Nation.ID = data.Nations.First(x => x.NumID == numid_nation).ID;
                tank.Nation.NumID = numid_nation;
            }
            else
            {
                tank.Nation.ID = WRAStatic.Unknown;
                tank.Nation.NumID = WRAStatic.Unknown;
            }

            if (data.Tanks.Any(x => x.NumID == numid && x.NumID_Nation == numid_nation))
            {
                tank.ID = data.Tanks.First(x => x.NumID == numid && x.NumID_Nation == numid_nation).ID;
                tank.NumID = numid;
            }
            else
            {
                tank.ID = WRAStatic.Unknown;
                tank.NumID = WRAStatic.Unknown;
            }

        }
        #endregion
        #region WRASettings

        public static void AddSingleStatEntries(this FilterSettings fs, string basepath, Type t)
        {
            // Adds one FilterValue per public double property, named basepath.PropertyName with
            // both slots "=" 0. Names containing Rate or Percentage get the "%" unit, e.g.
            // PenetrationRate but not Accuracy.
            foreach (PropertyInfo pi in t.GetProperties())
            {
                string unit = "";
                if (pi.PropertyType == typeof(double))
                {
                    if (pi.Name.Contains("Rate") || pi.Name.Contains("Percentage")) unit = "%";
                    fs.SingleStatEntries.Add(new FilterValue(basepath + "." + pi.Name, false, "=", 0, "=", 0, unit));
                }
            }
        }
        #endregion
        #region WRAWindow

        public static List<SortingItem> GenerateSortingItemList(this DataGrid sourcegrid, bool doitactually)
        {
            // With doitactually false the grid's current sorting is ignored and the default,
            // newest StartTime first, is returned.
            WRALog.WriteInfo(string.Format("Generating sort item list for data grid {0}, rememberSorting: {1}", sourcegrid.Name, doitactually));

            List<SortingItem> result = new List<SortingItem>();

            if (doitactually)
            {
                foreach (SortDescription sd in sourcegrid.Items.SortDescriptions)
                {
                    result.Add(new SortingItem(sd.PropertyName, sd.Direction));
                }
            }
            else
            {
                result.Add(new SortingItem("Battle.StartTime", ListSortDirection.Descending));
            }

            return result;
        }

        public static void LoadSorting(this DataGrid grid, List<SortingItem> sortlist, bool clear)
        {
            // Without clear, the new descriptions are added after existing ones, so they act as
            // secondary sort keys.
            if (clear) grid.Items.SortDescriptions.Clear();

            foreach (SortingItem item in sortlist)
            {
                grid.Items.SortDescriptions.Add(new SortDescription(item.Property, item.Direction));
                // Also sets the header arrow on the column whose SortMemberPath matches, if there
                // is one.
                if (grid.Columns.Any(x => x.SortMemberPath == item.Property)) grid.Columns.First(x => x.SortMemberPath == item.Property).SortDirection = item.Direction; ;
            }
        }

        public static void SetMainTankOfPlayer(this Player player, int rampageTankIndex)
        {
            // Throws for an index outside 1 to 3.
            RampageTank rt = player.GetRampageTank(rampageTankIndex);
            Tank tt = rt.Tank;

            // Copies tank identity, class, tier and nation field by field into the player's own
            // Tank object.
            player.Tank.ID = tt.ID;
            player.Tank.Name_Tank = tt.Name_Tank;
            player.Tank.Name_Tank_Short = tt.Name_Tank_Short;
            player.Tank.NumID = tt.NumID;
            player.Tank.Info.ClassID = tt.Info.ClassID;
            player.Tank.Info.ClassName = tt.Info.ClassName;
            player.Tank.Info.Tier = tt.Info.Tier;
            player.Tank.Nation.ID = tt.Nation.ID;
            player.Tank.Nation.Name = tt.Nation.Name;
            player.Tank.Nation.NumID = tt.Nation.NumID;

            // Assigns the rampage tank's MarksOnGun object itself, not a copy of its fields.
            player.MarksOnGun = rt.MarksOnGun;
        }
        #endregion
        #region Execution Times

        public static void Start(this List<ExecutionTimeItem> execlist, string id)
        {
            // The id must be in the list, since First throws otherwise; each Start also counts one
            // run.
            execlist.First(x => x.ID == id).Watch.Start();
            execlist.First(x => x.ID == id).Runs++;
        }

        public static void Stop(this List<ExecutionTimeItem> execlist, string id)
        {
            // Stops the stopwatch; elapsed time keeps adding up across Start/Stop pairs.
            execlist.First(x => x.ID == id).Watch.Stop();
        }

        public static void Calculate(this List<ExecutionTimeItem> execlist)
        {
            double total = 0;

            foreach (ExecutionTimeItem eti in execlist)
            {
                // Time is the average per run, e.g. 900 ms over 3 runs gives 300.
                eti.Time = eti.Watch.ElapsedMilliseconds / eti.Runs;
                total += eti.Watch.ElapsedMilliseconds;
            }

            foreach (ExecutionTimeItem eti in execlist)
            {
                // Each share is relative to the summed elapsed time of all entries.
                eti.Percentage = eti.Watch.ElapsedMilliseconds / total;
            }
        }
        #endregion
        #region Window extensions 

        public static void ResetColumnWidth(this DataGrid datagrid)
        {
            foreach (var column in datagrid.Columns)
            {
                // Setting a different width before Auto makes the grid measure the column again;
                // assigning Auto alone to a column that is already Auto changes nothing.
                column.Width = 0;
                column.Width = DataGridLength.Auto;
            }

            // Applies the new widths right away instead of on the next layout pass.
            datagrid.UpdateLayout();
        }
        #endregion
    }
}
