/*
 * Holds a battle's outcome, ratings and rating changes, resources, league bonus and unit lists.
 * The attacker counts as winner whenever Stars is above zero, and the defender otherwise.
 */
using System;

namespace BelriNex.Model.Types
{
    public class BattleSummary
    {
        public int LogicVersion;

        public UInt32[] ConfigSigns;

        public UInt32[] ConfigHashes;

        public int Stars;

        public int Damage;

        public int AttackerRating;

        public int DefenderRating;

        public int AttackerRatingChange;

        public int DefenderRatingChange;

        public Resources Resources;

        public Resources LeagueBonus;

        public Weapon[] UsedUnits;

        public Weapon[] ClanUnits;

        public BattleSummary()
        {
        }

        public bool AttackerWon
        {
            get { return Stars > 0; }
        }

        public bool DefenderWon
        {
            get { return !AttackerWon; }
        }

        /// <summary>
        /// Leaves LogicVersion and both config arrays unchanged. UsedUnits becomes null, while
        /// ClanUnits gets the shared empty array.
        /// </summary>
        public void Clear()
        {
            Stars = 0;
            Damage = 0;
            AttackerRatingChange = 0;
            DefenderRatingChange = 0;
            AttackerRating = 0;
            DefenderRating = 0;
            Resources.Clear();
            LeagueBonus.Clear();
            UsedUnits = null;
            ClanUnits = Weapon.EmptyWeapons;
        }
    }
}
