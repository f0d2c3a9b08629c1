/*
 * Base for timed jobs owned by a Workers list. The start time defaults to the owner's Now, and
 * FinishTime is the start plus the subclass's Duration. SkipTime moves the start earlier, so the
 * finish comes closer by the same amount. CompareTo orders jobs by time left, with the soonest
 * first.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public abstract class WorkerBase : ICompletable, ISkipable, IWorker, IComparable<IWorker>
    {
        protected WorkerBase(Workers owner, DateTime? startTime)
        {
            Owner = owner;
            StartTime = startTime.HasValue ? startTime.Value : owner.Now;
        }

        public Workers Owner { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime Now { get { return Owner.Now; } }

        public BuildingConfig BuildingConfig { get { return Owner.Config.Building; } }
        public bool ImmediateCompleteAvailable { get { return true; } }

        public abstract int Type { get; }
        public abstract bool FreeComplete { get; }
        public abstract TimeSpan Duration { get; }
        public DateTime FinishTime { get { return StartTime + Duration; } }

        public int CompareTo(IWorker other)
        {
            return this.DurationLeft().CompareTo(other.DurationLeft());
        }

        public abstract void Complete(bool forced);
        public abstract void Accept(IWorkerVisitor visitor);
        public abstract void Cancel();

        public void SkipTime(TimeSpan duration)
        {
            // A 10-minute job skipped by 3 minutes now has 7 minutes left.
            StartTime = StartTime - duration;
        }
    }
}
