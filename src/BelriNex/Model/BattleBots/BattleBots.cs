/*
 * Drives an automated attacker in a battle simulation. On Start, Bot2 builds a FightInfo snapshot
 * of the defender base and the attacker's weapons, then creates a SpawnController and a first
 * Spawner. Each tick it updates the controller and either advances the current spawner or replaces
 * it with a new one once it reports Done. BotBase maps description ids to attacker weapon slots
 * and steps the bot and the battle together, raising BattleDone when the battle stops. The event
 * handlers read _fightInfo and _spawnController, which exist only between Start and OnBattleDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots.Spawners;
using BelriNex.Model.BattleBots.SpawnPoints;
using BelriNex.Model.Battle.pathf;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.BattleBots
{
	public class Bot2 : BotBase
	{
		/// <summary>
		/// Priority tables for the ordinary unit set. AllUnits feeds TotalWeight.
		/// DefenceAttackersPriority is tried first when picking the next unit, and
		/// ResourceAttackersPriority is the fallback; it also supplies the resource stealer id.
		/// </summary>
		private static readonly UnitPriorities Units = new UnitPriorities {
			AllUnits = new[]
			{
				Melee, Archer, Giant,
				Thief, Bomber,
				Air, Giro, Healer, Dragon
			},
			DefenceAttackersPriority = new[] { Giant, Air, Dragon, Melee, Healer, Archer, Giro },
			ResourceAttackersPriority = new[] { Thief, Giro, Archer, Melee, Dragon }
		};

		/// <summary>
		/// Same layout for the robot set; the constructor picks it when the bot type is
		/// BotType.Robot.
		/// </summary>
		private static readonly UnitPriorities Robots = new UnitPriorities {
			AllUnits = new[]
			{
				Piranya, Mehastraj,
				Robopila, Clipper, TutorialHelicopterClone
			},
			DefenceAttackersPriority = new[] { Mehastraj, Robopila, Clipper, TutorialHelicopterClone, Piranya },
			ResourceAttackersPriority = new[] { Robopila, Mehastraj, Clipper }
		};

		private Spawner _spawner;

		private string _report;
		private FVector _firstUsedSpawnPoint;

		private FightInfo _fightInfo;
		private SpawnController _spawnController;

		/// <summary>
		/// Unit id forced onto the next spawner, or -1 for none; PickUnitToSpawn takes it and
		/// resets it.
		/// </summary>
		private int _nextUnitToSpawn = -1;

		private UnitPriorities _priorities;

		private readonly Dictionary<int, UnitInfo> _unitInfos = new Dictionary<int, UnitInfo>();
		private readonly Dictionary<int, SpellInfo> _spellInfos = new Dictionary<int, SpellInfo>();
		/// <summary>
		/// _test is true whenever test params are passed, even with UseIt false, and it turns on
		/// FightInfo logging; _tickWithBattle decides whether DoTick runs from battle ticks.
		/// </summary>
		private readonly bool _tickWithBattle, _test;
		private readonly BotType _type;

		/// <summary>
		/// Passes true as the debug flag, so each BotBase.Tick call runs up to 100 bot-and-battle
		/// steps. The seed comes from test params only when UseIt is set, so only those runs repeat
		/// exactly.
		/// </summary>
		public Bot2(Battle.Battle battle, BotType type, bool tickWithBattle, TestParams testParams = null) : base(battle, true)
		{
			_type = type;
			_priorities = type == BotType.Robot ? Robots : Units;
			RandomSeed = testParams != null && testParams.UseIt ? testParams.RandomSeed : global::Common.Nexus.Random.Next();
			_test = testParams != null;

			_tickWithBattle = tickWithBattle;

			battle.OnInit += Start;

			if (_tickWithBattle)
				battle.OnTick += DoTick;

			Battle.OnUnitKilled += OnUnitKilled;
			Battle.OnBuildingDestroyed += OnBuildingDestroyed;

			BattleDone += OnBattleDone;
		}

		/// <summary>
		/// Reads live state during the fight and falls back to the copy OnBattleDone saved after
		/// the controller is released.
		/// </summary>
		public FVector FirstUsedSpawnPoint { get { return _spawnController != null ? _spawnController.FirstUsedSpawnPoint : _firstUsedSpawnPoint; } }
		public int RandomSeed { get; private set; }
		public string Report { get { return _fightInfo != null ? _fightInfo.Report() : _report; } }

		private void OnBattleDone()
		{
			Battle.OnInit -= Start;

			if (_tickWithBattle)
				Battle.OnTick -= DoTick;

			Battle.OnUnitKilled -= OnUnitKilled;
			Battle.OnBuildingDestroyed -= OnBuildingDestroyed;

			BattleDone -= OnBattleDone;

			// Both values are captured before the fields are nulled, because the properties read
			// through those fields; reordering these steps would lose them.
			_report = Report;
			_firstUsedSpawnPoint = FirstUsedSpawnPoint;

			_spawner = null;
			_fightInfo = null;
			_spawnController = null;

			_unitInfos.Clear();
		}

		/// <summary>
		/// StrongBot and WeakBot both get a RobotSpawnController, differing only in its flag; every
		/// other setting gets the plain controller.
		/// </summary>
		private SpawnController GetSpawnController(FakeSetting setting)
		{
			switch (setting)
			{
				case FakeSetting.StrongBot:
					return new RobotSpawnController(_fightInfo, true);
				case FakeSetting.WeakBot:
					return new RobotSpawnController(_fightInfo, false);
				default:
					return new SpawnController(_fightInfo);
			}
		}

		public override void Start()
		{
			base.Start();

			var b = Battle.Config.Building;

			var towers = new BattleTowers(b, Battle.Objs.Objs[4]);
			var resources = new BattleResources(b, Battle.Objs.Objs[5]);

			var defendersHq = DefendersHq();

			var resourceStealer = FirstPriority(_priorities.ResourceAttackersPriority);
			var towerAttacker = FirstPriority(_priorities.DefenceAttackersPriority);

			// Clipper counts as air here, matching UnitUtils.Air, while Robopila and the tutorial
			// helicopters count as small land.
			var atackerHasAir = HasUnit(Air) || HasUnit(Dragon) || HasUnit(Clipper);
			var atackerHasSmallLand = HasUnit(Melee) || HasUnit(Archer) || HasUnit(Thief) || HasUnit(TutorialHelicopter) || HasUnit(TutorialHelicopterClone) || HasUnit(Robopila);

			// Spells 1 and 3 are the ones SpellUtils calls shell and AoE. Each contributes its
			// starting count times per-cast damage, or 0 if absent. GetSpellInfo can run before
			// _fightInfo exists because it does not read it.
			var spellDamage = GetSpellInfo(1).TotalDamage + GetSpellInfo(3).TotalDamage;

			_fightInfo = new FightInfo(Battle.SpawnPoints, towers, resources, TotalWeight(), b.CitySize,
				defendersHq.Level, defendersHq.Position, resourceStealer, towerAttacker,
				HasUnit(Bomber), atackerHasAir, atackerHasSmallLand, _priorities, spellDamage, RandomSeed, _type, () => Battle.CurrentTick, _test);

			// The controller must exist before GetSpawner, which registers the chosen unit or
			// spell on it.
			_spawnController = GetSpawnController(Battle.FakeSetting);

			// A null spawner here means nothing could be picked, and DoTick then does nothing for
			// the rest of the fight.
			_spawner = GetSpawner();
		}

		/// <summary>
		/// Returns the first defender building with the HQ description id, or null when there is
		/// none.
		/// </summary>
		private DefenderBuilding DefendersHq()
		{
			var hq = Battle.Config.Building[SpecialBuilding.Hq];

			for (var i = 0; i < Battle.Defender.Buildings.Length; i++)
				if (Battle.Defender.Buildings[i].DescriptionId == hq.DescriptionId)
					return Battle.Defender.Buildings[i];

			return null;
		}

		/// <summary>
		/// Sums count times configured weight over AllUnits. For example, 10 units of weight 1 plus
		/// 2 of weight 5 give 20.
		/// </summary>
		private int TotalWeight()
		{
			var total = 0;

			foreach (var unit in _priorities.AllUnits)
			{
				var count = CountUnit(unit);

				if (count > 0)
					total += count * Battle.Config.Unit[unit].Weight;
			}

			return total;
		}

		/// <summary>
		/// Returns the first listed id the attacker still holds, or -1. At Start this fixes the
		/// stealer and tower attacker ids for the whole fight.
		/// </summary>
		private int FirstPriority(int[] priorities)
		{
			foreach (var i in priorities)
				if (HasUnit(i))
					return i;

			return -1;
		}

		private void OnUnitKilled(BattleUnit unit)
		{
			_spawnController.OnUnitKilled(unit);
			_fightInfo.LogUnitKilled(unit.Description.Id);
		}

		private void OnBuildingDestroyed(BattleBuilding b)
		{
			_fightInfo.Towers.OnBuildingDestroyed(b);

			// Once the tower coefficient drops to 300 or below, SafeSpawn is turned on; nothing
			// here turns it back off.
			if (_fightInfo.Towers.AliveBuildingsCoef <= 300)
				_fightInfo.SafeSpawn = true;

			_spawnController.OnBuildingDestroyed();
			_fightInfo.LogBuildingDestroyed(b.Description.SpecialType);
		}

		/// <summary>
		/// Counts are read live, so units already spent drop out of later picks.
		/// </summary>
		private int PickUnitToSpawn(int[] units)
		{
			for (int i = 0; i < units.Length; i++)
			{
				if (HasUnit(units[i]))
					return units[i];
			}
			return -1;
		}

		private int PickUnitToSpawn()
		{
			// Unit ids start at 1, so any queued id passes this test; -1 means nothing is queued.
			if (_nextUnitToSpawn > 0)
			{
				var next = _nextUnitToSpawn;
				_nextUnitToSpawn = -1;
				return next;
			}

			var unit = PickUnitToSpawn(_priorities.DefenceAttackersPriority);
			if (unit < 0)
				unit = PickUnitToSpawn(_priorities.ResourceAttackersPriority);

			return unit;
		}

		/// <summary>
		/// A spell wins only when shell or AoE is held and SpellSpawner.AttackSpellRequired agrees,
		/// with shell preferred. Otherwise the result is a unit id, which may be -1.
		/// </summary>
		private void PickWeaponToSpawn(out WeaponType type, out int id)
		{
			var attackSpell = HasSpell(1);
			if (attackSpell || HasSpell(3))
			{
				if (SpellSpawner.AttackSpellRequired(_fightInfo))
				{
					type = WeaponType.Spell;
					id = attackSpell ? 1 : 3;
					return;
				}
			}

			type = WeaponType.Unit;
			id = PickUnitToSpawn();
		}

		/// <summary>
		/// Builds a UnitInfo once per id and caches it. Health is taken at the attacker's weapon
		/// level, and the spawn delegate fires that weapon slot.
		/// </summary>
		private UnitInfo GetUnitInfo(int unit)
		{
			UnitInfo info;

			if (!_unitInfos.TryGetValue(unit, out info))
			{
				var unitDesc = Battle.Config.Unit[unit];
				var weight = unitDesc.Weight;
				var uid = UnitIndex[unit];
				var wl = Battle.Weapons[uid].Level;
				var health = unitDesc.Level(wl).HitPoints;
				var nav = Battle.Nav.Navigator(unitDesc, true, true);

				Func<FVector, BattleActionResult> spawn = v => Battle.UseWeapon(uid, v, true);

				info = new UnitInfo(unit, weight, health, nav, _fightInfo.InBounds, spawn);
				_unitInfos[unit] = info;
			}

			return info;
		}

		private SpellInfo GetSpellInfo(int spell)
		{
			SpellInfo info;

			// An absent spell is cached with zero radius, count and damage and a null spawn
			// delegate. The count is fixed at first call, so InitialCount never changes
			// afterwards.
			if (!_spellInfos.TryGetValue(spell, out info))
			{
				var count = CountSpell(spell);

				if (count == 0)
				{
					info = new SpellInfo(spell, FInt.Zero, 0, 0, null);
					_spellInfos[spell] = info;
				}
				else
				{
					var desc = Battle.Config.Spell[spell];
					var radius = desc.Radius;

					var sid = SpellIndex[spell];
					// With no weapon slot or no matching level, a warning is logged and damage
					// becomes 0.
					var wl = sid < 0 ? null : desc.WeaponLevel(Battle.Weapons[sid].Level) as SpellLevel;
					if (wl == null) DebugLog.Log.Warn("spell level was not found for spell {0}", spell);
					var dmg = wl != null ? wl.Damage : 0;

					Func<FVector, BattleActionResult> spawn = v => Battle.UseWeapon(sid, v, true);

					info = new SpellInfo(spell, radius, count, dmg, spawn);
					_spellInfos[spell] = info;
				}
			}

			return info;
		}

		private SpellSpawner GetSpellSpawner(int spell)
		{
			var sid = SpellIndex[spell];
			// Unlike InitialCount, this count is read fresh, so it reflects casts already used.
			var count = Battle.Weapons[sid].Count;

			var spellInfo = GetSpellInfo(spell);
			_spawnController.SetSpellToSpawn(spellInfo);

			return new SpellSpawner(_fightInfo, _spawnController, spellInfo, count);
		}

		private Spawner GetSpawner()
		{
			WeaponType type;
			int i;

			PickWeaponToSpawn(out type, out i);

			if (i < 0)
				return null;

			if (type == WeaponType.Spell)
			{
				return GetSpellSpawner(i);
			}

			var unitInfo = GetUnitInfo(i);

			bool canChangeUnitToSpawn;
			_spawnController.SetUnitToSpawn(unitInfo, out canChangeUnitToSpawn);

			var uid = UnitIndex[i];
			var count = Battle.Weapons[uid].Count;

			// Bomber packs are capped. For example, if min is 3 and 10 remain, 10 exceeds 6, so
			// the pack size is drawn by RandomUtils between 3 and 6.
			if (i == Bomber)
			{
				var min = SmoothUnitSpawner.MinBombersInPack(_fightInfo.HqLevel);

				if (count > min * 2)
				{
					count = global::Common.Nexus.RandomUtils.Next(_fightInfo.Random, min, min * 2);
				}

				var spawner = new SimpleUnitSpawner(_fightInfo, _spawnController, unitInfo, count);
				return spawner;
			}

			// Stealer bots send Thieves through their own spawner before any trimming below.
			if (_fightInfo.Type == BotType.Stealer && i == Thief)
				return new StealerUnitSpawner(_spawnController, _fightInfo, unitInfo, count);

			// When RandomUtils.Next returns below 2 of 5, the pack is cut to
			// TotalWeight*4/(Weight*5)+1. For example, with TotalWeight 100 and Weight 5, that is
			// 400/25+1 = 17.
			if (unitInfo.Role == UnitRole.TowerAtacker && SpawnController.CanStealResources(unitInfo.DescId)
			    && RandomUtils.Next(_fightInfo.Random, 5) < 2)
				count = Math.Min(count, _fightInfo.TotalWeight * 4 / (unitInfo.Weight * 5) + 1);

			if (unitInfo.Land)
			{
				// If bombers remain and the controller allows a change, bombers are queued for the
				// next spawner. Half the time the current pack is also trimmed to
				// ceil(400/Health); for example, Health 120 gives 4.
				if (canChangeUnitToSpawn && unitInfo.DescId != Bomber && CountUnit(Bomber) > 0 && RandomUtils.Next(_fightInfo.Random, 2) < 1)
				{
					if (unitInfo.Role == UnitRole.TowerAtacker || (count * unitInfo.Weight > 20 && unitInfo.Health > 0))
						count = Math.Min(count, (int) Math.Ceiling(400 / (double) unitInfo.Health));
					_nextUnitToSpawn = Bomber;
				}
				else if (canChangeUnitToSpawn && CountUnit(Bomber) > 0)
					_nextUnitToSpawn = Bomber;

				return new LandRoundingUnitSpawner(_spawnController, _fightInfo, unitInfo, count);
			}

			return new AirRoundingUnitSpawner(_spawnController, _fightInfo, unitInfo, count);
		}

		/// <summary>
		/// The controller updates every tick. A replacement spawner is made on the tick after Done
		/// and first updates on the following tick.
		/// </summary>
		protected override void DoTick()
		{
			if (_spawner == null)
				return;

			_spawnController.Update();

			if (_spawner.Done)
				_spawner = GetSpawner();
			else
				_spawner.Update();
		}
	}
}
namespace BelriNex.Model.BattleBots
{
	public abstract class BotBase
	{
		/// <summary>
		/// These ids index UnitIndex and SpellIndex, which hold 20 entries, so every id must stay
		/// below 20.
		/// </summary>
		public const int Melee = 1;
		public const int Archer = 2;
		public const int Giant = 3;
		public const int Thief = 4;
		public const int Bomber = 5;
		public const int Air = 6;
		public const int Giro = 7;
		public const int Healer = 8;
		public const int Dragon = 9;
		public const int TutorialHelicopter = 10;
		public const int TutorialBazooka = 11;
		public const int Piranya = 12;
		public const int Mehastraj = 13;
		public const int Robopila = 14;
		public const int Clipper = 15;
		public const int TutorialHelicopterClone = 16;

		public readonly Battle.Battle Battle;

		/// <summary>
		/// Maps a description id to the attacker's weapon slot, or -1 when the attacker has none;
		/// Start fills it.
		/// </summary>
		protected readonly int[] UnitIndex = new int[20];
		protected readonly int[] SpellIndex = new int[20];
		private readonly int _ticksPerTick;
		/// <summary>
		/// Weight times count of every unit weapon, summed in Start.
		/// </summary>
		protected int InitialWeight;

		protected const int TickMilliseconds = 50;

		protected BotBase(Battle.Battle battle, bool debug)
		{
			Battle = battle;
			_ticksPerTick = debug ? 100 : 1;
		}

		protected abstract void DoTick();

		public event Action BattleDone;

		public virtual void Start()
		{
			// The battle is started before the indexes are rebuilt from the attacker's weapon
			// list.
			Battle.Start();

			ArrayUtils.Fill(UnitIndex, -1);
			ArrayUtils.Fill(SpellIndex, -1);

			for (var i = 0; i != Battle.Attacker.Weapons.Length; i++)
			{
				var w = Battle.Attacker.Weapons[i];
				var di = w.DescriptionId;

				if (w.Type == WeaponType.Unit)
				{
					UnitIndex[di] = i;
					InitialWeight += Battle.Config.Unit[di].Weight * w.Count;
				}
				else if (w.Type == WeaponType.Spell)
					SpellIndex[di] = i;
			}
		}

		protected bool HasUnit(int unit)
		{
			return CountUnit(unit) > 0;
		}

		protected bool HasSpell(int spell)
		{
			return CountSpell(spell) > 0;
		}

		/// <summary>
		/// Reads the live weapon count, so it falls as weapons are used; an id with no slot counts
		/// 0.
		/// </summary>
		protected int CountUnit(int unit)
		{
			var id = UnitIndex[unit];
			return id != -1 ? Battle.Weapons[id].Count : 0;
		}

		protected int CountSpell(int spell)
		{
			var id = SpellIndex[spell];
			return id != -1 ? Battle.Weapons[id].Count : 0;
		}

		/// <summary>
		/// Does nothing once the battle has stopped. Otherwise it runs up to _ticksPerTick steps
		/// and raises BattleDone at the first step that stops the battle.
		/// </summary>
		public void Tick()
		{
			if (Battle.Stopped)
				return;

			for (var i = 0; i != _ticksPerTick; i++)
			{
				DoTick();
				Battle.Tick();

				if (Battle.Stopped)
				{
					if (BattleDone != null)
						BattleDone();

					return;
				}
			}
		}

		protected static FRect CellRect(Vector point)
		{
			return CellRect(new FVector(point));
		}

		/// <summary>
		/// One-cell rectangle whose offset is the given point.
		/// </summary>
		protected static FRect CellRect(FVector point)
		{
			return FRect.FromOffsetAndSize(point, new FSize(1,1, false));
		}
	}

	internal abstract class BattleObjectInfo
	{
		public readonly int DescId;
		public readonly Func<FVector, BattleActionResult> Spawn;

		protected BattleObjectInfo(int descId, Func<FVector, BattleActionResult> spawn)
		{
			DescId = descId;
			Spawn = spawn;
		}
	}

	internal class UnitInfo : BattleObjectInfo
	{
		public UnitRole Role;
		public readonly int Weight;
		public readonly int Health;
		public SpawnPoints.SpawnPoints SpawnPoints;

		/// <summary>
		/// Both return -1 for points canUsePoint rejects, and both are null when no navigator was
		/// given.
		/// </summary>
		public readonly Func<FVector, int> PosWeight;
		public readonly Func<FVector, int> GetWave;

		public UnitInfo(int descId, int weight, int hp, UnitNavigatorBase navigator, Func<FVector, bool> canUsePoint, Func<FVector, BattleActionResult> spawn) : base(descId, spawn)
		{
			Weight = weight;
			Health = hp;

			if (navigator == null)
				PosWeight = GetWave = null;
			else
			{
				// Samples the navigator map on a half-cell grid. For example, a map value of
				// 250040 gives 50040/40+1 = 1252.
				PosWeight = v => !canUsePoint(v) ? -1 : (navigator.DebugMapValue((v.X * 2).IntValue, (v.Y * 2).IntValue) % 100000) / 40 + 1;
				// Samples the wave map one half-cell step right and down from PosWeight's sample
				// point.
				GetWave = v => !canUsePoint(v) ? -1 : navigator.DebugMapValue2((v.X * 2).IntValue + 1, (v.Y * 2).IntValue + 1);
			}
		}

		public bool SmallLand { get { return UnitUtils.Small(DescId) && UnitUtils.Land(DescId); } }
		public bool Air { get { return UnitUtils.Air(DescId); } }
		public bool Land { get { return UnitUtils.Land(DescId); } }
	}

	internal class SpellInfo : BattleObjectInfo
	{
		public readonly FInt Radius;
		public readonly int InitialCount;
		public readonly int Damage;

		public SpellInfo(int descId, FInt radius, int initialCount, int damage, Func<FVector, BattleActionResult> spawn) : base(descId, spawn)
		{
			Radius = radius;
			InitialCount = initialCount;
			Damage = damage;
		}

		/// <summary>
		/// For example, 3 casts at 200 damage give 600.
		/// </summary>
		public int TotalDamage { get { return InitialCount * Damage; } }
	}

	static class UnitUtils
	{
		public static bool Land(this int id)
		{
			return !Air(id);
		}

		/// <summary>
		/// Only Air, Dragon and Clipper fly; every other id, robots included, counts as land.
		/// </summary>
		public static bool Air(this int id)
		{
			return id == BotBase.Air || id == BotBase.Dragon || id == BotBase.Clipper;
		}

		public static bool Small(this int id)
		{
			return !Big(id);
		}

		public static bool Big(this int id)
		{
			return id == BotBase.Giant || id == BotBase.Giro || id == BotBase.Dragon
				|| id == BotBase.Mehastraj || id == BotBase.Clipper;
		}
	}

	static class SpellUtils
	{
		/// <summary>
		/// Ids 1, 2 and 3 are the only spell kinds named here.
		/// </summary>
		public static bool IsShell(this int spell)
		{
			return spell == 1;
		}

		public static bool IsMedkit(this int spell)
		{
			return spell == 2;
		}

		public static bool IsAoE(this int spell)
		{
			return spell == 3;
		}
	}

	internal class FightInfo
	{
		public readonly ISpawnPointsGetter SpawnPointsGetter;

		public readonly int TotalWeight;
		public readonly BattleTowers Towers;
		public readonly BattleResources Resources;

		public readonly int TowerAttacker;
		public readonly int ResourcesStealer;

		private FSize _citySize;

		public readonly int HqLevel;
		public readonly FVector HqPos;

		public readonly bool AtackerHasBombers;
		public readonly bool AtackerHasAir;
		public readonly bool AtackerHasSmallLand;

		public readonly UnitPriorities Priorities;

		public readonly int TotalSpellDamage;

		public readonly IRandom Random;

		public readonly BotType Type;
		/// <summary>
		/// Both are true only for a weak bot, meaning a robot bot with HQ level 3 or below.
		/// </summary>
		public readonly bool UseFarSpawnPoints;
		public readonly bool OneSideAttack;

		public bool SafeSpawn;

		private readonly Func<int> _getCurrentTick;
		private readonly StringBuilder _stringBuilder;
		private readonly bool _test;

		public FightInfo(ISpawnPointsGetter spawnPointsGetter, BattleTowers towers, BattleResources resources,
			int totalWeight, FSize citySize, int hqLevel, FVector hqPos, int resourcesStealer, int towerAttacker,
			bool hasBombers, bool hasAir, bool hasSmallLand,
			UnitPriorities priorities, int totalSpellDamage, int randomSeed, BotType type, Func<int> getCurrentTick, bool test)
		{
			SpawnPointsGetter = spawnPointsGetter;
			Towers = towers;
			Resources = resources;

			TotalWeight = totalWeight;

			_citySize = citySize;

			HqLevel = hqLevel;
			HqPos = hqPos;

			ResourcesStealer = resourcesStealer;
			TowerAttacker = towerAttacker;

			AtackerHasBombers = hasBombers;
			AtackerHasAir = hasAir;
			AtackerHasSmallLand = hasSmallLand;

			Priorities = priorities;

			TotalSpellDamage = totalSpellDamage;

			// Seeded from the bot's RandomSeed, so a repeated seed repeats every random spawn
			// choice.
			Random = new SimpleRandom(randomSeed);

			SafeSpawn = false;

			Type = type;

			// WeakBot reads Type and HqLevel, so these lines must stay after both are assigned.
			OneSideAttack = WeakBot;
			UseFarSpawnPoints = WeakBot;

			_getCurrentTick = getCurrentTick;
			_test = test;

			if (test)
				_stringBuilder = new StringBuilder();
		}

		public bool AtackerHasDefenders { get { return TowerAttacker >= 0; } }
		public bool RobotAttack { get { return Type == BotType.Robot; } }
		public bool WeakBot{get{return RobotAttack && HqLevel <=3;}}

		internal bool InBounds(FVector p)
		{
			return _citySize.Contains(p);
		}

		internal bool CanUseForSpawn(FVector p)
		{
			// Moves the point to the cell centre, then requires it to be in the city bounds with
			// bit 0 of CheckPos clear.
			p += FVector.Half;
			return InBounds(p) && (SpawnPointsGetter.CheckPos(p.ToVector()) & 1) == 0;
		}

		internal void LogSpawnUnit(int unit, FVector pos)
		{
			// Logging happens only in test mode, the only case where the builder exists.
			if (_test)
				_stringBuilder.AppendFormat("spawn: u {0} p {1} t {2}\n", unit, pos, _getCurrentTick());
		}

		internal void LogUnitKilled(int unit)
		{
			if (_test)
				_stringBuilder.AppendFormat("killed: u {0} t {1}\n", unit, _getCurrentTick());
		}

		internal void LogBuildingDestroyed(SpecialBuilding bld)
		{
			if (_test)
				_stringBuilder.AppendFormat("bld destroyed: b {0}, t {1}\n", bld, _getCurrentTick());
		}

		internal string Report()
		{
			// Returns null outside test mode.
			return _stringBuilder != null ? _stringBuilder.ToString() : null;
		}
	}
}
