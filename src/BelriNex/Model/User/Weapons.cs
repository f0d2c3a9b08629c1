/*
 * Keeps a city's weapons: one WeaponList per WeaponType, indexed by the enum value, plus clan
 * units. Change and ChangeClanUnit update the lists, mark the weapons block modified and raise
 * Changed; Change also raises WeaponChanged. Complete runs production for each type, repeatedly
 * stepping the constructed producer building chosen by CalcProduce within the remaining capacity
 * and adding one weapon per step. ReadyTime runs the same selection on ProductionQueue objects to
 * predict when production stops. TakeUnits checks a whole request before removing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Weapon = BelriNex.Model.Types.Weapon;

namespace BelriNex.Model.User
{
    public class Weapons : CityItem, IEnumerable<WeaponList>
    {
        /// <summary>
        /// Complete walks the types in this array's order, so production for an earlier type is
        /// completed first.
        /// </summary>
        public static readonly WeaponType[] AllTypes = EnumUtils.Values<WeaponType>().ToArray();
        
        /// <summary>
        /// The array is sized by MapSize so that an enum value cast to int indexes it directly; the
        /// constructor creates one list per enum value.
        /// </summary>
        readonly WeaponList[] _lists = new WeaponList[EnumUtils.MapSize<WeaponType>()];
        private readonly ClanUnits _clanUnits = new ClanUnits();

        IEnumerator IEnumerable.GetEnumerator() { return _lists.GetEnumerator(); }
        public IClanUnits ClanUnits { get { return _clanUnits; } }

        public event Action Changed;
        public event Action<WeaponType, int, int, ProducerBuilding> WeaponChanged;
        
        public bool HasUnits { get { return _lists[1].Count > 0; } }
        /// <summary>
        /// Clan units count here through their total weight, so any clan unit makes this true.
        /// </summary>
        public bool HasUnitsWithClan { get { return _lists[1].Count > 0 || ClanUnits.Weight > 0; } }

        public Weapons(LogMaker.Factory logFactory, City city)
            : base(city)
        {
            var log = LogMaker.GetClassLogger(logFactory, typeof(Weapons));
            foreach (var type in EnumUtils.Values<WeaponType>())
                _lists[(int)type] = new WeaponList(log, type);
        }

        public IEnumerator<WeaponList> GetEnumerator()
        {
            foreach (var type in EnumUtils.Values<WeaponType>())
                yield return _lists[(int)type];
        }

        public WeaponList this[WeaponType type] { get { return _lists[(int)type]; } }
        /// <summary>
        /// The help-request time is stored in the clan units and shared with SetLastHelpRequest and
        /// SkipTime.
        /// </summary>
        public DateTime LastHelpRequest { get { return _clanUnits.LastRequest; } internal set { _clanUnits.LastRequest = value; } }

        /// <summary>
        /// ThreadStatic gives each thread its own list, created on first use in ReadyTime and
        /// reused by later calls on that thread.
        /// </summary>
        [ThreadStatic]
        private static List<ProductionQueue> _queues;

        /// <summary>
        /// Sums each unit entry's PvePower at its currently learned level times its count; for
        /// example, power 10 with 3 units plus power 4 with 5 units gives 50.
        /// </summary>
        public int PvePower
        {
            get
            {
                var result = 0;
                foreach (var unit in this[WeaponType.Unit])
                {
                    var d = Config.Unit[unit.DescriptionId];
                    result += d.Level(Research.LearnedLevel(WeaponType.Unit, unit.DescriptionId)).PvePower * unit.Count;
                }
                return result;
            }
        }

        public int ProducedWeight(WeaponType type)
        {
            return _lists[(int)type].Weight;
        }

        public override void CreateDefault1()
        {
        }

        /// <summary>
        /// Moving the last request back by the skipped duration lets the help cooldown run down as
        /// if that time had passed. MinValue is left as it is, since subtracting from it would fall
        /// below the DateTime range.
        /// </summary>
        public override void SkipTime(TimeSpan duration)
        {
            if (_clanUnits.LastRequest != DateTime.MinValue)
                _clanUnits.LastRequest -= duration;
            Modified();
        }

        /// <summary>
        /// The building is not used by the list; it only reaches WeaponChanged listeners, and
        /// callers that pass none send null.
        /// </summary>
        public void Change(WeaponType type, int id, int count, ProducerBuilding building = null, bool lockSpace = false)
        {
            _lists[(int) type].Change(Config, id, count, lockSpace);
            Modified();
            if (Changed != null) Changed();
            if (WeaponChanged != null) WeaponChanged(type, id, count, building);
        }

        public void ChangeClanUnit(WeaponType type, int id, int level, int count)
        {
            _clanUnits.Change(Config, new Weapon {Type = type, DescriptionId = id, Level = level, Count = count});
            Modified();
            if (Changed != null) Changed();
        }

        public int CountClanUnits(WeaponType type, int id, int level)
        {
            return _clanUnits.Count(type, id, level);
        }

        public int CountProduced(WeaponType type, int id)
        {
            return _lists[(int) type].CountProduced(id);
        }

        /// <summary>
        /// Capacity left is the buildings' capacity for the type minus the list's Weight, which
        /// still includes locked weight. With capacity 100 and weight 80 it is 20; it can be
        /// negative when Weight exceeds the capacity.
        /// </summary>
        public int CapacityAvailable(WeaponType type)
        {
            return Buildings.WeaponCapacity(type) - _lists[(int) type].Weight;
        }

        public override void Complete()
        {
            for (int i = 0; i != AllTypes.Length; ++i)
            {
                var type = AllTypes[i];
                // Capacity is computed once per type here; CompleteType then lowers its own copy
                // as weapons are produced.
                CompleteType(type, CapacityAvailable(type));
            }
        }

        public void Clear()
        {
            for (int i = 0; i != _lists.Length; ++i)
                _lists[i].Clear();
        }

        public int QueuesSum(WeaponType type)
        {
            var sum = 0;
            foreach (var building in BuildingsUtils.ConstructedBuildings<ProducerBuilding>(Buildings))
            {
                if (building.ProduceType == type)
                    sum += building.QueueUsed;
            }
            return sum;
        }

        /// <summary>
        /// Predicts when production of a type stops, returning the finish time of the last item
        /// that still fits the free capacity, or MaxValue when nothing can be produced. It works on
        /// ProductionQueue objects filled by each building's CopyTo rather than stepping the
        /// buildings themselves.
        /// </summary>
        public DateTime ReadyTime(WeaponType type)
        {
            var queues = _queues;
            if (queues == null) _queues = queues = new List<ProductionQueue>();

            var queueCount = 0;
            foreach (var building in BuildingsUtils.ConstructedBuildings<ProducerBuilding>(Buildings))
            {
                if (building.ProduceType == type && !building.UnderConstruction)
                {
                    // The list is reused across calls. It may hold stale entries from earlier
                    // calls, so only the first queueCount entries are valid; each gets a queue made
                    // for its building, whose descriptions the queue reads.
                    var queue = new ProductionQueue(building);
                    if (queueCount >= queues.Count)
                    {
                        queues.Add(queue);
                    }
                    else
                    {
                        queues[queueCount] = queue;
                    }
                    building.CopyTo(queue);
                    ++queueCount;
                }
            }
            var capacity = CapacityAvailable(type);
            var result = DateTime.MaxValue;
            // Each round picks one queue and steps it; the loop ends once no queue returns true
            // for the remaining capacity.
            for (;;)
            {
                var time = DateTime.MaxValue;
                ProductionQueue best = null;
                for (var i = 0; i != queueCount; ++i)
                {
                    // Time starts at MaxValue and is passed by ref to every queue in turn; the
                    // last queue that returns true becomes the one stepped at that time.
                    if (queues[i].CalcProduce(ref time, capacity))
                    {
                        best = queues[i];
                    }
                }
                if (best == null)
                    break;
                var id = best.StepProduce(time);
                // Each simulated item takes its weight from the capacity, so later rounds only
                // accept items that still fit.
                capacity -= best.DescriptionById(id).Weight;
                result = time;
            }
            return result;
        }

        /// <summary>
        /// Uses the same selection as ReadyTime, but time starts at Now, which bounds the search by
        /// the current time, and each chosen item is really added through Change, so events fire
        /// with the producing building.
        /// </summary>
        void CompleteType(WeaponType type, int capacity)
        {
            for (;;)
            {
                var time = Now;
                ProducerBuilding best = null;
                for (int i = 0; i != Buildings.Count; ++i)
                {
                    var building = Buildings[i];
                    if (building.Constructed)
                    {
                        var producer = building as ProducerBuilding;
                        if (producer != null && producer.ProduceType == type
                            && !producer.UnderConstruction && producer.CalcProduce(ref time, capacity))
                        {
                            best = producer;
                        }
                    }
                }
                if (best == null)
                    break;
                var id = best.StepProduce(time);
                // The local capacity shrinks per produced item; with capacity 10 and items of
                // weight 4, two items leave 2.
                capacity -= best.DescriptionById(id).Weight;
                Change(type, id, 1, best);
                Modified();
            }
        }

        /// <summary>
        /// Unlike Change, these add entries without marking the block modified or raising any
        /// event.
        /// </summary>
        internal void Add(WeaponType type, ProducedWeapon weapon)
        {
            this[type].Change(Config, weapon.DescriptionId, weapon.Count, false);
        }

        internal void AddClanUnit(Weapon unit)
        {
            _clanUnits.Change(Config, unit);
        }

        public void SetLastHelpRequest(DateTime when)
        {
            _clanUnits.LastRequest = when;
            Modified();
        }

        private void Modified()
        {
            SetModified(UserBlock.Weapons);
        }

        /// <summary>
        /// Returns the immediate cost of the time left until the next help request is allowed, or
        /// an empty Cost when a request is already allowed.
        /// </summary>
        public Cost ImmediateRequestHelpCost()
        {
            if (_clanUnits.NextRequest > Now)
                return Config.Building.ImmediateCost(_clanUnits.NextRequest - Now);
            return new Cost();
        }

        /// <summary>
        /// Every check runs before anything changes, so a failed request leaves all counts
        /// untouched; with doIt false the method only checks. A request is rejected when a count is
        /// zero or negative, exceeds what is owned, or repeats an id (an id and level pair for clan
        /// units).
        /// </summary>
        public bool TakeUnits(Weapon[] units, Weapon[] clanUnits, bool doIt)
        {
            for (var i = 0; i != units.Length; ++i)
            {
                var list = this[units[i].Type];
                if (list.CountProduced(units[i].DescriptionId) < units[i].Count || units[i].Count <= 0)
                    return false;
                for (var j = 0; j != i; ++j)
                {
                    if (units[j].DescriptionId == units[i].DescriptionId)
                        return false;
                }
            }
            for (var i = 0; i != clanUnits.Length; ++i)
            {
                var unit = clanUnits[i];
                if (CountClanUnits(unit.Type, unit.DescriptionId, unit.Level) < unit.Count || unit.Count <= 0)
                    return false;
                for (var j = 0; j != i; ++j)
                {
                    if (clanUnits[j].DescriptionId == unit.DescriptionId
                        && clanUnits[j].Level == unit.Level)
                        return false;
                }
            }
            if (doIt)
            {
                for (var i = 0; i != units.Length; ++i)
                {
                    var unit = units[i];
                    var list = this[unit.Type];
                    list.Change(City.Config, unit.DescriptionId, -unit.Count, false);
                    // The learned level is written back into the caller's array, so after the call
                    // each taken unit carries its level.
                    unit.Level = City.Research.LearnedLevel(unit.Type, unit.DescriptionId);
                    units[i] = unit;
                }
                for (var i = 0; i != clanUnits.Length; ++i)
                {
                    var unit = clanUnits[i];
                    // Each clan removal goes through ChangeClanUnit, which marks the block
                    // modified and raises Changed per entry.
                    ChangeClanUnit(unit.Type, unit.DescriptionId, unit.Level, -unit.Count);
                }
                Modified();
            }

            if (doIt && Changed != null) Changed();
            if (doIt && WeaponChanged != null)
            {
                // Listeners get one WeaponChanged per taken unit with a negative count and no
                // building.
                foreach (var unit in units)
                    WeaponChanged(unit.Type, unit.DescriptionId, -unit.Count, null);
            }
            return true;
        }

        /// <summary>
        /// Frees one unit's weight from the Unit list's locked space; Enter below frees all of it.
        /// </summary>
        public void Unlock(int descriptionId)
        {
            this[WeaponType.Unit].Unlock(City.Config, descriptionId);
        }

        public void Enter()
        {
            this[WeaponType.Unit].ReleaseLocked();
        }
    }
}
