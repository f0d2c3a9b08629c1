/*
 * Looks up a description by name, optionally insisting on a result.
 */
using System.Collections.Generic;

namespace BelriNex.Model.Config
{
	public static class DescriptionsUtils
	{
		public static TDescription DescriptionByName<TDescription>(this IDescriptions<TDescription> descriptions, string name, bool mandatory) where TDescription : class
		{
			var description = descriptions[name];
			// Only a mandatory lookup throws; otherwise a missing name yields null.
			if (mandatory && description == null)
			{
				throw new KeyNotFoundException(string.Format("Description not found: {0}", name));
			}
			return description;
		}
	}
}
