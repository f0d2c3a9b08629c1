/*
 * Declares no members; Get's single int argument needs no helper of its own.
 */
using Common.Geometry;
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueIo
    {
    }
}
