/*
 * Checks the city rules of the user model without a server round trip. Each test takes a fresh
 * user from ModelFixture.NewUser, changes its city through actions such as Build, Move, Upgrade,
 * Collect, Boost, RemoveObstacle or ReloadTrap, and reads back the ChangeCityReply together with
 * resources, levels and workers. Time moves only through user.Complete with an offset from the
 * fixture's Start, so timed work finishes at exact durations. For Build, the boolean flag
 * separates checking from applying: with false it returns Success and leaves gold untouched.
 */
using System;
using System.Linq;
using Common.Geometry;
using BelriNex.GameServer;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Xunit;
using static BelriNex.Tests.Model.ModelFixture;

namespace BelriNex.Tests.Model
{
    public class BuildingTests
    {
        [Fact]
        public void NewAccountHasTheDefaultCity()
        {
            var user = NewUser();
            var buildings = user.City.Buildings;
            Assert.Equal(1, buildings.HqLevel());
            // Each starter building must already be constructed, while the clan bunker is present
            // but not yet constructed.
            foreach (var id in new[] {StarterConfig.Hq, StarterConfig.ShipDock, StarterConfig.ArmyCamp, StarterConfig.Builder, StarterConfig.GoldMine})
                Assert.True(buildings.FindByDescripitionId(id).Constructed);
            Assert.False(buildings.FindByDescripitionId(StarterConfig.ClanBunker).Constructed);
            Assert.Equal(1, user.City.Workers.Total);
            Assert.Equal(StarterConfig.Stone, user.City.Obstacles.Single().DescriptionId);
            // The starting 1000 gold is the baseline later tests count from: 800 after a barracks,
            // 900 after clearing the stone, and 1600 after one hour of mining.
            Assert.Equal(1000, user.City.Resources.Value.Gold);
        }

        [Fact]
        public void BuildTakesTheCostAndFinishesWithTheBuilder()
        {
            var user = NewUser();
            WorkerBuilding worker;
            var barracks = user.Config.Building[StarterConfig.Barracks];
            // With false, the reply is Success but nothing is spent. With true, 200 gold is taken,
            // leaving 800.
            Assert.Equal(ChangeCityReply.Success, user.Build(barracks, FreeSpot, Rotation.R0, false, out worker));
            Assert.Equal(1000, user.City.Resources.Value.Gold);
            Assert.Equal(ChangeCityReply.Success, user.Build(barracks, FreeSpot, Rotation.R0, true, out worker));
            Assert.Equal(800, user.City.Resources.Value.Gold);
            var building = user.City.Buildings.Last();
            Assert.True(building.UnderConstruction);
            // At 59 seconds the barracks is still unfinished. At exactly one minute it reaches
            // level 1, so its build time is one minute.
            user.Complete(Start + TimeSpan.FromSeconds(59));
            Assert.False(building.Constructed);
            user.Complete(Start + TimeSpan.FromMinutes(1));
            Assert.Equal(1, building.Level);
            Assert.False(building.UnderConstruction);
        }

        [Fact]
        public void MoveRelocatesAndRejectsTheSamePlace()
        {
            var user = NewUser();
            var index = user.IndexOf(StarterConfig.GoldMine);
            var building = user.City.Buildings[index];
            // Moving to the current position and rotation changes nothing and reports Unmodified
            // rather than Success.
            Assert.Equal(ChangeCityReply.Unmodified, user.Move(index, building.Position, building.Rotation, true));
            Assert.Equal(ChangeCityReply.Success, user.Move(index, FreeSpot, Rotation.R0, true));
            Assert.Equal(FreeSpot, building.Position);
            // The old place is free again.
            var barracks = user.Config.Building[StarterConfig.Barracks];
            // The mine now covers FreeSpot, so a barracks placed there overlaps.
            Assert.Equal(ChangeCityReply.Overlap, user.City.CheckLocation(barracks, FreeSpot, Rotation.R0));
        }

