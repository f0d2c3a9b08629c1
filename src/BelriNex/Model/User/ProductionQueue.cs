using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    /// <summary>
    /// A producer's queue: entries made one unit at a time, the first one started at
    /// ProductionStart. Inside the boost window time counts Power times, as in MineBuilding. A
    /// paused queue makes no progress until production restarts. ProducerBuilding keeps its queue in
    /// one of these; a copy filled by CopyTo simulates production without touching the building.
    /// </summary>
    public class ProductionQueue : ICompletable
    {
        private readonly IProductionQueueContext _context;
        private readonly List<QueuedProduction> _queue = new List<QueuedProduction>();

        public ProductionQueue(IProductionQueueContext context)
        {
            _context = context;
        }

        public List<QueuedProduction> Queue
        {
            get { return _queue; }
        }

        public DateTime ProductionStart { get; set; }
        public bool Paused { get; set; }
        public DateTime BoostStart { get; set; }
        public DateTime BoostStop { get; set; }

        public int Count
        {
            get { return _queue.Count; }
        }

        public QueuedProduction this[int index]
        {
            get { return _queue[index]; }
        }

        /// <summary>
        /// Weight of everything queued. Example: 3 units of weight 2 and 1 of weight 5 use 11.
        /// </summary>
        public int Used
        {
            get
            {
                var used = 0;
                for (var i = 0; i != _queue.Count; ++i)
                    used += DescriptionById(_queue[i].Description).Weight * _queue[i].Count;
                return used;
            }
        }

        /// <summary>
        /// Production time of one unit of the first entry, or zero for an empty queue.
        /// </summary>
        public TimeSpan FirstDuration
        {
            get { return _queue.Count > 0 ? DescriptionById(_queue[0].Description).ProduceTime : TimeSpan.Zero; }
        }

        /// <summary>
        /// When the first unit is done, boost included.
        /// </summary>
        public DateTime FirstFinish
        {
            get { return Finish(ProductionStart, FirstDuration); }
        }

        /// <summary>
        /// Unboosted production time of every queued unit.
        /// </summary>
        public TimeSpan TotalDuration
        {
            get
            {
                var total = TimeSpan.Zero;
                for (var i = 0; i != _queue.Count; ++i)
                    total += MathUtils.Mul(DescriptionById(_queue[i].Description).ProduceTime, _queue[i].Count);
                return total;
            }
        }

        /// <summary>
        /// True when the first unit cannot go to the army because there is no room for it.
        /// </summary>
        public bool WillBePaused
        {
            get
            {
                return _queue.Count > 0 &&
                       (Paused || DescriptionById(_queue[0].Description).Weight > _context.CapacityAvailable);
            }
        }

        public bool FreeComplete
        {
            get { return _context.FreeComplete; }
        }

        public BuildingConfig BuildingConfig
        {
            get { return _context.BuildingConfig; }
        }

        public DateTime Now
        {
            get { return _context.Now; }
        }

        public DateTime StartTime
        {
            get { return ProductionStart; }
        }

        /// <summary>
        /// When the last queued unit is done: Now for an empty queue, and the whole unboosted time
        /// from Now while paused.
        /// </summary>
        public DateTime FinishTime
        {
            get
            {
                if (_queue.Count == 0)
                    return Now;
                if (Paused)
                    return Now + TotalDuration;
                return Finish(ProductionStart, TotalDuration);
            }
        }

        /// <summary>
        /// Everything queued can be finished at once only if the army has room for all of it.
        /// </summary>
        public bool ImmediateCompleteAvailable
        {
            get { return _queue.Count > 0 && Used <= _context.CapacityAvailable; }
        }

        public IWeaponDescription DescriptionById(int id)
        {
            return _context.DescriptionById(id);
        }

        public int CountInQueue(int id)
        {
            var count = 0;
            for (var i = 0; i != _queue.Count; ++i)
            {
                if (_queue[i].Description == id)
                    count += _queue[i].Count;
            }
            return count;
        }

        /// <summary>
        /// Appends count units, joining the last entry when it holds the same id. The first unit
        /// of an empty queue starts now.
        /// </summary>
        public void Produce(int id, int count)
        {
            if (_queue.Count == 0)
            {
                ProductionStart = Now;
                Paused = false;
            }
            var last = _queue.Count - 1;
            if (last >= 0 && _queue[last].Description == id)
                _queue[last] = new QueuedProduction(id, _queue[last].Count + count);
            else
                _queue.Add(new QueuedProduction(id, count));
        }

        /// <summary>
        /// Takes count units off entry index and drops the entry when it empties. Removing the first
        /// entry restarts production of the next one now.
        /// </summary>
        public void Dequeue(int index, int count)
        {
            var item = _queue[index];
            item.Count -= count;
            if (item.Count > 0)
            {
                _queue[index] = item;
                return;
            }
            _queue.RemoveAt(index);
            if (index == 0)
                ProductionStart = Now;
            if (_queue.Count == 0)
                Paused = false;
        }

        /// <summary>
        /// True when the first unit fits into capacity and is done no later than time, which then
        /// becomes its finish time. Callers pass the same time to several queues to find the one
        /// that finishes first.
        /// </summary>
        public bool CalcProduce(ref DateTime time, int capacity)
        {
            if (Paused || _queue.Count == 0)
                return false;
            var description = DescriptionById(_queue[0].Description);
            if (description.Weight > capacity)
                return false;
            var finish = Finish(ProductionStart, description.ProduceTime);
            if (finish > time)
                return false;
            time = finish;
            return true;
        }

        /// <summary>
        /// Takes the first unit off the queue as done at time, where the next unit starts, and
        /// returns its description id.
        /// </summary>
        public int StepProduce(DateTime time)
        {
            var first = _queue[0];
            if (--first.Count > 0)
                _queue[0] = first;
            else
                _queue.RemoveAt(0);
            ProductionStart = time;
            return first.Description;
        }

        /// <summary>
        /// Makes the copy equal to this queue.
        /// </summary>
        public void CopyTo(ProductionQueue queue)
        {
            queue._queue.Clear();
            queue._queue.AddRange(_queue);
            queue.ProductionStart = ProductionStart;
            queue.Paused = Paused;
            queue.BoostStart = BoostStart;
            queue.BoostStop = BoostStop;
        }

        /// <summary>
        /// Takes off every unit that is done by now, or every unit that fits when forced, as long as
        /// the army has room.
        /// </summary>
        public void Complete(bool forced)
        {
            var capacity = _context.CapacityAvailable;
            for (;;)
            {
                var time = forced ? DateTime.MaxValue : Now;
                if (!CalcProduce(ref time, capacity))
                    break;
                var id = StepProduce(forced ? Now : time);
                capacity -= DescriptionById(id).Weight;
            }
        }

        public void SkipTime(TimeSpan duration)
        {
            if (_queue.Count > 0 && DateTime.MinValue + duration < ProductionStart)
                ProductionStart -= duration;
            if (BoostStart > DateTime.MinValue)
            {
                BoostStart -= duration;
                BoostStop -= duration;
            }
        }

        /// <summary>
        /// Moves ProductionStart so the progress made by now no longer depends on the boost window,
        /// which can then be replaced.
        /// </summary>
        public void Rebase(DateTime now)
        {
            if (_queue.Count > 0 && !Paused && ProductionStart < now)
                ProductionStart = now - Progress(ProductionStart, now);
        }

        /// <summary>
        /// Production time gained between from and to. The boosted part counts Power times; Power 0
        /// or 1 means no boost.
        /// </summary>
        private TimeSpan Progress(DateTime from, DateTime to)
        {
            var result = to - from;
            var power = _context.BoostConfig.Power;
            if (power > 1)
            {
                var boostFrom = MathUtils.Max(from, BoostStart);
                var boostTill = MathUtils.Min(to, BoostStop);
                if (boostTill > boostFrom)
                    result += MathUtils.Mul(boostTill - boostFrom, power - 1);
            }
            return result;
        }

        /// <summary>
        /// The moment duration of production time is gained from start. Example: 60 minutes from
        /// 10:00 with a Power 3 boost from 10:30 to 10:40 finish at 10:40, since the boosted 10
        /// minutes count as 30.
        /// </summary>
        private DateTime Finish(DateTime start, TimeSpan duration)
        {
            var power = _context.BoostConfig.Power;
            if (power > 1 && BoostStop > start)
            {
                var boostFrom = MathUtils.Max(start, BoostStart);
                var plain = boostFrom - start;
                if (duration > plain)
                {
                    var left = (duration - plain).Ticks;
                    var window = (BoostStop - boostFrom).Ticks;
                    if (left <= window * power)
                        return boostFrom + TimeSpan.FromTicks((left + power - 1) / power);
                    return BoostStop + TimeSpan.FromTicks(left - window * power);
                }
            }
            return start + duration;
        }
    }
}
