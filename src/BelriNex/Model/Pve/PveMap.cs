using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Pve
{
    /// <summary>
    /// The player's state of the PvE map: which cells are revealed or explored, what was picked,
    /// defeated, collected or worked, content added by quests and area generation, and the ship
    /// with its path. A cell is explored by the ship sailing next to it, then revealed by the
    /// player. Content already used up reads as an empty cell.
    /// </summary>
    public class PveMap : IPvePathContext, IPveMap, IGenerationContext<int>
    {
        /// <summary>
        /// Cells within this Manhattan distance of the HQ are revealed from the start.
        /// </summary>
        private const int StartRevealDistance = 2;

        private readonly IPveContext _context;
        private readonly ILogger _log;
        private readonly CellContentChecker _checker = new CellContentChecker();
        private readonly MersenneTwister _random;

        public PveMap(LogMaker.Factory logFactory, IPveContext context)
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(PveMap));
            _context = context;
            _random = new MersenneTwister((uint)context.Seed);
            Path = new PvePath(context, this);
            Ship = new PveShip(logFactory, context, Path);
            _checker.Bind(this);
        }

        public event Action<Vector, PveTreasure> TreasurePicked;
        public event Action<Vector, PveFight> MonsterDefeated;
        public event Action<Vector, PveWork> WorkCompleted;
        public event Action<Vector> CellRevealed;

        public Quests Quests { get; set; }

        /// <summary>
        /// Next monster generation per map area, indexed by area id.
        /// </summary>
        [Version(6, 0)]
        public DateTime[] NextGeneration = new DateTime[0];

        [Version(1, 0)]
        public PveShip Ship { get; private set; }
        public PvePath Path { get; private set; }
        /// <summary>
        /// One bit per cell, row by row from (0, 0).
        /// </summary>
        public List<uint> RevealedMask = new List<uint>();
        public ISet<Vector> ExploredSet = new HashSet<Vector>();

        [Version(2, 0)]
        public ISet<int> PickedSet = new HashSet<int>();

        [Version(3, 0)]
        public IDictionary<int, DateTime> LastCollect = new Dictionary<int, DateTime>();

        [Version(4, 0)]
        public ISet<int> DefeatedSet = new HashSet<int>();

        /// <summary>
        /// Content put on cells by quests and by area generation; it hides the cell's own.
        /// </summary>
        [Version(5, 0)]
        public IDictionary<Vector, ICellContent> Dynamic = new Dictionary<Vector, ICellContent>();

        [Version(7, 0)]
        public IDictionary<int, DateTime> LastWork = new Dictionary<int, DateTime>();

        private PveMapConfig MapConfig
        {
            get { return _context.Config.Pve.Map; }
        }

        public int Cols
        {
            get { return MapConfig.Cols; }
        }

        public int Rows
        {
            get { return MapConfig.Rows; }
        }

        public PveStatus Status
        {
            get { return Path.Status; }
        }

        public Vector Position
        {
            get { return Path.Position; }
        }

        public Vector Destination
        {
            get { return Path.Destination; }
        }

        /// <summary>
        /// The configured cell with the content the player still finds there.
        /// </summary>
        public MapCell this[Vector c]
        {
            get
            {
                var cell = MapConfig.GetCell(c);
                ICellContent content;
                if (Dynamic.TryGetValue(c, out content))
                    cell.Content = content;
                if (cell.Content != null)
                {
                    cell.Content.Accept(_checker);
                    cell.Content = _checker.Result;
                }
                return cell;
            }
        }

        public bool Revealed(Vector c)
        {
            if (!MapConfig.InMap(c))
                return false;
            var index = c.Y * Cols + c.X;
            var word = index >> 5;
            return word < RevealedMask.Count && (RevealedMask[word] & (1u << (index & 31))) != 0;
        }

        public bool Explored(Vector c)
        {
            return ExploredSet.Contains(c);
        }

        public bool Picked(int id)
        {
            return PickedSet.Contains(id);
        }

        public bool Defeated(int id)
        {
            return DefeatedSet.Contains(id);
        }

        /// <summary>
        /// Fills result with a shortest route of orthogonal steps over revealed water from position
        /// to destination, both included, as SetPath accepts it. False, with result empty, when
        /// there is none.
        /// </summary>
        public bool FindPath(IList<Vector> result, Vector position, Vector destination)
        {
            result.Clear();
            if (!MapConfig.InMap(position) || !MapConfig.InMap(destination))
                return false;
            var from = new Dictionary<Vector, Vector>();
            var queue = new Queue<Vector>();
            from[position] = position;
            queue.Enqueue(position);
            while (queue.Count > 0)
            {
                var p = queue.Dequeue();
                if (p == destination)
                {
                    for (var c = p; c != position; c = from[c])
                        result.Insert(0, c);
                    result.Insert(0, position);
                    return true;
                }
                foreach (var offset in PveMapConfig.Neighbors)
                {
                    var n = p + offset;
                    if (!from.ContainsKey(n) && Revealed(n) && !MapConfig.GetCell(n).Isle)
                    {
                        from[n] = p;
                        queue.Enqueue(n);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The ship's army wins when its power against the first monster, kamikadze included,
        /// reaches the monsters' power.
        /// </summary>
        public bool CouldDefeat(PveFight fight)
        {
            var monsters = _context.Config.Pve.Monsters;
            return Ship.UnitsPower(fight.FirstMonsterId) + Ship.KamikadzePower >= fight.MonsterPower(monsters);
        }

        public void CreateDefault()
        {
            Clear();
            Path.CreateDefault();
            var hq = MapConfig.Hq;
            for (var y = 0; y != Rows; ++y)
            {
                for (var x = 0; x != Cols; ++x)
                {
                    if (Math.Abs(x - hq.X) + Math.Abs(y - hq.Y) <= StartRevealDistance)
                        SetRevealed(new Vector(x, y));
                }
            }
            ResetGeneration(DateTime.UtcNow);
            Modified();
        }

        /// <summary>
        /// Runs after loading: a path never saved starts at the HQ and areas added to the config
        /// get a generation time.
        /// </summary>
        public void CompleteInit()
        {
            Path.CompleteInit();
            var areas = MapConfig.Areas;
            var count = areas != null ? MapConfig.MaxAreaId + 1 : 0;
            if (NextGeneration.Length < count)
            {
                var old = NextGeneration.Length;
                var next = NextGeneration;
                Array.Resize(ref next, count);
                NextGeneration = next;
                for (var i = old; i != count; ++i)
                    SetNextGeneration(i, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Starts the map over: the player's map state, the ship and its path.
        /// </summary>
        public void Reset()
        {
            Ship.Reset();
            Path.Reset();
            CreateDefault();
            _context.ResetTutorialGraves();
        }

        public void RevealAll()
        {
            for (var y = 0; y != Rows; ++y)
            {
                for (var x = 0; x != Cols; ++x)
                {
                    var c = new Vector(x, y);
                    if (!Revealed(c))
                    {
                        SetRevealed(c);
                        ExploredSet.Remove(c);
                        Modified();
                        if (CellRevealed != null)
                            CellRevealed(c);
                    }
                }
            }
        }

        /// <summary>
        /// Reveals a cell the ship has explored.
        /// </summary>
        public PveReply Reveal(Vector point, bool doIt)
        {
            if (!MapConfig.InMap(point))
                return PveReply.NotExist;
            if (Revealed(point))
                return PveReply.NotAvailable;
            if (!Explored(point))
                return PveReply.NotExplored;
            if (doIt)
            {
                SetRevealed(point);
                ExploredSet.Remove(point);
                _context.Revealed();
                Modified();
                if (CellRevealed != null)
                    CellRevealed(point);
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Takes a revealed mine's resources to the base, once per CollectInterval.
        /// </summary>
        public PveReply Collect(Vector point, bool doIt)
        {
            if (!MapConfig.InMap(point))
                return PveReply.NotExist;
            var mine = this[point].Content as PveMine;
            if (mine == null)
                return PveReply.NotExist;
            if (!Revealed(point))
                return PveReply.NotRevealed;
            DateTime last;
            if (LastCollect.TryGetValue(mine.Id, out last) && last + MapConfig.CollectInterval > _context.Now)
                return PveReply.NotAvailable;
            var resources = mine.Resources;
            if (!_context.AddResource(ref resources, false))
                return PveReply.StorageFilled;
            if (doIt)
            {
                resources = mine.Resources;
                _context.AddResource(ref resources, true);
                LastCollect[mine.Id] = _context.Now;
                Modified();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Sends the ship, standing on or next to the work cell, to work there.
        /// </summary>
        public PveReply Work(Vector point, bool doIt)
        {
            if (!MapConfig.InMap(point))
                return PveReply.NotExist;
            var work = this[point].Content as PveWork;
            if (work == null)
                return PveReply.NotExist;
            if (!Revealed(point))
                return PveReply.NotRevealed;
            if (Path.Sailing)
                return PveReply.Sailing;
            if (point != Path.Position && !point.IsNeighbor(Path.Position))
                return PveReply.TooFar;
            DateTime last;
            if (LastWork.TryGetValue(work.Id, out last) && last + work.Recharge > _context.Now)
                return PveReply.NotAvailable;
            var reply = Ship.CanSail;
            if (reply != PveReply.Success)
                return reply;
            if (doIt)
            {
                LastWork[work.Id] = _context.Now;
                Path.BeginWork(work.Id);
                Modified();
            }
            return PveReply.Success;
        }

        public void SkipTime(TimeSpan duration)
        {
            Path.SkipTime(duration);
            for (var i = 0; i != NextGeneration.Length; ++i)
            {
                if (DateTime.MinValue + duration < NextGeneration[i] && NextGeneration[i] != DateTime.MaxValue)
                    NextGeneration[i] -= duration;
            }
            ShiftTimes(LastCollect, duration);
            ShiftTimes(LastWork, duration);
            Modified();
        }

        /// <summary>
        /// Generates the monsters due in every area.
        /// </summary>
        public void Enter(DateTime now)
        {
            var areas = MapConfig.Areas;
            if (areas == null)
                return;
            foreach (var area in areas)
            {
                if (area.Key < NextGeneration.Length &&
                    area.Value.Generation.Process(now, ref NextGeneration[area.Key], area.Key, this, _random))
                {
                    Modified();
                }
            }
        }

        /// <summary>
        /// Takes the units the ship's army used in a battle off the ship.
        /// </summary>
        public void AttackDone(Weapon[] usedUnits, Weapon[] clanUnits)
        {
            Ship.RemoveUnits(Used(usedUnits), Used(clanUnits));
        }

        public void AddDynamic(Vector point, ICellContent content)
        {
            Dynamic[point] = content;
            Modified();
        }

        /// <summary>
        /// The ship loses all its units.
        /// </summary>
        public void SinkUnits()
        {
            Ship.Units.Clear();
            Ship.ClanUnits.Clear();
            Modified();
        }

        public void SetExplored(Vector vector)
        {
            ExploredSet.Add(vector);
            Modified();
        }

        /// <summary>
        /// An interrupted work can be started again at once.
        /// </summary>
        public void ResetWork(int work)
        {
            LastWork.Remove(work);
            Modified();
        }

        /// <summary>
        /// The work's reward goes to the hold and its artifact to the quests. Its recharge counts
        /// from now.
        /// </summary>
        public void CompleteWork(int work, PveEvent evt, IList<PveEvent> events)
        {
            var config = MapConfig.Work(work);
            LastWork[work] = _context.Now;
            var hold = Ship.Hold;
            Ship.AddResources(config.Reward);
            if (config.Artifact != 0 && Quests != null)
                Quests.AddArtifact(config.Artifact);
            evt.Content = new PveWorkComplete {Resources = Ship.Hold - hold, Artifact = config.Artifact};
            events.Add(evt);
            Modified();
            if (WorkCompleted != null)
                WorkCompleted(WorkPosition(work), config);
        }

        /// <summary>
        /// The treasure goes into the hold as far as it has room.
        /// </summary>
        public void Pickup(PveTreasure treasure, PveEvent evt, IList<PveEvent> events)
        {
            var hold = Ship.Hold;
            Ship.AddResources(treasure.Resources);
            if (!RemoveDynamic(evt.Position, treasure))
                PickedSet.Add(treasure.Id);
            evt.Content = new PvePickedTreasure {Resources = Ship.Hold - hold};
            events.Add(evt);
            Modified();
            if (TreasurePicked != null)
                TreasurePicked(evt.Position, treasure);
        }

        /// <summary>
        /// The army takes damage from the monsters' power, times LoseMultiplier percent, or
        /// VulnerabilityLoseMultiplier when some units are strong against the first monster; a lost
        /// fight costs every unit. Kamikadze units take the damage first, then random units, each
        /// absorbing its PvE power. Healers then bring back random lost units. A won fight gives
        /// the monsters' reward to the hold.
        /// </summary>
        public void Fight(PveFight fight, PveEvent evt, IList<PveEvent> events)
        {
            var monsters = _context.Config.Pve.Monsters;
            var monster = fight.FirstMonsterId;
            var win = CouldDefeat(fight);
            var multiplier = Ship.UnitsWeightAgains(monster) > 0
                ? monsters.VulnerabilityLoseMultiplier
                : monsters.LoseMultiplier;
            var damage = win ? fight.MonsterPower(monsters) * multiplier / 100 : int.MaxValue;
            var lost = new List<Weapon>();
            var lostClan = new List<Weapon>();
            while (damage > 0)
            {
                var power = Ship.RemoveKamikadze(lost);
                if (power == 0)
                    break;
                damage -= power;
            }
            while (damage > 0)
            {
                var count = Ship.CountUnits(false);
                if (count == 0)
                    break;
                damage -= Ship.RemoveUnit(global::Common.Nexus.Random.Next(_random, count), lost, lostClan);
            }
            var resurrect = Ship.ResurrectCount;
            for (var i = 0; i < resurrect; ++i)
            {
                var count = CountLost(lost) + CountLost(lostClan);
                if (count == 0)
                    break;
                Ship.ResurrectUnit(global::Common.Nexus.Random.Next(_random, count), lost, lostClan);
            }
            Ship.Cleanup();
            var hold = Ship.Hold;
            if (win)
            {
                Ship.AddResources(fight.Reward(monsters));
                if (!RemoveDynamic(evt.Position, fight))
                    DefeatedSet.Add(fight.Id);
            }
            evt.Content = new PveFightResult
            {
                Win = win,
                Monsters = fight.Monsters,
                Reward = Ship.Hold - hold,
                LostUnits = Used(lost.ToArray()),
                LostClanUnits = Used(lostClan.ToArray()),
            };
            events.Add(evt);
            Modified();
            if (win && MonsterDefeated != null)
                MonsterDefeated(evt.Position, fight);
        }

        /// <summary>
        /// Generated monsters in the area, not counting quest monsters.
        /// </summary>
        int IGenerationContext<int>.Count(int area)
        {
            var count = 0;
            foreach (var cell in MapConfig.Areas[area].Cells)
            {
                ICellContent content;
                var fight = Dynamic.TryGetValue(cell, out content) ? content as PveFight : null;
                if (fight != null && fight.Quest == 0)
                    ++count;
            }
            return count;
        }

        /// <summary>
        /// Puts one random monster of the area on a random empty water cell of it, away from the
        /// ship. False when there is no such cell.
        /// </summary>
        bool IGenerationContext<int>.Generate(int area, MersenneTwister random)
        {
            var config = MapConfig.Areas[area];
            if (config.Monsters == null || config.Monsters.Length == 0)
                return false;
            var free = new List<Vector>();
            foreach (var cell in config.Cells)
            {
                if (cell != Path.Position && !Path.OnPath(cell) && !MapConfig.GetCell(cell).Isle &&
                    this[cell].Content == null && !Dynamic.ContainsKey(cell))
                {
                    free.Add(cell);
                }
            }
            if (free.Count == 0)
                return false;
            var point = free[global::Common.Nexus.Random.Next(random, free.Count)];
            var monster = config.Monsters[global::Common.Nexus.Random.Next(random, config.Monsters.Length)];
            Dynamic[point] = new PveFight {Monsters = new[] {new KeyValuePair<int, int>(monster, 1)}};
            return true;
        }

        private void Clear()
        {
            RevealedMask.Clear();
            ExploredSet.Clear();
            PickedSet.Clear();
            LastCollect.Clear();
            DefeatedSet.Clear();
            Dynamic.Clear();
            LastWork.Clear();
        }

        private void ResetGeneration(DateTime now)
        {
            var count = MapConfig.Areas != null ? MapConfig.MaxAreaId + 1 : 0;
            NextGeneration = new DateTime[count];
            for (var i = 0; i != count; ++i)
                SetNextGeneration(i, now);
        }

        private void SetNextGeneration(int area, DateTime now)
        {
            PveMapArea config;
            NextGeneration[area] = MapConfig.Areas.TryGetValue(area, out config)
                ? now + config.Generation.RandomDelay(0, _random)
                : DateTime.MaxValue;
        }

        private void SetRevealed(Vector c)
        {
            var index = c.Y * Cols + c.X;
            var word = index >> 5;
            while (RevealedMask.Count <= word)
                RevealedMask.Add(0);
            RevealedMask[word] |= 1u << (index & 31);
        }

        /// <summary>
        /// Content added to the cell is used up by removing it. False for the cell's own content,
        /// which the caller marks in the picked or defeated set instead.
        /// </summary>
        private bool RemoveDynamic(Vector position, ICellContent content)
        {
            ICellContent dynamic;
            if (!Dynamic.TryGetValue(position, out dynamic) || dynamic != content)
                return false;
            Dynamic.Remove(position);
            return true;
        }

        private Vector WorkPosition(int work)
        {
            var cells = MapConfig.Cells;
            for (var y = 0; y != cells.Length; ++y)
            {
                for (var x = 0; x != cells[y].Length; ++x)
                {
                    var content = cells[y][x].Content as PveWork;
                    if (content != null && content.Id == work)
                        return new Vector(x, y);
                }
            }
            return Path.Position;
        }

        private void Modified()
        {
            _context.SetMapModified();
        }

        private static int CountLost(List<Weapon> lost)
        {
            var count = 0;
            foreach (var unit in lost)
            {
                if (unit.DescriptionId != UnitConfig.Kamikadze)
                    count += unit.Count;
            }
            return count;
        }

        private static Weapon[] Used(Weapon[] units)
        {
            var result = new List<Weapon>(units.Length);
            foreach (var unit in units)
            {
                if (unit.Count > 0)
                    result.Add(unit);
            }
            return result.ToArray();
        }

        private static void ShiftTimes(IDictionary<int, DateTime> times, TimeSpan duration)
        {
            var keys = new List<int>(times.Keys);
            foreach (var key in keys)
            {
                if (DateTime.MinValue + duration < times[key])
                    times[key] -= duration;
            }
        }
    }
}
