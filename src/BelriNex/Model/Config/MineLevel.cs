/*
 * Building level data for a mine: the resource it produces, its production amount, its capacity
 * and its boost; Accept passes the level to the visitor's mine overload.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class MineLevel : BuildingLevel {
		public ResourceId ProductionResource;
		public int Production;
		public int Capacity;
		public BoostConfig Boost;

		public MineLevel() {}

		public override void Accept(IBuildingLevelVisitor visitor) {
			visitor.Visit(this);
		}
	}
}
