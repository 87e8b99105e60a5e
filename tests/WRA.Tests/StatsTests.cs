/*
 * Builds small replays by hand and runs them through Compute, which repeats the stats window's
 * aggregation. The tests then check battle counts, result shares, damage totals, averages and
 * extremes, spawn shares with their CSV export, and death positions. Compute keeps a fixed order:
 * every replay is added before any CalcValues; the global row is appended to each list after the
 * per-item values are computed; the map distribution is calculated, given its spawn row, and
 * calculated again. The invariant culture fixes the decimal point and the texts that the
 * assertions and the export compare.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WRA;
using Xunit;

namespace WRA.Tests
{
    /// <summary>
    /// The statistics the stats window shows, computed as worker_stats_DoWork (MainWindow.Misc.cs)
    /// computes them. Its HandleStatItem* helpers are MainWindow members (a WPF type), so the two
    /// steps they take are repeated here with the same extension methods in the same order.
    /// </summary>
    public class StatsTests
    {
        /// <summary>
        /// Every replay has team 1, a living player, tank A01 and nation 1; only the result, map,
        /// spawn, damage and completeness vary.
        /// </summary>
        private static Replay MakeReplay(string result, string mapId, string mapName, string spawn, double damage, bool incomplete = false)
        {
            Replay r = new Replay();
            r.Result.ID = result;
            r.Map.ID = mapId;
            r.Map.Name = mapName;
            r.Map.Spawn = spawn;
            r.IsIncomplete = incomplete;
            r.Player.Team = 1;
            r.Player.IsAlive = true;
            r.Player.Tank.ID = "A01";
            r.Player.Tank.Nation.ID = "1";
            // A loaded replay holds Damage = Damage_Regular + Damage_CombatReserve (CalculateFinalValues).
            r.Player.DamageOut.Damage_Regular = damage;
            r.Player.DamageOut.Damage = damage;
            return r;
        }

        // MainWindow.HandleStatItemUpdateOfList: add the child on its first occurrence, then the
        // replay goes to the parent and to the child.
        private static void AddToList(StatItem st, Replay replay, string id, string name)
        {
            // The replay is added to the parent on every call and to the child that matches the
            // ID. Two Karelia replays, for example, give the Karelia child 2 battles, while the
            // Maps parent counts every replay.
            if (!st.Items.Any(x => x.ID == id)) st.Items.Add(new StatItem(id, name, name));
            st.AddReplay(replay);
            st.Items.First(x => x.ID == id).AddReplay(replay);
        }

        private static Stats Compute(List<Replay> replays)
        {
            Stats stats = new Stats();
            foreach (Replay replay in replays)
            {
                // With the ID "", Global gets one child row that receives every replay, the same
                // replays as Global itself.
                AddToList(stats.Global, replay, "", "");
                AddToList(stats.Maps, replay, replay.Map.ID, replay.Map.Name);
                stats.MapDistribution.AddReplayToMapDistribution(replay);
                stats.DeathDistribution.AddReplay(replay);
            }
            // MainWindow.HandeStatItemCalculations, then the global row is added to every list.
            stats.GetStatItems().ForEach(x => { x.CalcValues(new Data()); x.Items.ForEach(y => y.CalcValues(new Data())); });
            stats.GetStatItems().ForEach(x => x.Items.Add(stats.Global));
            stats.MapDistribution.CalcValues();
            // The Spawns item, appended as the last map after the first calculation, becomes the
            // Total row of the export; the second CalcValues runs with it in place.
            stats.MapDistribution.Maps.Add(stats.MapDistribution.Spawns);
            stats.MapDistribution.CalcValues();
            stats.DeathDistribution.CalcValues();
            return stats;
        }

        [Fact]
        public void GlobalAndMapRowsCountBattlesWinShareAndDamage()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            Stats stats = Compute(new List<Replay>
            {
                MakeReplay("1", "01_karelia", "Karelia", "A", 1000),
                MakeReplay("-1", "01_karelia", "Karelia", "B", 4000),
                MakeReplay("0", "02_malinovka", "Malinovka", "A", 1600),
                // Counted in battles and results, left out of the damage figures.
                MakeReplay("1", "02_malinovka", "Malinovka", "B", 9999, incomplete: true),
            });

            StatItem global = stats.Global;
            Assert.Equal(4, global.Battles);
            // The results "1", "-1" and "0" count as win, defeat and draw. Two wins of 4 give 0.5,
            // one draw gives 0.25, and 3 complete of 4 give 0.75.
            Assert.Equal(0.5, global.Wins.Percentage, 10);
            Assert.Equal(0.25, global.Draws.Percentage, 10);
            Assert.Equal(0.75, global.CompleteBattles.Percentage, 10);
            // Only the three complete battles count here: 1000 + 4000 + 1600 = 6600, divided by 3
            // gives 2200. The incomplete 9999 is left out of the maximum too.
            Assert.Equal(6600, global.Total.Player.DamageOut.Damage, 6);
            Assert.Equal(2200, global.Average.Player.DamageOut.Damage, 6);
            Assert.Equal(4000, global.Max.Player.DamageOut.Damage, 6);
            Assert.Equal(1000, global.Min.Player.DamageOut.Damage, 6);

            StatItem karelia = stats.Maps.Items.Single(x => x.ID == "01_karelia");
            Assert.Equal("Karelia", karelia.Name);
            Assert.Equal(2, karelia.Battles);
            Assert.Equal(0.5, karelia.Wins.Percentage, 10);
            // Both Karelia battles are complete: 1000 + 4000 = 5000, divided by 2 gives 2500.
            Assert.Equal(5000, karelia.Total.Player.DamageOut.Damage, 6);
            Assert.Equal(2500, karelia.Average.Player.DamageOut.Damage, 6);
            Assert.Equal(4000, karelia.Max.Player.DamageOut.Damage, 6);
            Assert.Equal(1000, karelia.Min.Player.DamageOut.Damage, 6);

            // The average divides by complete battles only (1), not by all battles (2).
            StatItem malinovka = stats.Maps.Items.Single(x => x.ID == "02_malinovka");
            Assert.Equal(2, malinovka.Battles);
            // The incomplete win still counts here, 1 of 2, while the maximum of 1600 leaves out
            // its 9999.
            Assert.Equal(0.5, malinovka.Wins.Percentage, 10);
            Assert.Equal(1600, malinovka.Average.Player.DamageOut.Damage, 6);
            Assert.Equal(1600, malinovka.Max.Player.DamageOut.Damage, 6);

            // Compute appends the global row to every list, the Maps list included.
            Assert.Contains(stats.Global, stats.Maps.Items);
        }

        [Fact]
        public void OnlyIncompleteReplaysGiveZerosNotNaN()
        {
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            // One incomplete defeat: the defeat share is 1 of 1 battle. Both survival shares are 0
            // although the player is alive, because with no complete battle the code gives 0 where
            // 0 divided by 0 would give NaN.
            Stats stats = Compute(new List<Replay> { MakeReplay("-1", "01_karelia", "Karelia", "A", 500, incomplete: true) });

            StatItem global = stats.Global;
            Assert.Equal(1, global.Battles);
            Assert.Equal(1, global.Defeats.Percentage, 10);
            Assert.Equal(0, global.Survived.Percentage);
            Assert.Equal(0, global.NotSurvived.Percentage);
            Assert.Equal(0, global.Average.Player.DamageOut.Damage);
            Assert.Equal(0, global.Total.Player.DamageOut.Damage);
        }

        [Fact]
        public void MapDistributionCountsSpawnsAndExportsOneRowPerMap()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            Stats stats = Compute(new List<Replay>
            {
                MakeReplay("1", "01_karelia", "Karelia", "A", 0),
                MakeReplay("1", "01_karelia", "Karelia", "A", 0),
                MakeReplay("1", "01_karelia", "Karelia", "B", 0),
                MakeReplay("1", "01_karelia", "Karelia", "A", 0),
                MakeReplay("1", "02_malinovka", "Malinovka", "B", 0),
            });

            MapDistributionItem karelia = stats.MapDistribution.Maps.Single(x => x.ID == "01_karelia");
            // Karelia has 4 of the 5 battles, so 0.8; its spawns split A 3 of 4 (0.75) and B 1 of
            // 4 (0.25).
            Assert.Equal(4, karelia.Count);
            Assert.Equal(3, karelia.Count_A);
            Assert.Equal(1, karelia.Count_B);
            Assert.Equal(0.8, karelia.Percentage, 10);
            Assert.Equal(0.75, karelia.Percentage_A, 10);
            Assert.Equal(0.25, karelia.Percentage_B, 10);

            // Fields are separated by semicolons and lines end in "\n". Each count is followed by
            // its share, and the share columns have empty headers. In the Total row, 3 A spawns of
            // 5 battles give 0.6 and 2 B spawns give 0.4.
            Assert.Equal(
                "Map;Battles;;Spawn A;;Spawn B;\n" +
                "Karelia;4;0.8;3;0.75;1;0.25\n" +
                "Malinovka;1;0.2;0;0;1;1\n" +
                "Total;5;1;3;0.6;2;0.4\n",
                stats.MapDistribution.GetExportString_Excel());
        }

        [Fact]
        public void DeathDistributionCountsTheRecordingPlayersTeamPosition()
        {
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            List<Replay> replays = new List<Replay>();
            foreach (double[] pos in new[] { new double[] { 2, 3 }, new double[] { 2, 5 }, new double[] { 1, 1 } })
            {
                // The player dies in each of these three replays, at team positions 2, 2 and 1 and
                // total positions 3, 5 and 1.
                Replay r = MakeReplay("-1", "01_karelia", "Karelia", "A", 0);
                r.Player.IsAlive = false;
                r.Player.DeathPosition_Team = pos[0];
                r.Player.DeathPosition_Total = pos[1];
                // The recording player is also put in Team01, matching the Team = 1 that
                // MakeReplay sets, as a parsed replay has it.
                r.Team01.Add(r.Player);
                replays.Add(r);
            }
            // A battle survived is not one of the battles the shares are taken of.
            Replay alive = MakeReplay("1", "01_karelia", "Karelia", "A", 0);
            alive.Team01.Add(alive.Player);
            replays.Add(alive);

            DeathDistribution dd = Compute(replays).DeathDistribution;

            // Only the three deaths count; the survived battle is not among them.
            Assert.Equal(3, dd.BattleCount);
            DeathDistributionItem second = dd.DeathPositions.Single(x => x.ID == "2");
            // Team position 2 occurs twice, 2 of 3; position 1 once, 1 of 3.
            Assert.Equal(2, second.Count_Team);
            Assert.Equal(2.0 / 3, second.Percentage_Team, 10);
            DeathDistributionItem first = dd.DeathPositions.Single(x => x.ID == "1");
            Assert.Equal(1, first.Count_Team);
            Assert.Equal(1.0 / 3, first.Percentage_Team, 10);
            // Position 3 occurs only as a total position, from the first replay, so it has a total
            // count of 1 and a team count of 0.
            Assert.Equal(0, dd.DeathPositions.Single(x => x.ID == "3").Count_Team);
            Assert.Equal(1, dd.DeathPositions.Single(x => x.ID == "3").Count_Total);
        }
    }
}
