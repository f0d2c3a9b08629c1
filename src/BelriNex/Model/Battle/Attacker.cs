/*
 * Describes the attacking side of a battle: its id, revenge flag, HQ level, clan, league and
 * rating, and the weapons and clan units it has available. MakeWeapons builds the sorted weapon
 * array either from weapon lists plus research levels or from a ready-made army. CanUse then
 * checks a requested selection against both stored arrays.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
    public struct Attacker
    {
        public ObjectId Id;
        public bool Revenge;
        public int HqLevel;
        public ObjectId Clan;
        public int League;
        public int Rating;
        public Weapon[] Weapons;
        public Weapon[] ClanUnits;

        /// <summary>
        /// Weapons is derived through MakeWeapons, while clanUnits is stored exactly as passed.
        /// </summary>
        public Attacker(ObjectId id, bool revenge, int hqLevel, ObjectId clan, int league, int rating, IEnumerable<WeaponList> weapons, Research research, Weapon[] clanUnits, IList<Weapon> army)
        {
            Id = id;
            Revenge = revenge;
            HqLevel = hqLevel;
            Clan = clan;
            League = league;
            Rating = rating;
            Weapons = MakeWeapons(weapons, research, army);
            ClanUnits = clanUnits;
        }

        /// <summary>
        /// A non-null army takes precedence, and weapons and research are then ignored. Otherwise
        /// each entry of each WeaponList becomes a Weapon with the list's Type, the entry's
        /// DescriptionId and Count, and a level taken from research, or 1 when research is null.
        /// </summary>
        public static Weapon[] MakeWeapons(IEnumerable<WeaponList> weapons, Research research, IList<Weapon> army)
        {
            var result = new List<Weapon>();
            if (army == null)
            {
                foreach (var list in weapons)
                {
                    foreach (var w in list)
                    {
                        var u = new Weapon(list.Type, w.DescriptionId, research == null ? 1 : research.LearnedLevel(list.Type, w.DescriptionId), w.Count);
                        result.Add(u);
                    }
                }
            }
            else
            {
                result.AddRange(army);
            }
            // Orders by Type, then by DescriptionId: (2,1), (1,9), (1,4) as (Type, DescriptionId)
            // becomes (1,4), (1,9), (2,1).
            result.Sort((u1, u2) => u1.Type != u2.Type ? (int)u1.Type - (int)u2.Type : u1.DescriptionId - u2.DescriptionId);
            return result.ToArray();
        }

        public override string ToString()
        {
            return string.Format("{{Id: {0}, Revenge: {1}, HqLevel: {2}, Rating: {3}, Weapons: {4}, ClanWeapons: {5}}}",
                Id, Revenge, HqLevel, Rating, Output.Enumerable(Weapons), Output.Enumerable(ClanUnits));
        }

        /// <summary>
        /// Projection that carries only Id, HqLevel and Clan.
        /// </summary>
        public AttackerInfo Info
        {
            get
            {
                return new AttackerInfo
                {
                    Id = this.Id,
                    HqLevel = this.HqLevel,
                    Clan = this.Clan,
                };
            }
        }

        /// <summary>
        /// Both checks must pass: usedUnits are checked against Weapons, and clanUnits against
        /// ClanUnits.
        /// </summary>
        public bool CanUse(Weapon[] usedUnits, Weapon[] clanUnits)
        {
            return CheckCanUse(Weapons, usedUnits) && CheckCanUse(ClanUnits, clanUnits);
        }

        /// <summary>
        /// Returns false if any used entry repeats a later one under Same, has no Same match in
        /// available, or asks for a higher Count than that match; an empty used array passes. With
        /// available [A×5], used [A×3] passes, [A×6] fails, and [A×2, A×1] fails as a repeat.
        /// </summary>
        private static bool CheckCanUse(Weapon[] available, Weapon[] used)
        {
            for (var i = 0; i != used.Length; i++)
            {
                for (var j = i + 1; j != used.Length; j++)
                {
                    if (used[i].Same(used[j]))
                    {
                        return false;
                    }
                }
                var found = false;
                for (var j = 0; j != available.Length; j++)
                {
                    if (used[i].Same(available[j]))
                    {
                        if (used[i].Count > available[j].Count)
                        {
                            return false;
                        }
                        found = true;
                        // Only the first Same match in available is compared; later matches are
                        // not looked at.
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
