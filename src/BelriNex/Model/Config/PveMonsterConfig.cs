/*
 * Monster catalogue with lookup by id and by name. Both dictionaries are rebuilt only when
 * Monsters is assigned, so edits to the array after assignment are not seen by the indexers. It
 * also carries the multipliers and the reward-count pairs.
 */
using System.Collections.Generic;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveMonsterConfig : IDescriptions<PveMonster> {
		PveMonster[]	_monsters;

		readonly IDictionary<int, PveMonster> _id2Monster = new Dictionary<int, PveMonster>();
		readonly IDictionary<string, PveMonster> _name2Monster = new Dictionary<string, PveMonster>();

		public int VulnerabilityMultiplier;
		public int LoseMultiplier;
		public int VulnerabilityLoseMultiplier;

		public KeyValuePair<int, int>[] RewardCount;

		public PveMonsterConfig() {}

		/// <summary>
		/// An unknown id throws KeyNotFoundException from the dictionary itself, without the
		/// name-specific message.
		/// </summary>
		public PveMonster this[int id] {
			get {
				return _id2Monster[id];
			}
		}

		public PveMonster this[string name] {
			get {
				PveMonster monster;
				if (_name2Monster.TryGetValue(name, out monster)) {
					return monster;
				}
				throw new System.Collections.Generic.KeyNotFoundException(string.Format("Unknown monster name: {0}", name));
			}
		}

		public PveMonster[] Monsters {
			get {
				return _monsters;
			}
			set {
				_monsters = value;
				UpdateMonsters();
			}
		}

		/// <summary>
		/// A duplicate id or name makes Add throw, leaving the maps partly filled.
		/// </summary>
		void UpdateMonsters() {
			_id2Monster.Clear();
			_name2Monster.Clear();
			foreach(var m in _monsters) {
				_id2Monster.Add(m.Id, m);
				_name2Monster.Add(m.Name, m);
			}
		}
	}
}
