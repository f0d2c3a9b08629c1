using System.Linq;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using ArmyType = BelriNex.Unity.Game.Common.DebugBattle.ArmyType;
using Battle = BelriNex.Model.Battle.Battle;

namespace BelriNex.Unity.Game.Common
{
    /// <summary>
    /// One offline test battle for the debug harness: the player's id and HQ level attack a
    /// defender built from a user's city with the given weapons, and a Bot2 plays the attacker.
    /// Nothing is sent to the server.
    /// </summary>
    public class DebugBotWrapper
    {
        private readonly Bot2 _bot;

        private DebugBotWrapper(ArmyType type, Weapon[] weapons, User defender, TestParams testParams)
        {
            var service = Share.BattleService;
            var attackerHq = Share.User.City.Buildings.HqLevel();
            Battle = new Battle(service.BattleSerialization, Share.ConfigCity, service.LogFactory, BattleMode.Battle)
            {
                Attacker = new Attacker(Share.User.Id, false, attackerHq, ObjectId.None, 0, 0, null, null,
                    Weapon.EmptyWeapons, weapons),
                Defender = DefenderUtils.Make(defender.Id, attackerHq, defender.City.Buildings.HqLevel(),
                    defender.League, defender.Rating, defender.City, Weapon.EmptyWeapons),
                FakeSetting = ArmyTypeUtils.FakeSetting(type),
            };
            _bot = new Bot2(Battle, BotTypeOf(type), false, testParams);
        }

        public Battle Battle { get; private set; }

        public BattleSummary Summary { get { return Battle.Summary; } }

        public int Seed { get { return _bot.RandomSeed; } }

        /// <summary>
        /// True from Init until the battle stops.
        /// </summary>
        public bool Active { get { return !Battle.Stopped; } }

        /// <summary>
        /// A null defender means the user on screen, or the player when no user is shown.
        /// </summary>
        public static DebugBotWrapper CreateWrapper(ArmyType type, Weapon[] weapons, TestParams testParams)
        {
            return new DebugBotWrapper(type, weapons, DebugBattle.GetActiveUser() ?? Share.User, testParams);
        }

        public static DebugBotWrapper[] CreateWrappers(ArmyType type, int cnt, Weapon[] weapons, User defender)
        {
            var user = defender ?? DebugBattle.GetActiveUser() ?? Share.User;
            var res = new DebugBotWrapper[cnt];
            for (var i = 0; i < cnt; i++)
                res[i] = new DebugBotWrapper(type, weapons, user, null);
            return res;
        }

        /// <summary>
        /// Builds the battle objects; the bot starts the battle from the battle's init.
        /// </summary>
        public void Init()
        {
            Battle.Init();
        }

        /// <summary>
        /// One bot step: the bot acts and the battle advances up to 100 ticks.
        /// </summary>
        public void Update()
        {
            _bot.Tick();
        }

        /// <summary>
        /// Stars, damage, loot and seed; the full report adds the attacking weapons.
        /// </summary>
        public string Report(bool full)
        {
            var res = string.Format("stars {0}, dmg {1}, res {2}, seed {3}", Summary.Stars, Summary.Damage,
                Summary.Resources.Total, Seed);
            if (full)
                res += ", army " + string.Join(", ", Battle.Attacker.Weapons.Select(w => w.ToString()).ToArray());
            return res;
        }

        /// <summary>
        /// Robot armies fight as robots; every army other than a stealer fights as a destroyer.
        /// </summary>
        private static BotType BotTypeOf(ArmyType type)
        {
            if (ArmyTypeUtils.IsRobot(type))
                return BotType.Robot;
            return type == ArmyType.Stealer ? BotType.Stealer : BotType.Destroyer;
        }
    }
}
