/*
 * Declares no members; League's arguments are read with ByteViewUtils and ByteReader directly.
 */
using Common.Geometry;
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueEventsIo
    {
    }
}
