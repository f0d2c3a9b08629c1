/*
 * Pairs a time span with a price for an immediate action.
 */
using System;

namespace BelriNex.Model.Config
{
	public struct ImmediateCost
	{
		public TimeSpan Time;
		public int Price;
	}
}
