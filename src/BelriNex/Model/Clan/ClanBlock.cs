/*
 * Ids of clan data blocks; chat blocks take the range 32 to 47.
 */
namespace BelriNex.Model.Clan
{
	public enum ClanBlock
	{
		Info = 1,
		Members,
		HelpRequests,
		ChatFirst = 32,
		ChatLast = 47,
	}
}
