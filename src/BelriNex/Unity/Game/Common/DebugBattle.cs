/*
 * A Unity component for testing battles from the inspector, where each Button attribute names a
 * method of this class to run. Army settings go from the serializable Army block through Units,
 * Levels and the spell arrays into MakeWeapons, and the resulting Weapon array feeds
 * DebugBotWrapper instances or an Attacker for a live test fight. Batch tests are coroutines: a
 * BotsHandler plays its wrappers one at a time across frames, builds histograms, and TestBots
 * turns them into the text kept in _lastReport. Player lists come from UsersHunter, which gathers
 * clan members into StoredData, and Start copies them into UsersToSee once StoredData is present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;
using City = BelriNex.Model.User.City;

namespace BelriNex.Unity.Game.Common
{
	public class DebugBattle : MonoBehaviour
	{
		/// <summary>
		/// Passed to the single-bot wrappers made by RunBot and RunUntilStarsRoutine; the batch
		/// wrappers built by BotsHandler are created without it.
		/// </summary>
		public TestParams TestParams = new TestParams {RandomSeed = 179};
		/// <summary>
		/// Number of bots per batch, which means per defender in the tier runs.
		/// </summary>
		public int BotsCnt = 100;
		/// <summary>
		/// How many players Select keeps from a tier in RunTierBots and RunAllBots.
		/// </summary>
		public int UsersToAttack = 30;

		[Button("RunBot")] public bool BotAttack;
		public TestUntilResult TestForResult;
		[Button("RunBots")] public bool TestBot;
		[Button("RunTierBots")] public bool TierTestBot;
        
		[Space(10), Button("RunAllBots")] public bool TestAll;

		[Space(10), Button("Replay")] public bool ShowReplay;
		public UsersToSee Users;
		public Army CustomArmy;

		[Space(15), Button("StartFight")] public bool Fight;

		public UsersHunter Hunter;

		/// <summary>
		/// Set at the end of every TestBots(BotsHandler, ...) run. TestAllBots reads it after each
		/// defender so it can log the result itself, even though that run was told not to log.
		/// </summary>
		private string _lastReport;

		#region Test until

		[Serializable]
		public class TestUntilResult
		{
			public int Stars;
			[Button("RunUntilStars")] public bool RunForResult;
			public int Attempts = 100;
		}

		#endregion

		#region See Users

		[Serializable]
		public class UsersToSee
		{
			public int Tier = 5;

			[Button("PrevUser")] public bool ShowPrevUser;
			[Button("NextUser")] public bool ShowNextUser;
			[Button("RandomUser")] public bool ShowRandomUser;
			[Button("LastUser")] public bool ShowLastUser;

			public string[] UsersTier1 { get; set; }
			public string[] UsersTier2 { get; set; }
			public string[] UsersTier3 { get; set; }
			public string[] UsersTier4 { get; set; }
			public string[] UsersTier5 { get; set; }
			public string[] UsersTier6 { get; set; }
			public string[] UsersTier7 { get; set; }
			public string[] UsersTier8 { get; set; }
			public string[] UsersTier9 { get; set; }
			public string[] UsersTier10 { get; set; }

			/// <summary>
			/// Awaiting from the moment Show sends a profile request until its callback runs.
			/// TestBotsOnUser polls this to wait for the defender.
			/// </summary>
			public State CurrentState { get; private set; }

			/// <summary>
			/// Maps a tier to the index last shown in it. A missing key means nothing has been
			/// shown for that tier yet.
			/// </summary>
			readonly Dictionary<int, int> _poss = new Dictionary<int, int>();
			/// <summary>
			/// The last id requested, which ShowLast shows again.
			/// </summary>
			private ObjectId _last;

			public enum State
			{
				Idle,
				Awaiting
			}

			private string[] Users()
			{
				return Users(Tier);
			}

			/// <summary>
			/// Tiers outside 1 to 10 throw ArgumentException. An array is null until Update has
			/// filled it.
			/// </summary>
			private string[] Users(int tier)
			{
				switch (tier)
				{
					case 1:
						return UsersTier1;
					case 2:
						return UsersTier2;
					case 3:
						return UsersTier3;
					case 4:
						return UsersTier4;
					case 5:
						return UsersTier5;
					case 6:
						return UsersTier6;
					case 7:
						return UsersTier7;
					case 8:
						return UsersTier8;
					case 9:
						return UsersTier9;
					case 10:
						return UsersTier10;
					default:
						throw new ArgumentException();
				}
			}

			public void ShowUser(string user)
			{
				Show(user.ToObjectId());
			}

			/// <summary>
			/// The profile arrives in Show(User), which displays it and sets the state back to
			/// Idle.
			/// </summary>
			public void Show(ObjectId userId)
			{
				Share.Client.Info.RequestUserProfile(userId, Show);
				CurrentState = State.Awaiting;
				_last = userId;
			}

			/// <summary>
			/// Damage display is switched off before the profile is shown.
			/// </summary>
			void Show(User u)
			{
				Share.PrimaryScenes.SeeUser.WithDamages = false;
				Share.PrimaryScenes.ShowSeeUser(u.Id, u);
				CurrentState = State.Idle;
			}

			/// <summary>
			/// The first call for a tier shows index 0 and returns false. Later calls step forward
			/// and return true when the index wraps back to 0. For example, with 3 users the
			/// positions run 0, 1, 2 and then 0, and that fourth call returns true.
			/// </summary>
			public bool ShowNext()
			{
				var users = Users();
				int pos;
				var done = false;
				if (_poss.TryGetValue(Tier, out pos))
				{
					pos = (pos + 1)%users.Length;
					if (pos == 0)
						done = true;
				}
				else
					pos = 0;

				ShowUser(users[pos]);
				_poss[Tier] = pos;
				return done;
			}

			/// <summary>
			/// Length is added before subtracting 1 so the modulus never goes negative: from
			/// position 0 with 4 users, (0 + 4 - 1) % 4 gives 3. The first call for a tier shows
			/// index 0.
			/// </summary>
			public void ShowPrev()
			{
				var users = Users();
				int pos;
				if (_poss.TryGetValue(Tier, out pos))
				{
					pos = (pos + users.Length - 1)%users.Length;
				}
				else
					pos = 0;

				ShowUser(users[pos]);
				_poss[Tier] = pos;
			}

			public void ShowRandom()
			{
				var users = Users();
				// The global:: prefix is needed because inside this namespace the name Common
				// would resolve to BelriNex.Unity.Game.Common.
				ShowUser(users[global::Common.Nexus.Random.Next(users.Length)]);
			}

			public void ShowLast()
			{
				// Falls back to a random player when _last is Bad or None.
				if (_last == ObjectId.Bad || _last == ObjectId.None)
					ShowRandom();
				else
					Show(_last);
			}

			public int Count()
			{
				return Users().Length;
			}

			/// <summary>
			/// Random entries are removed until cnt remain, and the survivors keep their original
			/// order. For example, 10 ids with cnt 3 means 7 removals. A tier with cnt or fewer
			/// players is returned whole.
			/// </summary>
			public List<ObjectId> Select(int tier, int cnt)
			{
				var rntUsers = Users(tier).ToList();
				while (rntUsers.Count > cnt)
				{
					rntUsers.RemoveAt(UnityEngine.Random.Range(0, rntUsers.Count));
				}
				return rntUsers.Select(ObjectIdUtils.ToObjectId).ToList();
			}

			/// <summary>
			/// Rebuilds all ten tier arrays from infos and skips invalid entries. A valid entry's
			/// Tier must be between 1 and 10, because Tier - 1 indexes the ten lists. Null or empty
			/// input leaves the current arrays as they are.
			/// </summary>
			public void Update(List<PlayerInfo> infos)
			{
				if (infos == null || infos.Count == 0)
					return;

				var byTier = new List<List<string>>();
				for (var i = 0; i < 10; i++)
					byTier.Add(new List<string>());

				foreach (var playerInfo in infos)
				{
					var p = playerInfo;
					if (!p.Valid)
						continue;

					byTier[p.Tier - 1].Add(p.Id.ToString());
				}

				UsersTier1 = byTier[0].ToArray();
				UsersTier2 = byTier[1].ToArray();
				UsersTier3 = byTier[2].ToArray();
				UsersTier4 = byTier[3].ToArray();
				UsersTier5 = byTier[4].ToArray();
				UsersTier6 = byTier[5].ToArray();
				UsersTier7 = byTier[6].ToArray();
				UsersTier8 = byTier[7].ToArray();
				UsersTier9 = byTier[8].ToArray();
				UsersTier10 = byTier[9].ToArray();
			}
		}

		#endregion

		#region Army

		[Serializable]
		public class ArmyPresets
		{
			[Button("GiantsOnly")] public bool Giants;
			[Button("GiantsAndThieves")] public bool GiantsThieves;
			[Button("GiantsKamiAndThieves")] public bool GiantsKamiThieves;
			[Button("GiantsAndMelee")] public bool MeleeGiants;

			[Button("AirOnly")] public bool Air;
			[Button("AirAndTitans")] public bool AirTitans;
			[Button("AirAndThieves")] public bool AirThieves;
			[Button("AirTitansKamiAndMelee")] public bool AirTitansKamiMelee;
			[Button("AirTitansAndThieves")] public bool AirTitansThieves;

			[Button("MeleeOnly")] public bool Melee;
			[Button("ArchersOnly")] public bool Archers;
			[Button("MeleeAndThieves")] public bool MeleeThieves;

			[Button("Wave3_1")] public bool Wave310;
			[Button("Wave3_2")] public bool Wave320;
			[Button("Wave3_3")] public bool Wave330;
			[Button("Wave3_4")] public bool Wave340;
		}

		[Serializable]
		public class Army
		{
			public ArmyPresets Presets;
			/// <summary>
			/// The total unit weight that the preset methods share out, with unit weights as
			/// defined by ArmyUnits.TotalW.
			/// </summary>
			public int Capacity = 80;
			public ArmyType ArmyType = ArmyType.Custom;
			public bool UseUsersResearch = true;

			public ArmyUnits CustomArmy = new ArmyUnits
			{
				Giant = 5,
				Thief = 80,
				Kami = 5,
			};

			public RobotArmyUnits RobotArmy = new RobotArmyUnits
			{
				TutorialHelicopterClone = 15,
				Piranya = 2,
				Robopila = 30,
			};

			public ArmyUnits ArmyLevels = new ArmyUnits
			{
				Melee = 1,
				Archer = 1,
				Giant = 1,
				Thief = 1,
				Kami = 1,
				Air = 1,
				Giro = 1,
				Healer = 1,
				Dragon = 1,
			};

			public RobotArmyUnits RobotLevels = new RobotArmyUnits
			{
				TutorialHelicopterClone = 2,
				Piranya = 2,
				Clipper = 1,
				Mehastraj = 1,
				Robopila = 1,
			};

			public Spells ArmySpells = new Spells
			{
				Shell = 0,
				Medkit = 0,
				AoE = 0,
			};

			public Spells SpellLevels = new Spells
			{
				Shell = 2,
				Medkit = 1,
				AoE = 1,
			};

			/// <summary>
			/// Robot types return RobotArmy's 16-slot array. UserArmy returns null, which makes
			/// MakeWeapons fall back to the logged-in city's own weapons.
			/// </summary>
			public int[] Units()
			{
				if (ArmyTypeUtils.IsRobot(ArmyType))
					return RobotArmy.ToArray();

				return ArmyType == ArmyType.UserArmy ? null : CustomArmy.ToArray();
			}

			/// <summary>
			/// Order matters here. Robot types always use RobotLevels. Otherwise UseUsersResearch
			/// takes precedence, even for UserArmy, and only after that do the manual ArmyLevels
			/// apply.
			/// </summary>
			public int[] Levels()
			{
				if (ArmyTypeUtils.IsRobot(ArmyType))
					return RobotLevels.ToArray();

				if (UseUsersResearch)
					return UserUnitResearch();

				return ArmyType == ArmyType.UserArmy ? null : ArmyLevels.ToArray();
			}

			public int[] UsingSpells()
			{
				return ArmySpells.ToArray();
			}

			public int[] GetSpellLevels()
			{
				return UseUsersResearch ? UserSpellResearch() : SpellLevels.ToArray();
			}

			/// <summary>
			/// ArmySpells.ToArray() gives the same array as UsingSpells.
			/// </summary>
			public Weapon[] Weapons()
			{
				return MakeWeapons(Units(), Levels(), ArmySpells.ToArray(), GetSpellLevels());
			}
		}

		/// <summary>
		/// Checks every frame, for up to about five seconds of accumulated deltaTime, whether
		/// Hunter.StoredData exists. It calls Load once when it does and otherwise gives up without
		/// a message.
		/// </summary>
		IEnumerator Start()
		{
			var t = 0f;
			while (t < 5f)
			{
				if (Hunter != null && Hunter.StoredData != null)
				{
					Load();
					break;
				}
				t += Time.deltaTime;
				yield return null;
			}
		}

		/// <summary>
		/// Runs synchronously: PlayBot plays the whole battle within this frame, then the report is
		/// logged.
		/// </summary>
		public void RunBot()
		{
			var bot = DebugBotWrapper.CreateWrapper(CustomArmy.ArmyType, CustomArmy.Weapons(), TestParams);
			Debug.LogFormat(PlayBot(bot));
		}

		public void RunBots()
		{
			// A single batch against whatever user GetActiveUser returns, with a full army report
			// logged.
			StartCoroutine(TestBots(BotsCnt, true, true));
		}

		/// <summary>
		/// Tests against UsersToAttack players of Users.Tier. Units and spells come from
		/// CustomArmy, but the bots are always of type Stealer here, whatever CustomArmy.ArmyType
		/// says.
		/// </summary>
		public void RunTierBots()
		{
			StartCoroutine(TestBots(BotsCnt, UsersToAttack));
		}

		public void RunAllBots()
		{
			StartCoroutine(TestAllBots(BotsCnt, UsersToAttack));
		}

		public void RunUntilStars()
		{
			StartCoroutine(RunUntilStarsRoutine(TestForResult.Stars, TestForResult.Attempts));
		}

		/// <summary>
		/// Does nothing when there is no active city. The defender is built from the active city's
		/// JSON, while the attacker's HQ level and clan units come from the logged-in user.
		/// OnTestFightStopped removes its own subscription once the battle stops.
		/// </summary>
		public void StartFight()
		{
			var city = GetCity();
			var defaultConfigVillageJson = city != null ? city.ToJson() : null;
			if (defaultConfigVillageJson != null)
			{
				Share.PrimaryScenes.ShowBattleScene().PrepareForPve(null);
				var attacker = new Attacker
				{
					Id = Share.User.Id,
					HqLevel = BuildingsUtils.HqLevel(Share.User.City.Buildings),
					Weapons = CustomArmy.Weapons(),
					ClanUnits = Share.City.Weapons.ClanUnits.ToArray(),
				};

				var defender = Defender.FromJson(defaultConfigVillageJson);
				defender.FillResources(city.Config.Building);
				Share.BattleService.Test(attacker, defender, false);
				Share.BattleService.BattleStopped += OnTestFightStopped;
			}
		}

		public void Replay()
		{
			// The battle scene is pushed first so the replay has a scene to play in.
			Share.Scenes.Push(Share.PrimaryScenes.BattleScene);
			Share.BattleService.ReplayLastBattle();
		}

		public void NextUser()
		{
			Users.ShowNext();
		}

		public void PrevUser()
		{
			Users.ShowPrev();
		}

		public void RandomUser()
		{
			Users.ShowRandom();
		}

		public void LastUser()
		{
			Users.ShowLast();
		}

		public void ShowUser()
		{
			// Hunter.UserId is typed in the inspector as a string and converted with ToObjectId.
			Users.ShowUser(Hunter.UserId);
		}

		public void FindList()
		{
			Hunter.FindSetOfUsers();
		}

		public void Save()
		{
			Hunter.StoredData.Save();
		}

		/// <summary>
		/// Loads the stored data, then refills the per-tier arrays from its PlayerInfos.
		/// </summary>
		public void Load()
		{
			Hunter.StoredData.Load();
			Users.Update(Hunter.StoredData.PlayerInfos);
		}

		public void GiantsOnly()
		{
			// Weight order is Melee, Archer, Giant, Thief, Kami, Air, Giro, Healer, Dragon,
			// matching the ArmyUnits constructor.
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f, 0f});
		}

		public void GiantsAndThieves()
		{
			// With Capacity 80 this gives Giant (int)(72 / 5) = 14 and Thief 8, for weight 78. The
			// 2 left over can't buy a Giant (weight 5), so they go to Thief, ending at 14 Giants
			// and 10 Thieves.
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 0f, 0.9f, 0.1f, 0f, 0f, 0f, 0f, 0f});
		}

		public void GiantsKamiAndThieves()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 0f, 0.9f, 0.045f, 0.055f, 0f, 0f, 0f, 0f});
		}

		public void GiantsAndMelee()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0.4f, 0f, 0.6f, 0f, 0f, 0f, 0f, 0f, 0f});
		}

		public void AirOnly()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f});
		}

		public void AirAndThieves()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 0f, 0f, 0.1f, 0f, 0.9f, 0f, 0f, 0f});
		}

		public void AirAndTitans()
		{
			// The weights sum to 18, so the constructor rescales them to 8/18 and 10/18. With
			// Capacity 80 that gives 7 Giants and 8 Air (weight 75), and the 5 left over buy one
			// more Air, ending at 7 and 9.
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 0f, 8f, 0f, 0f, 10f, 0f, 0f, 0f});
		}

		public void AirTitansKamiAndMelee()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0.25f, 0f, 0.375f, 0f, 0.05f, 0.325f, 0f, 0f, 0f});
		}

		public void AirTitansAndThieves()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 0f, 0.625f, 0.05f, 0f, 0.325f, 0f, 0f, 0f});
		}

		public void MeleeOnly()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {1f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f});
		}

		public void ArchersOnly()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0f, 1f, 0f, 0f, 0f, 0f, 0f, 0f, 0f});
		}

		public void MeleeAndThieves()
		{
			CustomArmy.CustomArmy = new ArmyUnits(CustomArmy.Capacity, new[] {0.9f, 0f, 0f, 0.1f, 0f, 0f, 0f, 0f, 0f});
		}

		public void Wave3_1()
		{
			// Counts and levels are in the order Piranya, Mehastraj, Robopila, Clipper,
			// TutorialHelicopterClone.
			CustomArmy.RobotArmy = new RobotArmyUnits(new[] {0, 0, 0, 0, 35});
			CustomArmy.RobotLevels = new RobotArmyUnits(new[] {1, 1, 1, 1, 1});
		}

		public void Wave3_2()
		{
			CustomArmy.RobotArmy = new RobotArmyUnits(new[] {3, 0, 0, 0, 20});
			CustomArmy.RobotLevels = new RobotArmyUnits(new[] {1, 1, 1, 1, 1});
		}

		public void Wave3_3()
		{
			CustomArmy.RobotArmy = new RobotArmyUnits(new[] {0, 0, 30, 0, 8});
			CustomArmy.RobotLevels = new RobotArmyUnits(new[] {2, 1, 1, 1, 2});
		}

		public void Wave3_4()
		{
			CustomArmy.RobotArmy = new RobotArmyUnits(new[] {2, 0, 20, 0, 15});
			CustomArmy.RobotLevels = new RobotArmyUnits(new[] {2, 1, 1, 1, 2});
		}

		/// <summary>
		/// In the editor or on the home scene this is the logged-in user. On the see-user scene it
		/// is the profile being viewed. Otherwise it is null.
		/// </summary>
		public static User GetActiveUser()
		{
			if (Share.Client.Editor != null || Share.PrimaryScenes.HomeScene.Active)
				return Share.User;
			if (Share.PrimaryScenes.SeeUser.Active)
				return Share.PrimaryScenes.SeeUser.UserProfile;
			return null;
		}

		public static City GetCity()
		{
			var user = GetActiveUser();
			return user != null ? user.City : null;
		}

		/// <summary>
		/// One research level per unit description, in index order 0 to UnitCount - 1.
		/// </summary>
		public static int[] CityUnitResearch(City city)
		{
			var unitConfig = city.Config.Unit;
			var units = new int[Consts.UnitCount];
			for (var i = 0; i < Consts.UnitCount; i++)
				units[i] = city.Research.UnitLevel(unitConfig.Descriptions[i]);
			return units;
		}

		public static int[] UserUnitResearch()
		{
			var city = GetCity();
			// Without a city, every one of the nine units defaults to level 1.
			return city == null ? new[] {1, 1, 1, 1, 1, 1, 1, 1, 1,} : CityUnitResearch(city);
		}

		public static int[] CitySpellResearch(City city)
		{
			var spellConfig = city.Config.Spell;
			var spells = new int[Consts.SpellCount];
			for (var i = 0; i < Consts.SpellCount; i++)
				spells[i] = city.Research.SpellLevel(spellConfig.Descriptions[i]);
			return spells;
		}

		public static int[] UserSpellResearch()
		{
			var city = GetCity();
			return city == null ? new[] {1, 1, 1} : CitySpellResearch(city);
		}

		/// <summary>
		/// Unit index i becomes weapon id i + 1, and zero counts are skipped. For example, units
		/// {0, 0, 14, 10, ...} yield unit weapons 3 and 4. Null unitLevels means level 1. The spell
		/// loop reads SpellCount entries from spells and spellLevels. Null units switch to the
		/// logged-in city's own weapons, and then the spells passed in are not used.
		/// </summary>
		public static Weapon[] MakeWeapons(int[] units, int[] unitLevels, int[] spells, int[] spellLevels)
		{
			if (units != null)
			{
				var weapons = new List<Weapon>();
				for (var i = 0; i < units.Length; i++)
				{
					if (units[i] > 0)
					{
						var level = unitLevels != null ? unitLevels[i] : 1;
						weapons.Add(new Weapon(WeaponType.Unit, i + 1, level, units[i]));
					}
				}

				if (spells != null)
				{
					for (var s = 0; s < Consts.SpellCount; s++)
					{
						if (spells[s] > 0)
							weapons.Add(new Weapon(WeaponType.Spell, s + 1, spellLevels[s], spells[s]));
					}
				}

				return weapons.ToArray();
			}

			return Attacker.MakeWeapons(Share.City.Weapons, Share.City.Research, null);
		}

		/// <summary>
		/// Weights are relative and get normalised by the ArmyUnits constructor. Each call returns
		/// a new array, so that normalisation, which happens in place, never changes this table.
		/// </summary>
		static float[] ArmyPreset(PresettedArmy type)
		{
			switch (type)
			{
				case PresettedArmy.Melee:
					return new[] {1f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f};
				case PresettedArmy.MeleeArchers:
					return new[] {7f, 3f, 0f, 0f, 0f, 0f, 0f, 0f, 0f};
				case PresettedArmy.MeleeArchersTanks:
					return new[] {3f, 2f, 5f, 0f, 0f, 0f, 0f, 0f, 0f};
				case PresettedArmy.Thieves:
					return new[] {0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f};
				case PresettedArmy.Tanks:
					return new[] {0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f, 0f};
				case PresettedArmy.TanksThievesDestroyer:
					return new[] {0f, 0f, 85f, 15f, 0f, 0f, 0f, 0f, 0f};
				case PresettedArmy.TanksThievesStealer:
					return new[] {0f, 0f, 2f, 8f, 0f, 0f, 0f, 0f, 0f};
				case PresettedArmy.TanksAir:
					return new[] {0f, 0f, 4f, 0f, 0f, 6f, 0f, 0f, 0f};
				case PresettedArmy.TanksMages:
					return new[] {0f, 0f, 7f, 0f, 0f, 0f, 3f, 0f, 0f};
				case PresettedArmy.WallTanks:
					return new[] {0f, 0f, 80f, 0f, 7f, 0f, 0f, 0f, 0f};
				case PresettedArmy.WallTanksThieves:
					return new[] {0f, 0f, 70f, 20f, 7f, 0f, 0f, 0f, 0f};
				case PresettedArmy.WallTanksMages:
					return new[] {0f, 0f, 50f, 0f, 7f, 0f, 20f, 0f, 0f};
				case PresettedArmy.Air:
					return new[] {0f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f};
				case PresettedArmy.WallTanksMelee:
					return new[] {30f, 0f, 60f, 0f, 0f, 7f, 0f, 0f, 0f};
				case PresettedArmy.WallTanksThievesMages:
					return new[] {0f, 0f, 40f, 30f, 6f, 0f, 30f, 0f, 0f};
				case PresettedArmy.WallTanksThievesArchers:
					return new[] {0f, 30f, 40f, 30f, 6f, 0f, 0f, 0f, 0f};
				case PresettedArmy.WallTanksThievesArchersMages:
					return new[] {0f, 20f, 40f, 20f, 6f, 0f, 20f, 0f, 0f};
				default:
					throw new ArgumentOutOfRangeException("type", type, null);
			}
		}

		/// <summary>
		/// Only tiers 3 to 9 have a capacity; any other tier throws. TestAllBots' default range of
		/// 3 to 8 stays inside it.
		/// </summary>
		public static int GetTierDefaultCapacity(int tier)
		{
			switch (tier)
			{
				case 3:
					return 60;
				case 4:
					return 70;
				case 5:
					return 110;
				case 6:
					return 130;
				case 7:
					return 170;
				case 8:
					return 190;
				case 9:
					return 210;
				default:
					throw new ArgumentException();
			}
		}
        
		/// <summary>
		/// unitId is 1-based, and ids past the end of the array are skipped. Returns true when
		/// nothing was written, so the caller's first flag stays true until a unit appears, which
		/// controls the ", " separator. Levels are shown only above 1, as in "Giant [3]: 14".
		/// </summary>
		static bool AppendUnits(StringBuilder sb, int[] units, int[] levels, int unitId, string unitName, bool first)
		{
			if (unitId > units.Length)
				return true;
			var cnt = units[unitId - 1];
			if (cnt <= 0)
				return true;
			var level = levels[unitId - 1];
			if (!first)
				sb.Append(", ");
			if(level>1)
				sb.AppendFormat("{0} [{1}]: {2}", unitName, level, cnt);
			else
				sb.AppendFormat("{0}: {1}", unitName, cnt);
			return false;
		}

		/// <summary>
		/// first &amp;= keeps the flag false once any unit has been written. Robot ids are looked
		/// up in the same array, and any id past its length is skipped by AppendUnits.
		/// </summary>
		static string ReportArmy(int[] units, int[] levels)
		{
			var sb = new StringBuilder();
			sb.AppendFormat("Army: ");

			var first = AppendUnits(sb, units, levels, (int) UnitType.Melee, "Melee", true);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Archer, "Archer", first);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Giant, "Giant", first);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Thief, "Thief", first);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Kami, "Bomber", first);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Air, "Air", first);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Giro, "Giro", first);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Healer, "Healer", first);
			first &= AppendUnits(sb, units, levels, (int) UnitType.Dragon, "Dragon", first);
			first &= AppendUnits(sb, units, levels, Consts.Robots.Piranya, "Piranya", first);
			first &= AppendUnits(sb, units, levels, Consts.Robots.Mehastraj, "Mehastraj", first);
			first &= AppendUnits(sb, units, levels, Consts.Robots.Robopila, "Robopila", first);
			first &= AppendUnits(sb, units, levels, Consts.Robots.Clipper, "Clipper", first);
			AppendUnits(sb, units, levels, Consts.Robots.Helicopter, "Helicopter", first);

			return sb.ToString();
		}

		/// <summary>
		/// With full set, an army line comes before the stats. Robot and RobotWave2 use levels of 1
		/// across 18 slots. Custom uses Levels(). Every other type, RobotWave2Repeat included,
		/// takes unit counts from the logged-in city's produced units and leaves levels at zero, so
		/// no levels are printed.
		/// </summary>
		string Report(BotsHandler bots, bool full)
		{
			var sb = new StringBuilder();
			if (full)
			{
				int[] units, levels;
				switch (CustomArmy.ArmyType)
				{
					case ArmyType.Robot:
					case ArmyType.RobotWave2:
						units = CustomArmy.RobotArmy.ToArray();
						levels = ArrayUtils.Fill(new int[18], 1);
						break;
					case ArmyType.Custom:
						units = CustomArmy.CustomArmy.ToArray();
						levels = CustomArmy.Levels();
						break;
					default:
						units = new int[Consts.UnitCount];
						levels = new int[Consts.UnitCount];
						for (int i = 0; i < Consts.UnitCount; i++)
						{
							units[i] = Share.City.Weapons[WeaponType.Unit].CountProduced(i);
							var level = Share.City.Research.UnitLevel(i);
						}
						break;
				}

				sb.AppendLine(ReportArmy(units, levels));
			}
			sb.AppendFormat("stat: {0}\n", bots.ResultFormat());
			return sb.ToString();
		}

		void OnTestFightStopped()
		{
			// Re-enables the background button of the battle-complete layer when that layer is a
			// BattleCompleteLayer.
			var bl = Share.PrimaryScenes.BattleScene.CompleteLayer as BattleCompleteLayer;
			if (bl != null)
				bl.BackgroundButton.enabled = true;
			// Destroyer and Stealer runs schedule a disconnect after 5 seconds. The handler then
			// unsubscribes itself, so the next StartFight adds a fresh subscription.
			if (CustomArmy.ArmyType == ArmyType.Destroyer || CustomArmy.ArmyType == ArmyType.Stealer)
			{
				StartCoroutine(PlannedDisconnect(5));
			}
			Share.BattleService.BattleStopped -= OnTestFightStopped;
		}

		static IEnumerator PlannedDisconnect(float delay)
		{
			yield return new WaitForSeconds(delay);
			Share.PlannedDisconnect();
		}

		/// <summary>
		/// Steps the bot in a tight loop until it is inactive. An exception is logged and ends the
		/// loop. The battle service is closed either way before the short report is built.
		/// </summary>
		private static string PlayBot(DebugBotWrapper bot)
		{
			bot.Init();
			try
			{
				while (bot.Active)
				{
					bot.Update();
				}
			}
			catch (Exception exc)
			{
				Debug.LogErrorFormat("exc {0}", exc);
			}
			Share.BattleService.Close();
			return bot.Report(false);
		}

		/// <summary>
		/// Plays one full battle per frame and stops at the first whose star count equals stars.
		/// The attempt number in the log starts at 0.
		/// </summary>
		IEnumerator RunUntilStarsRoutine(int stars, int attempts)
		{
			Debug.LogFormat("start run until {0} stars", stars);
			for (var i = 0; i < attempts; i++)
			{
				var bot = DebugBotWrapper.CreateWrapper(CustomArmy.ArmyType, CustomArmy.Weapons(), TestParams);
				PlayBot(bot);
				if (bot.Summary.Stars == stars)
				{
					Debug.LogFormat("run until {0} stars done on {1} attempt: stars {2}, dmg {3}, res {4}, seed {5}", stars, i,
						bot.Summary.Stars, bot.Summary.Damage, bot.Summary.Resources.Total, bot.Seed);
					yield break;
				}
				yield return null;
			}
			Debug.LogFormat("run until {0} stars failed in {1} attempts", stars, attempts);
		}

		IEnumerator TestBots(int cnt, bool fullReport, bool logReport)
		{
			var bots = new BotsHandler(CustomArmy, cnt, GetActiveUser());
			yield return TestBots(bots, fullReport, logReport);
		}

		/// <summary>
		/// Requests the profile and waits until its callback has shown it. Unit and spell levels
		/// are then read from the city of whatever user GetActiveUser returns, and that same user
		/// is the bots' defender.
		/// </summary>
		IEnumerator TestBotsOnUser(ObjectId userId, int cnt, int[] units, int[] spells, bool logArmy, bool printLog, ArmyType type)
		{
			Users.Show(userId);
			while (Users.CurrentState == UsersToSee.State.Awaiting)
				yield return null;

			var user = GetActiveUser();
			var unitLevels = CityUnitResearch(user.City);
			var spellLevels = CitySpellResearch(user.City);
			var weapons = MakeWeapons(units, unitLevels, spells, spellLevels);

			var bots = new BotsHandler(type, cnt, weapons, user);
			yield return TestBots(bots, logArmy, printLog);
		}

		/// <summary>
		/// Each yielded TestBotsOnUser runs as a nested coroutine, so the defenders are tested one
		/// after another.
		/// </summary>
		IEnumerator TestBots(int cnt, int usersNum)
		{
			var users = Users.Select(Users.Tier, usersNum);
			for (var i = 0; i < users.Count; i++)
			{
				yield return TestBotsOnUser(users[i], cnt, CustomArmy.Units(), CustomArmy.UsingSpells(), true, true,
					ArmyType.Stealer);
			}
		}

		/// <summary>
		/// Loops over bot type, then tier, then each of the 17 presets, then each selected player,
		/// running one batch of cnt bots per combination. With the defaults (tiers 3 to 8 and 30
		/// players) that is up to 2 × 6 × 17 × 30 = 6120 batches.
		/// </summary>
		IEnumerator TestAllBots(int cnt, int usersNum, int tierMin = 3, int tierMax = 8)
		{
			var botTypes = new[]
			{
				ArmyType.Stealer, ArmyType.Destroyer
			};

			foreach (var botType in botTypes)
			{
				Action<string> logReport = s => Debug.LogFormat(s);
				var lastLogTime = Time.time;
				logReport(string.Format("Start tests with {0} bots ({3}) for each of {1} users of tiers from {2} to {4}\n\n", cnt,
					usersNum, tierMin, botType, tierMax));
				for (var tier = tierMin; tier <= tierMax; ++tier)
				{
					logReport(string.Format("--------------------------------Start testing users of tier {0}\n", tier));
					var users = Users.Select(tier, usersNum);
					var cap = GetTierDefaultCapacity(tier);

					var armyId = 0;
					// ReSharper disable once LoopCanBeConvertedToQuery - IL2CPP
					foreach (PresettedArmy type in EnumUtils.Values<PresettedArmy>())
					{
						var army = new ArmyUnits(cap, ArmyPreset(type));
						logReport(string.Format("---------------army {0} ({1})\n", string.Join(", ", army.ToArray().Select(n => n.ToString()).ToArray()), type));

						for (var i = 0; i < users.Count; i++)
						{
							// Logs progress at most once per 60 seconds of game time. Tiers are
							// reported as tier - tierMin out of tierMax - tierMin.
							if (Time.time > lastLogTime + 60)
							{
								Debug.LogFormat("Done {0}/{1} tiers, {4}/{5} armies, {2}/{3} users", tier - tierMin, tierMax - tierMin, i, users.Count, armyId, EnumUtils.Length<PresettedArmy>());
								lastLogTime = Time.time;
							}
							yield return TestBotsOnUser(users[i], cnt, army.ToArray(), CustomArmy.UsingSpells(), false, false, botType);
							logReport(_lastReport);
						}
						armyId++;
						logReport("\n");
					}

					logReport("\n\n\n");
				}
			}
		}
		/// <summary>
		/// Each HandleTick finishes a whole bot, so a batch takes about one frame per bot. The
		/// service is closed only after every bot is done, and then the report is built.
		/// </summary>
		IEnumerator TestBots(BotsHandler bots, bool fullReport, bool logReport)
		{
			
			var done = false;
			while (!done)
			{
				bots.HandleTick();
				done = bots.Done;
				yield return null;
			}
			Share.BattleService.Close();
			_lastReport = Report(bots, fullReport);
			if (logReport)
				Debug.LogFormat(_lastReport);
		}
        
		private static string JoinArr(int[] arr, string separator = ", ")
		{
			return string.Join(separator, arr.Select(n => n.ToString()).ToArray());
		}

		class BotsHandler
		{
			/// <summary>
			/// Wrappers are played in array order, and each slot is set to null once its bot has
			/// been recorded.
			/// </summary>
			private readonly DebugBotWrapper[] _bots;
			private int _done;
			/// <summary>
			/// Stays at its default value when the defender is null.
			/// </summary>
			private readonly ObjectId _defender;

			public BotsHandler(Army army, int cnt, User defender) : this(army.ArmyType, cnt, army.Weapons(), defender)
			{
			}

			/// <summary>
			/// One counter per star result, from 0 to 3.
			/// </summary>
			private readonly int[] _stars = new int[4];
			/// <summary>
			/// Damage buckets 10 percentage points wide, with exactly 100% in bucket 10.
			/// </summary>
			private readonly int[] _dmgs = new int[10 + 1];
			/// <summary>
			/// Slot 1 counts battles that the rule in HandleBotTick marks as HQ destroyed; slot 0
			/// counts the rest.
			/// </summary>
			private readonly int[] _hqs = new int[2];
			/// <summary>
			/// Resource-gain buckets laid out like _dmgs.
			/// </summary>
			private readonly int[] _resources = new int[10 + 1];
			/// <summary>
			/// The first nonzero seed seen for each star count, so the battle can be played again.
			/// </summary>
			private readonly int[] _seeds = new int[3 + 1];

			public BotsHandler(ArmyType type, int cnt, Weapon[] weapons, User defender)
			{
				// Every wrapper is initialised up front, before any ticks.
				_bots = DebugBotWrapper.CreateWrappers(type, cnt, weapons, defender);
				for (var i = 0; i < _bots.Length; i++)
					_bots[i].Init();
				if (defender != null)
					_defender = defender.Id;
			}

			public bool Done
			{
				get { return _done >= _bots.Length; }
			}

			/// <summary>
			/// An active bot is advanced one update and false is returned. An inactive bot is
			/// recorded and true is returned. For example, damage 73 falls into bucket 7.
			/// </summary>
			private bool HandleBotTick(DebugBotWrapper bot)
			{
				if (bot == null)
					return false;
				if (bot.Active)
				{
					bot.Update();
				}
				else
				{
					_stars[bot.Summary.Stars]++;
					_dmgs[bot.Summary.Damage/10]++;
					// Counted as HQ destroyed when damage is 100, when there are 2 stars at 50% or
					// more, or when there is 1 star below 50%.
					var hqD = bot.Summary.Damage == 100 ||
					          (bot.Summary.Damage >= 50 && bot.Summary.Stars == 2) ||
					          (bot.Summary.Damage < 50 && bot.Summary.Stars == 1);
					_hqs[hqD ? 1 : 0]++;
					// The percentage of available resources taken, for example 450 of 1000 gives
					// 45 and bucket 4. A base with nothing available counts as 100.
					var resDmg = bot.Battle.AvailableResources.Total != 0
						? bot.Summary.Resources.Total*100/bot.Battle.AvailableResources.Total
						: 100;
					_resources[resDmg/10]++;

					if (_seeds[bot.Summary.Stars] == 0)
						_seeds[bot.Summary.Stars] = bot.Seed;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Loops on the current bot until it finishes, so one call plays a whole battle. The
			/// slot is then cleared and _done moves on to the next bot.
			/// </summary>
			public void HandleTick()
			{
				if(Done)
					return;

				var bot = _bots[_done];
				while (true)
				{
					if (HandleBotTick(bot))
					{
						_bots[_done] = null;
						_done++;
						break;
					}
				}
			}

			public string ResultFormat()
			{
				return string.Format("stars: {0} ({1}),\tdmgs {2} ({3}),\thqs {4},\tres {5} ({6}),\tseeds {7}, defender {8}",
					JoinArr(_stars), AverageF(_stars, 1).ToString("F1"),
					JoinArr(_dmgs), Average(_dmgs), JoinArr(_hqs), JoinArr(_resources), Average(_resources), JoinArr(_seeds),
					_defender);
			}

			/// <summary>
			/// A weighted mean of bucket index times mul. For star counts {1, 2, 3, 4} with mul 1:
			/// n = 0 + 2 + 6 + 12 = 20 and c = 10, giving 2.0. With mul 10 the damage and resource
			/// buckets give a percentage based on bucket lower edges.
			/// </summary>
			private static float AverageF(int[] arr, int mul = 10)
			{
				var n = 0;
				var c = 0;
				for (var i = 0; i < arr.Length; i++)
				{
					n += (i*mul)*arr[i];
					c += arr[i];
				}
				return (float) n/c;
			}

			private static int Average(int[] arr, int mul = 10)
			{
				// Truncates the float mean toward zero.
				return (int) AverageF(arr, mul);
			}
		}

		/// <summary>
		/// Read by Army.Units and Levels, Report and OnTestFightStopped, and passed on when bot
		/// wrappers are created.
		/// </summary>
		public enum ArmyType
		{
			Destroyer,
			Stealer,
			Custom,
			UserArmy,
			Robot,
			RobotWave2,
			RobotWave2Repeat
		}

		/// <summary>
		/// TestAllBots iterates this in enum order, and every member needs a case in ArmyPreset or
		/// that method throws.
		/// </summary>
		enum PresettedArmy
		{
			Melee,
			MeleeArchers,
			MeleeArchersTanks,
			Thieves,
			Tanks,
			TanksThievesDestroyer,
			TanksThievesStealer,
			TanksAir,
			TanksMages,
			WallTanks,
			WallTanksThieves,
			WallTanksMages,
			Air,
			WallTanksMelee,
			WallTanksThievesMages,
			WallTanksThievesArchers,
			WallTanksThievesArchersMages
		}

		[Serializable]
		public abstract class ArmyUnitsBase
		{
			public abstract int this[int key] { get; }
			public abstract int[] ToArray();
            
			/// <summary>
			/// Does nothing when prob is zero or less, or when any weight in other is strictly
			/// larger than prob. Otherwise it adds as many whole units of weight unitW as dif
			/// allows and subtracts their cost from dif.
			/// </summary>
			protected static void AddIfPosible(float prob, ref int units, ref int dif, int unitW, params float[] other)
			{
				if (prob <= 0)
					return;
				for (var i = 0; i < other.Length; i++)
					if (other[i] > prob)
						return;
				var add = dif/unitW;
				units += add;
				dif -= add*unitW;
			}

			protected static int CountUnits(int capacity, float w, int unitW)
			{
				// Truncates, so each unit type is rounded down and the rest is left for
				// AddIfPosible.
				return (int) (capacity*w/unitW);
			}
		}

		[Serializable]
		public class ArmyUnits : ArmyUnitsBase
		{
			internal const int Count = Consts.UnitCount;

			public int Melee;
			public int Archer;
			public int Giant;
			public int Thief;
			public int Kami;
			public int Air;
			public int Giro;
			public int Healer;
			public int Dragon;

			/// <summary>
			/// The unit weights here must match the unitW values used in the constructor, or the
			/// leftover dif comes out wrong.
			/// </summary>
			private int TotalW
			{
				get
				{
					return
						Melee +
						Archer +
						Giant*5 +
						Thief +
						Kami*2 +
						Air*5 +
						Giro*4 +
						Healer*14 +
						Dragon*20;
				}
			}

			/// <summary>
			/// Keys are the 1-based weapon ids produced by MakeWeapons. Any other key returns 0.
			/// </summary>
			public override int this[int key]
			{
				get
				{
					switch (key)
					{
						case 1:
							return Melee;
						case 2:
							return Archer;
						case 3:
							return Giant;
						case 4:
							return Thief;
						case 5:
							return Kami;
						case 6:
							return Air;
						case 7:
							return Giro;
						case 8:
							return Healer;
						case 9:
							return Dragon;
						default:
							return 0;
					}
				}
			}

			public ArmyUnits()
			{
			}

			/// <summary>
			/// Needs at least nine weights. A sum of zero or less throws. A sum not within 0.0001
			/// of 1 is normalised in the caller's own array. Heavier units are counted first, then
			/// the leftover capacity is handed out from Dragon down to Archer.
			/// </summary>
			public ArmyUnits(int capacity, float[] ww)
			{
				var s = ww.Sum();
				if (s <= 0)
					throw new ArgumentException();

				if (Math.Abs(s - 1) > 0.0001f)
				{
					for (var i = 0; i < ww.Length; i++)
						ww[i] /= s;
				}

				Dragon = CountUnits(capacity, ww[8], 20);
				Healer = CountUnits(capacity, ww[7], 14);
				Giant = CountUnits(capacity, ww[2], 5);
				Air = CountUnits(capacity, ww[5], 5);
				Giro = CountUnits(capacity, ww[6], 4);
				Kami = CountUnits(capacity, ww[4], 2);
				Archer = CountUnits(capacity, ww[1], 1);
				Melee = CountUnits(capacity, ww[0], 1);
				Thief = CountUnits(capacity, ww[3], 1);
				var dif = capacity - TotalW;
				if (dif > 0)
				{
					AddIfPosible(ww[8], ref Dragon, ref dif, 20);
					AddIfPosible(ww[7], ref Healer, ref dif, 14);
					// Air gives way to Giant only when Giant's weight is strictly larger, so with
					// equal weights Air gets the leftover first.
					AddIfPosible(ww[5], ref Air, ref dif, 5, ww[2]);
					AddIfPosible(ww[2], ref Giant, ref dif, 5);
					AddIfPosible(ww[6], ref Giro, ref dif, 4);
					AddIfPosible(ww[4], ref Kami, ref dif, 2);
					// Thief gets leftovers only if neither Melee nor Archer has a larger weight,
					// and Melee in turn gives way to a larger Archer weight.
					AddIfPosible(ww[3], ref Thief, ref dif, 1, ww[0], ww[1]);
					AddIfPosible(ww[0], ref Melee, ref dif, 1, ww[1]);
					AddIfPosible(ww[1], ref Archer, ref dif, 1);
				}
			}

			public override int[] ToArray()
			{
				// Same order as the weight array taken by the constructor.
				return new[]
				{
					Melee, Archer, Giant, Thief, Kami, Air, Giro, Healer, Dragon
				};
			}
		}

		[Serializable]
		public class RobotArmyUnits : ArmyUnitsBase
		{
			public int Piranya;
			public int Mehastraj;
			public int Robopila;
			public int Clipper;
			public int TutorialHelicopterClone;

			/// <summary>
			/// Must match the unit weights used by the weighted constructor.
			/// </summary>
			private int TotalW
			{
				get
				{
					return
						Piranya*4 +
						Mehastraj*4 +
						Robopila +
						Clipper*5 +
						TutorialHelicopterClone;
				}
			}

			public override int this[int key]
			{
				get
				{
					switch (key)
					{
						case Consts.Robots.Piranya:
							return Piranya;
						case Consts.Robots.Mehastraj:
							return Mehastraj;
						case Consts.Robots.Robopila:
							return Robopila;
						case Consts.Robots.Clipper:
							return Clipper;
						case Consts.Robots.Helicopter:
							return TutorialHelicopterClone;
						default:
							return 0;
					}
				}
			}

			public RobotArmyUnits()
			{
			}

			/// <summary>
			/// Same scheme as ArmyUnits with five weights in the order Piranya, Mehastraj,
			/// Robopila, Clipper, TutorialHelicopterClone. Leftovers go first to Clipper, the
			/// heaviest.
			/// </summary>
			public RobotArmyUnits(int capacity, float[] ww)
			{
				var s = ww.Sum();
				if (s <= 0)
					throw new ArgumentException();

				if (Math.Abs(s - 1) > 0.0001f)
				{
					for (var i = 0; i < ww.Length; i++)
						ww[i] /= s;
				}

				Piranya = CountUnits(capacity, ww[0], 4);
				Mehastraj = CountUnits(capacity, ww[1], 4);
				Robopila = CountUnits(capacity, ww[2], 1);
				Clipper = CountUnits(capacity, ww[3], 5);
				TutorialHelicopterClone = CountUnits(capacity, ww[4], 1);
				var dif = capacity - TotalW;
				if (dif > 0)
				{
					AddIfPosible(ww[3], ref Clipper, ref dif, 5);
					AddIfPosible(ww[0], ref Piranya, ref dif, 4, ww[1]);
					AddIfPosible(ww[1], ref Mehastraj, ref dif, 4);
					AddIfPosible(ww[2], ref Robopila, ref dif, 1, ww[4]);
					AddIfPosible(ww[4], ref TutorialHelicopterClone, ref dif, 1);
				}
			}

			/// <summary>
			/// Plain counts in that same order, with no weighting.
			/// </summary>
			public RobotArmyUnits(int[] ww)
			{
				Piranya = ww[0];
				Mehastraj = ww[1];
				Robopila = ww[2];
				Clipper = ww[3];
				TutorialHelicopterClone = ww[4];
			}

			public override int[] ToArray()
			{
				// Indexed by robot id minus one, so the counts line up with the i + 1 weapon ids
				// in MakeWeapons. Slots for other ids stay 0.
				var ww = new int[16];
				ww[Consts.Robots.Piranya - 1] = Piranya;
				ww[Consts.Robots.Mehastraj - 1] = Mehastraj;
				ww[Consts.Robots.Robopila - 1] = Robopila;
				ww[Consts.Robots.Clipper - 1] = Clipper;
				ww[Consts.Robots.Helicopter - 1] = TutorialHelicopterClone;
				return ww;
			}
		}

		[Serializable]
		public class Spells
		{
			internal const int Count = Consts.SpellCount;

			public int Shell;
			public int Medkit;
			public int AoE;

			public int[] ToArray()
			{
				// Index s becomes spell id s + 1 in MakeWeapons.
				return new[] {Shell, Medkit, AoE};
			}
		}
		#endregion

		#region user hunter

		[Serializable]
		public struct PlayerInfo
		{
			public ObjectId Id;
			/// <summary>
			/// Holds the HQ level; UsersToSee.Update uses it as the tier.
			/// </summary>
			public int Tier;

			public PlayerInfo(ObjectId id, int hqLevel)
			{
				Id = id;
				Tier = hqLevel;
			}

			public PlayerInfo(User u) : this(u.Id, u.City.Buildings.HqLevel())
			{

			}

			public bool Valid
			{
				get { return Id != ObjectId.Bad && Tier > 0; }
			}

			public override string ToString()
			{
				// Uses the same "Key: value; Key: value" layout that Parse reads.
				return string.Format("Id: {0}; Tier: {1}", Id, Tier);
			}

			/// <summary>
			/// A missing key returns defaultValue. Without a converter the string is cast straight
			/// to T, so T must then be string.
			/// </summary>
			static T GetParam<T>(Dictionary<string, string> d, string paramName, T defaultValue, Func<string, T> convertor=null)
			{
				string value;
				if (!d.TryGetValue(paramName, out value))
					return defaultValue;
				return convertor != null ? convertor(value) : (T)(object)value;
			}

			public static PlayerInfo Parse(string s)
			{
				// Pieces without exactly one ':' are logged and skipped, and a repeated key keeps
				// its last value. For example, "Id: x; Tier: 5" gives the id parsed from x and
				// Tier 5, while a missing Tier gives -1, which Valid rejects.
				var pp = s.Split(';');
				var d = new Dictionary<string, string>();
				foreach (var t in pp)
				{
					var kv = t.Split(':');
					if (kv.Length != 2)
					{
						Debug.LogErrorFormat("wrong param to parse user info: {0}", t);
						continue;
					}
					d[kv[0].Trim()] = kv[1].Trim();
				}
				return new PlayerInfo
				{
					Id = GetParam(d, "Id", ObjectId.Bad, ObjectIdUtils.ToObjectId),
					Tier = GetParam(d, "Tier", -1, int.Parse),
				};
			}
		}

		[Serializable]
		public class UsersHunterStoreData
		{
			public List<PlayerInfo> PlayerInfos;
			public Dictionary<ObjectId, User> StoredUsers;
			public bool SaveBases;

			[Button("Save")]
			public bool SaveData;

			[Button("Load")]
			public bool LoadInfos;

			bool IsLocal
			{
				get
				{
					// True only when the Main object has exactly one endpoint and it is the local
					// loopback address.
					var main = FindObjectOfType<Main>();
					return main != null && main.Endpoints.Length == 1 && main.Endpoints[0] == "127.0.0.1";
				}
			}

			public static string RootFolder
			{
				get { return "S:/s2f_farm/users/"; }
			}

			string InfoFilePath
			{
				// Local and remote servers keep separate info files.
				get { return RootFolder + (IsLocal ? "LocalUserInfos.txt" : "UserInfos.txt"); }
			}

			public User GetRandomUser(int tier)
			{
				return null;
			}

			public void Load()
			{
			}

			static void SortInfos(List<PlayerInfo> infos)
			{
				// Ascending by tier. List.Sort is not stable, so players with equal tiers may
				// change places.
				infos.Sort((info1, info2) => info1.Tier.CompareTo(info2.Tier));
			}

			public void SortInfos()
			{
				SortInfos(PlayerInfos);
			}

			public void Save()
			{
			}
		}

		[Serializable]
		public class UsersHunter
		{
			public UsersHunterStoreData StoredData;
			[Button("FindList")] public bool FindUsers;
			public string UserId;
			[Button("ShowUser")] public bool ShowUser;
			/// <summary>
			/// Counts clan profile requests still outstanding.
			/// </summary>
			private int _clansToLoad;

			public void FindSetOfUsers()
			{
				Debug.LogFormat("find collection of users");
				// The request is sent first, and LeagueReceived is then subscribed to handle the
				// reply.
				Share.Client.League.RequestClanTop();
				Share.Client.League.LeagueReceived += LeagueReceived;
			}

			private void LeagueReceived(LeagueType leagueType, long country, League league)
			{
				// Resets the counter and counts one up for each clan profile requested.
				_clansToLoad = 0;
				foreach (var m in league.ToList())
				{
					Share.Client.Info.RequestClanProfile(m.Id, OnClanProfile);
					_clansToLoad++;
				}
			}

			/// <summary>
			/// Every valid member is appended, so a player seen twice is stored twice. The list is
			/// re-sorted by tier as each member's profile arrives.
			/// </summary>
			void OnClanProfile(BelriNex.Model.Clan.Clan clanProfile)
			{
				// The list is created on first use.
				if (StoredData.PlayerInfos == null)
					StoredData.PlayerInfos = new List<PlayerInfo>();
				// The clan record carries no HQ level, so each member's profile is asked for it.
				foreach (var user in clanProfile.Members)
				{
					Share.Client.Info.RequestUserProfile(user.User, u =>
					{
						var info = new PlayerInfo(u);
						if(info.Valid)
							StoredData.PlayerInfos.Add(info);
						StoredData.SortInfos();
					});
				}

				// Logs once the last clan profile has arrived, though member profile requests may
				// still be pending.
				if ((_clansToLoad -= 1) == 0)
					Debug.LogFormat("loading done");
			}
		}
		#endregion
	}
}
