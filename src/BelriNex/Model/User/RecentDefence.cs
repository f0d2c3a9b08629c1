/*
 * A recent defence record: the attacker id, the time, and a rating change held in an sbyte, so it
 * stays within -128 to 127.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.User
{
	public struct RecentDefence
	{
		[Version(1, 0)] public ObjectId Attacker;
		public DateTime Time;
		public sbyte RatingChange;
	}
}
