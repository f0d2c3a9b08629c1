/*
 * Duplicates each ILeague call to two implementations in order, _pipe1 before _pipe2.
 */
using Common.Geometry;
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueTee: ILeague
    {
        private ILeague _pipe1;

        private ILeague _pipe2;

        public LeagueTee(ILeague pipe1, ILeague pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static LeagueTee Instantiate(ILeague pipe1, ILeague pipe2)
        {
            return new LeagueTee(pipe1, pipe2);
        }

        public void Get(int serial)
        {
            // An exception from _pipe1 ends the call before _pipe2 sees it.
            _pipe1.Get(serial);
            _pipe2.Get(serial);
        }

    }
}
