/*
 * Runs one fixed-step battle between an attacker's weapons and a defender's base, recording or
 * replaying the attacker's actions. Callers set Attacker and Defender, call Init, then Start, then
 * Tick every 50 ms until it returns false. In Battle mode UseWeapon places units and spells and
 * writes each placement to Actions. Replay mode feeds those recorded actions back through
 * DoUseUnit at the same TicksLeft. Completion fills Summary with damage percent, used units, stars
 * and rating changes, while events and Listener report removals, stars, loot and explosions as
 * they happen.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Battle.pathf;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Math = System.Math;

namespace BelriNex.Model.Battle
{
    public class Battle : global::Model.Types.IObject
    {
        public const int TickMilliseconds = 50;
        /// <summary>
        /// With 50 ms ticks this is 20 ticks per second, and Tick2Second is 0.05.
        /// </summary>
        public const int TicksInSecond = 1000 / TickMilliseconds;
        public const float Second2Tick = TicksInSecond;
        public const float Tick2Second = (float)TickMilliseconds / 1000f;

        public const int LogicVersion = 7;

        public readonly BattleMode Mode;
        public bool Fake;
        public Attacker Attacker;
        public Config.Defender Defender;
        public bool Pve;
        public FakeSetting FakeSetting;
        public int ClanWarPoints;
        public ISpawnPointsGetter SpawnPoints => new BattleSpawnPoints(this);
        public event Action OnInit;
        public event Action OnTick;
        public event Action<BattleUnit> OnUnitKilled;
        public event Action<BattleBuilding> OnBuildingDestroyed;
        private int _defendersOnStart;
        private Resources _availableResources;
        internal ILogger Log;

        public int[] KilledDefenders;

        public static Dictionary<int, int> DebugPoints = new Dictionary<int, int>();
        /// <summary>
        /// The time limit is 30 minutes for PvE and 3 minutes otherwise, so 36000 or 3600 ticks.
        /// TicksLeft counts down from it while CurrentTick counts up; for example, TicksLeft 3400
        /// of 3600 gives CurrentTick 200.
        /// </summary>
        public int TotalTicks => (Pve ? 30 : 3) * 60 * 1000 / TickMilliseconds;
        public int TicksLeft { get; private set; }
        public int CurrentTick => TotalTicks - TicksLeft;
        public ModifiedBlocks<Battle> Modified { get; private set; }
        public Config.Config Config { get; private set; }
        public IBattleListener Listener { get; set; }

        public bool Stopped { get; private set; }
        /// <summary>
        /// This is the TicksLeft value at which Tick ends the battle. Because ticks count down, a
        /// larger value means an earlier stop. Init resets it to 0, so the battle completes once
        /// time runs out.
        /// </summary>
        private int _stopTick = int.MaxValue;
        public int LastSpawnTick { get; private set; }
        public FInt MaxAttackerSpeed { get; private set; }
        public bool Recording => Mode == BattleMode.Battle;
        public readonly BattleActions Actions = new BattleActions();
        /// <summary>
        /// Index of a clan defender queued by UseClanDefender for the next Tick, or -1 when none is
        /// pending. A second call before that Tick replaces the first.
        /// </summary>
        private int _useClanDefender = -1;
        private FVector _useClanDefenderPos;
        public Stars Stars { get; private set; }
        public BattleObjectsPack Objs { get; private set; }

        private List<string> resdebug = new List<string>();

        public int DefeatRatingLoss
        {
            get
            {
                var config = Config.Raid;
                var multipliers = config.RatingGain;
                // The loss grows when the attacker's HQ outranks the defender's and shrinks when
                // it is lower. The difference is clamped to -2..1, so attacker HQ 7 against
                // defender 4 gives Damage + Hq, and attacker 3 against 6 gives Damage - 2*Hq.
                var hqFactor = MathUtils.Clamp(Attacker.HqLevel - Defender.HqLevel, -2, 1);
                int res = multipliers.Damage + multipliers.Hq * hqFactor;
                return res;
            }
        }

        public int VictoryRatingGain
        {
            get
            {
                var config = Config.Raid;
                var multipliers = config.RatingGain;
                // The gain mirrors the loss but uses defender minus attacker HQ clamped to -1..1.
                // A revenge attack scales the result by RevengeMultiplier, and the int cast
                // truncates it toward zero.
                var hqFactor = MathUtils.Clamp(Defender.HqLevel - Attacker.HqLevel, -1, 1);
                int res = multipliers.Damage + multipliers.Hq * hqFactor;
                if(Attacker.Revenge) res = (int)(res * config.RevengeMultiplier);
                return res;
            }
        }
        public BattleSummary Summary { get; internal set; }
        public Weapon[] UsedDefenceUnits { get; private set; }
        
        public BattleWeapon[] Weapons { get; private set; }
        public Weapon[] ClanDefenders { get; private set; }
        public Resources AvailableResources => _availableResources;
        public UnitNavigation Nav { get; private set; }
        public IRandom Random { get; set; }

        public Battle(BattleSerialization serialization, Config.Config config, LogMaker.Factory logFactory, BattleMode mode)
        {
            Log = LogMaker.GetClassLogger(logFactory, typeof (Battle));
            Mode = mode;
            Modified = new ModifiedBlocks<Battle>(this, serialization);
            Config = config;
            Summary = new BattleSummary {LogicVersion = LogicVersion};
            _availableResources = new Resources();
            UsedDefenceUnits = null;
        }

        /// <summary>
        /// Must run after Attacker and Defender are assigned and before Start. It leaves the battle
        /// stopped, rebuilds the per-battle weapon stock, clan defender stock and kill counters. It
        /// also records the starting count of important defender buildings, which damage percent
        /// and stars are measured against.
        /// </summary>
        public void Init()
        {
            Stopped = true;
            _stopTick = 0;
            Stars = 0;
            Random = new SimpleRandom();
            Weapons = MakeWeapons();
            ClanDefenders = new Weapon[Defender.ClanUnits?.Length ?? 0];
            KilledDefenders = new int[ClanDefenders.Length];
            if(Defender.ClanUnits != null) Array.Copy(Defender.ClanUnits, ClanDefenders, ClanDefenders.Length);
            Objs = new BattleObjectsPack(this);
            _defendersOnStart = Objs.GetDefenderImportantBuildingsCount();
            _availableResources.Clear();
            foreach (DefenderBuilding building in Defender.Buildings) _availableResources += building.Resources;
            Summary.Clear();
            OnInit?.Invoke();
        }

        /// <summary>
        /// Only here does the battle become running; Tick refuses to run before Start and after
        /// completion. In Replay mode the recorded action stream is rewound to its beginning.
        /// </summary>
        public void Start()
        {
            Log.Info("Battle start. mode={0}, buildings={1}", Mode, Objs);
            Nav = new UnitNavigation(this);
            Stopped = false;
            TicksLeft = TotalTicks;
            if (Mode == BattleMode.Replay) Actions.StartReading();
        }

        public BattleActionResult UseWeapon(int index, FVector p, bool doIt)
        {
            if (Mode != BattleMode.Battle)
            {
                Log.Error("UseWeapon not in Battle mode!");
                return BattleActionResult.UnknownAction;
            }
            return DoUseUnit(index, p, doIt);
        }

        public BattleActionResult ShouldStop()
        {
            // Takes effect on the next Tick. _stopTick now equals the current TicksLeft, which is
            // still >= TicksLeft there, so that Tick completes the battle instead of advancing.
            _stopTick = TicksLeft;
            return BattleActionResult.Success;
        }

        public void UpdateConfig(Config.Config config)
        {
            Config = config;
            Summary.ConfigSigns = config.Signs;
            Summary.ConfigHashes = config.Hashes;
        }

        public bool Tick()
        {
            if (Stopped)
            {
                Log.Error("In tick when stopped");
                return false;
            }
            // Each tick first applies replayed actions due at the current TicksLeft. It then
            // either completes the battle or advances one step: decrement TicksLeft, spawn a
            // queued clan defender, and tick all objects.
            OnTick?.Invoke();

            if (Mode == BattleMode.Replay) Actions.DoActions(this);
            if (_stopTick >= TicksLeft) Complete();
            else
            {
                TicksLeft--;
                if (_useClanDefender >= 0) DoUseClanDefender();
                Objs.Tick();

                // teams were destroyed
                if (Mode == BattleMode.Replay)
                {
                    // In replay, running out of attackers only counts once the rest of the stream
                    // holds no more unit placements. Losing every important building counts at
                    // once.
                    if ((!Objs.HaveAttackers() && !Actions.HasMoreAddUnits()) ||
                        (Objs.GetDefenderImportantBuildingsCount() == 0))
                    {
                        // End conditions schedule completion 30 ticks (1.5 seconds) later instead
                        // of stopping at once, and Math.Max keeps the first scheduled value while
                        // the condition keeps holding. If the last important building falls at
                        // TicksLeft 1000, _stopTick becomes 970. Later ticks propose 969, 968 and
                        // so on, and the battle completes on the Tick that begins with TicksLeft
                        // 970.
                        _stopTick = Math.Max(_stopTick, TicksLeft - 30);
                    }
                }
                else if (Mode != BattleMode.Replay)
                {
                    // A live battle ends when time runs out, when every important building is
                    // gone, or when no attackers remain and HaveDamagingUnitsAvailable finds no
                    // usable stock.
                    if ((TicksLeft == 0) ||
                        (Objs.GetDefenderImportantBuildingsCount() == 0) ||
                        (!Objs.HaveAttackers() && !HaveDamagingUnitsAvailable())
                        )
                    {
                        _stopTick = Math.Max(_stopTick, TicksLeft - 30);
                    }
                }
            }

            // Returns false from the Tick that completed the battle, so callers can loop while it
            // is true.
            return !Stopped;
        }

        /// <summary>
        /// Re-simulates the whole recorded battle without real-time pacing by applying due actions
        /// before each Tick. The first action that fails validation aborts the replay with its
        /// result, before Complete has filled the Summary.
        /// </summary>
        public BattleActionResult ServerReplay()
        {
            var time = DateTime.UtcNow;
            Init();
            Start();
            Actions.StartReading();
            while (!Stopped)
            {
                var result = Actions.DoActions(this);
                if (result != BattleActionResult.Success) return result;
                Tick();
            }
            Log.Info("Replay ms: {0}", (DateTime.UtcNow - time).TotalMilliseconds);
            return BattleActionResult.Success;
        }

        public BattleDamage MakeDamage() => Objs.MakeDamage();

        private void Complete()
        {
            Log.Warn("Battle complete tick " + TicksLeft + ". Random.Next=" + Random.Next() + ". Resdebug=" + string.Join(", ", resdebug.ToArray()));
            Stopped = true;
            // Writing Stop with the final TicksLeft lets a replay end on exactly the same tick.
            if (Recording) Actions.WriteStop(TicksLeft);
            // Damage is the destroyed share of important defender buildings in whole percent,
            // truncated: 10 at start and 4 left gives 60. It must be set before UpdateRating,
            // which scales the league bonus by it.
            Summary.Damage = (_defendersOnStart - Objs.GetDefenderImportantBuildingsCount()) * 100 / _defendersOnStart;
            UsedUnits(out Summary.UsedUnits, out Summary.ClanUnits);
            UsedDefenders();
            UpdateRating();
            Log.Info("Battle complete: rating change {0}, stars {1}, defender won {2}, defender rating {3}",
                Summary.AttackerRatingChange, Summary.Stars, Summary.DefenderWon, Defender.Rating);
        }

        private void UsedDefenders()
        {
            // Remaining clan defenders are the defender's original counts minus KilledDefenders,
            // index by index.
            UsedDefenceUnits = new Weapon[ClanDefenders.Length];
            for (int i = 0; i < UsedDefenceUnits.Length; i++)
            {
                UsedDefenceUnits[i] = Defender.ClanUnits[i];
                UsedDefenceUnits[i].Count -= KilledDefenders[i];
            }
        }

        private void UpdateRating()
        {
            Summary.LeagueBonus = new Resources();
            if(!Pve)
            {
                Summary.AttackerRating = Attacker.Rating;
                Summary.DefenderRating = Defender.Rating;
                // A defeat costs DefeatRatingLoss. A win earns VictoryRatingGain scaled by stars
                // out of three and truncated, so a gain of 30 with 2 stars gives 20. The defender
                // receives the opposite change.
                Summary.AttackerRatingChange = Summary.DefenderWon ? -DefeatRatingLoss : (VictoryRatingGain * Summary.Stars / 3);
                Summary.DefenderRatingChange = -Summary.AttackerRatingChange;
                // Neither rating may drop below zero, because each negative change is capped at
                // that player's current rating.
                if (Summary.DefenderRatingChange < -Defender.Rating) Summary.DefenderRatingChange = -Defender.Rating;
                if (Summary.AttackerRatingChange < -Attacker.Rating) Summary.AttackerRatingChange = -Attacker.Rating;
                var league = Config.Raid.Leagues[Attacker.League];
                int grants = 0;
                // The league reward is paid in both Gold and Steam, only when damage exceeds
                // TicksInSecond (20), and is scaled by damage capped at 70. With Reward 700, 50
                // percent damage gives 700*50/70 = 500, and 90 percent gives the full 700.
                if (Summary.Damage > TicksInSecond) grants = league.Reward * MathUtils.Clamp(Summary.Damage, TicksInSecond, 70) / 70;
                Summary.LeagueBonus[ResourceId.Gold] = grants;
                Summary.LeagueBonus[ResourceId.Steam] = grants;
            }
        }


        internal void OnBattleObjectAdded(BattleObject obj)
        {
            if (Listener != null) Listener.OnBattleObjectAdded(obj);
        }

        internal void OnBattleObjectRemoved(BattleObject obj)
        {
            // A destroyed defender building may award a star. Killed attacker units and any
            // destroyed building raise their events, and Listener only receives the object id.
            if (obj.Side == BattleSide.Defender && obj is BattleBuilding) CheckStarOnKill(obj);
            if (obj is BattleUnit && obj.Side == BattleSide.Attacker) OnUnitKilled?.Invoke((BattleUnit)obj);
            if (obj is BattleBuilding) OnBuildingDestroyed?.Invoke((BattleBuilding)obj);
            if (Listener != null) Listener.OnBattleObjectRemoved(obj.Id);
        }

        /// <summary>
        /// Only queues the spawn; DoUseClanDefender places it during the next Tick, after TicksLeft
        /// is decremented.
        /// </summary>
        internal void UseClanDefender(int index, FVector pos)
        {
            _useClanDefender = index;
            _useClanDefenderPos = pos;
        }

        private void DoUseClanDefender()
        {
            // Spawns the queued clan unit on the defender side at the stored position, removes one
            // from its stock and clears the queue.
            var weapon = ClanDefenders[_useClanDefender];
            var desc = Config.Unit[weapon.DescriptionId];
            var unit = new BattleUnit(desc, weapon.Level, BattleSide.Defender);
            unit.Position = _useClanDefenderPos;
            Objs.Add(unit);
            unit.Complete();
            ClanDefenders[_useClanDefender].Count -= 1;
            _useClanDefender = -1;
        }

        internal BattleActionResult DoUseUnit(int index, FVector p, bool doIt)
        {
            // Checks run in this order and return the first failure: index range, stock (skipped
            // in replay), position inside the city rectangle, not inside a building for units,
            // then obstacles for ground units. With doIt false nothing changes, and Success only
            // means the placement is allowed.
            if (index < 0 || index >= Weapons.Length) return BattleActionResult.InvalidIndex;
            // This local is a copy of the struct element, so the stock is decremented through
            // Weapons[index] below rather than through it.
            var weapon = Weapons[index];
            if (Mode != BattleMode.Replay && weapon.Count <= 0) return BattleActionResult.OutOfStock;
            var rect = FRect.FromOffsetAndSize(FVector.Zero, Config.Building.CitySize);
            if (!rect.Contains(p)) return BattleActionResult.InvalidPosition;
            bool isUnit = weapon.Type == WeaponType.Unit;
            if (isUnit && CheckInsideBuilding(p)) return BattleActionResult.InsideBuilding;
            if (isUnit && CheckInsideObstacle(weapon.DescriptionId, p))
            {
                if (Mode == BattleMode.Battle)
                {
                    // Only live battles relocate a unit dropped on an obstacle, by searching a
                    // spiral around the point. Other modes reject it, and replays carry the
                    // position that was already relocated.
                    var pf = FindFreePlace(weapon.DescriptionId, p, 26);
                    if (pf == null) return BattleActionResult.InsideBuilding;
                    else p = pf.Value;
                }
                else return BattleActionResult.InsideBuilding;
            }

            // ok, now use
            if (doIt)
            {
                Weapons[index].Count--;
                if(Mode == BattleMode.Battle && isUnit)
                {
                    // Live unit drops are jittered by up to 0.3 using the shared SimpleRandom and
                    // kept 0.3 inside the city edges. The loop retries until the spot is free of
                    // buildings and obstacles, and after 50 rejected candidates the original point
                    // is used.
                    FVector df = p;
                    int iters = 50;
                    do
                    {
                        var p2 = df.Rand((FInt)0.3, SimpleRandom.Instance);
                        p = p2.Bound(
                            FRect.FromCorners((FInt)0.3, (FInt)0.3, Config.Building.CitySize.Width - (FInt)0.3,
                                Config.Building.CitySize.Height - (FInt)0.3));
                        if (iters-- == 0)
                        {
                            p = df;
                            break;
                        }
                    }
                    while (CheckInsideBuilding(p) || CheckInsideObstacle(weapon.DescriptionId, p));
                }
                if (isUnit)
                {
                    var unit = new BattleUnit(Config.Unit[Weapons[index].DescriptionId], Weapons[index].Level, BattleSide.Attacker);
                    unit.Position = p;
                    LastSpawnTick = CurrentTick;
                    // MaxAttackerSpeed only ever rises, tracking the fastest attacker model
                    // spawned so far, and LastSpawnTick records the tick of the spawn.
                    if (MaxAttackerSpeed < unit.Description.ModelSpeed) MaxAttackerSpeed = unit.Description.ModelSpeed;
                    Objs.Add(unit);
                    unit.Complete();
                }
                else
                {
                    BattleSpell spell = null;
                    // Spell descriptions 1 and 3 create an explosion and 2 creates a heal. Any
                    // other description still spends stock and is recorded, but creates nothing.
                    if (weapon.DescriptionId == 1 || weapon.DescriptionId == 3) spell = new ExplosionSpell(this, weapon.DescriptionId, weapon.Level, p);
                    else if (weapon.DescriptionId == 2) spell = new HealSpell(this, weapon.DescriptionId, weapon.Level, p);
                    if (spell != null) Objs.Add(spell);
                }
                // The recorded position is the final one after relocation and jitter, so replaying
                // it reproduces the same spawn.
                if (Recording) Actions.WriteUnit(TicksLeft, index, p);
            }
            return BattleActionResult.Success;
        }

        /// <summary>
        /// Walks grid cells in a spiral from the point's cell within the city bounds, testing each
        /// cell offset by 128 raw units per axis. It returns the first spot free of buildings and
        /// obstacles. It gives up with null after iters + 1 candidates, which is 27 for the call
        /// above.
        /// </summary>
        private FVector? FindFreePlace(int descId, FVector from, int iters)
        {
            var v = from.ToVector();
            int width = Config.Building.CitySize.WidthInt;
            int height = Config.Building.CitySize.HeightInt;
            foreach (var dp in Vector.IterateSpiral(v.X, v.Y, width, height))
            {
                var p = new FVector(dp) + new FVector(128, 128, true);
                if (!CheckInsideBuilding(p) && !CheckInsideObstacle(descId, p)) return p;
                if (iters-- == 0) break;
            }
            return null;
        }

        /// <summary>
        /// Objs.CheckPos reports 1 for a building cell and 2 for an obstacle cell, and obstacles
        /// only block units whose description is ground.
        /// </summary>
        private bool CheckInsideBuilding(FVector p) { return Objs.CheckPos(p.ToVector()) == 1; }
        private bool CheckInsideObstacle(int descId, FVector p) { var desc = Config.Unit[descId]; if(!desc.IsGround()) return false; return Objs.CheckPos(p.ToVector()) == 2; } 

        /// <summary>
        /// Hits every target within radius of pos, measuring to the nearest point of a building's
        /// rectangle so large buildings are hit at their edge. Distances are compared squared in
        /// raw fixed-point units. When maxWeight is positive, a unit that would push the total past
        /// it is skipped, but later lighter units can still be hit. With maxWeight 10 and weights
        /// 6, 5, 3 in order, the 6 and the 3 are hit. Buildings ignore the cap, and push only moves
        /// ground-behaviour units.
        /// </summary>
        public void Explode(ShooterDescription? desc, IEnumerable<LiveBattleObject> targets, FVector pos, FInt radius, Func<LiveBattleObject, int> damage, int maxWeight = 0, bool push = false)
        {
            if(Listener != null && desc != null) Listener.OnExplosion(desc.Value, pos);
            int r2 = radius.RawValue * radius.RawValue;
            int currentWeight = 0;
            foreach (var obj in targets)
            {
                var realPos = obj is BattleBuilding ? ((BattleBuilding)obj).Rect().NearestPointTo(pos) : obj.Position;
                if (pos.SDistanceTo256(realPos) < r2)
                {
                    if (obj is BattleUnit)
                    {
                        if (maxWeight > 0)
                        {
                            int w = ((BattleUnit)obj).Description.Weight;
                            if (w + currentWeight > maxWeight)
                                continue;
                            currentWeight += w;
                        }
                        obj.Hit(damage(obj));
                        if (push)
                        {
                            var tunit = obj.Behaviour as GroundUnitBehaviour;
                            tunit?.Push(pos, FInt.FromRaw(180));
                        }
                    }
                    else
                    {
                        obj.Hit(damage(obj));
                    }
                }
            }
        }

        /// <summary>
        /// Adopts an outcome computed elsewhere and recomputes rating changes and league bonus from
        /// it, without running the simulation.
        /// </summary>
        public void UseSummary(BattleSummary summary)
        {
            Summary.Stars = summary.Stars;
            Summary.Damage = summary.Damage;
            Summary.Resources = summary.Resources;
            Summary.UsedUnits = summary.UsedUnits;
            Summary.ClanUnits = summary.ClanUnits;
            UpdateRating();
        }

        #region internals

        /// <summary>
        /// Each star is awarded at most once, guarded by its bit in Stars. The half-damage star
        /// needs remaining*2 &lt;= start, so 10 buildings with 5 left qualifies. The full-damage
        /// star needs none left, and the HQ star needs the destroyed building to use the HQ
        /// description.
        /// </summary>
        private void CheckStarOnKill(BattleObject obj)
        {
            int havingDamage = Objs.GetDefenderImportantBuildingsCount();
            Summary.Damage = (_defendersOnStart - havingDamage) * 100 / _defendersOnStart;
            if (((Stars & Stars.HalfDamage) == 0) && (havingDamage*2 <= _defendersOnStart)) GotStar(Stars.HalfDamage);
            if (((Stars & Stars.FullDamage) == 0) && (havingDamage == 0)) GotStar(Stars.FullDamage);
            var building = obj as BattleBuilding;
            if ((Stars & Stars.HQ) == 0 && building != null)
                if (building.Description == Config.Building[SpecialBuilding.Hq]) GotStar(Stars.HQ);
        }

        /// <summary>
        /// Keeps the Stars bitmask and the Summary star count in step.
        /// </summary>
        private void GotStar(Stars star)
        {
            Stars |= star;
            Summary.Stars++;
            Log.Info("got star {0}, total {1}", star, Summary.Stars);
            if (Listener != null) Listener.OnStar();
        }

        /// <summary>
        /// Rebuilds the starting stock from Attacker via MakeWeapons, so Attacker's arrays must be
        /// unchanged since Init. For each changed slot it reports used = start minus remaining; 10
        /// at start and 4 left gives 6. Clan slots go to clanUnits.
        /// </summary>
        private void UsedUnits(out Weapon[] playerUnits, out Weapon[] clanUnits)
        {
            var userUnitsList = new List<Weapon>();
            var clanUnitsList = new List<Weapon>();
            var weaponCounts = MakeWeapons();
            for (int i = 0; i != weaponCounts.Length; i++)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (weaponCounts[i].Count != Weapons[i].Count)
                {
                    var w = weaponCounts[i].Weapon();
                    w.Count -= Weapons[i].Count;
                    if (weaponCounts[i].Clan) clanUnitsList.Add(w);
                    else userUnitsList.Add(w);
                }
            }
            playerUnits = userUnitsList.ToArray();
            clanUnits = clanUnitsList.ToArray();
        }

        /// <summary>
        /// True while any slot has stock left that is a spell or a unit other than description 8.
        /// Stock holding only description 8 units does not keep a live battle going.
        /// </summary>
        private bool HaveDamagingUnitsAvailable()
        {
            for (int i = 0; i != Weapons.Length; i++)
                if (Weapons[i].Count != 0 && (Weapons[i].Type != WeaponType.Unit || Weapons[i].DescriptionId != 8))
                    return true;
            return false;
        }

        /// <summary>
        /// Player weapons come first and clan units follow, and each BattleWeapon's Index is its
        /// slot, the same index UseWeapon and recorded actions use. Both Attacker arrays must be
        /// non-null.
        /// </summary>
        private BattleWeapon[] MakeWeapons()
        {
            var ret = new BattleWeapon[Attacker.Weapons.Length + Attacker.ClanUnits.Length];
            for (int i = 0; i < Attacker.Weapons.Length; i++) ret[i] = new BattleWeapon(Attacker.Weapons[i], false, i);
            for (int i = 0; i < Attacker.ClanUnits.Length; i++) ret[i + Attacker.Weapons.Length] = new BattleWeapon(Attacker.ClanUnits[i], true, i + Attacker.Weapons.Length);
            return ret;
        }

        /// <summary>
        /// Loot is accumulated into the summary, and the listener is told only when a source object
        /// is given.
        /// </summary>
        internal void GiveResource(int value, ResourceId res, BattleObject from = null)
        {
            Summary.Resources[res] += value;
            if (from != null && Listener != null) Listener.OnGiveResource(from, res);
        }


        public override string ToString() { return $"{{Attacker: {Attacker}, Defender: {Defender}}}"; }

        #endregion

    }

    /// <summary>
    /// Mutable per-battle copy of a Weapon, with its slot and whether it came from clan units.
    /// Count is the remaining stock, and Weapon() rebuilds a Weapon with that current count.
    /// </summary>
    public struct BattleWeapon
    {
        public WeaponType Type;
        public int DescriptionId;
        public int Level;
        public int Count;
        public bool Clan;
        public int Index;
        public BattleWeapon(Weapon weapon, bool clan, int index)
        {
            Type = weapon.Type;
            DescriptionId = weapon.DescriptionId;
            Level = weapon.Level;
            Count = weapon.Count;
            Clan = clan;
            Index = index;
        }

        public Weapon Weapon() { return new Weapon(Type, DescriptionId, Level, Count); }
    }
}
