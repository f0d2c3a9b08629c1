/*
 * Bit flags on a defending building; no member uses the two lowest bits.
 */
using System;

namespace BelriNex.Model.Config
{
	[Flags]
	public enum DefenderBuildingFlags
	{
		UnderConstruction = 4,
		Gold = 8,
		Steam = 16,
		Disarmed = 32,
	}
}
