/*
 * Counters are kept in one array indexed by StatisticId. Each write through the indexer marks the
 * Statistics block modified and raises Changed with the new value. Reset zeroes every counter and
 * marks the block but raises no Changed. Writing into the Value array directly skips both.
 */
using System;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model.User
{
    /// <summary>
    /// Counters of the user's game, one per StatisticId.
    /// </summary>
    public class Statistics
    {
        private readonly IModifiedBlocks _modified;

        public Statistics(IModifiedBlocks modified)
        {
            _modified = modified;
            // The array is sized by the StatisticId map, so each id has its own slot.
            Value = new long[EnumUtils.MapSize<StatisticId>()];
        }

        public event Action<StatisticId, long> Changed;

        public long[] Value { get; private set; }

        /// <summary>
        /// League season the season counters belong to.
        /// </summary>
        public int LeagueSeason { get; set; }

        public long this[StatisticId id]
        {
            get { return Value[(int)id]; }
            set
            {
                Value[(int)id] = value;
                _modified.Set((int)UserBlock.Statistics);
                if (Changed != null)
                    Changed(id, value);
            }
        }

        public void Reset()
        {
            Array.Clear(Value, 0, Value.Length);
            _modified.Set((int)UserBlock.Statistics);
        }
    }
}
