/*
 * Flags for battle stars, so several can be combined; for example, HalfDamage | HQ is 3.
 */
using System;

namespace BelriNex.Model.Battle
{
	[Flags]
	public enum Stars
	{
		HalfDamage = 1,
		HQ = 2,
		FullDamage = 4
	}
}
