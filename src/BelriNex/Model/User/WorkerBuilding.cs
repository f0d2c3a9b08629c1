/*
 * A timed construction job for one building, also exposed as a notification keyed by the
 * building's index and due at FinishTime. Create finishes the building at once when the next
 * level's build time is not positive and then returns null; otherwise it returns a new worker
 * without adding it to the Workers list. Both finishing paths go through DoneConstruction, which
 * finishes the building, marks the header modified and notifies Constructed. Cancel refunds half
 * the cost and removes a building that had not existed before.
 */
using System;
using Common.Objects;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public class WorkerBuilding : WorkerBase, INotification
    {
        public const int Id = 1;
        int INotification.Type { get { return Id; } }
        int INotification.Id { get { return Building.Index; } }
        DateTime INotification.Time { get { return FinishTime; } }

        WorkerBuilding(Building building, DateTime? startTime)
            : base(building.Parent.Workers, startTime)
        {
            Building = building;
        }

        public Building Building { get; private set; }
        /// <summary>
        /// Completion is free only while the HQ level is at most 1.
        /// </summary>
        public override bool FreeComplete { get { return BuildingsUtils.HqLevel(Owner.City.Buildings) <= 1; } }
        public override TimeSpan Duration { get { return Building.NextLevelDescription.BuildTime; } }

        public override int Type { get { return Id; } }

        public override void Complete(bool forced)
        {
            // A job runs only when it is due or forced; otherwise the call does nothing and the
            // worker stays active.
            if (Owner.Now >= FinishTime || forced)
            {
                Owner.Remove(this);
                // The finish time is capped at Now, so a job forced early finishes at Now; a job
                // due at 12:00 and forced at 11:30 finishes at 11:30.
                var time = FinishTime > Owner.Now ? Owner.Now : FinishTime;
                DoneConstruction(Building, StartTime, time);
            }
        }

        public override void Accept(IWorkerVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void Cancel()
        {
            // A worker that is no longer in the list gets no refund, so a second cancel does
            // nothing.
            if (!Owner.Remove(this))
                return;
            Owner.SetModified(UserBlock.Header);
            Owner.SetModified(UserBlock.Header);
            // Refunds half of the cost of the level being built.
            var cost = Owner.Buildings.Cost(Building.Description, Building.Level + 1, true);
            Owner.Resources.Give(cost / 2, ResourceChangeReason.CancelBuild);
            // Level 0 means the building was being placed for the first time, so cancelling
            // removes it instead of reporting a cancelled upgrade.
            if (Building.Level == 0)
                Owner.Buildings.Remove(Building);
            else
                Owner.Buildings.NotifyChanged(Building, BuildingChangeReason.ConstructionCancelled);
        }

        public static WorkerBuilding Create(Building building, DateTime? now)
        {
            WorkerBuilding result = null;
            if (building.NextLevelDescription.BuildTime.Ticks <= 0)
                DoneConstruction(building, building.Parent.Now, building.Parent.Now);
            else
                result = new WorkerBuilding(building, now);
            building.Parent.SetModified(UserBlock.Header);
            return result;
        }

        public override string ToString()
        {
            return string.Format("{{Building={0}, StartTime={1}, FinishTime={2}}}", Building, StartTime, FinishTime);
        }

        private static void DoneConstruction(Building building, DateTime startTime, DateTime when)
        {
            building.DoneConstruction(startTime, when);
            building.Parent.SetModified(UserBlock.Header);
            building.Parent.NotifyChanged(building, BuildingChangeReason.Constructed);
        }
    }
}
