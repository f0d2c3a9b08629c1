/*
 * Drives whole battles against fixture users: NewBattle wraps the user's city as an Attacker
 * facing a Defender, and the tests deploy every weapon at Landing and then tick until the battle
 * stops. The live battle records its actions, and a second battle in ServerReplay mode replays
 * them and must reach the same summary and remaining ticks. Other tests let a bot fight the
 * battle, win a campaign level and keep its stars, and check what an attack needs before it can
 * start.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.GameServer;
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Xunit;
using static BelriNex.Tests.Model.ModelFixture;
using Battle = BelriNex.Model.Battle.Battle;

namespace BelriNex.Tests.Model
{
    public class BattleTests
    {
        /// <summary>West of the default HQ, clear of every building.</summary>
        private static readonly FVector Landing = new FVector(10, 20);

        /// <summary>
        /// Wraps a fresh fixture user's rating and default city as a defender with an empty weapon
        /// array, so every attack here targets the default layout.
        /// </summary>
        private static Defender DefaultDefender()
        {
            var defender = NewUser();
            return DefenderUtils.Make(new ObjectId(1, 9L), 1, 1, 0, defender.Rating, defender.City, new Weapon[0]);
        }

        /// <summary>
        /// With start false, Init and Start are left to the caller; the bot test needs this because
        /// it builds its bot before Init. The attacker takes its HQ level, rating, weapons and
        /// research from the user's city.
        /// </summary>
        private static Battle NewBattle(User attacker, Defender defender, BattleMode mode, bool start = true)
        {
            var battle = new Battle(new BattleSerialization(Log, true), attacker.Config, Log, mode)
            {
                Attacker = new Attacker(attacker.Id, false, attacker.City.Buildings.HqLevel(), ObjectId.None, 0,
                    attacker.Rating, attacker.City.Weapons, attacker.City.Research, new Weapon[0], null),
                Defender = defender,
            };
            if (start)
            {
                battle.Init();
                battle.Start();
            }
            return battle;
        }

        /// <summary>
        /// Ticks until Tick returns false; the assertion caps the loop at TotalTicks + 60 steps, so
        /// a battle that never stops fails the test instead of hanging it.
        /// </summary>
        private static void RunOut(Battle battle)
        {
            var ticks = 0;
            while (battle.Tick())
                Assert.True(++ticks <= battle.TotalTicks + 60);
        }

        [Fact]
        public void DeployedArmyFightsUntilTheBattleStopsAndTheReplayAgrees()
        {
            var user = NewUser();
            user.TrainArmy(6, 2);
            Assert.Equal(AttackResult.Success, user.PrepareAttack(false, false, true));
            var defender = DefaultDefender();
            var battle = NewBattle(user, defender, BattleMode.Battle);
            // (20, 20) lies on the default HQ, so deploying there is refused with InsideBuilding
            // before any unit is spent.
            Assert.Equal(BattleActionResult.InsideBuilding, battle.UseWeapon(0, new FVector(20, 20), true));
            // Each slot is drained before the next, with a Tick after every deployment, so the
            // recorded actions fall on different ticks.
            for (var i = 0; i != battle.Weapons.Length; ++i)
                while (battle.Weapons[i].Count > 0)
                {
                    Assert.Equal(BattleActionResult.Success, battle.UseWeapon(i, Landing, true));
                    battle.Tick();
                }
            // Once every slot is empty, one more deployment reports OutOfStock.
            Assert.Equal(BattleActionResult.OutOfStock, battle.UseWeapon(0, Landing, true));
            RunOut(battle);
            var summary = battle.Summary;
            Assert.True(summary.Damage > 0);
            // The 8 used units match the 6 + 2 trained by TrainArmy, split over two entries.
            Assert.Equal(8, summary.UsedUnits[0].Count + summary.UsedUnits[1].Count);

            // The replay uses the same user and defender; ActionsAfter(0) supplies every recorded
            // action.
            var replay = NewBattle(user, defender, BattleMode.ServerReplay);
            replay.Actions.AddActions(battle.Actions.ActionsAfter(0));
            Assert.Equal(BattleActionResult.Success, replay.ServerReplay());
            Assert.Equal(summary.Stars, replay.Summary.Stars);
            Assert.Equal(summary.Damage, replay.Summary.Damage);
            Assert.Equal(summary.Resources, replay.Summary.Resources);
            Assert.Equal(summary.AttackerRatingChange, replay.Summary.AttackerRatingChange);
            Assert.Equal(battle.TicksLeft, replay.TicksLeft);

            // Applying the result consumes the trained warriors, and WinAttack reaches 1 exactly
            // when the summary says the attacker won.
            user.AttackDone(summary, battle.MakeDamage(), false, true, false);
            Assert.Equal(0, user.City.Weapons.CountProduced(WeaponType.Unit, StarterConfig.Warrior));
            Assert.Equal(summary.AttackerWon, user.Achievements[AchievementId.WinAttack].Value == 1);
        }

        [Fact]
        public void UnitsWithABulletPauseButNoBulletSpeedFightUntilTheBattleStops()
        {
            var user = NewUser();
            user.TrainArmy(6, 2);
            // Every non-null level of every unit description gets a raw bullet pause of 128; null
            // levels are skipped. The battle must still stop and deal damage.
            foreach (var unit in user.Config.Unit.Descriptions)
                foreach (var level in unit.Levels)
                    if (level != null)
                        level.ShooterDesc.ModelBulletPause = FInt.FromRaw(128);
            var battle = NewBattle(user, DefaultDefender(), BattleMode.Battle);
            // No Tick runs between deployments here, so all units land on the same tick.
            for (var i = 0; i != battle.Weapons.Length; ++i)
                while (battle.Weapons[i].Count > 0)
                    Assert.Equal(BattleActionResult.Success, battle.UseWeapon(i, Landing, true));
            RunOut(battle);
            Assert.True(battle.Summary.Damage > 0);
        }

        [Fact]
        public void BotDeploysTheArmyAndFinishesTheBattle()
        {
            var user = NewUser();
            user.TrainArmy(6, 2);
            var battle = NewBattle(user, DefaultDefender(), BattleMode.Battle, false);
            // Seed 5 fixes the bot's random choices. From here only bot.Tick advances the battle,
            // and it must stop within 100 steps.
            var bot = new Bot2(battle, BotType.Destroyer, false, new TestParams {UseIt = true, RandomSeed = 5});
            battle.Init();
            Assert.False(battle.Stopped);
            for (var steps = 0; !battle.Stopped; ++steps)
            {
                Assert.True(steps < 100);
                bot.Tick();
            }
            Assert.True(battle.Summary.UsedUnits.Length > 0);
            Assert.True(battle.Actions.HasActions());
        }

        [Fact]
        public void CampaignLevelIsWonAndItsStarsKept()
        {
            var user = NewUser();
            user.TrainArmy(6, 2);
            var level = user.Config.Campaign.LevelInfo(StarterConfig.Campaign, StarterConfig.CampaignLevel);
            CampaignLevelStatus status;
            // The level has to pass CheckAttack before its defender is fought; the returned status
            // is not used.
            Assert.Equal(AttackResult.Success, user.Pve.CheckAttack(level, false, out status));
            var battle = NewBattle(user, level.Defender, BattleMode.Battle);
            battle.Pve = true;
            for (var i = 0; i != battle.Weapons.Length; ++i)
                while (battle.Weapons[i].Count > 0)
                    battle.UseWeapon(i, Landing, true);
            RunOut(battle);
            var stars = battle.Summary.Stars;
            Assert.True(stars > 0);
            // Stars and resources from the summary are stored, and LevelStatus must return the
            // same stars.
            user.Pve.UpdateLevelStatus(StarterConfig.Campaign, StarterConfig.CampaignLevel, stars, battle.Summary.Resources);
            Assert.Equal(stars, user.Pve.LevelStatus(level).Stars);
        }

        [Fact]
        public void AttackNeedsUnitsAndItsCost()
        {
            var user = NewUser();
            // With no trained units the attack is refused before cost is considered.
            Assert.Equal(AttackResult.NoUnits, user.PrepareAttack(false, false, false));
            user.TrainArmy(1);
            // Takes all the gold, so the next check fails on resources rather than units.
            user.City.Resources.Take(new Cost(ResourceId.Gold, (int) user.City.Resources.Value.Gold), ResourceChangeReason.Attack);
            Assert.Equal(AttackResult.NoResources, user.PrepareAttack(false, false, false));
            // Setting the first flag turns the same state into Success despite zero gold.
            Assert.Equal(AttackResult.Success, user.PrepareAttack(true, false, false));
        }
    }
}
