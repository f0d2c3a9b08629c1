/*
 * Two Dto-marked structs: clan data embedding the leader's id, the leader's member data, a
 * language int and options, and member data of three ints.
 */
namespace BelriNex.Model.Clan
{
    using global::Common.Nexus;

    [Dto]
    public struct ClanData
    {
        public ObjectId Leader;
        public MemberData LeaderData;
        public int LeaderLanguage;
        public ClanOptions Options;
    }

    [Dto]
    public struct MemberData
    {
        public int Level;
        public int Rating;
        public int HqLevel;
    }
}
