/*
 * Feeds one two-player battle from the shipped replay.json through the parse steps in the order
 * the program takes them. Players come from the first block, then battle-result players and tank
 * IDs, basic and common info, per-vehicle stats, personal stats and actions, killers, final
 * values, data and language lookups, and ratings. The expected names, figures and ratings come
 * from replay.json, data.xml and en.xml, so ShippedData.Place runs first. The other two tests give
 * small hand-written JSON objects to the gold, XP, reserve and chat parsers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using WRA;
using Xunit;

namespace WRA.Tests
{
    /// <summary>
    /// The replay parse as GetReplayFromFile (MainWindow.ReplayParsing.cs) runs it on the converter's JSON.
    /// GetIntGameVersion is a MainWindow member and MainWindow is a WPF type, so the version stays 0.0.0.0.
    /// </summary>
    public class ParseTests
    {
        [Fact]
        public void ReplayJsonBecomesTeamsWithNamedTanksStatsAndRating()
        {
            // The culture is fixed so that any culture-dependent formatting or parsing in these
            // steps gives the same result on every machine.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            ShippedData.Place();
            Lang lang = XMLManager.Load_Lang("en");
            Data data = XMLManager.Load_Data();
            JObject common = JObject.Parse(File.ReadAllText(ShippedData.Base + "data/replay.json"));

            Replay replay = new Replay();
            // Each block is parsed again from its text, as the program does, which yields a
            // separate JObject and not a view into common.
            JObject block1 = JObject.Parse(common["datablock_1"].ToString());
            JObject result = JObject.Parse(common.GetString("datablock_battle_result"));
            replay.GameVersion = block1.GetStringWithFallback("-", "clientVersionFromXml");

            List<Player> players = block1["vehicles"].Children().GetPlayerList(replay.version);
            result["players"].Children<JProperty>().UpdatePlayerListFromBattleResultPart(players, lang, replay.version);
            result["vehicles"].Children().UpdateTankIDs(players, data);

            replay.Parse_BasicInformation(block1);
            // After Parse_BasicInformation, replay.Player holds only a name. It is replaced by the
            // matching list entry, so stats set on the players reach replay.Player, and
            // Assert.Same below relies on this. First throws if no player has that name.
            replay.Player = players.First(x => x.Name == replay.Player.Name);
            replay.Parse_CommonPart(JObject.Parse(result.GetString("common")));
            // IsWinner needs WinnerTeam, which Parse_CommonPart sets, so this must come after it.
            players.ForEach(p => p.IsWinner = p.Team == replay.Battle.WinnerTeam);
            foreach (JProperty vehicle in result["vehicles"].Children<JProperty>())
            {
                // The result's vehicle property names are matched against Tank.VehicleID; a
                // vehicle with no matching player makes First throw.
                players.First(x => x.Tank.VehicleID == vehicle.Name).Parse_Stats((JObject)vehicle.Value);
            }
            JObject personal = JObject.Parse(result["personal"].ToString());
            replay.Player.Parse_Stats(personal);
            foreach (JToken detail in personal["details"].Children())
            {
                // detail.First is the value inside each details entry, read here for its tankID.
                JObject details = JObject.Parse(detail.First.ToString());
                players.First(x => x.Tank.VehicleID == details.GetString("tankID")).Parse_PlayerAction(details, replay.GameVersion);
            }

            foreach (Player p in players)
            {
                // A player without a killer gets an empty Player, so Killer is never null; a
                // killer is found by vehicle ID, which yields the list entry itself.
                p.Killer = p.HasKiller() ? players.First(x => x.Tank.VehicleID == p.KillerID) : new Player();
                p.CalculateFinalValues();
                if (p.Team == 1) replay.Team01.Add(p); else replay.Team02.Add(p);
            }
            replay.UpdateInfo(data);
            // Replay.UpdateLang names the map through WRACalc, whose static DependencyProperty needs WPF;
            // the per-player part of it runs here.
            players.ForEach(p => p.UpdateLang(lang));
            // The second argument is 1 when the recording player won and 0 otherwise.
            replay.Ratings = new Ratings(replay, replay.Player.IsWinner ? 1 : 0, 1, data);

            Player alice = replay.Team01.Single();
            Player bob = replay.Team02.Single();
            Assert.Same(replay.Player, alice);
            Assert.Equal(new[] { "Alice", "5001", "RED", "101" }, new[] { alice.Name, alice.AccountDBID, alice.Clan, alice.Tank.VehicleID });
            Assert.Equal(new[] { "Bob", "5002", "102" }, new[] { bob.Name, bob.AccountDBID, bob.Tank.VehicleID });
            // The array literal is inferred as double[], so the integer counts and the profit are
            // compared as doubles.
            Assert.Equal(new[] { 615.0, 1, 2, 20000 }, new[] { alice.DamageOut.Damage, alice.DamageOut.TanksDestroyed, alice.DamageOut.TanksSpotted, alice.Credits.Profit });
            Assert.True(alice.IsAlive && alice.IsWinner);
            Assert.False(bob.IsAlive);
            Assert.Same(alice, bob.Killer);
            Assert.True(bob.Tank.PlayerAction.Destroyed);
            Assert.Equal(615, bob.Tank.PlayerAction.DMG_Dealt);

            Assert.Equal(new[] { "T-34", "Medium Tank", "U.S.S.R." }, new[] { alice.Tank.Name_Tank, alice.Tank.Info.ClassName, alice.Tank.Nation.Name });
            Assert.Equal(5, alice.Tank.Info.Tier);
            Assert.Equal(new[] { "Marder II", "Tank Destroyer", "Germany" }, new[] { bob.Tank.Name_Tank, bob.Tank.Info.ClassName, bob.Tank.Nation.Name });
            Assert.Equal(3, bob.Tank.Info.Tier);
            // T-34 expectations: damage 615/615, frags 1/1.07, spots 2/1.28, no defence, a win.
            Assert.Equal(1593, replay.Ratings.WN8);
            // WN6 and WN7 take the win rate in percent: a win counts 100, not 1.
            Assert.Equal(new[] { 1335.0, 1395.0 }, new[] { replay.Ratings.WN6, replay.Ratings.WN7 });
            // A TankInfo made from the class code alone gives the class name from the language
            // file, without any replay.
            Assert.Equal("Tank Destroyer", new TankInfo("td", 3, lang).ClassName);
        }

        [Fact]
        public void EarnedGoldAndXPEventBonusesAreKept()
        {
            JObject jo = JObject.Parse(@"{ ""gold"": 25, ""eventGold"": 5, ""autoLoadCost"": [0, 10], ""xp"": 700,
                ""eventXPFactor100List"": [[""weekend"", 200]], ""eventFreeXPFactor100List"": [[""freeXPDays"", 300]],
                ""boosterXPFactor100"": 50, ""boosterFreeXPFactor100"": 200, ""boosterTMenXPFactor100"": 300 }");
            Player player = new Player();

            // The JSON gives 25 gold, 5 event gold and an autoLoadCost pair of 0 and 10; after
            // CalculateFinalGold the test expects a base of 25 and a profit of 20.
            player.Gold.Parse_JObject(jo);
            player.XP.Parse_JObject(jo, false);
            player.CalculateFinalGold();
            PersonalReserves reserves = new PersonalReserves();
            reserves.Parse_JObject(jo);

            Assert.Equal(25, player.Gold.Base);
            Assert.Equal(20, player.Gold.Profit);
            Assert.Equal("weekend", player.XP.EventBonusDictionary.Single().Key);
            Assert.Equal(2, player.XP.EventBonusDictionary.Single().Value);
            Assert.Equal("freeXPDays", player.XP.Free.EventBonusDictionary.Single().Key);
            // The per-hundred factors 50, 200 and 300 come back as 0.5, 2 and 3, and the event
            // factor 200 as 2.
            Assert.Equal(new[] { 0.5, 2, 3 }, new[] { reserves.XPBonusPercentage, reserves.FreeXPBonusPercentage, reserves.CrewXPBonusPercentage });
        }

        [Fact]
        public void ChatEscapesAreDecodedAsUtf8()
        {
            // In the verbatim string, each \x escape stays as literal backslash text, the form the
            // converter gives for bytes of 0x80 and up. The expected text shows upper- and
            // lower-case hex both decoded, and "&nbsp;" followed by a space removed.
            JObject jo = new JObject(new JProperty("chat",
                @"<font color=""#DA0400"">Ivan&nbsp;: </font><font color=""#FFFFFF"">\xd0\x9f\xd1\x80\xd0\xb8\xd0\xb2\xD0\xB5\xd1\x82 gg</font>"));

            Assert.Equal(@"<font color=""#DA0400"">Ivan: </font><font color=""#FFFFFF"">Привет gg</font>", jo.GetChat());
        }
    }
}
