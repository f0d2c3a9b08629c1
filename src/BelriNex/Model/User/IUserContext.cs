/*
 * Marks a user block modified by setting its integer value in the context's Modified flags.
 */
using System;
using Common.Objects;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	public static class UserContextUtils {
		public static void SetModified(this IUserContext context, UserBlock block) {
			context.Modified.Set((int)block);
		}
	}
}
