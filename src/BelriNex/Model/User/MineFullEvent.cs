/*
 * A timestamped mine event whose position is held in a single long.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.User
{
	public struct MineFullEvent
	{
		[Version(1, 0)] public long Event; /* mine position */
		public DateTime Time;
	}
}
