/*
 * Tracks a city's active jobs in a list; the number of builders is the count of Builder buildings.
 * Every change to the list goes through Changed, which marks the header modified and raises
 * OnChanged. Jobs take themselves out through Remove when they complete or are cancelled. Complete
 * repeatedly completes the job that finishes earliest while it is due.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public class Workers : CityItem, IList<IWorker>
    {
        public event Action OnChanged;

        readonly List<IWorker> _active = new List<IWorker>();

        IEnumerator IEnumerable.GetEnumerator() { return _active.GetEnumerator(); }

        public Workers(City city)
            : base(city)
        {
        }

        /// <summary>
        /// Total counts Builder buildings, so it can drop below the number of active jobs;
        /// Available then clamps to zero.
        /// </summary>
        public int Total { get { return BuildingsUtils.CountType(Buildings, Config.Building[SpecialBuilding.Builder]); } }

        /// <summary>
        /// Builders without a job; never below zero.
        /// </summary>
        public int Available { get { return Math.Max(0, Total - _active.Count); } }

        /// <summary>
        /// Time until a builder is free: zero while one is free or nothing is being worked on,
        /// else until the earliest job ends.
        /// </summary>
        public TimeSpan NearestAvailable
        {
            get
            {
                if (Available > 0 || _active.Count == 0)
                    return TimeSpan.Zero;
                var first = DateTime.MaxValue;
                foreach (var worker in _active)
                {
                    if (worker.FinishTime < first)
                        first = worker.FinishTime;
                }
                // With the earliest finish at 12:10 and Now at 12:00 this gives 10 minutes; a job
                // already past due gives zero.
                return first > Now ? first - Now : TimeSpan.Zero;
            }
        }

        public override void CreateDefault1()
        {
        }

        /// <summary>
        /// The earliest job is found again each round because completing it removes it from the
        /// list. An empty list leaves best at MaxValue, which ends the loop, as does an earliest
        /// finish after Now.
        /// </summary>
        public override void Complete()
        {
            for (;;)
            {
                var best = DateTime.MaxValue;
                var bestRow = -1;
                int i = _active.Count;
                for (;;)
                {
                    if (--i < 0)
                        break;
                    var f = _active[i].FinishTime;
                    if (f < best)
                    {
                        best = f;
                        bestRow = i;
                    }
                }
                if (best > Now)
                    break;
                // The job is due here, so Complete(false) passes the time check and the job
                // removes itself through Remove.
                _active[bestRow].Complete(false);
            }
        }

        public IWorker Find(Building building)
        {
            for (var i = 0; i != _active.Count; ++i)
            {
                if (_active[i].WorkingOn(building))
                    return _active[i];
            }
            return null;
        }

        public int FindIndex(Building building)
        {
            for (var i = 0; i != _active.Count; ++i)
            {
                if (_active[i].WorkingOn(building))
                    return i;
            }
            return -1;
        }

        public IWorker Find(Obstacle obstacle)
        {
            for (var i = 0; i != _active.Count; ++i)
            {
                if (_active[i].WorkingOn(obstacle))
                    return _active[i];
            }
            return null;
        }

        public int FindIndex(Obstacle obstacle)
        {
            for (var i = 0; i != _active.Count; ++i)
            {
                if (_active[i].WorkingOn(obstacle))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Counts the obstacle jobs whose obstacle has no fixed position.
        /// </summary>
        public int RemovingFlyer()
        {
            var result = 0;
            for (var i = 0; i != _active.Count; ++i)
            {
                var work = _active[i] as WorkerObstacle;
                if (work != null && !work.Obstacle.Description.FixedPosition)
                    ++result;
            }
            return result;
        }

        public override ChangeCityReply CheckConstruction(BuildingDescription description, int level)
        {
            // Busy is returned only when the level needs a worker and every builder is taken;
            // levels that need no worker are always allowed.
            return (description.Level(level).RequiresWorker && _active.Count >= Total) ? ChangeCityReply.Busy : ChangeCityReply.Success;
        }

        /// <summary>
        /// A null worker is skipped, such as the null that WorkerBuilding.Create returns for an
        /// instant build. Unlike Add, this does not call Changed.
        /// </summary>
        internal void DoAdd(IWorker worker, bool forced)
        {
            if (worker != null)
                _active.Add(worker);
        }

        public void Add(IWorker worker)
        {
            DoAdd(worker, false);
            Changed();
        }

        public override void SkipTime(TimeSpan duration)
        {
            foreach (var worker in _active)
                worker.SkipTime(duration);
            Changed();
        }

        public void Clear()
        {
            _active.Clear();
            Changed();
        }

        public bool Contains(IWorker item)
        {
            return _active.Contains(item);
        }

        public void CopyTo(IWorker[] array, int arrayIndex)
        {
            _active.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The result reports whether the worker was present; cancel logic relies on it so that it
        /// refunds only once.
        /// </summary>
        public bool Remove(IWorker worker)
        {
            if (_active.Remove(worker))
            {
                Changed();
                return true;
            }
            return false;
        }

        public int Count { get { return _active.Count; } }


        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Any job aimed at the target makes it UnderConstruction, whether the job is a building or
        /// an obstacle.
        /// </summary>
        internal ChangeCityReply CanBeTouched(Building building)
        {
            if (Find(building) != null)
                return ChangeCityReply.UnderConstruction;
            return ChangeCityReply.Success;
        }

        internal ChangeCityReply CanBeTouched(Obstacle obstacle)
        {
            if (Find(obstacle) != null)
                return ChangeCityReply.UnderConstruction;
            return ChangeCityReply.Success;
        }

        public IEnumerator<IWorker> GetEnumerator()
        {
            return _active.GetEnumerator();
        }

        public int IndexOf(IWorker item)
        {
            return _active.IndexOf(item);
        }

        public void Insert(int index, IWorker item)
        {
            _active.Insert(index, item);
            Changed();
        }

        public void RemoveAt(int index)
        {
            _active.RemoveAt(index);
            Changed();
        }

        public IWorker this[int index]
        {
            get { return _active[index]; }
            set
            {
                _active[index] = value;
                Changed();
            }
        }

        public override string ToString()
        {
            return Output.Enumerable(_active).ToString();
        }

        /// <summary>
        /// The single point where every list change marks the header block modified and notifies
        /// listeners.
        /// </summary>
        private void Changed()
        {
            SetModified(UserBlock.Header);
            if (OnChanged != null)
                OnChanged();
        }
    }
}
