/*
 * Carries a clan rank change: the clan, the member affected, and the new and previous ranks. It
 * reports the member as an extra mentioned object only when the member id is non-empty, and prints
 * all four values for logging.
 */
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages
{
    public class ChangeRankMessageBody : ClanMessageBody
    {
        public ObjectId Who;
        public ClanRank Rank;
        public ClanRank OldRank;

        public ChangeRankMessageBody(ObjectId clan, ObjectId who, ClanRank rank, ClanRank oldRank) :
            base(clan)
        {
            Who = who;
            Rank = rank;
            OldRank = oldRank;
        }

        protected override FullObjectId? AnotherMentionedObject()
        {
            // An empty member id yields null, so no user is added to the mentioned objects.
            return Who.Empty ? (FullObjectId?) null : Who.User();
        }

        public override string ToString()
        {
            return string.Format("{{Clan: {0}, Who: {1}, Rank: {2}, OldRank: {3}}}", Clan, Who, Rank, OldRank);
        }
    }
}
