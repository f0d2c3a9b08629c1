/*
 * Exercises account operations on a User built by NewUser: buying resources and shields with gems,
 * and writing every user block and reading it back into a fresh User. Every test starts from the
 * same city, so the asserted amounts are changes from one known start. The final argument is true
 * where the change is expected to go through and false where only the refusal is checked.
 */
using System;
using Common.Nexus;
using BelriNex.GameServer;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Xunit;
using static BelriNex.Tests.Model.ModelFixture;

namespace BelriNex.Tests.Model
{
    public class AccountTests
    {
        [Fact]
        public void ReceivedConfigWritesTheBytesTheServerSent()
        {
            var sent = StarterConfig.Create(Log);
            // Each received item writes its values back to its data source before the comparison,
            // so equal hashes show the received config reproduces the one StarterConfig builds.
            var received = ReceivedConfig();
            foreach (var item in received)
                item.UpdateDataSource();
            Assert.Equal(sent.Hashes, received.Hashes);
        }

        [Fact]
        public void BuyResourcePaysGemsUpToTheStorage()
        {
            var user = NewUser();
            Assert.Equal(ChangeCityReply.Success, user.BuyResource(500, ResourceId.Gold, true));
            // Buying 500 gold costs 3 gems here, and the gold lands on top of the 1000 the
            // starting city holds, giving 1500.
            Assert.Equal(497, user.City.Resources.Value.Gems);
            Assert.Equal(1500, user.City.Resources.Value.Gold);
            Assert.Equal(ChangeCityReply.InvalidCount, user.BuyResource(3501, ResourceId.Gold, false));
            // Gems cannot be bought with gems, so asking for them is InvalidResource rather than a
            // count error.
            Assert.Equal(ChangeCityReply.InvalidResource, user.BuyResource(100, ResourceId.Gems, false));
        }

        [Fact]
        public void ShieldIsBoughtOncePerCooldown()
        {
            var user = NewUser();
            Assert.Equal(ChangeCityReply.Success, user.BuyShield(StarterConfig.ShieldLength, true));
            Assert.Equal(Start + StarterConfig.ShieldLength, user.Shield);
            Assert.Equal(400, user.City.Resources.Value.Gems);
            // A second shield inside the first one's length is a Cooldown, and a length other than
            // the configured one is InvalidResource.
            Assert.Equal(ChangeCityReply.Cooldown, user.BuyShield(StarterConfig.ShieldLength, false));
            Assert.Equal(ChangeCityReply.InvalidResource, user.BuyShield(TimeSpan.FromHours(2), false));
        }

        [Fact]
        public void UserBlocksReadBackEqual()
        {
            var user = NewUser();
            var barracks = user.BuildDone(StarterConfig.Barracks, FreeSpot);
            int level;
            user.Produce(barracks, StarterConfig.Warrior, 2, out level, true);
            user.Complete(user.Now + TimeSpan.FromSeconds(30));
            user.BuyShield(StarterConfig.ShieldLength, true);
            user.ChangeName("tester");
            var written = WriteAll(user);

            // The copy has the same id over a freshly received config and is filled only from the
            // bytes; writing it again must give identical bytes, so every block round-trips, not
            // just the fields asserted.
            var copy = new User(Log, Serialization(), ReceivedConfig(), user.Id);
            Serialization().ReadAll(copy, new ByteReader(written));
            Assert.Equal("tester", copy.Name);
            Assert.Equal(user.City.Buildings.Count, copy.City.Buildings.Count);
            Assert.Equal(1, copy.City.Weapons.CountProduced(WeaponType.Unit, StarterConfig.Warrior));
            Assert.Equal(written, WriteAll(copy));
        }

        private static byte[] WriteAll(User user)
        {
            // Data holds the writer's whole buffer, which can be longer than what was written, so
            // only the first Position bytes are copied out.
            var writer = new ByteWriter(1024, int.MaxValue);
            Serialization().WriteAll(user, writer);
            var result = new byte[writer.Position];
            Array.Copy(writer.Data, result, result.Length);
            return result;
        }
    }
}
