/*
 * Damage target flags; Ground | Air, value 3, means both.
 */
using System;

namespace BelriNex.Model.Config
{
	[Flags]
	public enum DamageBits
	{
		Ground = 1,
		Air = 2
	}
}
