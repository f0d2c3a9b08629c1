/*
 * Drives the producing buildings of a fresh city: barracks training units, a spell factory brewing
 * spells, the limits of a production queue, and laboratory research. Buildings are placed already
 * finished with BuildDone, and time is moved forward with Complete before results are counted, so
 * each test checks both the reply to a request and the city once time has passed.
 */
using System;
using Common.Geometry;
using BelriNex.GameServer;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Xunit;
using static BelriNex.Tests.Model.ModelFixture;

namespace BelriNex.Tests.Model
{
    public class ArmyTests
    {
        /// <summary>
        /// Catches the level handed back through the out parameters of Produce and Dequeue; no test
        /// reads it.
        /// </summary>
        private static int Level;

        [Fact]
        public void BarracksTrainsQueuedUnitsOneByOne()
        {
            var user = NewUser();
            var barracks = user.BuildDone(StarterConfig.Barracks, FreeSpot);
            var now = user.Now;
            Assert.Equal(ChangeCityReply.Success, user.Produce(barracks, StarterConfig.Warrior, 3, out Level, true));
            // Three warriors at 25 steam each take 75 of the starting 1000; the 25 comes back when
            // Dequeue removes one, giving 950.
            Assert.Equal(925, user.City.Resources.Value.Steam);
            // Units train one at a time, so 45 seconds finish two of the three and the third is
            // still queued for Dequeue.
            user.Complete(now + TimeSpan.FromSeconds(45));
            Assert.Equal(2, user.City.Weapons.CountProduced(WeaponType.Unit, StarterConfig.Warrior));
            int descriptionId;
            Assert.Equal(ChangeCityReply.Success, user.Dequeue(barracks, 0, 1, out descriptionId, out Level, true));
            Assert.Equal(950, user.City.Resources.Value.Steam);
            user.Complete(now + TimeSpan.FromHours(1));
            // An hour later the count is still two, which shows the dequeued warrior was never
            // trained.
            Assert.Equal(2, user.City.Weapons.CountProduced(WeaponType.Unit, StarterConfig.Warrior));
        }

        [Fact]
        public void SpellFactoryBrewsSpells()
        {
            var user = NewUser();
            var factory = user.BuildDone(StarterConfig.SpellFactory, FreeSpot);
            // A unit asked of the spell factory is NotAvailable, unlike a building that can't
            // produce at all, which gives WrongKind below.
            Assert.Equal(ChangeCityReply.NotAvailable, user.Produce(factory, StarterConfig.Thief, 1, out Level, false));
            Assert.Equal(ChangeCityReply.Success, user.Produce(factory, StarterConfig.Lightning, 2, out Level, true));
            user.Complete(user.Now + TimeSpan.FromMinutes(2));
            Assert.Equal(2, user.City.Weapons.CountProduced(WeaponType.Spell, StarterConfig.Lightning));
        }

        [Fact]
        public void FullQueueAndWrongProducerAreRefused()
        {
            var user = NewUser();
            var barracks = user.BuildDone(StarterConfig.Barracks, FreeSpot);
            // 21 warriors exceed the queue of 20 in a single request, so nothing is queued and the
            // filling below starts from empty.
            Assert.Equal(ChangeCityReply.InvalidCount, user.Produce(barracks, StarterConfig.Warrior, 21, out Level, false));
            // Archers weigh 2: 6 archers and 8 warriors fill the queue of 20.
            Assert.Equal(ChangeCityReply.Success, user.Produce(barracks, StarterConfig.Archer, 6, out Level, true));
            Assert.Equal(ChangeCityReply.Success, user.Produce(barracks, StarterConfig.Warrior, 8, out Level, true));
            Assert.Equal(ChangeCityReply.InvalidCount, user.Produce(barracks, StarterConfig.Warrior, 1, out Level, false));
            // The gold mine is found with IndexOf and produces nothing, so any unit is WrongKind
            // there.
            Assert.Equal(ChangeCityReply.WrongKind, user.Produce(user.IndexOf(StarterConfig.GoldMine), StarterConfig.Warrior, 1, out Level, false));
        }

        [Fact]
        public void TooFewResourcesTrainNothing()
        {
            var user = NewUser();
            var barracks = user.BuildDone(StarterConfig.Barracks, FreeSpot);
            // Taking 990 of the starting 1000 steam leaves 10, less than one warrior's 25.
            user.City.Resources.Take(new Cost(ResourceId.Steam, 990), ResourceChangeReason.Produce);
            Assert.Equal(ChangeCityReply.NoResources, user.Produce(barracks, StarterConfig.Warrior, 1, out Level, true));
            // A refused request leaves the queue empty; no partial batch is added.
            Assert.Empty(((ProducerBuilding) user.City.Buildings[barracks]).Queue);
        }

        [Fact]
        public void LaboratoryResearchesTheNextLevel()
        {
            var user = NewUser();
            var lab = user.BuildDone(StarterConfig.Laboratory, FreeSpot);
            var now = user.Now;
            DateTime finish;
            // The finish time comes back through the out parameter, 30 minutes after the request,
            // and the steam is taken at once.
            Assert.Equal(ChangeCityReply.Success, user.Research(lab, WeaponType.Unit, StarterConfig.Warrior, true, out finish));
            Assert.Equal(now + TimeSpan.FromMinutes(30), finish);
            Assert.Equal(300, user.City.Resources.Value.Steam);
            DateTime none;
            // The laboratory runs one research at a time, so any second one is Busy until the
            // first finishes.
            Assert.Equal(ChangeCityReply.Busy, user.Research(lab, WeaponType.Unit, StarterConfig.Archer, false, out none));
            user.Complete(finish);
            Assert.Equal(2, user.City.Research.LearnedLevel(WeaponType.Unit, StarterConfig.Warrior));
            // Level 2 is the last one configured.
            Assert.Equal(ChangeCityReply.NotAvailable, user.Research(lab, WeaponType.Unit, StarterConfig.Warrior, false, out none));
        }
    }
}
