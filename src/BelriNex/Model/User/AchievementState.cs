/*
 * Stored achievement progress: an achievement id and a one-byte level.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
	public struct AchievementState
	{
		[Version(1, 0)] public AchievementId Id;
		public byte Level;
	}
}
