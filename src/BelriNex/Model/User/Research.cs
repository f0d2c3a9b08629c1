using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    /// <summary>
    /// Learned weapon levels, per weapon type and description id. A weapon never researched is at
    /// level 1.
    /// </summary>
    public class Research : CityItem
    {
        private readonly Dictionary<int, int>[] _levels = new Dictionary<int, int>[EnumUtils.MapSize<WeaponType>()];

        public Research(City city)
            : base(city)
        {
        }

        /// <summary>
        /// Type, id and the new level, raised when a laboratory finishes a research.
        /// </summary>
        public event Action<WeaponType, int, int> Researched;

        public override void CreateDefault1()
        {
            Array.Clear(_levels, 0, _levels.Length);
        }

        public int LearnedLevel(WeaponType type, int id)
        {
            var levels = _levels[(int)type];
            int level;
            return levels != null && levels.TryGetValue(id, out level) ? level : 1;
        }

        /// <summary>
        /// Pairs of id and level for one type, or null when nothing of it was researched.
        /// </summary>
        public IEnumerable<KeyValuePair<int, int>> LearnedLevel(WeaponType type)
        {
            return _levels[(int)type];
        }

        public int UnitLevel(int id)
        {
            return LearnedLevel(WeaponType.Unit, id);
        }

        public int UnitLevel(UnitDescription description)
        {
            return LearnedLevel(WeaponType.Unit, description.Id);
        }

        public int SpellLevel(SpellDescription description)
        {
            return LearnedLevel(WeaponType.Spell, description.Id);
        }

        /// <summary>
        /// Loading path: replaces the levels of one type, with no modified flag and no event.
        /// </summary>
        public void SetLearnedLevel(WeaponType type, IEnumerable<KeyValuePair<int, int>> levels)
        {
            var result = new Dictionary<int, int>();
            foreach (var pair in levels)
                result[pair.Key] = pair.Value;
            _levels[(int)type] = result;
        }

        /// <summary>
        /// Only a finished research notifies, so editor changes give no experience.
        /// </summary>
        public void ChangeLearnedLevel(WeaponType type, int id, int level, bool notify)
        {
            var levels = _levels[(int)type] ?? (_levels[(int)type] = new Dictionary<int, int>());
            levels[id] = level;
            SetModified(UserBlock.Research);
            if (notify && Researched != null)
                Researched(type, id, level);
        }
    }
}
