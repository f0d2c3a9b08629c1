/*
 * Tests the player's sea map: loading units onto the ship, sailing a path that may only cross
 * revealed cells, picking up treasure into the ship's hold, revealing cells once they count as
 * explored, and collecting from a mine on a timer. Each test starts from NewUser and moves time
 * with Complete.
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
    public class PveTests
    {
        [Fact]
        public void ShipSailsPicksTheTreasureAndExploresAround()
        {
            var user = NewUser();
            user.TrainArmy(2);
            var map = user.Pve.Map;
            var units = new[] {new Weapon(WeaponType.Unit, StarterConfig.Warrior, 1, 2)};
            // Setting a path is refused with NoUnits while the ship holds no units.
            Assert.Equal(PveReply.NoUnits, map.Path.SetPath(new[] {new Vector(1, 2)}, user.Now, false));
            Assert.Equal(PveReply.Success, map.Ship.LoadUnits(units, new Weapon[0], true));
            // Loading takes the units out of the city, so none are counted there afterwards.
            Assert.Equal(0, user.City.Weapons.CountProduced(WeaponType.Unit, StarterConfig.Warrior));

            var path = new[] {new Vector(1, 2), StarterConfig.TreasureCell};
            // A path may not enter a cell that isn't revealed yet, so going on to the monster cell
            // is NotRevealed and nothing is set.
            Assert.Equal(PveReply.NotRevealed, map.Path.SetPath(new[] {new Vector(1, 2), StarterConfig.TreasureCell, StarterConfig.MonsterCell}, user.Now, false));
            Assert.Equal(PveReply.Success, map.Path.SetPath(path, user.Now, true));
            var sailed = user.Now;
            user.Complete(sailed + TimeSpan.FromMinutes(2));
            Assert.Equal(StarterConfig.TreasureCell, map.Position);
            Assert.Equal(200, map.Ship.Hold.Gold);
            // At two minutes the ship is on the treasure cell with its 200 gold, yet the monster
            // cell can't be revealed until it counts as explored.
            Assert.Equal(PveReply.NotExplored, map.Reveal(StarterConfig.MonsterCell, false));

            user.Complete(sailed + TimeSpan.FromMinutes(4));
            // By four minutes the voyage has ended and the cells around the treasure count as
            // explored, so the reveal succeeds.
            Assert.False(map.Path.Sailing);
            Assert.Equal(PveReply.Success, map.Reveal(StarterConfig.MonsterCell, true));
            Assert.True(map.Revealed(StarterConfig.MonsterCell));
        }

        [Fact]
        public void MineCollectsOncePerInterval()
        {
            var user = NewUser();
            var map = user.Pve.Map;
            Assert.Equal(PveReply.Success, map.Collect(StarterConfig.MineCell, true));
            // One collection adds 100 to the starting 1000 gold; the mine then refuses until an
            // hour has passed.
            Assert.Equal(1100, user.City.Resources.Value.Gold);
            Assert.Equal(PveReply.NotAvailable, map.Collect(StarterConfig.MineCell, false));
            // The treasure cell holds no mine, so collecting there is NotExist rather than
            // NotAvailable.
            Assert.Equal(PveReply.NotExist, map.Collect(StarterConfig.TreasureCell, false));
            user.Complete(user.Now + TimeSpan.FromHours(1));
            Assert.Equal(PveReply.Success, map.Collect(StarterConfig.MineCell, false));
        }
    }
}
