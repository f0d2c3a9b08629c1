/*
 * Extension helpers for boostable buildings: reading a building's boost config, with a default for
 * non-boostable ones, and testing for remaining boost time.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	public static class BoostableUtils {
		public static BoostConfig BoostConfig(this Building building) {
			var boostable = building as IBoostable;
			return boostable != null ? boostable.Config : default(BoostConfig);
		}

		public static bool Reuse(this IBoostable boostable) {
            return boostable.BoostLeft != TimeSpan.Zero;
		}
	}
}
