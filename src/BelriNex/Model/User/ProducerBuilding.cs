using System;
using System.Collections.Generic;
using System.Text;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    /// <summary>
    /// Barracks or spell factory: a production queue of one weapon type. Weapons.Complete takes the
    /// finished units off the queue; a unit that does not fit into the army pauses the queue until
    /// room is freed. A spell factory also adds its QueueLength to the spell capacity, as a camp
    /// does for units.
    /// </summary>
    public class ProducerBuilding : Building, IBoostable, ICompletable, ISkipable, IProductionQueueContext
    {
        private readonly ProductionQueue _production;

        public ProducerBuilding()
        {
            _production = new ProductionQueue(this);
        }

        public event Action QueueChanged;

        public ProducerLevel ProducerLevel
        {
            get { return (ProducerLevel)LevelDescription; }
        }

        public WeaponType ProduceType
        {
            get { return ProducerLevel.ProduceType; }
        }

        public int QueueLength
        {
            get { return ProducerLevel.QueueLength; }
        }

        public List<QueuedProduction> Queue
        {
            get { return _production.Queue; }
        }

        public int QueueCount
        {
            get { return _production.Count; }
        }

        public int QueueUsed
        {
            get { return _production.Used; }
        }

        public DateTime ProductionStart
        {
            get { return _production.ProductionStart; }
            internal set { _production.ProductionStart = value; }
        }

        public bool Paused
        {
            get { return _production.Paused; }
            internal set { _production.Paused = value; }
        }

        public DateTime BoostStart
        {
            get { return _production.BoostStart; }
            internal set { _production.BoostStart = value; }
        }

        public DateTime BoostStop
        {
            get { return _production.BoostStop; }
            internal set { _production.BoostStop = value; }
        }

        /// <summary>
        /// Boost time cut off by a server downtime; the next boost reuses it for free.
        /// </summary>
        public TimeSpan BoostLeft { get; internal set; }

        public ProducerState State
        {
            get { return new ProducerState {ProductionStart = ProductionStart, Paused = Paused, Queue = QueueUsed}; }
        }

        public TimeSpan FirstDuration
        {
            get { return _production.FirstDuration; }
        }

        public TimeSpan FirstDurationLeft
        {
            get
            {
                var left = _production.FirstFinish - Now;
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Id of the weapon being made, or 0 when the queue is empty.
        /// </summary>
        public int CurrentProductionDescriptionId
        {
            get { return _production.Count > 0 ? _production[0].Description : 0; }
        }

        BoostConfig IBoostable.Config
        {
            get { return ProducerLevel.Boost; }
        }

        BoostConfig IProductionQueueContext.BoostConfig
        {
            get { return ProducerLevel.Boost; }
        }

        public int CapacityAvailable
        {
            get { return Parent.Weapons.CapacityAvailable(ProduceType); }
        }

        bool ICompletable.FreeComplete
        {
            get { return false; }
        }

        bool IProductionQueueContext.FreeComplete
        {
            get { return false; }
        }

        public BuildingConfig BuildingConfig
        {
            get { return Parent.Config.Building; }
        }

        public DateTime StartTime
        {
            get { return ProductionStart; }
        }

        public DateTime FinishTime
        {
            get { return _production.FinishTime; }
        }

        public bool ImmediateCompleteAvailable
        {
            get { return _production.ImmediateCompleteAvailable; }
        }

        public override int ExtraBlock
        {
            get { return (int)UserBlock.Weapons; }
        }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Null for an id this producer's weapon type does not have.
        /// </summary>
        public IWeaponDescription DescriptionById(int id)
        {
            var config = Parent.Config;
            IEnumerable<IWeaponDescription> descriptions;
            if (ProduceType == WeaponType.Unit)
                descriptions = config.Unit.Descriptions;
            else if (ProduceType == WeaponType.Spell)
                descriptions = config.Spell.Descriptions;
            else
                return null;
            foreach (var description in descriptions)
            {
                if (description.Id == id)
                    return description;
            }
            return null;
        }

        public IWeaponDescription DescriptionInQueue(int index)
        {
            return DescriptionById(_production[index].Description);
        }

        /// <summary>
        /// How many more of the weapon fit into the queue. Example: length 20 with 14 used leaves
        /// room for 3 of weight 2.
        /// </summary>
        public int MaxProduce(int id)
        {
            var description = DescriptionById(id);
            if (description == null || description.Weight <= 0)
                return 0;
            return Math.Max(0, (QueueLength - QueueUsed) / description.Weight);
        }

        public void Produce(int id, int count)
        {
            _production.Produce(id, count);
            Modified();
            OnQueueChanged();
        }

        public void Dequeue(int index, int count)
        {
            _production.Dequeue(index, count);
            Modified();
            OnQueueChanged();
        }

        public bool CalcProduce(ref DateTime time, int capacity)
        {
            return _production.CalcProduce(ref time, capacity);
        }

        public int StepProduce(DateTime time)
        {
            var id = _production.StepProduce(time);
            Modified();
            OnQueueChanged();
            return id;
        }

        public void CopyTo(ProductionQueue queue)
        {
            _production.CopyTo(queue);
        }

        /// <summary>
        /// Forced: every queued weapon goes to the army now. Otherwise the pause is updated: the
        /// queue pauses when its first unit is done but has no room, and restarts that unit from now
        /// once there is room.
        /// </summary>
        public void Complete(bool forced)
        {
            if (forced)
            {
                var type = ProduceType;
                var queue = _production.Queue;
                while (queue.Count > 0)
                {
                    var item = queue[0];
                    queue.RemoveAt(0);
                    Parent.Weapons.Change(type, item.Description, item.Count, this);
                }
                ProductionStart = Now;
                Paused = false;
                Modified();
                OnQueueChanged();
                return;
            }
            if (_production.Count == 0)
            {
                if (Paused)
                {
                    Paused = false;
                    Modified();
                }
                return;
            }
            var fits = DescriptionById(_production[0].Description).Weight <= CapacityAvailable;
            if (!Paused && !fits && _production.FirstFinish <= Now)
            {
                Paused = true;
                Modified();
                OnQueueChanged();
            }
            else if (Paused && fits)
            {
                Paused = false;
                ProductionStart = Now;
                Modified();
                Parent.NotifyUnpaused(this);
                OnQueueChanged();
            }
        }

        public void SkipTime(TimeSpan duration)
        {
            _production.SkipTime(duration);
            Modified();
        }

        /// <summary>
        /// A boost cut off by a downtime resumes with the time it had left; otherwise a new full
        /// boost starts.
        /// </summary>
        public void Boost()
        {
            _production.Rebase(Now);
            BoostStart = Now;
            if (BoostLeft != TimeSpan.Zero)
            {
                BoostStop = BoostStart + BoostLeft;
                BoostLeft = TimeSpan.Zero;
            }
            else
            {
                BoostStop = BoostStart + ProducerLevel.Boost.Duration;
            }
            Modified();
            Parent.NotifyChanged(this, BuildingChangeReason.Boosted);
        }

        /// <summary>
        /// Ends the boost at a downtime and keeps what was left of it for reuse.
        /// </summary>
        public void BoostPause(DateTime when)
        {
            if (when < BoostStop)
            {
                BoostLeft = BoostStop - when;
                BoostStop = when;
                Modified();
            }
        }

        /// <summary>
        /// Production waits while the building is upgraded, so the running unit is moved on by the
        /// construction time.
        /// </summary>
        public override void DoneConstruction(DateTime start, DateTime finish)
        {
            var old = Level > 0 ? QueueLength : 0;
            if (_production.Count > 0 && !Paused && ProductionStart < start)
                ProductionStart += finish - start;
            base.DoneConstruction(start, finish);
            if (ProduceType == WeaponType.Spell)
                Parent.ChangeWeaponCapacity(WeaponType.Spell, QueueLength - old);
            Modified();
        }

        public override void Added()
        {
            if (ProduceType == WeaponType.Spell)
                Parent.ChangeWeaponCapacity(WeaponType.Spell, QueueLength);
        }

        protected override void AppendFields(StringBuilder builder)
        {
            base.AppendFields(builder);
            builder.Append(",productionStart=").Append(ProductionStart);
            builder.Append(",paused=").Append(Paused);
            builder.Append(",queue=").Append(QueueCount);
        }

        private void OnQueueChanged()
        {
            if (QueueChanged != null)
                QueueChanged();
        }
    }
}
