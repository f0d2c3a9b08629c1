/*
 * Covers the clan side of the model: rank permissions, decoding a rank-change chat message from
 * raw bytes, and one help request filled by a donor in two parts. The help test links a user's
 * city to a Clan built from a ClanSerialization. Donations are locked and committed through
 * HelpRequests and mirrored into the user's weapons, and the units received from the clan must
 * then be enough for PrepareAttack.
 */
using Common.Nexus;
using BelriNex.GameServer;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Xunit;
using static BelriNex.Tests.Model.ModelFixture;

namespace BelriNex.Tests.Model
{
    public class ClanTests
    {
        [Fact]
        public void RanksGrantPermissionsDownward()
        {
            Assert.False(ClanRank.Newbie.CanInvite());
            Assert.True(ClanRank.Elder.CanInvite());
            // A leader may change a vice leader's rank but not a leader's, and a vice leader can
            // neither change nor assign its own rank.
            Assert.True(ClanRank.Leader.CanChangeRank(ClanRank.ViceLeader));
            Assert.False(ClanRank.ViceLeader.CanChangeRank(ClanRank.ViceLeader));
            Assert.False(ClanRank.Leader.CanChangeRank(ClanRank.Leader));
            Assert.False(ClanRank.ViceLeader.CanAssignRank(ClanRank.ViceLeader));
            Assert.True(ClanRank.Elder.CanRemove(ClanRank.Newbie));
            Assert.False(ClanRank.Elder.CanRemove(ClanRank.Elder));
            Assert.False(ClanRank.Elder.CanSendMail());
        }

        [Fact]
        public void ARankChangeNoticeKeepsTheOldRankThatComesFirstApartFromTheNewOne()
        {
            // The body is written in field order: two object ids, then the old rank byte, then the
            // new rank byte.
            var writer = new ByteWriter(16, 64);
            ObjectIdUtils.WriteObjectId(writer, new ObjectId(2, 1L));
            ObjectIdUtils.WriteObjectId(writer, new ObjectId(1, 8L));
            writer.WriteUInt8((int)ClanRank.Newbie);
            writer.WriteUInt8((int)ClanRank.Elder);

            // Reading with the ClanChatRankChanged type must assign the first rank byte to OldRank
            // and the second to Rank.
            var body = (ChangeRankMessageBody)MessageBodyReader.ReadBody(Log("chat"), (int)MessageType.ClanChatRankChanged, new ByteReader(writer));
            Assert.Equal(ClanRank.Elder, body.Rank);
            Assert.Equal(ClanRank.Newbie, body.OldRank);
        }

        [Fact]
        public void HelpRequestIsFilledByDonorsUpToItsTotal()
        {
            var clanId = new ObjectId(2, 1L);
            var user = NewUser();
            user.ChangeClan(clanId, ClanRank.Newbie);
            // With no earlier help request, an immediate request is free. Once a request is
            // recorded at user.Now, it costs something.
            Assert.Equal(new Cost(), user.City.Weapons.ImmediateRequestHelpCost());
            user.City.Weapons.SetLastHelpRequest(user.Now);
            Assert.True(user.City.Weapons.ImmediateRequestHelpCost().Value > 0);

            var clan = new Clan(new ClanSerialization(Log, true, false));
            // Request 1 from the user asks for a total of 4 units.
            clan.HelpRequests.Add(1, user.Id, 4, 0);
            var donor = new ObjectId(1, 8L);
            // Locking 3 of the 4 returns the requester's id. A further lock of 2 before the commit
            // exceeds what is left and returns ObjectId.None.
            Assert.Equal(user.Id, clan.HelpRequests.Lock(donor, 1, 3));
            Assert.Equal(ObjectId.None, clan.HelpRequests.Lock(donor, 1, 2));
            clan.HelpRequests.Commit(donor, 1, 3);
            // The 3 committed warriors are mirrored in the user's city as clan units at level 1.
            user.City.Weapons.ChangeClanUnit(WeaponType.Unit, StarterConfig.Warrior, 1, 3);
            Assert.Equal(user.Id, clan.HelpRequests.Lock(donor, 1, 1));
            // The last unit brings Used to 4, the full total, so the request is removed and
            // HelpRequests ends empty.
            Assert.Equal(4, clan.HelpRequests.Commit(donor, 1, 1).Used);
            Assert.Empty(clan.HelpRequests);

            // Clan units alone make an army.
            Assert.Equal(3, user.City.Weapons.CountClanUnits(WeaponType.Unit, StarterConfig.Warrior, 1));
            // PrepareAttack succeeds with only the 3 clan warriors as the army.
            Assert.Equal(AttackResult.Success, user.PrepareAttack(false, false, false));
        }
    }
}
