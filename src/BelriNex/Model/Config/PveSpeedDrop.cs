/*
 * Speed-drop table entry: Percent is a load threshold and Value is the speed percentage applied by
 * CalcSailTime. Comparison uses Percent only, so arrays sort and binary-search by threshold.
 */
using System;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public struct PveSpeedDrop : IComparable<PveSpeedDrop> {
		public int Percent;
		public int Value;

		public int CompareTo(PveSpeedDrop other) {
			return Percent - other.Percent;
		}

		public override string ToString() {
			return string.Format("{{Percent: {0}, Value: {1}}}", Percent, Value);
		}

	}
}
