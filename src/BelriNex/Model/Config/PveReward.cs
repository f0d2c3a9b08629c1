/*
 * One weighted reward option: a Cost and its integer weight, used by PveRewards for weighted
 * random choice.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveReward {
		public Cost Reward;
		public int Weight;

		public PveReward() {}

		public override string ToString() {
			return string.Format("{{Reward: {0}, Weight: {1}}}", Reward, Weight);
		}
	}
}
