/*
 * Parses one replay file into a Replay wrapped in a ReadReplay. An external parser call
 * (WRACalc.GetJsonFromReplay) returns JSON, which is split into datablock_1, an optional
 * three-part datablock_2 and an optional battle-result block. Stages run in a fixed order and fill
 * the shared players list and the replay object as they go. Most stages sit in their own try
 * block, so the first one that throws ends the parse and returns a ReadReplay with no replay, the
 * caught exception and a short stage label. The players list must exist before the recording
 * player is picked, and battle-result vehicle data must be merged before the final pass splits
 * teams, ranks deaths and sets platoons, missions and ratings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WRA;
using System.IO;

namespace WRA
{
	public partial class MainWindow
	{
		/// <summary>
		/// On success this returns ReadReplay(replay, file, null, ""). On failure the replay is
		/// null and the last argument names the stage. Stage timings go to execlist through
		/// matching Start/Stop names, and a stage that throws never reaches its Stop. The method
		/// reads the class's settings, lang and data fields.
		/// </summary>
		private ReadReplay GetReplayFromFile(string file, List<ExecutionTimeItem> execlist)
		{
			// Scratch string that holds a vehicle ID, both in the kill-list loop and in the
			// single-object branch of the vehicles loop.
			string temp;

			Replay replay = new Replay();
			List<Player> players = new List<Player>();
			string json;
			JObject Common,
			Vehicles;
			// Only the datablock_2 path without a battle result fills these lists. They start
			// empty so that the final pass's Contains checks simply find nothing in every other
			// case.
			List<string>
				killed_temp = new List<string>(),
				damaged_temp = new List<string>(),
				spotted_temp = new List<string>(),
				destroyed_temp = new List<string>(),
				achievements_temp = new List<string>();
			// These start as empty objects so that blocks skipped below are still non-null when
			// later code touches them.
			JObject
				block_01_json = new JObject(),
				block_02_json = new JObject(),
				NonVehicle_PlayerStats = new JObject(),
				KillList = new JObject(),
				block_03_battleresult_json = new JObject();
			// Index 0 is datablock_1, 1 is datablock_2, 2 is the battle-result block.
			bool[] blocksAvailable = new bool[3];

			try
			{
				WRALog.WriteInfo(string.Format("Using phalynx parser to parse {0}", file));
				execlist.Start("parser_phalynx");
				// The chat setting passed here is the same one that later decides whether chat is
				// read into the replay.
				json = WRACalc.GetJsonFromReplay(file, true, settings.LoadChatWithReplays);
				execlist.Stop("parser_phalynx");
			}
			catch (Exception e)
			{ return new ReadReplay(null, file, e, "python"); }

			try
			{
				execlist.Start("prepare_parserdata");
				Common = JObject.Parse(json);
				blocksAvailable[0] = CheckJsonForReplayBlock(Common, "datablock_1");
				blocksAvailable[1] = CheckJsonForReplayBlock(Common, "datablock_2");
				blocksAvailable[2] = CheckJsonForReplayBlock(Common, "datablock_battle_result");
				replay.SecondBlockAvailable = blocksAvailable[1];
				replay.BattleResultAvailable = blocksAvailable[2];
				// Nothing can be parsed without datablock_1. This failure is reported with a null
				// exception and only the label.
				if (!blocksAvailable[0]) return new ReadReplay(null, file, null,("python pickle block missing"));
				// The replay counts as incomplete only when both later blocks are missing. Parsing
				// still continues on datablock_1 alone.
				if (!blocksAvailable[1] && !blocksAvailable[2]) replay.IsIncomplete = true;

				// An "error" status is only logged and parsing goes on. A missing "common" object
				// throws and is reported as "parsing json".
				string status = Common["common"]["status"].ToString();
				if (status == "error")
					WRALog.WriteError(string.Format("Error from Phalynx' parser: {0}", Common["common"]["message"].ToString()));

				replay.filename = file;
				FileInfo fileinfo = new FileInfo(file);
				replay.FileSize = fileinfo.Length;
				execlist.Stop("prepare_parserdata");
			}
			catch (Exception e)
			{ return new ReadReplay(null, file, e, "parsing json"); }

			#region chat
			// Any exception here fails the whole parse, not just the chat.
			if (settings.LoadChatWithReplays)
			{
				try
				{
					replay.Chat = Common.GetChat();
				}
				catch (Exception e)
				{ return new ReadReplay(null, file, e, "getting chat"); }
			}
			#endregion

			try
			{
				execlist.Start("parsing_main_blocks");
				block_01_json = JObject.Parse(Common["datablock_1"].ToString());
				if (replay.SecondBlockAvailable)
				{
					// datablock_2 is an array read by position: element 0 holds the recording
					// player's stats, element 1 holds per-player names and clans, and element 2
					// holds the kill list keyed by vehicle ID.
					block_02_json = JObject.Parse(Common["datablock_2"][0].ToString());
					NonVehicle_PlayerStats = JObject.Parse(Common["datablock_2"][1].ToString());
					KillList = JObject.Parse(Common["datablock_2"][2].ToString());
				}
				if (replay.BattleResultAvailable)
				{
					block_03_battleresult_json = JObject.Parse(Common.GetString("datablock_battle_result"));
				}
				execlist.Stop("parsing_main_blocks");
			}
			catch (Exception e)
			{ return new ReadReplay(null, file, e, "parsing datablocks"); }

			try
			{
				// "-" is used when clientVersionFromXml is missing. Non-breaking spaces become
				// plain spaces before GetIntGameVersion converts the text into the numeric version
				// that the player-list and stats calls receive.
				replay.GameVersion = block_01_json.GetStringWithFallback("-", "clientVersionFromXml");
				replay.GameVersion = replay.GameVersion.Replace("\u00a0", " ");
				replay.version = GetIntGameVersion(replay.GameVersion);
			}
			catch (Exception e)
			{ return new ReadReplay(null, file, e, "getting game version"); }

			#region playerlist
			try
			{
				execlist.Start("playerlist");
				// The base list comes from datablock_1 vehicles. The battle-result block, when
				// present, takes precedence over datablock_2 for names, clans and tank IDs.
				players = block_01_json["vehicles"].Children().GetPlayerList(replay.version);
				//first, add non vehicle related data (playernames, ID's, clans)
				if (replay.SecondBlockAvailable && !replay.BattleResultAvailable)
				{
					//second block available (before the bugfix by WG)
					NonVehicle_PlayerStats.Children().UpdatePlayerList(players, lang, replay.version);
				}
				else if (replay.BattleResultAvailable)
				{
					block_03_battleresult_json["players"].Children<JProperty>().UpdatePlayerListFromBattleResultPart(players, lang, replay.version);
					block_03_battleresult_json["vehicles"].Children().UpdateTankIDs(players, data);
				}
				execlist.Stop("playerlist");
			}
			catch (Exception e)
			{ return new ReadReplay(null, file, e, "getting playerlist"); }
			#endregion

			#region parse_block_01
			try
			{
				execlist.Start("block_01");
				replay.Parse_BasicInformation(block_01_json);
				// Parse_BasicInformation supplies only the recording player's name here. It is
				// then replaced by the matching list entry, so later writes through replay.Player
				// change the same object the list holds. No name match throws and reports "db_1
				// non vehicle".
				replay.Player = players.First(x => x.Name == replay.Player.Name);
				replay.Player.IsPlayer = true;
				foreach (Player p in players)
				{
					p.IsPlayerTeam = p.Team == replay.Player.Team;
				}
				execlist.Stop("block_01");
			}
			catch (Exception e)
			{ return new ReadReplay(null, file, e, "db_1 non vehicle"); }
			#endregion

			if (replay.SecondBlockAvailable)
			{
				#region parse block_02 - non vehicle related data
				try
				{
					// These old-format fields are read only when no battle result exists, even if
					// datablock_2 is present.
					if (!replay.BattleResultAvailable)
					{
						execlist.Start("block_02_nonvehicle");
						replay.Player.Parse_2ndBlockPlayerStats(block_02_json);
						replay.Result.ID = block_02_json.GetString("isWinner");
						killed_temp = JsonConvert.DeserializeObject<List<string>>(block_02_json.GetString("killed"));
						// The kill-list loop below runs later and overwrites TanksDestroyed with
						// the "frags" value for every vehicle it lists.
						replay.Player.DamageOut.TanksDestroyed = killed_temp.Count;
						damaged_temp = JsonConvert.DeserializeObject<List<string>>(block_02_json.GetString("damaged"));
						// Killed tanks are subtracted so that only damaged-but-surviving tanks are
						// counted: 5 damaged entries and 2 killed give 3.
						replay.Player.DamageOut.TanksDamaged = damaged_temp.Count - killed_temp.Count;
						spotted_temp = JsonConvert.DeserializeObject<List<string>>(block_02_json.GetString("spotted"));
						replay.Player.DamageOut.TanksSpotted = spotted_temp.Count;
						// heroVehicleIDs and achieveIndices are parallel lists. The final pass
						// looks up a vehicle's index in the first list to pick the achievement at
						// the same index in the second.
						destroyed_temp = JsonConvert.DeserializeObject<List<string>>(block_02_json["heroVehicleIDs"].ToString());
						achievements_temp = JsonConvert.DeserializeObject<List<string>>(block_02_json["achieveIndices"].ToString());
						execlist.Stop("block_02_nonvehicle");
					} 
				}
				catch (Exception e)
				{ return new ReadReplay(null, file, e, "db_2 non vehicle stuff"); }
				#endregion

				#region parse killlist
				try
				{
					if (!replay.BattleResultAvailable)
					{
						execlist.Start("block_02_kills");
						foreach (JToken jtok in KillList.Children())
						{
							// Each child is a property keyed by vehicle ID. Its value holds the
							// frag count.
							JObject kills = JObject.Parse(((JProperty)jtok).First.ToString());
							temp = jtok.ToString();
							// This takes the text between the first two quotes of the property's
							// string form. For "12345": {...} the second quote is at index 6, so
							// Substring(1, 5) yields 12345.
							temp = temp.Substring(1, temp.IndexOf("\"", 1)-1);
							// No player with that vehicle ID makes First throw, which fails the
							// parse as "db_2 kills".
							players.First(x => x.Tank.VehicleID == temp).DamageOut.TanksDestroyed = kills.GetDouble("frags");
						}
						execlist.Stop("block_02_kills");
					}
				}
				catch (Exception e)
				{ return new ReadReplay(null, file, e, "db_2 kills"); }
			#endregion			
			}

			#region parse block_03
			if (replay.BattleResultAvailable)
			{
				// temp_json is declared outside the try so the avatars region can use it after
				// this block returns successfully.
				JObject temp_json;
				try
				{
					execlist.Start("block_03_common");
					temp_json = JObject.Parse(Common["datablock_battle_result"].ToString());
					// Parse_CommonPart has to run first, because it sets the WinnerTeam that the
					// result and IsWinner values below rely on.
					replay.Parse_CommonPart(JObject.Parse(temp_json.GetString("common")));
					replay.Battle.UniqueID = temp_json.GetString("arenaUniqueID");

					// The result code is "0" when WinnerTeam is 0, "1" when it equals the
					// recording player's team, and "-1" otherwise.
					if (replay.Battle.WinnerTeam == 0)
						replay.Result.ID = "0";
					else if (replay.Battle.WinnerTeam == players.First(x => x.Name == replay.Player.Name).Team)
						replay.Result.ID = "1";
					else
						replay.Result.ID = "-1";

					for (int i = 0; i < players.Count; i++)
					{
						players[i].IsWinner = players[i].Team == replay.Battle.WinnerTeam;
					}

					#region bots
					// Each bot entry's value is an array whose second element is the bot's name.
					// That name must match a listed player, or First throws.
					if (temp_json["common"]["bots"] != null && temp_json["common"]["bots"].HasValues)
					{
						JObject bots = JObject.Parse(temp_json["common"]["bots"].ToString());
						foreach (JProperty jtok in bots.Children<JProperty>())
						{
							string botname = jtok.Value[1].ToString();
							players.First(x => x.Name == botname).IsBot = true;
						}
					}
					#endregion
					execlist.Stop("block_03_common");
				}
				catch (Exception e)
				{ return new ReadReplay(null, file, e, "db_battleresult common"); }

				#region vehicleinfo
				try
				{
					execlist.Start("block_03_vehicles");
					// Vehicles are keyed by vehicle ID. A value is either an array with one object
					// per tank the player drove, or a single object.
					Vehicles = JObject.Parse(Common["datablock_battle_result"]["vehicles"].ToString());

					foreach (JProperty jProp in Vehicles.Children<JProperty>())
					{
						if (jProp.Value.Type == JTokenType.Array)
						{
							// cnt numbers the array entries from 1. Only entry 1 sets VehicleID,
							// base stats and achievements, while every entry fills the RampageTank
							// slot with that number.
							int cnt = 1;
							foreach (JObject vehicleInfo in jProp.Value.Children<JObject>())
							{
								string accountDBID = vehicleInfo.GetString("accountDBID");
								Player player = new Player();
								// The player is matched by accountDBID first and then by vehicle
								// ID. If neither matches, a warning is logged and the values go
								// into a fresh Player that is never added to the list.
								if (players.Any(x => x.AccountDBID == accountDBID))
									player = players.First(x => x.AccountDBID == accountDBID);
								else
								{
									if (players.Any(x => x.Tank.VehicleID == jProp.Name))
										player = players.First(x => x.Tank.VehicleID == jProp.Name);
									else
									{
										WRALog.WriteWarning(string.Format("Could not find player by accountDBID/TankID with {0}", jProp.Name));
									}
								}

								//Tanks Nr. 2+ shouldn't contain achievements 
								if (cnt == 1)
								{
									player.Tank.VehicleID = jProp.Name;
									player.Parse_Stats(vehicleInfo);

									// An achievement ID the player already holds is not added
									// again.
									List<string> achvs = JsonConvert.DeserializeObject<List<string>>(vehicleInfo["achievements"].ToString());
									foreach (string temp_int in achvs)
									{
										Achievement achv = new Achievement(temp_int, lang);
										if (!player.Achievements.Any(x => x.ID == achv.ID))
											player.Achievements.Add(achv);
									}
								}
								RampageTank rTank = player.GetRampageTank(cnt);

								rTank.ID = cnt.ToString();
								rTank.CapPoints = vehicleInfo.GetDouble("capturePoints");
								rTank.DeathReasonID = vehicleInfo.GetString("deathReason");
								rTank.DecapPoints = vehicleInfo.GetDouble("droppedCapturePoints");
								rTank.DistanceMoved = vehicleInfo.GetDouble("mileage");
								rTank.RolloutCount = vehicleInfo.GetDouble("rolloutsCount");
								rTank.DeathCount = vehicleInfo.GetDouble("deathCount");
								rTank.VictoryPoints = vehicleInfo.GetDouble("winPoints");
								rTank.FlagsDelivered = vehicleInfo.GetDouble("flagCapture");
								rTank.LifeTime = vehicleInfo.GetTimeSpan("lifeTime");

								rTank.Credits.Parse_JObject(vehicleInfo);
								rTank.DamageIn.Parse_JObject(vehicleInfo);
								rTank.DamageOut.Parse_JObject(vehicleInfo);
								rTank.Gold.Parse_JObject(vehicleInfo);
								rTank.XP.Parse_JObject(vehicleInfo, player.IsPremium);

								// The numeric typeCompDescr is mapped to a tank ID through data.
								// That tank ID is needed to fill the tank info, which in turn
								// gives the nation's numeric ID for the nation lookup.
								int compTypeDescr = Convert.ToInt32(vehicleInfo["typeCompDescr"]);
								rTank.Tank.ID = data.GetTankIDFromTypeCompDescr(compTypeDescr);
								rTank.Tank.UpdateTankInfo(data);
								rTank.Tank.Nation.ID = data.GetNationIDFromNumericID(rTank.Tank.Nation.NumID);

								cnt++;
							}
						}
						else
						{
							// This branch matches the other way round from the array case: vehicle
							// ID first, then accountDBID. Here a player with neither match makes
							// First throw and fails the vehicles stage.
							JObject vehicleInfo = (JObject)jProp.Value;
							temp = jProp.Name;
							string accountdbid = vehicleInfo.GetString("accountDBID");
							bool exists = players.Any(x => x.Tank.VehicleID == temp);
							Player player = new Player();
							if (exists)
								player = players.First(x => x.Tank.VehicleID == temp);
							else
								player = players.First(x => x.AccountDBID == accountdbid);
							player.Tank.VehicleID = temp;
							player.Parse_Stats(vehicleInfo);

							List<string> achvs = JsonConvert.DeserializeObject<List<string>>(vehicleInfo["achievements"].ToString());
							foreach (string temp_int in achvs)
							{
								Achievement achv = new Achievement(temp_int, lang);
								if (!player.Achievements.Any(x => x.ID == achv.ID))
									player.Achievements.Add(achv);
							}
						}
					}
					execlist.Stop("block_03_vehicles");
				}
				catch (Exception e)
				{ return new ReadReplay(null, file, e, ",db_battleresult vehicles"); }
				#endregion

				#region avatars
				// Keys are accountDBIDs. Combat-reserve damage, damaged count and kills are stored
				// on the matching player, and unknown IDs are only logged.
				if (temp_json.ExistsAndHasValue("avatars"))
					foreach (JToken jtok in temp_json["avatars"])
					{
						JProperty jProp = (JProperty)jtok;
						{
							string accountDBID = jProp.Name;
							JObject avatarInfo = (JObject)jProp.Value;

							if (players.Any(x => x.AccountDBID == accountDBID))
							{
								Player p = players.First(x => x.AccountDBID == accountDBID);
								p.DamageOut.Damage_CombatReserve = avatarInfo.GetDouble("avatarDamageDealt");
								p.DamageOut.Damaged_CombatReserve = avatarInfo.GetDouble("avatarDamaged");
								p.DamageOut.Kills_CombatReserve = avatarInfo.GetDouble("avatarKills");
								p.DamageOut.AvatarTotalDamaged = avatarInfo.GetDouble(0, "totalDamaged");
							}
							else
							{
								WRALog.WriteWarning(string.Format("Player with accountDBID {0} from battleresult/avatars not found in player list", accountDBID));
							}
						}
					}
				#endregion

				#region block_03_personal
				try
				{
					execlist.Start("block_03_personal");
					// More than 4 children means "personal" is itself the recording player's stats
					// object. Otherwise it holds one entry per tank, keyed by tank ID, plus an
					// "avatar" entry, and the first entry's value stands in for the player's
					// stats.
					if (Common["datablock_battle_result"]["personal"].Children().Count() > 4)
						Vehicles = JObject.Parse(Common["datablock_battle_result"]["personal"].ToString());
					else
					{
						Vehicles = JObject.Parse(Common["datablock_battle_result"]["personal"].First.First.ToString());
						int cnt = 1;
						foreach (JProperty jProp in Common["datablock_battle_result"]["personal"].Children<JProperty>())
						{
							if (jProp.Name != "avatar")
							{
								JObject vehicleinfo = (JObject)jProp.Value;
								String tankid = jProp.Name;

								// Tank slots are numbered from 1 in property order, and "avatar"
								// is skipped.
								RampageTank rTank = replay.Player.GetRampageTank(cnt);
								rTank.ID = tankid;
								rTank.CapPoints = vehicleinfo.GetDouble("capturePoints");
								rTank.DeathCount = vehicleinfo.GetDouble("deathCount");
								rTank.DeathReasonID = vehicleinfo.GetString("deathReason");
								rTank.DecapPoints = vehicleinfo.GetDouble("droppedCapturePoints");
								rTank.DistanceMoved = vehicleinfo.GetDouble("mileage");
								rTank.RolloutCount = vehicleinfo.GetDouble("rolloutsCount");
								rTank.VictoryPoints = vehicleinfo.GetDouble("winPoints");
								rTank.FlagsDelivered = vehicleinfo.GetDouble("flagCapture");
								rTank.LifeTime = vehicleinfo.GetTimeSpan("lifeTime");

								rTank.Credits.Parse_JObject(vehicleinfo);
								rTank.DamageIn.Parse_JObject(vehicleinfo);
								rTank.DamageOut.Parse_JObject(vehicleinfo);
								rTank.Gold.Parse_JObject(vehicleinfo);
								rTank.XP.Parse_JObject(vehicleinfo, replay.Player.IsPremium);

								// Each popup is read as a pair. Key "295" sets this tank's
								// MarksOnGun from the pair's last element, and for the first tank
								// it also sets the player's MarksOnGun.
								foreach (JToken jtoken in vehicleinfo["dossierPopUps"].Children())
								{
									string popupkey = jtoken.First.ToString();
									if (popupkey == "295")
									{
										rTank.MarksOnGun.ID = Convert.ToDouble(jtoken.Last.ToString());
										rTank.MarksOnGun.Name = lang.GetMarksOnGunName(rTank.MarksOnGun.ID);

										if (cnt == 1)
										{
											replay.Player.MarksOnGun.ID = Convert.ToDouble(jtoken.Last.ToString());
											replay.Player.MarksOnGun.Name = lang.GetMarksOnGunName(replay.Player.MarksOnGun.ID);
										}
									}
								}

								int compTypeDescr = Convert.ToInt32(vehicleinfo["typeCompDescr"]);
								rTank.Tank.ID = data.GetTankIDFromTypeCompDescr(compTypeDescr);
								rTank.Tank.UpdateTankInfo(data);
								rTank.Tank.Nation.ID = data.GetNationIDFromNumericID(rTank.Tank.Nation.NumID);

								cnt++;
							}
						}
					}
					// Vehicles is either the whole personal object or the first tank's entry,
					// depending on the branch above.
					replay.Player.Parse_Stats(Vehicles);
					// An entry is either an [id, value] pair (HasValues) or a bare id. marksOnGun
					// pairs set MarksOnGun directly and markOfMastery is skipped. Other ids are
					// matched against lang by numeric or text ID, and ids without a match are
					// dropped.
					foreach (JToken jtoken in Vehicles["achievements"].Children())
					{
						if (jtoken.HasValues)
						{
							if (jtoken.First.ToString() == "marksOnGun")
							{
								replay.Player.MarksOnGun.ID = Convert.ToDouble(jtoken.Last.ToString());
								replay.Player.MarksOnGun.Name = lang.GetMarksOnGunName(replay.Player.MarksOnGun.ID.ToString());
								continue;
							}
							if (jtoken.First.ToString() == "markOfMastery")
								continue;
							Achievement achv = new Achievement();
							string id = jtoken.First.ToString();
							int numId;
							bool numericalid = int.TryParse(id, out numId);
							if (lang.Lang_Achievements.Any(x => ((numericalid && x.ID_Numerical == id) || (!numericalid && x.ID == id))))
							{
								Lang_Achievement la = numericalid ? lang.Lang_Achievements.First(x => x.ID_Numerical == id) : lang.Lang_Achievements.First(x => x.ID == id);
								achv.ID = la.ID;
								// The value from the pair is kept only when the localized name has
								// a "{0}" placeholder to show it. Otherwise it is 0.
								achv.NumericalValue = la.Name.Contains("{0}") ? Convert.ToDouble(jtoken.Last.ToString()) : 0;
								achv.NumericalID = Convert.ToDouble(la.ID_Numerical);
								achv.Name = lang.GetAchievementName(achv);
								if (
									!replay.Player.Achievements.Any(x => x.ID == achv.ID)
									&& achv.ID != "markOfMastery"
									&& achv.ID != "marksOnGun"
									)
									replay.Player.Achievements.Add(achv);
							}
						}
						else
						{
							Achievement achv = new Achievement();
							string id = jtoken.ToString();
							int numId;
							bool numericalid = int.TryParse(id, out numId);
							if (lang.Lang_Achievements.Any(x => ((numericalid && x.ID_Numerical == id) || (!numericalid && x.ID == id))))
							{
								Lang_Achievement la = numericalid ? lang.Lang_Achievements.First(x => x.ID_Numerical == id) : lang.Lang_Achievements.First(x => x.ID == id);
								achv.ID = la.ID;
								achv.NumericalValue = 0;
								achv.NumericalID = Convert.ToDouble(la.ID_Numerical);
								achv.Name = lang.GetAchievementName(achv);
								if (
									!replay.Player.Achievements.Any(x => x.ID == achv.ID)
									&& achv.ID != "markOfMastery"
									&& achv.ID != "marksOnGun"
									)
									replay.Player.Achievements.Add(achv);
							}
						}
					}
					// Popups go through the same lookup as achievements. The ID check means an
					// achievement found in both lists is added only once.
					foreach (JToken jtoken in Vehicles["dossierPopUps"].Children())
					{
						Achievement achv = new Achievement();
						string id = jtoken.First.ToString();
						int numId;
						bool numericalid = int.TryParse(id, out numId);
						if (lang.Lang_Achievements.Any(x => ((numericalid && x.ID_Numerical == id) || (!numericalid && x.ID == id))))
						{
							Lang_Achievement la = numericalid ? lang.Lang_Achievements.First(x => x.ID_Numerical == id) : lang.Lang_Achievements.First(x => x.ID == id);
							achv.ID = la.ID;
							achv.NumericalValue = la.Name.Contains("{0}") ? Convert.ToDouble(jtoken.Last.ToString()) : 0;
							achv.NumericalID = Convert.ToDouble(la.ID_Numerical);
							achv.Name = lang.GetAchievementName(achv);
							if (!replay.Player.Achievements.Any(x => x.ID == achv.ID)
								&& achv.ID != "markOfMastery"
								&& achv.ID != "marksOnGun")
								replay.Player.Achievements.Add(achv);
						}
					}

					if (Vehicles.ExistsAndHasValue("questsProgress"))
					{
						GetMissionsFromList(Vehicles["questsProgress"].Children(), replay);
					}

					// In the per-tank layout, quests are also read from the last property's value,
					// when that value has questsProgress.
					if (Common["datablock_battle_result"]["personal"].Children().Count() <= 4)
					{
						if (Common["datablock_battle_result"]["personal"].Last.First["questsProgress"] != null)
							GetMissionsFromList(Common["datablock_battle_result"]["personal"].Last.First["questsProgress"].Children(), replay);
					}
					execlist.Stop("block_03_personal");
				}
				catch (Exception e)
				{ return new ReadReplay(null, file, e, "db_battleresult player stuff"); }
				#endregion

				#region details
				try
				{
					execlist.Start("block_03_details");
					// details is taken from the same personal object chosen above, not from the
					// vehicles block.
					Vehicles = JObject.Parse(Vehicles["details"].ToString());

					foreach (JToken jtoken in Vehicles.Children())
					{
						JObject details = JObject.Parse(jtoken.First.ToString());
						string tankID = details.GetString("tankID");
						// Each details entry must name a tankID that a listed player has, or First
						// throws. Every engaged tank ID is added to the recording player's list
						// only once.
						players.First(x => x.Tank.VehicleID == tankID).Parse_PlayerAction(details, replay.GameVersion);
						if (!replay.Player.EngagedTanks.Contains(tankID))
							replay.Player.EngagedTanks.Add(tankID);
					}
					execlist.Stop("block_03_details");
				}
				catch (Exception e)
				{ return new ReadReplay(null, file, e, "db_battleresult details"); }
				#endregion
			}
			#endregion

			#region final stuff
			try
			{
				execlist.Start("finalstuff");
				for (int i = 0; i < players.Count; i++)
				{
					#region kill / spot / rams
					// The killer is the player whose vehicle ID equals KillerID. The killer is
					// flagged when it also killed the recording player. Players without a killer
					// get an empty Player, so Killer is set for every player after this loop.
					if (players[i].HasKiller())
					{
						Player killer_temp = players.First(x => x.Tank.VehicleID == players[i].KillerID);
						killer_temp.IsPlayerKiller = replay.Player.KillerID == killer_temp.Tank.VehicleID;
						players[i].Killer = killer_temp;
					}
					else
						players[i].Killer = new Player();

					// A player named Alpha with clan ABC becomes "Alpha [ABC]". Without a clan the
					// name stays as it is.
					players[i].Name_WoTFormat = string.IsNullOrWhiteSpace(players[i].Clan) ? players[i].Name : string.Format("{0} [{1}]", players[i].Name, players[i].Clan);
					players[i].CalculateFinalValues();
					// The rampage tanks' final values depend on the player's premium flag.
					players[i].GetRampageTanks().ForEach(x => x.CalculateFinalValues(players[i].IsPremium));
					#endregion

					#region final results
					// The actions and hero achievements stored in the temp lists apply only to the
					// datablock_2-only format.
					if (replay.SecondBlockAvailable && !replay.BattleResultAvailable)
					{
						if (
							(killed_temp.Contains(players[i].Tank.VehicleID))
						)
							players[i].Tank.PlayerAction.Destroyed = true;
						if (
							(damaged_temp.Contains(players[i].Tank.VehicleID))
						)
							players[i].Tank.PlayerAction.Damaged = true;
						if (
							(spotted_temp.Contains(players[i].Tank.VehicleID))
						)
							players[i].Tank.PlayerAction.Spotted = true;
						if (
							(destroyed_temp.Contains(players[i].Tank.VehicleID))
						)
							players[i].Achievements.Add(new Achievement(achievements_temp[destroyed_temp.IndexOf(players[i].Tank.VehicleID)], lang));
					}
					#endregion

					players[i].Achievements = players[i].Achievements.OrderBy(x => x.ID).ToList();
					players[i].EventCount = players[i].GetEventCount();

					players[i].MissionCount = players[i].Missions.Count;

					#region splitting players
					// Team 1 goes to Team01 and every other team value goes to Team02.
					if (players[i].Team == 1)
						replay.Team01.Add(players[i]);
					else
						replay.Team02.Add(players[i]);
					#endregion
				}

				int cntr = 1;
				// Dead players from both teams are ranked by LifeTime, earliest death first.
				// Lifetimes 120, 45 and 300 give positions 2, 1 and 3.
				foreach (Player p in replay.Team01.Union(replay.Team02).Where(x => !x.IsAlive).OrderBy(x => x.LifeTime))
				{
					p.DeathPosition_Total = cntr;
					cntr++;
				}

				cntr = 1;
				// The same ranking is then restarted at 1 within each team.
				foreach (Player p in replay.Team01.Where(x => !x.IsAlive).OrderBy(x => x.LifeTime))
				{
					p.DeathPosition_Team = cntr;
					cntr++;
				}
				cntr = 1;
				foreach (Player p in replay.Team02.Where(x => !x.IsAlive).OrderBy(x => x.LifeTime))
				{
					p.DeathPosition_Team = cntr;
					cntr++;
				}

				// Pre-battle IDs are handled before platoons are set, and the replay's own platoon
				// is set after both teams.
				HandlePreBattleIDs(replay.Team01);
				HandlePreBattleIDs(replay.Team02);

				WRACalc.SetPlatoons(replay.Team01);
				WRACalc.SetPlatoons(replay.Team02);
				replay.SetPlatoon();

				// The counts are taken here because the killer, sort and hero-achievement steps
				// above have already finished changing the achievement lists.
				replay.Team02.ForEach(x => x.AchievementCount = x.Achievements.Count);
				replay.Team01.ForEach(x => x.AchievementCount = x.Achievements.Count);

				#region personal missions
				// If a completed mission matches a primary personal mission, that mission is
				// removed from the list and the primary is marked done. A further match on a
				// secondary ID also marks the secondary done and removes that mission.
				if (lang.Lang_PersonalMissions.Any(x => replay.Player.Missions.Any(y => y.ID == x.ID)))
				{
					string id = replay.Player.Missions.First(x => lang.Lang_PersonalMissions.Any(y => y.ID == x.ID)).ID;
					replay.Player.Missions.Remove(replay.Player.Missions.First(x => lang.Lang_PersonalMissions.Any(y => y.ID == x.ID)));
					CopyPersonalMissionInfo(replay.Player.PersonalMission, lang.Lang_PersonalMissions.First(x => x.ID == id));
					replay.Player.PersonalMission.Primary.Done = true;
					if (replay.Player.Missions.Any(x => lang.Lang_PersonalMissions.Any(y => y.SecondaryID == x.ID)))
					{
						replay.Player.PersonalMission.Secondary.Done = true;
						replay.Player.Missions.Remove(replay.Player.Missions.First(x => lang.Lang_PersonalMissions.Any(y => y.SecondaryID == x.ID)));
					}

					// Literal backslash-n sequences in the condition text are turned into real
					// line breaks.
					replay.Player.PersonalMission.Primary.Conditions = replay.Player.PersonalMission.Primary.Conditions.Replace("\\n", "\n");
					replay.Player.PersonalMission.Secondary.Conditions = replay.Player.PersonalMission.Secondary.Conditions.Replace("\\n", "\n");
				}
				else if (lang.Lang_PersonalMissions.Any(x => replay.Player.Missions.Any(y => y.ID == x.SecondaryID)))
				{
					// case: only add. PM completed, add not (add PM completion is not notified)
					string id = replay.Player.Missions.First(x => lang.Lang_PersonalMissions.Any(y => y.SecondaryID == x.ID)).ID;
					replay.Player.Missions.Remove(replay.Player.Missions.First(x => lang.Lang_PersonalMissions.Any(y => y.SecondaryID == x.ID)));
					// The main mission is found by swapping "_add" for "_main" in the secondary's
					// ID, so some_add becomes some_main.
					CopyPersonalMissionInfo(replay.Player.PersonalMission, lang.Lang_PersonalMissions.First(x => x.ID == id.Replace("_add", "_main")));
					replay.Player.PersonalMission.Primary.Done = true;
					replay.Player.PersonalMission.Secondary.Done = true;
					replay.Player.PersonalMission.IsImproved = true; //set this true, because primary mission is already finished, so the add missions can't be main missions 

					replay.Player.PersonalMission.Primary.Conditions = replay.Player.PersonalMission.Primary.Conditions.Replace("\\n", "\n");
					replay.Player.PersonalMission.Secondary.Conditions = replay.Player.PersonalMission.Secondary.Conditions.Replace("\\n", "\n");
				}
				#endregion

				// An enemy clan is looked up for battle types listed in
				// BattleTypeIDsWithEnemyTeam, or for type "9" when the first Team02 player has a
				// clan. Game modes starting with "fallout" are skipped.
				if (WRAStatic.BattleTypeIDsWithEnemyTeam.Contains(replay.Battle.TypeID) || (replay.Battle.TypeID == "9" && !string.IsNullOrWhiteSpace(replay.Team02[0].Clan)))
				{
					if (!replay.GameMode.ID.StartsWith("fallout"))
					{
						replay.Battle.EnemyClan = GetEnemyClanTag(replay.Player.Team, replay.Team01, replay.Team02);
					}
				}


				#region rampage
				// For rampage replays, each non-bot player's main tank is set to slot 1 before
				// totals and final damage are computed. The flag passed to the totals update tells
				// whether the player is someone other than the recording player.
				if (replay.IsRampageReplay())
				{
					foreach (Player p in players)
					{
						if (!p.IsBot)
						{
							p.SetMainTankOfPlayer(1);
							WRARampage.HandleUpdateOfTotalRampageStats(p, p.AccountDBID != replay.Player.AccountDBID);
							p.CalculateFinalDamageIn();
							p.CalculateFinalDamageOut();
						}
					}
				}
				#endregion
				replay.UpdateInfo(data);
				replay.UpdateLang(lang);

				// The value 1 is passed when the recording player won and 0 otherwise.
				replay.Ratings = new Ratings(replay, replay.Player.IsWinner ? 1 : 0, 1, data);

				execlist.Stop("finalstuff");
			}
			catch (Exception e)
			{ return new ReadReplay(null, file, e, "finishing things up"); }
			#endregion
			// An empty label together with a null exception marks success.
			return new ReadReplay(replay, file, null, "");
		}
	}
}
