/*
 * Pairs a QuestEventType with an id. Equality and hashing use both fields, so equal pairs match as
 * dictionary or set keys.
 */
using Common.Nexus;

namespace BelriNex.Model.User
{
    public struct QuestEvent
    {
        [Version(1, 0)]
        public QuestEventType Type;

        public int Id;

        public QuestEvent(QuestEventType type, int id)
        {
            Id = id;
            Type = type;
        }

        public bool Equals(QuestEvent other)
        {
            return Type == other.Type && Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            // Rejects null before the type test, then compares through the typed Equals.
            if (ReferenceEquals(null, obj)) return false;
            return obj is QuestEvent && Equals((QuestEvent) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying Type before the XOR keeps pairs like (1,2) and (2,1) apart;
                // unchecked lets the product wrap on overflow.
                return ((int) Type*397) ^ Id;
            }
        }

        public override string ToString()
        {
            return string.Format("{{Type: {0}, Id: {1}}}", Type, Id);
        }
    }
}
