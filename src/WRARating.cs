/*
 * Scores one player's single battle with four rating formulas, reading tank tier, kills, spots,
 * defence points and damage from the Player. WN7 and WN6 use closed formulas and return -1 for an
 * unusable tier (and, for WN7, zero games). WN8 instead divides the battle figures by per-tank
 * expected values looked up in Data and logs an error whenever it returns -1. The efficiency score
 * has no guard and always returns a rounded value.
 */
using System;
using System.Linq;


namespace WRA
{
    /*
     * WN7  - http://wiki.koreanrandom.com/wiki/WN7_Rating_Formula
     * WN6  - http://koreanrandom.com/forum/topic/426 / http://forum.worldoftanks.asia/index.php?/topic/52145-update-scales-for-tank-ratings-imho/page__st__100__gopid__499660#entry499660
     * WN8  - http://koreanrandom.com/forum/topic/12279
     * Effs - http://koreanrandom.com/forum/topic/244 / http://wot-news-es.com/
     */
    public static class WRARating
    {
        /// <summary>
        /// Rates a single battle. WINRATE is a share from 0 to 1 for all three ratings; WN6 and WN7
        /// use it in percent.
        /// </summary>
        public static double CalcWN7(Player player, double WINRATE, double GAMESPLAYED)
        {
            double tier = player.Tank.Info.Tier;
            double frags = player.DamageOut.TanksDestroyed;
            double spotts = player.DamageOut.TanksSpotted;
            double decap = player.DecapPoints;
            double damage = player.DamageOut.Damage;

            // Tier 0 would divide by zero in 1040/tier^0.164 and in 3/tier. The last term only
            // penalises tiers below 5: at tier 3 its numerator is (5-3)*125 = 250, and at tier 5
            // or higher it is 0. Tier also caps the kill factor at 6 and the spot factor at 3.
            if (tier != 0 && GAMESPLAYED != 0)
                return Math.Round(((1240 - 1040/Math.Pow(Math.Min(tier, 6), 0.164))*frags) +
                                  (damage*530)/(184*Math.Exp(0.24*tier) + 130) +
                                  (spotts*125*Math.Min(tier, 3))/3 +
                                  (Math.Min(decap, 2.2)*100) +
                                  ((185/(0.17 + Math.Exp((WINRATE*100 - 35)*-0.134)) - 500)*0.45) -
                                  (((5 - Math.Min(tier, 5))*125)/(1 + Math.Exp((tier - Math.Pow(GAMESPLAYED/220, 3/tier))*1.5)))
                    );
            return -1;
        }

        public static double CalcWN6(Player player, double WINRATE, double GAMESPLAYED)
        {
            double tier = player.Tank.Info.Tier;
            double frags = player.DamageOut.TanksDestroyed;
            double spotts = player.DamageOut.TanksSpotted;
            double decap = player.DecapPoints;
            double damage = player.DamageOut.Damage;

            // Unlike WN7, games played is not checked and is otherwise unused, spots are not
            // tier-scaled, and the low-tier term is linear: tier 4 gives (6-4)*-60 = -120, and
            // tier 6 or higher gives 0.
            if (tier != 0)
                return Math.Round((1240 - 1040 / Math.Pow(Math.Min(tier, 6), 0.164)) * frags
                             + (damage * 530) / (184 * Math.Exp(0.24 * tier) + 130)
                             + (spotts * 125)
                             + (Math.Min(decap, 2.2) * 100)
                             + ((185 / (0.17 + Math.Exp((WINRATE * 100 - 35) * -0.134)) - 500) * 0.45)
                             + ((6 - Math.Min(tier, 6)) * -60)
                    );
            return -1;
        }

