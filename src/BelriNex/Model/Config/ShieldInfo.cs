/*
 * A shield price together with its cooldown duration.
 */
using System;

namespace BelriNex.Model.Config
{
	public struct ShieldInfo
	{
		public int Price;
		public TimeSpan Cooldown;
	}
}
