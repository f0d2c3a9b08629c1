/*
 * Clan units are kept as one entry per type, description id and level. Change merges a signed
 * count into the matching entry, drops the entry at zero or below, and keeps Weight as the running
 * sum of unit weight times count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	internal class ClanUnits : IEnumerable, IClanUnits, IEnumerable<Weapon> {
		private readonly IList<Weapon> _list = new List<Weapon>();

		IEnumerator IEnumerable.GetEnumerator() {
			return _list.GetEnumerator();
		}

		public DateTime LastRequest { get; set; }
		/// <summary>
		/// Always 15 minutes after LastRequest.
		/// </summary>
		public DateTime NextRequest { get { return LastRequest + TimeSpan.FromMinutes(15); } }
		public int Weight { get; private set; }

		public Weapon[] ToArray() {
			return System.Linq.Enumerable.ToArray(_list);
		}

		public IEnumerator<Weapon> GetEnumerator() {
			return _list.GetEnumerator();
		}

		public int Count(WeaponType type, int id, int level) {
			for (int i = 0; i != _list.Count; i++) {
				Weapon unit = _list[i];
				if (unit.Type == @type && unit.DescriptionId == id && unit.Level == level) {
					return unit.Count;
				}
			}
			return 0;
		}

		public void Change(Model.Config.Config config, Weapon unit) {
			// Weight changes before the list by weight times signed count, e.g. weight 3 and count
			// -2 give -6.
			Weight += config.WeaponWeight(unit.Type, unit.DescriptionId)*unit.Count;

			for (int i = 0; i != _list.Count; i++) {
				Weapon current = _list[i];
				if (current.Type == unit.Type && current.DescriptionId == unit.DescriptionId &&
				    current.Level == unit.Level) {
					current.Count += unit.Count;
					if (current.Count <= 0) {
						_list.RemoveAt(i);
					} else {
						_list[i] = current;
					}
					return;
				}
			}
			// A key not yet present is appended as given, whatever the sign of its count.
			_list.Add(unit);
		}
	}
}
