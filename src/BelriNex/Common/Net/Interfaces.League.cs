/*
 * League fetch request whose serial comes back with the league data event.
 */
namespace BelriNex.Common.Net
{
	public interface ILeague
	{
		void Get(int serial);
	}

	public interface ILeagueEvents
	{
		void League(int serial, global::Common.Nexus.ByteView data);
	}
}