        [Fact]
        public void UpgradeFinishesByTimeAndFreesTheBuilder()
        {
            var user = NewUser();
            var index = user.IndexOf(StarterConfig.GoldMine);
            WorkerBuilding worker;
            // The upgrade is paid in steam, leaving 700, and it holds the builder until it is
            // completed.
            Assert.Equal(ChangeCityReply.Success, user.Upgrade(index, true, out worker));
            Assert.Equal(700, user.City.Resources.Value.Steam);
            // A second upgrade of the same building while the first is running is refused with
            // UnderConstruction.
            Assert.Equal(ChangeCityReply.UnderConstruction, user.Upgrade(index, false, out worker));
            user.Complete(Start + TimeSpan.FromMinutes(1));
            Assert.Equal(2, user.City.Buildings[index].Level);
            // The workers list is empty once the upgrade completes, which shows its builder has
            // been released.
            Assert.Empty(user.City.Workers);
        }

        [Fact]
        public void CollectMovesMinedGoldIntoStorage()
        {
            var user = NewUser();
            var index = user.IndexOf(StarterConfig.GoldMine);
            // A new mine has produced nothing yet, so there is nothing to collect.
            Assert.Equal(ChangeCityReply.NothingToCollect, user.Collect(index, true));
            user.Complete(Start + TimeSpan.FromHours(1));
            Assert.Equal(ChangeCityReply.Success, user.Collect(index, true));
            // One hour of mining adds 600 gold to the starting 1000.
            Assert.Equal(1600, user.City.Resources.Value.Gold);
            // Collecting empties the mine, so a second collect straight away finds nothing.
            Assert.Equal(ChangeCityReply.NothingToCollect, user.Collect(index, false));
        }

        [Fact]
        public void BoostSpeedsUpTheMineForGems()
        {
            var user = NewUser();
            var index = user.IndexOf(StarterConfig.GoldMine);
            // The boost is paid in gems, leaving 495. A second boost while the first is active
            // reports Unmodified.
            Assert.Equal(ChangeCityReply.Success, user.Boost(index, false, true));
            Assert.Equal(495, user.City.Resources.Value.Gems);
            Assert.Equal(ChangeCityReply.Unmodified, user.Boost(index, false, false));
            user.Complete(Start + TimeSpan.FromMinutes(30));
            Assert.Equal(ChangeCityReply.Success, user.Collect(index, true));
            // Boosted, 30 minutes yield the same 600 gold that a full hour yields unboosted, so
            // the boost doubles the mining rate.
            Assert.Equal(1600, user.City.Resources.Value.Gold);
        }

        [Fact]
        public void RemovedObstacleGoesWhenTheBuilderFinishes()
        {
            var user = NewUser();
            // Obstacle 0 is the single starter stone. Removing it costs 100 gold and takes the
            // builder 10 seconds.
            Assert.Equal(ChangeCityReply.Success, user.RemoveObstacle(0, true));
            Assert.Equal(900, user.City.Resources.Value.Gold);
            user.Complete(Start + TimeSpan.FromSeconds(10));
            Assert.Empty(user.City.Obstacles);
            // Finishing the removal also raises the obstacles achievement to level 1.
            Assert.Equal(1, user.Achievements[AchievementId.Obstacles].Level);
        }

        [Fact]
        public void TrapReloadsOnlyWhenDisarmed()
        {
            var user = NewUser();
            // BuildDone places a finished trap at the given point and returns its index in the
            // building list.
            var index = user.BuildDone(StarterConfig.Trap, new FVector(30.5f, 8.5f));
            Cost cost;
            // A trap that is still armed needs no reload, so the reply is Unmodified.
            Assert.Equal(ChangeCityReply.Unmodified, user.ReloadTrap(index, out cost, false));
            user.City.Buildings.DisarmTraps();
            Assert.Equal(ChangeCityReply.Success, user.ReloadTrap(index, out cost, true));
            // After DisarmTraps, the reload costs 50 and leaves the trap armed again.
            Assert.Equal(50, cost.Value);
            Assert.False(((TrapBuilding) user.City.Buildings[index]).Disarmed);
        }

