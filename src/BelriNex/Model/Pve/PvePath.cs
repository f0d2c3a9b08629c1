/*
 * Tracks one ship's PvE voyage as a timed state machine. The ship is idle while Start is
 * DateTime.MaxValue; otherwise Start marks when the current step (a sail leg, fight, job or
 * exploration) began. SetPath validates a route and starts sailing, and BeginWork starts a job.
 * Complete later advances Position and PointIndex along Points, or along Return once a way home is
 * planned, for as many steps as the elapsed time covers, moving Start forward by each step's
 * duration. ProcessPosition resolves fights and treasures on each cell, and TimeStop and CalcPath
 * reuse it in estimate mode to predict durations. Every state change calls Modified, and a
 * picked-treasure event payload with its byte serialization follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Pve
{
    public class PvePath
    {
        public PvePath(IPveContext context, IPvePathContext pathContext)
        {
            _context = context;
            _pathContext = pathContext;
            // (-1,-1) marks a path that was never set up; CompleteInit checks the negative X and
            // moves the ship to HQ.
            Position = new Vector(-1, -1);
        }

        public event Action PositionChanged;

        public event Action SailStarted;

        private PveConfig PveConfig
        {
            get { return _context.Config.Pve; }
        }

        public Vector HqPosition
        {
            get { return PveConfig.Map.Hq; }
        }

        public bool Sailing
        {
            // DateTime.MaxValue is the idle sentinel, and every branch that ends a voyage writes
            // it back.
            get { return Start != DateTime.MaxValue; }
        }

        public bool AtHome
        {
            get { return Position == _context.Config.Pve.Map.Hq; }
        }

        /// <summary>
        /// Checks run in priority order: an active job wins, then an unfinished return route, then
        /// a fight on the current cell; otherwise the ship is exploring once PointIndex has passed
        /// the last point, else still sailing. For example, right after SetPath with an empty path,
        /// Points holds only the current cell and PointIndex is 1, so the status is Explore.
        /// </summary>
        public PveStatus Status
        {
            get
            {
                if (!Sailing)
                    return PveStatus.Idle;

                if (Work != 0)
                    return PveStatus.Work;

                if (Return.Count > PointIndex)
                    return PveStatus.Return;

                var cell = _pathContext[Position];
                if (cell.Content is PveFight)
                    return PveStatus.Fight;

                return Points.Count == PointIndex ? PveStatus.Explore : PveStatus.Sail;
            }
        }

        /// <summary>
        /// Gives the end of the current step only, computed from Start and the status; sail legs
        /// are timed with an empty-load ship. Idle yields DateTime.MinValue, which StepTimeLeft
        /// treats as nothing pending.
        /// </summary>
        public DateTime StepTimeStop
        {
            get
            {
                var status = Status;
                switch (status)
                {
                    case PveStatus.Idle:
                        return DateTime.MinValue;

                    case PveStatus.Sail:
                    case PveStatus.Return:
                        return Start
                            + PveConfig.Map.CalcSailTime(Position, _pathContext.Ship.Load(Resources.Empty));

                    case PveStatus.Fight:
                        var f = (PveFight)_pathContext[Position].Content;
                        return Start + f.Time(_context.Config.Pve.Monsters);

                    case PveStatus.Explore:
                        return Start + ExploreTime(Position);

                    case PveStatus.Work:
                        return Start + PveConfig.Map.Work(Work).Time;

                    default:
                        throw new Exception(string.Format("Unexpected status: {0}", status));
                }
            }
        }

        public Vector Destination
        {
            get { return Points.Count > 0 ? Points[Points.Count - 1] : Position; }
        }

        public TimeSpan StepTimeLeft
        {
            get
            {
                var stop = StepTimeStop;
                return stop != DateTime.MinValue ? MathUtils.Max(TimeSpan.Zero, stop - _context.Now) : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Puts the ship back at HQ in an idle state and drops the route, return route, job, events
        /// and seen marker. Unlike ResetPath it moves the ship, and it clears Work without calling
        /// ResetWork.
        /// </summary>
        public void Reset()
        {
            Work = 0;
            PointIndex = 0;
            Seen = default(SeenPath);
            Return.Clear();
            Points.Clear();
            Start = DateTime.MaxValue;
            Position = HqPosition;
            Events.Clear();
            Modified();
            if (PositionChanged != null)
                PositionChanged();
        }

        /// <summary>
        /// The cost follows the building config's immediate-cost rule for the whole remaining
        /// voyage time; at HQ level 1 or lower it is zero gems.
        /// </summary>
        public Cost ImmediateCompleteCost(bool withExploring)
        {
            return _context.HqLevel > 1
                ? _context.Config.Building.ImmediateCost(TimeLeft(withExploring))
                : new Cost(ResourceId.Gems, 0);
        }

        public TimeSpan TimeLeft(bool withExploring)
        {
            return MathUtils.Max(TimeSpan.Zero, TimeStop(withExploring) - _context.Now);
        }

        /// <summary>
        /// Predicts the total time of a candidate route from the current position without changing
        /// state, using ProcessPosition in estimate mode so fight times and rewards add up along
        /// the way. output receives the ship load used for each leg plus the load after the last
        /// cell, so a route of 2 points yields 3 entries. Each leg is timed with the load collected
        /// before it departs.
        /// </summary>
        public TimeSpan CalcPath(ICollection<int> output, IEnumerable<Vector> points)
        {
            var result = TimeSpan.Zero;

            var position = Position;
            TimeSpan timeDelta;
            Resources resourcesDelta;
            // Time still owed at the current cell, such as a fight, is counted before the first
            // leg.
            ProcessPosition(position, out timeDelta, out resourcesDelta, false, false);
            result += timeDelta;

            output.Clear();
            foreach (var p in points)
            {
                var load = _pathContext.Ship.Load(resourcesDelta);
                output.Add(load);
                result += _context.Config.Pve.Map.CalcSailTime(position, load);

                position = p;
                Resources rd;
                ProcessPosition(position, out timeDelta, out rd, false, false);
                resourcesDelta += rd;
                result += timeDelta;
            }
            output.Add(_pathContext.Ship.Load(resourcesDelta));

            return result;
        }

        /// <summary>
        /// Predicts when the whole voyage ends. A job ends the prediction at its own time;
        /// otherwise the loop starts one index before PointIndex so the current cell is processed
        /// first without a sail leg. With PointIndex 2 and 4 points, it processes the current cell,
        /// then sails to indexes 2 and 3, processing each.
        /// </summary>
        public DateTime TimeStop(bool withExploring)
        {
            // An idle path ends now, so TimeLeft is zero.
            if (!Sailing)
                return _context.Now;

            var stop = Start;
            var position = Position;
            if (Work != 0)
            {
                stop += PveConfig.Map.Work(Work).Time;
            }
            else
            {
                var load = Resources.Empty;
                // A planned return route replaces the outbound one; ProcessPosition then reports
                // no cell work, so only sail time is added.
                var p = Return.Count > 0 ? Return : Points;
                for (var i = PointIndex - 1; i < p.Count; i++)
                {
                    if (i >= PointIndex)
                    {
                        stop += _context.Config.Pve.Map.CalcSailTime(position, _pathContext.Ship.Load(load));
                        position = p[i];
                    }
                    TimeSpan timeDelta;
                    Resources resourcesDelta;
                    ProcessPosition(position, out timeDelta, out resourcesDelta, false, false);
                    load = load + resourcesDelta;
                    stop += timeDelta;
                }
            }

            // Exploration follows the last cell, so its time is taken for wherever the loop ended.
            if (withExploring)
            {
                var exploreTime = ExploreTime(position);
                stop += exploreTime;
            }
            return stop;
        }

        /// <summary>
        /// Lists neighbours still being explored with their remaining time, only once the ship has
        /// passed its last point; neighbours whose time has already run out are left out.
        /// </summary>
        public void ExploringInfo(IList<KeyValuePair<Vector, TimeSpan>> result)
        {
            result.Clear();
            if (Sailing && Points.Count == PointIndex)
            {
                for (var dir = 0; dir != PveMapConfig.Neighbors.Length; dir++)
                {
                    var n = Position + PveMapConfig.Neighbors[dir];
                    if (ShouldExplore(n))
                    {
                        var time = Start + _pathContext[n].ExploreTime - _context.Now;
                        if (time > TimeSpan.Zero)
                            result.Add(new KeyValuePair<Vector, TimeSpan>(n, time));
                    }
                }
            }
        }

        /// <summary>
        /// TimeSpan.MaxValue as explore time is treated as never explorable, so such a cell is
        /// never waited on.
        /// </summary>
        public bool ShouldExplore(Vector n)
        {
            return PveConfig.Map.InMap(n)
                && !_pathContext.Revealed(n)
                && !_pathContext.Explored(n)
                && _pathContext[n].ExploreTime != TimeSpan.MaxValue;
        }

        /// <summary>
        /// Neighbours are explored in parallel, so the result is the longest single explore time
        /// rather than the sum; zero when nothing is left to explore.
        /// </summary>
        public TimeSpan ExploreTime(Vector position)
        {
            var time = TimeSpan.Zero;
            for (var dir = 0; dir != PveMapConfig.Neighbors.Length; dir++)
            {
                var n = position + PveMapConfig.Neighbors[dir];
                if (ShouldExplore(n))
                    time = MathUtils.Max(time, _pathContext[n].ExploreTime);
            }
            return time;
        }

        public void CreateDefault()
        {
            Start = DateTime.MaxValue;
            Position = HqPosition;
        }

        public void CompleteInit()
        {
            if (Position.X < 0)
                CreateDefault();
        }

        public void SetSeen(SeenPath value)
        {
            Seen = value;
            Modified();
        }

        /// <summary>
        /// With doIt false these PveReply methods only report whether the action would succeed and
        /// change nothing.
        /// </summary>
        public PveReply ClearEvents(bool doIt)
        {
            if (doIt)
            {
                Events.Clear();
                Modified();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Cancels the route and any job, leaving the ship where it stands but idle; refused while
        /// a return route still has points ahead. A job is released through ResetWork before Work
        /// is cleared.
        /// </summary>
        public PveReply ResetPath(bool doIt)
        {
            if (Sailing)
            {
                if (Return.Count > PointIndex)
                    return PveReply.Returning;
            }
            if (doIt)
            {
                if (Work != 0)
                {
                    _pathContext.ResetWork(Work);
                    Work = 0;
                }
                Return.Clear();
                Points.Clear();
                Seen = default(SeenPath);
                PointIndex = 0;
                Events.Clear();
                Start = DateTime.MaxValue;
                Modified();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Validates every step before changing anything: each cell must be revealed, one
        /// orthogonal step from the previous cell, not an isle, and not repeated. From (3,4), a
        /// step to (4,4) gives |1|+|0| = 1 and passes, while (4,5) gives 2 and fails with
        /// InvalidMove. The ship-readiness check applies only when leaving HQ.
        /// </summary>
        public PveReply SetPath(IList<Vector> path, DateTime now, bool doIt)
        {
            if (Sailing)
            {
                if (Return.Count > PointIndex)
                    return PveReply.Returning;
            }

            if (AtHome)
            {
                var reply = _pathContext.Ship.CanSail;
                if (reply != PveReply.Success)
                    return reply;
            }

            var position = Position;
            var set = new HashSet<Vector>();
            for (var i = 0; i != path.Count; i++)
            {
                var p = path[i];
                if (!_pathContext.Revealed(p))
                    return PveReply.NotRevealed;

                var direction = p - position;
                if (Math.Abs(direction.X) + Math.Abs(direction.Y) != 1)
                    return PveReply.InvalidMove;

                if (_pathContext[p].Isle)
                    return PveReply.CrossIsle;

                if (!set.Add(p))
                    return PveReply.SelfCross;

                // Each next step is measured from this cell, beginning at the ship's current
                // position.
                position = p;
            }

            if (doIt)
            {
                if (Work != 0)
                {
                    _pathContext.ResetWork(Work);
                    Work = 0;
                }
                Seen = default(SeenPath);
                Return.Clear();
                SetPoints(path);
                Events.Clear();
                // The voyage clock starts from the context's current time.
                Start = _context.Now;
                Modified();
                if (SailStarted != null)
                    SailStarted();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Checks affordability first, then pays and finishes every pending step at once through a
        /// forced Complete.
        /// </summary>
        public PveReply ImmediateComplete(bool withExploring, bool doIt)
        {
            if (!Sailing)
                return PveReply.NotAvailable;

            var cost = ImmediateCompleteCost(withExploring);
            if (!_context.CanPay(cost))
                return PveReply.NoResources;

            if (doIt)
            {
                _context.Pay(cost);
                Complete(true, withExploring);
            }
            return PveReply.Success;
        }

        /// <summary>
        /// Moving Start back makes more time look elapsed, so the next Complete can advance
        /// further. The Sailing guard keeps an idle path's MaxValue sentinel intact, which would
        /// otherwise turn idle into sailing.
        /// </summary>
        public void SkipTime(TimeSpan duration)
        {
            if (Sailing)
            {
                Start -= duration;
                Modified();
            }
        }

        public bool OnPath(Vector v)
        {
            return Points.IndexOf(v) >= 0 || Return.IndexOf(v) >= 0;
        }

        /// <summary>
        /// Advances the voyage as far as the clock allows, or fully when forced. A finished job is
        /// completed and followed by a trip home or by exploration. Otherwise the current cell is
        /// resolved first, and a fight that is not over stops everything; then each leg is taken
        /// once its sail time has passed, resolving the new cell, and after the last point the ship
        /// explores its neighbours.
        /// </summary>
        public void Complete(bool forced, bool forcedExploring)
        {
            if (!Sailing)
                return;

            if (Work != 0)
            {
                var w = PveConfig.Map.Work(Work);
                if (forced || Start + w.Time <= _context.Now)
                {
                    Work = 0;
                    AddStart(forced, w.Time);
                    _pathContext.CompleteWork(w.Id, CreateEvent(), Events);
                    Modified();
                    // A ship that cannot sail after the job heads home instead of exploring.
                    if (_pathContext.Ship.CanSail != PveReply.Success)
                        DoReturnToBase();
                    else
                        Explore(forcedExploring);
                }
            }
            else
            {
                var cfg = _context.Config;
                var map = cfg.Pve.Map;

                TimeSpan timeDelta;
                Resources resourcesDelta;
                var result = ProcessPosition(Position, out timeDelta, out resourcesDelta, forced, true);
                if (result)
                {
                    while (Sailing)
                    {
                        // Re-read on every pass because ProcessPosition can plan a return route
                        // mid-voyage, and the loop then continues along it.
                        var p = Return.Count > 0 ? Return : Points;
                        if (PointIndex >= p.Count)
                            break;

                        // Forced completion ignores durations; AddStart then restarts each step
                        // from now.
                        var sailTime = forced
                            ? TimeSpan.Zero : map.CalcSailTime(Position, _pathContext.Ship.Load(Resources.Empty));
                        if (forced || _context.Now >= Start + sailTime)
                        {
                            Position = p[PointIndex];
                            PointIndex++;
                            AddStart(forced, sailTime);
                            Modified();
                            if (PositionChanged != null)
                                PositionChanged();

                            result = ProcessPosition(Position, out timeDelta, out resourcesDelta, forced, true);
                            // The fight at the new cell is still running; a later call resumes
                            // here.
                            if (!result)
                                return;
                        }
                        else
                            return;
                    }

                    // ProcessPosition may have ended the voyage, so exploration runs only while
                    // still sailing.
                    if (Sailing)
                        Explore(forcedExploring);
                }
            }
        }

        /// <summary>
        /// Restarting the clock now times the first homeward leg from this moment.
        /// </summary>
        internal void ReturnToBase()
        {
            Start = _context.Now;
            DoReturnToBase();
        }

        /// <summary>
        /// Moves Start to the beginning of the next step. When forced, the next step counts from
        /// now; otherwise Start grows by the step's duration so leftover time carries over, e.g.
        /// Start 10:00 with a 5-minute fight becomes 10:05 even if Complete ran at 10:07. The
        /// MaxValue check keeps an idle path idle and avoids overflowing DateTime.
        /// </summary>
        private void AddStart(bool forced, TimeSpan time)
        {
            if (forced)
                Start = _context.Now;
            else if (Start != DateTime.MaxValue)
                Start += time;
        }

        /// <summary>
        /// Snapshots position, hold and unit lists before the event is applied; the unit lists are
        /// copied into arrays.
        /// </summary>
        private PveEvent CreateEvent()
        {
            var pveShip = _pathContext.Ship;
            return new PveEvent
            {
                Position = Position,
                HoldBeforeEvent = pveShip.Hold,
                UnitsBeforeEvent = pveShip.Units.ToArray(),
                ClanUnitsBeforeEvent = pveShip.ClanUnits.ToArray(),
            };
        }

        /// <summary>
        /// Resolves one cell. With doIt false it only estimates: a fight yields its time and
        /// reward, a treasure its resources with no time. With doIt true it runs a fight once its
        /// time has passed, returning false while it is still on, and picks up a treasure at once;
        /// res then carries only a fight reward. Afterwards a ship that can no longer sail is sent
        /// home.
        /// </summary>
        private bool ProcessPosition(Vector position, out TimeSpan time, out Resources res, bool forced, bool doIt)
        {
            time = TimeSpan.Zero;
            res = new Resources();

            // Если есть, куда возвращаться, не делать ничего, так как маршрут возврата уже задан.
            if (Return.Count > 0)
                return true;

            var cell = _pathContext[position];
            var f = cell.Content as PveFight;
            if (f != null)
            {
                var monsters = _context.Config.Pve.Monsters;
                time = f.Time(monsters);
                res = f.Reward(monsters);
                if (doIt)
                {
                    if (forced || _context.Now >= Start + time)
                    {
                        _pathContext.Fight(f, CreateEvent(), Events);
                        AddStart(forced, time);
                        Modified();
                    }
                    else
                        return false;
                }
            }
            else
            {
                var t = cell.Content as PveTreasure;
                if (t != null)
                {
                    if (doIt)
                    {
                        _pathContext.Pickup(t, CreateEvent(), Events);
                        Modified();
                    }
                    else
                        res = t.Resources;
                }
            }

            if (doIt)
            {
                if (_pathContext.Ship.CanSail != PveReply.Success)
                    DoReturnToBase();
            }

            return true;
        }

        internal void AddEvent(IPveEventContent content)
        {
            var evt = CreateEvent();
            evt.Content = content;
            Events.Add(evt);
        }

        /// <summary>
        /// Status becomes Work, and Complete waits for this job's time before resuming.
        /// </summary>
        internal void BeginWork(int work)
        {
            Work = work;
            Start = _context.Now;
            Modified();
        }

        private void SetPoints(IEnumerable<Vector> points)
        {
            Points.Clear();
            Points.Add(Position);
            foreach (var p in points)
                Points.Add(p);
            // Index 0 is the cell the ship already occupies, so sailing starts at index 1.
            PointIndex = 1;
            Modified();
        }

        /// <summary>
        /// Marks each neighbour explored once its own time has passed since Start; when none is
        /// still waiting, the voyage ends with the ship left in place. Explored neighbours drop out
        /// of ShouldExplore, so later calls handle only the rest.
        /// </summary>
        private void Explore(bool forced)
        {
            if (Start != DateTime.MaxValue)
            {
                var waiting = false;
                for (var dir = 0; dir != PveMapConfig.Neighbors.Length; dir++)
                {
                    var n = Position + PveMapConfig.Neighbors[dir];
                    if (ShouldExplore(n))
                    {
                        if (forced || _context.Now >= Start + _pathContext[n].ExploreTime)
                            _pathContext.SetExplored(n);
                        else
                            waiting = true;
                    }
                }
                if (!waiting)
                {
                    Start = DateTime.MaxValue;
                    Modified();
                }
            }
        }

        private void Modified()
        {
            _context.SetMapModified();
        }

        /// <summary>
        /// Plans the way back to HQ into Return. At HQ the voyage simply ends, and if no path is
        /// found the ship is placed at HQ and stops. Otherwise sailing follows Return from index 1,
        /// skipping index 0; on a fight cell the ship moves straight to Return[1] and continues
        /// from index 2.
        /// </summary>
        private void DoReturnToBase()
        {
            Return.Clear();
            var hq = HqPosition;
            if (Position == hq)
                Start = DateTime.MaxValue;
            else
            {
                if (!_pathContext.FindPath(Return, Position, hq))
                {
                    Position = hq;
                    Points.Clear();
                    Start = DateTime.MaxValue;
                    if (PositionChanged != null)
                        PositionChanged();
                }
                else if (_pathContext[Position].Content is PveFight)
                {
                    PointIndex = 2;
                    Position = Return[1];
                }
                else
                    PointIndex = 1;
            }
            Modified();
        }

        [Version(1, 0)]
        public Vector Position;
        /// <summary>
        /// Beginning of the current step; DateTime.MaxValue when idle.
        /// </summary>
        public DateTime Start;
        /// <summary>
        /// Outbound route; index 0 is the cell the voyage began from.
        /// </summary>
        public IList<Vector> Points = new List<Vector>();

        [Version(2, 3)]
        public IList<int> __PickableList = DropList<int>.Instance;

        [Version(3, 4)]
        public bool __IgnoreThisTreasure;

        [Version(4, 0)]
        public IList<PveEvent> Events = new List<PveEvent>();

        [Version(5, 0)]
        public bool __Return;
        /// <summary>
        /// Route home filled by DoReturnToBase; while non-empty it takes precedence over Points.
        /// </summary>
        public IList<Vector> Return = new List<Vector>();

        /// <summary>
        /// Index, in Return if non-empty and otherwise in Points, of the next cell to sail to;
        /// equal to that list's count once the route is done.
        /// </summary>
        [Version(6, 0)]
        public int PointIndex;

        [Version(7, 0)]
        public SeenPath Seen;

        /// <summary>
        /// Id of the current job, 0 when there is none.
        /// </summary>
        [Version(8, 0)]
        public int Work;

        private readonly IPveContext _context;
        private readonly IPvePathContext _pathContext;
    }

    /// <summary>
    /// Event content recording the resources picked up; Accept dispatches to the visitor's overload
    /// for this type.
    /// </summary>
    public struct PvePickedTreasure : IPveEventContent
    {
        public Resources Resources;

        public override string ToString()
        {
            // Doubled braces print literal braces around the resources.
            return string.Format("{{Resources: {0}}}", Resources);
        }

        public void Accept(IPveEventContentVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    public static class PvePickedTreasureIo
    {
        public static void WritePvePickedTreasure(this ByteWriter writer, PvePickedTreasure value)
        {
            // A leading integer 1 is written before the resources.
            writer.Write7BitEncodedInt(1);
            writer.WriteResources(value.Resources);
        }

        public static PvePickedTreasure ReadPvePickedTreasure(this ByteReader reader)
        {
            // The leading integer is read and discarded, so any value there is accepted.
            reader.Read7BitEncodedInt();
            var d = new PvePickedTreasure();
            d.Resources = reader.ReadResources();
            return d;
        }
    }
}
