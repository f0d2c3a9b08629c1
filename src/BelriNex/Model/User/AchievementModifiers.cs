/*
 * A progress record for one achievement, plus the strategies that update it. A modifier's Apply
 * changes the record and reports whether anything changed, and Achieved decides whether the next
 * configured level is reached.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public struct AchievementState
    {
        public int Level;

        public long Value;

        public int Collected;

        /// <summary>
        /// Ignores Collected, so claiming a reward never makes two states unequal.
        /// Achievements.Modify compares states with this before storing them.
        /// </summary>
        public bool Equals(AchievementState other)
        {
            return Level == other.Level && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is AchievementState && Equals((AchievementState)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Level * 397) ^ Value.GetHashCode();
            }
        }

        public static bool operator ==(AchievementState lhs, AchievementState rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(AchievementState lhs, AchievementState rhs)
        {
            return !(lhs == rhs);
        }
    }

    public interface IAchievementModifier
    {
        bool Apply(ref AchievementState state, long value);

        bool Achieved(AchievementState state, AchievementLevel level, long value);
    }

    internal abstract class AchievementValueModifier : IAchievementModifier
    {
        public abstract bool Apply(ref AchievementState state, long value);

        public bool Achieved(AchievementState state, AchievementLevel level, long value)
        {
            // A level is reached once the accumulated Value meets that level's threshold.
            return state.Value >= level.Value;
        }
    }

    internal class AchievementAdder : AchievementValueModifier
    {
        public static readonly AchievementAdder Instance = new AchievementAdder();

        /// <summary>
        /// Adds any non-zero value, negative ones included; zero reports no change.
        /// </summary>
        public override bool Apply(ref AchievementState state, long value)
        {
            if (value != 0L)
            {
                state.Value += value;
                return true;
            }
            return false;
        }
    }

    internal class AchievementSetter : AchievementValueModifier
    {
        public static readonly AchievementSetter Instance = new AchievementSetter();

        /// <summary>
        /// Keeps the highest value seen: only a value above the current one is stored.
        /// </summary>
        public override bool Apply(ref AchievementState state, long value)
        {
            if (value > state.Value)
            {
                state.Value = value;
                return true;
            }
            return false;
        }
    }

    internal class AchievementLevelSetter : IAchievementModifier
    {
        public static readonly AchievementLevelSetter Instance = new AchievementLevelSetter();

        public bool Apply(ref AchievementState state, long value)
        {
            return true;
        }

        /// <summary>
        /// Ignores the level data and compares the current Level with the requested one, so Modify
        /// raises Level one step at a time. From Level 2 with value 5 it stops at 5; a value at or
        /// below the current level changes nothing.
        /// </summary>
        public bool Achieved(AchievementState state, AchievementLevel level, long value)
        {
            return state.Level < value;
        }
    }
}
