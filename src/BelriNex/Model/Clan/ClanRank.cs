/*
 * Clan member ranks, from Leader at zero down to Newbie at three.
 */
namespace BelriNex.Model.Clan
{
	public enum ClanRank
	{
		Leader = 0,
		ViceLeader,
		Elder,
		Newbie,
	}
}
