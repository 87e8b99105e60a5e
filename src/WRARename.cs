/*
 * Builds a list of rename placeholders by walking the property tree of Replay through reflection.
 * It then fills a file-name format with one replay's values. Each placeholder starts as a dotted
 * property path with a type label. It is then given a header name from the path map, a column
 * group, an angle-bracket ID and a type name. ReplacePlaceholders later walks the same list, reads
 * each value with WRACalc.Eval on the placeholder's path, and writes it into the format according
 * to its type label and the rename settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WRA.Properties;

namespace WRA
{
    public class WRARename
    {
        /// <summary>
        /// Filled once by the constructor, and ReplacePlaceholders processes its entries in this
        /// list's order.
        /// </summary>
        private List<Placeholder> _Placeholders = new List<Placeholder>();
        public List<Placeholder> Placeholders
        {
            get { return _Placeholders; }
            set { _Placeholders = value; }
        }
        private List<string> _BlacklistedProperties = new List<string>();
        public List<string> BlacklistedProperties
        {
            get { return _BlacklistedProperties; }
            set { _BlacklistedProperties = value; }
        }
        private Dictionary<string, string> _NameMapping = new Dictionary<string, string>();
        public Dictionary<string, string> NameMapping
        {
            get { return _NameMapping; }
            set { _NameMapping = value; }
        }
        public Settings settings { get; set; }
        public WRARename(Settings _settings)
        {
            settings = _settings;
            // These steps must run in this order: UpdatePlaceholderListData looks names up in
            // NameMapping, so the map has to be assigned before it runs.
            Placeholders = GeneratePlaceholderList();
            NameMapping = GetNameMappingDict();
            UpdatePlaceholderListData(Placeholders);
        }

        private List<Placeholder> GeneratePlaceholderList()
        {
            List<Placeholder> placeholders = new List<Placeholder>();
        	// These full paths are neither added nor descended into, so nothing beneath them
        	// becomes a placeholder. The empty base path makes top-level properties appear without
        	// a prefix.
        	AddPlaceholdersFromType(placeholders, "", typeof(Replay), new[]{"Player.Tank.PlayerAction", "Platoon.Player01", "Platoon.Player02", "Player.Killer"});
            return placeholders;
        }

        private void UpdatePlaceholderListData(List<Placeholder> list)
        {
            foreach (Placeholder p in list)
            {
                // A path with no entry in the map keeps the empty name it was created with.
                if (NameMapping.ContainsKey(p.Property))
                    p.Name = NameMapping[p.Property];
                p.Group = GetColumnType(p.Property);
                // The ID is the path with every "Player." removed, dots turned into underscores
                // and letters lower-cased, wrapped in angle brackets. For example,
                // Player.Tank.Info.Tier becomes <tank_info_tier> and Battle.StartTime becomes
                // <battle_starttime>.
                p.ID = String.Format("<{0}>", p.Property.Replace("Player.", "").Replace(".", "_").ToLower());
                p.TypeName = GetTypeName(p.Type);
            }
        }


    	/// <summary>
    	/// Walks the public properties of t depth first, building each path as basepath, a dot and
    	/// the property name. Properties of the six supported leaf types become placeholders with
    	/// an empty name. Any other property is treated as a container, and its declared type is
    	/// searched under the new path.
    	/// </summary>
    	private void AddPlaceholdersFromType(List<Placeholder> list, string basepath, Type t, params string[] ignoredpaths)
    	{
    		string type = "double";
    		foreach (PropertyInfo pi in t.GetProperties())
    		{
    			// With basepath Player and property Tank this gives Player.Tank; at the top level
    			// the bare name is used.
    			string newpath = (string.IsNullOrWhiteSpace(basepath) ? pi.Name : string.Format("{0}.{1}", basepath, pi.Name));
    			// Matching is on the full path, so an ignored entry cuts off the whole subtree
    			// below it.
    			if(!ignoredpaths.Contains(newpath)){
    				
    				if(pi.PropertyType == typeof(double))
    					type = WRAStatic.PlaceholderType_Double;
    				else if (pi.PropertyType == typeof(string))
    					type = WRAStatic.PlaceholderType_String;
    				else if (pi.PropertyType == typeof(int))
    					type = WRAStatic.PlaceholderType_Int;
    				else if (pi.PropertyType == typeof(bool))
    					type = WRAStatic.PlaceholderType_Bool;
    				else if (pi.PropertyType == typeof(DateTime))
    					type = WRAStatic.PlaceholderType_DateTime;
    				else if (pi.PropertyType == typeof(TimeSpan))
    					type = WRAStatic.PlaceholderType_TimeSpan;
    				else {
    					// INVALID marks a container, so no placeholder is added for the object
    					// itself, only for its leaves.
    					type = "INVALID";
    					// Properties named Killer at any depth are not searched, and neither is
    					// any type from System.Collections.Generic, such as List or Dictionary.
    					if(pi.Name != "Killer" && pi.PropertyType.Namespace != "System.Collections.Generic")
    						AddPlaceholdersFromType(list, newpath, pi.PropertyType, ignoredpaths);
    				}
    				if(type != "INVALID")
    					list.Add(new Placeholder("", newpath, type));
    			}
    		}
    	}

        /// <summary>
        /// Returns the localized group for a path by testing prefixes in order and taking the first
        /// match. The specific prefixes such as Player.Credits. and Player.XP. must come before the
        /// bare Player. test, or they would all fall into the Player group. For example,
        /// Player.XP.Free.Total matches Player.XP. and is grouped as XP. filename and FileSize must
        /// match exactly to land in the file group.
        /// </summary>
        public string GetColumnType(string sortpath)
        {
        	if (sortpath.StartsWith("Player.Credits."))
                return Strings.ColumnType_Credits;
            else if (sortpath.StartsWith("Player.Gold."))
                return Strings.ColumnType_Gold;
            else if (sortpath.StartsWith("Player.XP."))
                return Strings.ColumnType_XP;
            else if (sortpath.StartsWith("Player.DamageOut."))
                return Strings.ColumnType_DamageDealt;
            else if (sortpath.StartsWith("Player.DamageIn."))
                return Strings.ColumnType_DamageReceived;
            else if (sortpath.StartsWith("Player.Tank."))
                return Strings.ColumnType_Tank;
            else if (sortpath.StartsWith("Player.StrongholdResource."))
                return Strings.ColumnType_Ressource;
            else if (sortpath.StartsWith("Player.PersonalMission."))
                return Strings.ColumnType_PersonalMissions;
            else if (sortpath.StartsWith("Player.PersonalReserves."))
                return Strings.ColumnType_PersonalReserves;
            else if (sortpath.StartsWith("Player."))
                return Strings.ColumnType_Player;
            else if (sortpath.StartsWith("Ratings."))
                return Strings.ColumnType_Rating;
            else if (new List<string> { "filename", "FileSize" }.Contains(sortpath))
                return Strings.ColumnType_File;
            else if (sortpath.StartsWith("Battle.") || sortpath.StartsWith("Result.") || sortpath.StartsWith("Map.") || sortpath.StartsWith("GameMode."))
                return Strings.ColumnType_Match;
            else if (sortpath.StartsWith("Platoon."))
                return Strings.ColumnType_Platoon;
            // Paths that match nothing, such as GameVersion or Server, end up in the Misc group.
            return Strings.ColumnType_Misc;
        }

        /// <summary>
        /// Returns the type label unchanged, so each placeholder's TypeName equals its Type.
        /// </summary>
        public static string GetTypeName(String type)
        {
        	return type;
        }

        /// <summary>
        /// Replaces every occurrence of each placeholder ID in format with the replay's value at
        /// that placeholder's path. The value comes from WRACalc.Eval and is cast by the
        /// placeholder's type label, so a value of another runtime type makes the cast throw. Every
        /// placeholder is evaluated in list order whether or not its ID occurs in format. Matching
        /// is case-sensitive, so &lt;Battle_StartTime&gt; is left as typed.
        /// </summary>
        public string ReplacePlaceholders(string format, Replay r)
        {
            string output = format;
            foreach (Placeholder p in Placeholders)
            {
                // Numbers are written with ToString in the current culture, and booleans go
                // through GetStringFromBool with the rename settings.
                if (p.Type == WRAStatic.PlaceholderType_String)
                    output = output.Replace(p.ID, (string)WRACalc.Eval(r, p.Property));
                else if (p.Type == WRAStatic.PlaceholderType_Double)
                    output = output.Replace(p.ID, ((double)WRACalc.Eval(r, p.Property)).ToString());
                else if (p.Type == WRAStatic.PlaceholderType_Int)
                    output = output.Replace(p.ID, ((int)WRACalc.Eval(r, p.Property)).ToString());
                else if (p.Type == WRAStatic.PlaceholderType_Bool)
                    output = output.Replace(p.ID, GetStringFromBool((bool)WRACalc.Eval(r, p.Property), settings.Renaming));
                else if (p.Type == WRAStatic.PlaceholderType_DateTime)
                {
                	// A user format that fails validation, is blank, or throws while formatting
                	// falls back to the default date format. The catch evaluates the value again,
                	// so an exception from Eval or from the cast still escapes this method.
                	try
					{
                		if( WRACalc.IsValidDateTimeFormatString(settings.Renaming.Format_DateTime) && !string.IsNullOrWhiteSpace(settings.Renaming.Format_DateTime))
							output = output.Replace(p.ID, ((DateTime)WRACalc.Eval(r, p.Property)).ToString(settings.Renaming.Format_DateTime));
						else
							output = output.Replace(p.ID, ((DateTime)WRACalc.Eval(r, p.Property)).ToString(WRAStatic.DefaultDateTimeFormattingString));
					}
					catch
					{
						output = output.Replace(p.ID, ((DateTime)WRACalc.Eval(r, p.Property)).ToString(WRAStatic.DefaultDateTimeFormattingString));
					}
                }
                else if (p.Type == WRAStatic.PlaceholderType_TimeSpan)
                {
                	// Time spans take the same fallback path as dates, using the time format from
                	// the rename settings and the default time span format.
                	try
					{
                		if( WRACalc.IsValidTimeSpanFormatString(settings.Renaming.Format_Time) && !string.IsNullOrWhiteSpace(settings.Renaming.Format_Time))
							output = output.Replace(p.ID, ((TimeSpan)WRACalc.Eval(r, p.Property)).ToString(settings.Renaming.Format_Time));
						else
							output = output.Replace(p.ID, ((TimeSpan)WRACalc.Eval(r, p.Property)).ToString(WRAStatic.DefaultTimeSpanFormattingString));
					}
					catch
					{
						output = output.Replace(p.ID, ((TimeSpan)WRACalc.Eval(r, p.Property)).ToString(WRAStatic.DefaultTimeSpanFormattingString));
					}
                }
            }
            return output;
        }
        /// <summary>
        /// The one-zero mode wins when both modes are set; with neither set, bool.ToString gives
        /// True or False.
        /// </summary>
        private string GetStringFromBool(bool b, RenameSettings renamesettings)
        {
            if (renamesettings.Mode_Bool_OneTwo)
            {
                return b ? "1" : "0";
            }
            else if (renamesettings.Mode_Bool_TrueFalse)
            {
                return b ? Strings.Text_True : Strings.Text_False;
            }
            return b.ToString();
        }
        /// <summary>
        /// Maps property paths to localized column headers. A placeholder gets its name only when
        /// its path equals a key exactly, including case. Each key may appear only once, because
        /// Dictionary.Add throws on a duplicate.
        /// </summary>
        private Dictionary<string, string> GetNameMappingDict()
        {
            var s = new Dictionary<string, string>();
            s.Add("Battle.StartTime", Strings.Header_Time);
            s.Add("Player.Name", Strings.Header_Player);
            s.Add("Player.Clan", Strings.Header_Clan);
            s.Add("Map.Name", Strings.Header_Map);
            s.Add("Map.Spawn", Strings.Header_Map_Spawn);
            s.Add("Player.Tank.Name_Tank_Short", Strings.Header_Tank);
            s.Add("Player.Tank.Nation.Name", Strings.Header_Nation);
            s.Add("Player.Tank.Info.Tier", Strings.Header_Tier);
            s.Add("Player.Tank.Info.ClassName", Strings.Header_TankClass);
            s.Add("GameMode.Name", Strings.Header_Gamemode);
            s.Add("Battle.Type", Strings.Header_GameType);
            s.Add("Battle.EnemyClan", Strings.Header_EnemyClan);
            s.Add("Result.Name", Strings.Header_Result);
            s.Add("Result.Reason", Strings.Header_FinishReason);
            s.Add("Player.LifeTime", Strings.Header_Lifetime);
            s.Add("Battle.Duration", Strings.Header_Duration);
            s.Add("Player.IsPremium", Strings.Header_PremiumAccount);
            s.Add("Player.IsPlatooned", Strings.Header_Platoon);
            s.Add("Player.IsAlive", Strings.Header_Survived);
            s.Add("Player.DeathReason", Strings.Header_DeathReason);
            s.Add("Platoon.Player01.Name", Strings.Header_Platoon_Player01);
            s.Add("Platoon.Player02.Name", Strings.Header_Platoon_Player02);
            s.Add("Platoon.Count", Strings.Header_Platoon_Size);
            s.Add("Player.AchievementCount", Strings.Header_Achievements);
            s.Add("Player.MasteryBadge", Strings.Header_MasteryBadge);
            s.Add("Player.MarksOnGun.ID", Strings.Header_MarksOnGun);
            s.Add("Player.PersonalMission.Short", Strings.Header_PersonalMission);
            s.Add("Player.PersonalMission.Secondary.Done", Strings.Header_PersonalMission_WithHonors);
            s.Add("Player.DistanceMoved", Strings.Header_DistanceTraveled);
            s.Add("Player.DamageOut.TanksDestroyed", Strings.Header_Destroyed);
            s.Add("Player.DamageOut.Kills_OnMove", Strings.Header_Kills_OnMove);
            s.Add("Player.DamageOut.Assist_Kills", Strings.Header_Kills_Assisted);
            s.Add("Player.DamageOut.TanksDamaged", Strings.Header_Damaged);
            s.Add("Player.DamageOut.Damaged_OnMove", Strings.Header_Damaged_OnMove);
            s.Add("Player.DamageOut.TanksSpotted", Strings.Header_Spotted);
            s.Add("Player.DamageOut.TeamKills", Strings.Header_TKills);
            s.Add("Player.DamageOut.TeamHits", Strings.Header_THits);
            s.Add("Player.DamageOut.TeamDamage", Strings.Header_TDMG);
            s.Add("Player.DamageOut.Damage", Strings.Header_DMGDealt);
            s.Add("Player.DamageOut.Sniper", Strings.Header_DMG_Sniper);
            s.Add("Player.DamageOut.Shots", Strings.Header_ShellsFired);
            s.Add("Player.DamageOut.Hits", Strings.Header_ShellsHit);
            s.Add("Player.DamageOut.Accuracy", Strings.Header_Accuracy);
            s.Add("Player.DamageOut.Hits_HE", Strings.Header_HitsHE);
            s.Add("Player.DamageOut.Penetrations", Strings.Header_Penetrations);
            s.Add("Player.DamageOut.PenetrationRate", Strings.Header_PenetrationRate);
            s.Add("Player.DamageOut.Assist", Strings.Header_DMGAssisted);
            s.Add("Player.DamageOut.Assist_Spot", Strings.Header_DMGAssistedSpotted);
            s.Add("Player.DamageOut.Assist_Track", Strings.Header_DMGAssistedTracked);
            s.Add("Player.DamageIn.Damage", Strings.Header_DMGReceived);
            s.Add("Player.DamageIn.Potential", Strings.Header_PotDMGReceived);
            s.Add("Player.DamageIn.BlockedByArmor", Strings.Header_DMG_BlockedByArmor);
            s.Add("Player.DamageIn.HP", Strings.Header_HP);
            s.Add("Player.DamageIn.Hits", Strings.Header_HitsReceived);
            s.Add("Player.DamageIn.Hits_HE", Strings.Header_HitsHEReceived);
            s.Add("Player.DamageIn.NonPenetrations", Strings.Header_NonPenetrationsReceived);
            s.Add("Player.DamageIn.NonPenetrationRate", Strings.Header_NonPenetrationRateReceived);
            s.Add("Player.DamageIn.Penetrations", Strings.Header_PenetrationsReceived);
            s.Add("Player.DamageIn.PenetrationRate", Strings.Header_PenetrationRateReceived);
            s.Add("Player.DamageIn.DamageRating", Strings.Header_DamageRating);
            s.Add("Player.CapPoints", Strings.Header_CapPoints);
            s.Add("Player.DecapPoints", Strings.Header_DecapPoints);
            s.Add("Player.Killer.Name_WoTFormat", Strings.Header_Killer);
            s.Add("Player.Credits.Profit", Strings.Header_CreditsProfit);
            s.Add("Player.Credits.Base", Strings.Header_CreditsBase);
            s.Add("Player.Credits.Event", Strings.Header_CreditsEvent);
            s.Add("Player.Credits.Achievement", Strings.Header_CreditsAchievement);
            s.Add("Player.Credits.AutoRepair", Strings.Header_CreditsRepair);
            s.Add("Player.Credits.AutoLoad", Strings.Header_CreditsAutoLoad);
            s.Add("Player.Credits.AutoEquip", Strings.Header_CreditsAutoEquip);
            s.Add("Player.Credits.Penalty", Strings.Header_CreditsPenalty);
            s.Add("Player.Credits.ContributionIn", Strings.Header_CreditsContributionIn);
            s.Add("Player.Credits.ContributionOut", Strings.Header_CreditsContributionOut);
            s.Add("Player.Credits.StrongholdBonus", Strings.Header_CreditsStrongholdBonus);
            s.Add("Player.Credits.PersonalReserve", Strings.Header_CreditsPersonalReserve);
            // Modifier paths are named here too, while the rampage summing skips properties whose
            // names end in Modifier.
            s.Add("Player.Credits.Modifier", Strings.Header_CreditsModifier);
            s.Add("Player.Credits.PremiumModifier", Strings.Header_CreditsPremiumModifier);
            s.Add("Player.Gold.Profit", Strings.Header_Gold_Profit);
            s.Add("Player.Gold.Base", Strings.Header_Gold_Base);
            s.Add("Player.Gold.Event", Strings.Header_Gold_Event);
            s.Add("Player.Gold.AutoLoad", Strings.Header_Gold_AutoLoad);
            s.Add("Player.Gold.AutoEquip", Strings.Header_Gold_AutoEquip);
            s.Add("Player.XP.Total", Strings.Header_XPTotal);
            s.Add("Player.XP.Base", Strings.Header_XPBase);
            s.Add("Player.XP.Event", Strings.Header_XPEvent);
            s.Add("Player.XP.Achievement", Strings.Header_XPAchievement);
            s.Add("Player.XP.StrongholdBonus", Strings.Header_XPStrongholdBonus);
            s.Add("Player.XP.PersonalReserve", Strings.Header_XPPersonalReserve);
            s.Add("Player.XP.PremiumVehicle", Strings.Header_XPPremiumVehicle);
            s.Add("Player.XP.Free.Total", Strings.Header_XPFreeTotal);
            s.Add("Player.XP.Free.Base", Strings.Header_XPFreeBase);
            s.Add("Player.XP.Free.Event", Strings.Header_XPFreeEvent);
            s.Add("Player.XP.Free.Achievement", Strings.Header_XPFreeAchievement);
            s.Add("Player.XP.Free.StrongholdBonus", Strings.Header_XPFreeStrongholdBonus);
            s.Add("Player.XP.Free.PersonalReserve", Strings.Header_XPFreePersonalReserve);
            s.Add("Player.XP.Crew.Total", Strings.Header_XPCrewTotal);
            s.Add("Player.XP.Crew.Base", Strings.Header_XPCrewBase);
            s.Add("Player.XP.Crew.Event", Strings.Header_XPCrewEvent);
            s.Add("Player.XP.Crew.Achievement", Strings.Header_XPCrewAchievement);
            s.Add("Player.XP.Crew.StrongholdBonus", Strings.Header_XPCrewStrongholdBonus);
            s.Add("Player.XP.Crew.PersonalReserve", Strings.Header_XPCrewPersonalReserve);
            s.Add("Player.XP.Penalty", Strings.Header_XPPenalty);
            s.Add("Player.XP.Modifier", Strings.Header_XPModifier);
            s.Add("Player.XP.RecruitModifier", Strings.Header_XPRecruitModifier);
            s.Add("Player.XP.PremiumModifier", Strings.Header_XPPremiumModifier);
            s.Add("Player.StrongholdResource.Total", Strings.Header_Resource_Total);
            s.Add("Player.StrongholdResource.Base", Strings.Header_Resource_Base);
            s.Add("Player.StrongholdResource.StrongholdBonus", Strings.Header_Resource_StrongholdBonus);
            s.Add("Ratings.WN6", Strings.Header_Rating_WN6);
            s.Add("Ratings.WN7", Strings.Header_Rating_WN7);
            s.Add("Ratings.WN8", Strings.Header_Rating_WN8);
            s.Add("Ratings.Efficiency", Strings.Header_Rating_Efficiency);
            // FileSize and filename have no prefix, matching the exact names GetColumnType puts in
            // the file group.
            s.Add("FileSize", Strings.Header_FileSize);
            s.Add("filename", Strings.Header_Filename);
            s.Add("GameVersion", Strings.Header_WOTVersion);
            s.Add("Server", Strings.Header_Server);
            return s;
        }
    }
}
