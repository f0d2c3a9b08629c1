/*
 * Forwards each ILeagueEvents call to two implementations with the same arguments, _pipe1 first
 * and then _pipe2.
 */
using Common.Geometry;
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueEventsTee: ILeagueEvents
    {
        private ILeagueEvents _pipe1;

        private ILeagueEvents _pipe2;

        public LeagueEventsTee(ILeagueEvents pipe1, ILeagueEvents pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static LeagueEventsTee Instantiate(ILeagueEvents pipe1, ILeagueEvents pipe2)
        {
            return new LeagueEventsTee(pipe1, pipe2);
        }

        public void League(int serial, ByteView data)
        {
            // If _pipe1 throws, _pipe2 is not called for that event.
            _pipe1.League(serial, data);
            _pipe2.League(serial, data);
        }

    }
}
