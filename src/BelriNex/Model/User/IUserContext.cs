using System;
using Common.Objects;
using BelriNex.Model.Config;
using BelriNex.Model.Statistics;
using BelriNex.Model.Types;
using BelriNex.Model.Views;

namespace BelriNex.Model.User {
	public interface IUserContext {
		/// <summary>
		/// Global configuration.
		/// </summary>
		Config.Config Config { get; }

		/// <summary>
		/// Used to mark what parts of City changed.
		/// </summary>
		IModifiedBlocks Modified { get; }

		/// <summary>
		/// Current time
		/// </summary>
		DateTime Now { get; }
	}

	public static class UserContextUtils {
		public static void SetModified(this IUserContext context, UserBlock block) {
			// The block is stored by its int value.
			context.Modified.Set((int)block);
		}
	}
}
