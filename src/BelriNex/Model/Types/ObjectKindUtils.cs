/*
 * Extension methods that wrap an ObjectId in a FullObjectId tagged with the integer value of
 * ObjectKind.User, Clan or Battle.
 */
using Common.Nexus;

namespace BelriNex.Model.Types
{
    public static class ObjectKindUtils
    {
        public static FullObjectId User(this ObjectId id)
        {
            return new FullObjectId((int)ObjectKind.User, id);
        }

        public static FullObjectId Clan(this ObjectId id)
        {
            return new FullObjectId((int)ObjectKind.Clan, id);
        }

        public static FullObjectId Battle(this ObjectId id)
        {
            return new FullObjectId((int)ObjectKind.Battle, id);
        }
    }
}
