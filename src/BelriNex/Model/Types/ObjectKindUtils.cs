using Common.Nexus;

namespace BelriNex.Model.Types
{
    /// <summary>
    /// Tags a bare ObjectId with its kind, so user, clan and battle ids stay distinguishable.
    /// </summary>
    public static class ObjectKindUtils
    {
        public static FullObjectId User(ObjectId id)
        {
            return new FullObjectId(ObjectKind.Users, id);
        }

        public static FullObjectId Clan(ObjectId id)
        {
            return new FullObjectId(ObjectKind.Clans, id);
        }

        public static FullObjectId Battle(ObjectId id)
        {
            return new FullObjectId(ObjectKind.Battle, id);
        }
    }
}
