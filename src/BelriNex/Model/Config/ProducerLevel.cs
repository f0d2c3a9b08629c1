/*
 * Building level data for a producer: the weapon type it makes, its queue length and its boost;
 * Accept dispatches to the matching visitor overload.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class ProducerLevel : BuildingLevel {
		public WeaponType ProduceType;
		public int QueueLength;
		public BoostConfig Boost;

		public ProducerLevel() {}

		public override void Accept(IBuildingLevelVisitor visitor) {
			visitor.Visit(this);
		}
	}
}