        public static double CalcWN8(Player player, double WinRate, Data data)
        {
            // A row matches only when both the tank ID and the nation ID agree; Any followed by
            // First scans the list twice, and First returns the first of any duplicates.
            if (data.ExpectedValues.Any(x => x.NumID_Tank == player.Tank.NumID && x.NumID_Nation == player.Tank.Nation.NumID))
            {
                var exp = data.ExpectedValues.First(x => x.NumID_Tank == player.Tank.NumID &&
                                                         x.NumID_Nation == player.Tank.Nation.NumID);
                // Every later ratio divides by one of these five values, so a zero in any of them
                // is logged and rated -1 instead.
                if (exp.Damage == 0 || exp.Spots == 0 || exp.Kills == 0 || exp.DecapPoints == 0 || exp.WinRate == 0)
                {
                    WRALog.WriteError(string.Format("Invalid expected values (tankID: {0}, nationID: {1}, dmg: {2}, kills: {3}, decap: {4}, spots: {5}, wratio: {6}",
                        exp.NumID_Tank, exp.NumID_Nation, exp.Damage, exp.Kills, exp.DecapPoints, exp.Spots, exp.WinRate));
                    return -1;
                }
                // rDAMAGE = battle.damage /expected.damage
                double rDAMAGE = player.DamageOut.Damage / exp.Damage;
                // rSPOT = battle.spots / expected.spots
                double rSPOT = player.DamageOut.TanksSpotted / exp.Spots;
                // rFRAG = battle.frags / expected.frags
                double rFRAG = player.DamageOut.TanksDestroyed / exp.Kills;
                // rDEF = battle.defense /expected.defense
                double rDEF = player.DecapPoints / exp.DecapPoints;
                // rWIN = battle.wins / expected.wins (100 * baseData.winration/100)
                double rWIN = WinRate / exp.WinRate;

                // rWINc = max(0,(rWIN-0.71) / (1-0.71))
                double rWINc = Math.Max(0, (rWIN - 0.71) / (1 - 0.71));
                // rDAMAGEc = max(0,(rDAMAGE-0.22) / (1-0.22))
                double rDAMAGEc = Math.Max(0, (rDAMAGE - 0.22) / (1 - 0.22));
                // rFRAGc = max(0,min(rDAMAGEc+0.2,(rFRAG-0.12) / (1-0.12)))
                double rFRAGc = Math.Max(0, Math.Min(rDAMAGEc + 0.2, (rFRAG - 0.12) / (1 - 0.12)));
                // rSPOTc = max(0,min(rDAMAGEc+0.1,(rSPOT-0.38) / (1-0.38)))
                double rSPOTc = Math.Max(0, Math.Min(rDAMAGEc + 0.1, (rSPOT - 0.38) / (1 - 0.38)));
                // rDEFc = max(0,min(rDAMAGEc+0.1,(rDEF-0.10) / (1-0.10)))
                double rDEFc = Math.Max(0, Math.Min(rDAMAGEc + 0.1, (rDEF - 0.10) / (1 - 0.10)));

                // Kill, spot and defence components are clamped to 0 at the bottom and to rDAMAGEc
                // plus 0.2 or 0.1 at the top, so they can't outweigh damage. If every ratio is 1,
                // each component is 1 and the result is 980+210+155+75+145 = 1565. WinRate and
                // exp.WinRate must be on the same scale because only their ratio is used.
                var wn8 = Math.Round(980 * rDAMAGEc +
                                     210 * rDAMAGEc * rFRAGc +
                                     155 * rFRAGc * rSPOTc +
                                     75 * rDEFc * rFRAGc +
                                     145 * Math.Min(1.8, rWINc));
                return wn8;
            }
            // Reached when no expected-value row matches the tank and nation; the tank's string ID
            // and name are logged to help find the missing row.
            WRALog.WriteError(string.Format("Tank not found in WN8 expected values (tankID: {0}, nationID: {1}, id: {2}, name: {3}).",
                player.Tank.NumID, player.Tank.Nation.NumID, player.Tank.ID, player.Tank.Name_Tank));
            return -1;
        }

        public static double CalcEfficiency(Player player)
        {
            double tier, frags, spotts, capPoints, decap, damage;

            tier = player.Tank.Info.Tier;
            frags = player.DamageOut.TanksDestroyed;
            spotts = player.DamageOut.TanksSpotted;
            capPoints = player.CapPoints;
            decap = player.DecapPoints;
            damage = player.DamageOut.Damage;

            // Capture points enter logarithmically, so 0 points gives log(1) = 0 and no bonus. The
            // damage factor falls with tier: tier 10 gives 10/12*0.43, about 0.358 per damage
            // point. With no tier guard, tier 0 still yields a finite factor of 1.15.
            return Math.Round((
                                  damage*(10.0/(tier + 2))*(0.23 + 2*tier/100) +
                                  frags*250 +
                                  spotts*150 +
                                  Math.Log(capPoints + 1, 1.732)*150 +
                                  decap*150));
        }
    }
}
