/*
 * Adds the stat values of extra rampage tanks onto a player's own stat objects, changing the
 * player's objects in place. GetStatUpdateDictionary pairs each target object on the player with
 * its counterpart on the tank. HandlePropertyUpdate then uses reflection to add each source double
 * onto the target property of the same name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WRA
{
    public class WRARampage
    {
        /// <summary>
        /// Nested objects get their own pairs because the summing reaches only one level of
        /// properties, so XP.Free and XP.Crew are not reached through XP. Dictionary.Add throws if
        /// two keys compare equal.
        /// </summary>
        public static Dictionary<object, object> GetStatUpdateDictionary(Player player, RampageTank updater)
        {
            var updaterDict = new Dictionary<object, object>();
            updaterDict.Add(player, updater);
            updaterDict.Add(player.Credits, updater.Credits);
            updaterDict.Add(player.Gold, updater.Gold);
            updaterDict.Add(player.XP, updater.XP);
            updaterDict.Add(player.XP.Free, updater.XP.Free);
            updaterDict.Add(player.XP.Crew, updater.XP.Crew);
            updaterDict.Add(player.DamageIn, updater.DamageIn);
            updaterDict.Add(player.DamageOut, updater.DamageOut);
            return updaterDict;
        }
        /// <summary>
        /// Folds tanks 02 and 03 into the player in turn, so calling this twice adds their values
        /// twice.
        /// </summary>
        public static void HandleUpdateOfTotalRampageStats(Player player, bool includeFirstRampageTank)
        {
            HandleUpdateOfTotalRampageStats(player, player.RampageTank02);
            HandleUpdateOfTotalRampageStats(player, player.RampageTank03);
        }
        public static void HandleUpdateOfTotalRampageStats(Player player, RampageTank updater)
        {
            foreach (var kvp in GetStatUpdateDictionary(player, updater))
            {
            	HandlePropertyUpdate(kvp.Key, kvp.Value);
            }
        }
        public static void HandlePropertyUpdate(object setobj, object getobj)
        {
            HandlePropertyUpdate(setobj.GetType().GetProperties(), setobj, getobj);
        }
        public static void HandlePropertyUpdate(PropertyInfo[] properties, object setobj, object getobj)
        {
            foreach (var property in properties)
            {
                // Only double properties that exist by name on both objects are summed, and names
                // ending in Modifier keep their current value. For example, a target Profit of
                // 1000 plus a source Profit of 250 becomes 1250. The source property must also
                // hold a double, or the cast throws.
                if (property.PropertyType == typeof(double) && getobj.GetType().GetProperty(property.Name) != null && !property.Name.EndsWith("Modifier"))
                {
                    var current = (double)property.GetValue(setobj, null);
                    var addition = (double)getobj.GetType().GetProperty(property.Name).GetValue(getobj, null);
                    property.SetValue(setobj, (current + addition), null);
                }
            }
        }
    }
}
