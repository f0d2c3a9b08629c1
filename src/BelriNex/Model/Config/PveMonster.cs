/*
 * A PvE monster's settings: id, name, power, fight time, reward, and the description ids it is
 * vulnerable to.
 */
using System;
using System.Linq;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveMonster {
		public int Id;
		public string Name;
		public int Power;
		public TimeSpan FightTime;
		public int[] Vulnerability;
		public Resources Reward;

		public PveMonster() {}

		public override string ToString() {
			return string.Format("{{Id: {0}, Name: {1}, Power: {2}, FightTime: {3}, Vulnerability: {4}, Reward: {5}}}", Id, Name, Power, FightTime, Output.Enumerable(Vulnerability), Reward);
		}

		/// <summary>
		/// A null Vulnerability array counts as no vulnerabilities; otherwise a linear search
		/// checks for the id.
		/// </summary>
		public bool VulnerableTo(int descriptionId) {
			return Vulnerability != null && Array.IndexOf(Vulnerability, descriptionId) >= 0;
		}
	}
}
