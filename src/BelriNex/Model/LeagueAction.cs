/*
 * League block tags and league kinds, both numbered from 1.
 */
namespace BelriNex.Model
{
	public enum LeagueBlock
	{
		Members = 1,
		OldRatings,
		Info,
		FakeMembers,
	}

	public enum LeagueType
	{
		Top = 1,
		Regular,
		ClanTop,
	}
}