        [Fact]
        public void RulesRefuseBuilding()
        {
            var user = NewUser();
            WorkerBuilding worker;
            var building = user.Config.Building;
            // The HQ stands in the middle.
            Assert.Equal(ChangeCityReply.Overlap, user.Build(building[StarterConfig.Barracks], new FVector(20.5f, 20.5f), Rotation.R0, false, out worker));
            // At x 1.5 the barracks would lie outside the map.
            Assert.Equal(ChangeCityReply.OutOfMap, user.Build(building[StarterConfig.Barracks], new FVector(1.5f, 20.5f), Rotation.R0, false, out worker));
            // A second HQ goes past its building limit.
            Assert.Equal(ChangeCityReply.OutOfLimit, user.Build(building[StarterConfig.Hq], new FVector(30, 30), Rotation.R0, false, out worker));
            Assert.Equal(ChangeCityReply.Success, user.Build(building[StarterConfig.Barracks], FreeSpot, Rotation.R0, true, out worker));
            // The only builder is busy, and 800 gold buys no laboratory at 500 steam twice.
            Assert.Equal(ChangeCityReply.Busy, user.Build(building[StarterConfig.Laboratory], OtherSpot, Rotation.R0, false, out worker));
            user.Complete(Start + TimeSpan.FromMinutes(1));
            // Draining 600 steam after the builder is free makes the laboratory fail on resources
            // rather than on a busy builder.
            user.City.Resources.Take(new Cost(ResourceId.Steam, 600), ResourceChangeReason.Build);
            Assert.Equal(ChangeCityReply.NoResources, user.Build(building[StarterConfig.Laboratory], OtherSpot, Rotation.R0, false, out worker));
        }

        [Fact]
        public void LayoutMoveLeavesUnplacedBuildingsUnplaced()
        {
            var user = NewUser();
            var layout = new Layout();
            // The layout starts as a copy of the city's current placement.
            layout.Copy(user.City);
            var index = user.IndexOf(StarterConfig.GoldMine);
            layout.Remove(index);
            // Shifting the whole layout by one cell on x must not give a position to the mine that
            // was removed from it.
            layout.Move(user.City, 1, 0);
            Assert.False(layout.Positioned(index));
            // Removing buildings that sit on obstacles still succeeds with the mine unplaced.
            Assert.Equal(ChangeCityReply.Success, layout.RemoveOnObstacles(user.Config, user.City, false));
        }

        [Fact]
        public void FixPositionStillPlacesTheQueuedBuildingsAfterOneThatFitsNowhere()
        {
            var user = NewUser();
            var city = user.City;
            var wall = user.Config.Building[StarterConfig.Wall];
            FVector? hole = null;
            // Scans every cell of the 40 by 40 grid where a wall fits. The first such cell is kept
            // as the hole and every later one is filled with a wall, so the hole ends as the only
            // free cell.
            for (var x = 0; x < 40; x++)
                for (var y = 0; y < 40; y++)
                {
                    var spot = new FVector(x + 0.5f, y + 0.5f);
                    if (city.CheckLocation(wall, spot, Rotation.R0) != ChangeCityReply.Success)
                        continue;
                    if (hole == null)
                        hole = spot;
                    else
                        city.Buildings.Add(Placed(wall, spot), false, false);
                }
            // Queued as a load queues buildings off the grid: a mine with no room left, then a wall.
            city.Buildings.Add(Placed(user.Config.Building[StarterConfig.GoldMine], hole.Value), false, true);
            var last = Placed(wall, hole.Value);
            city.Buildings.Add(last, false, true);

            // FixPosition must pass over the queued mine, which has no room, and still put the
            // wall queued after it into the hole.
            city.FixPosition();
            Assert.Equal(hole.Value, last.Position);
            // The hole is now taken by that wall, so another wall no longer fits there.
            Assert.NotEqual(ChangeCityReply.Success, city.CheckLocation(wall, hole.Value, Rotation.R0));
            city.CheckMask();
        }

        /// <summary>
        /// Creates a level-1 building of the description at the spot without adding it to any city,
        /// so the caller chooses how to add it.
        /// </summary>
        private static Building Placed(BuildingDescription description, FVector spot)
        {
            var building = description.CreateBuilding();
            building.Position = spot;
            building.Level = 1;
            return building;
        }
    }
}
