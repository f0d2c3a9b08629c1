/*
 * One cell of the PvE map grid: the time to sail to it and to explore it, whether it is an isle,
 * and the content placed on it.
 */
using System;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
    public struct MapCell {
		public TimeSpan SailTime;
		public TimeSpan ExploreTime;
		public bool Isle;
		public ICellContent Content;

		public override string ToString() {
			return string.Format("{{ResearchTime: {0}, Isle: {1}, Content: {2}}}", ExploreTime, Isle, Content);
		}
	}
}
