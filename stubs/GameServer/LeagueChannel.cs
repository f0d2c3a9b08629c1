// The stand-in game server: ILeague Get (LeagueProxy) answered with the League event LeagueEventsHandler reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Model;

namespace BelriNex.GameServer
{
    /// <summary>
    /// The call's target names the table: its high part the LeagueType, its low part the country
    /// (Top, ClanTop; 0 for all) or the league in its upper 32 bits (Regular). The answer is a
    /// League of the matching users, or clans rated by their members' sum, in the model's
    /// serialization.
    /// </summary>
    internal sealed class LeagueChannel
    {
        private const int Limit = 100;

        private readonly Server _server;
        private readonly LeagueSerialization _serialization;

        public LeagueChannel(Server server)
        {
            _server = server;
            _serialization = new LeagueSerialization(server.LogFactory, true, false);
        }

        public void Call(Peer peer, ObjectId target, int method, ByteReader args)
        {
            // Get(int serial) is the only ILeague method.
            if (method != 1)
                return;
            var serial = args.Read7BitEncodedInt();
            var league = new League(_serialization, int.MaxValue);
            league.ChangeRound(League.CalcRound(DateTime.UtcNow));
            foreach (var member in Members((LeagueType)target.Hi, target.Lo).OrderByDescending(m => m.Rating).Take(Limit))
                league.Update(member);
            var view = new ByteWriter(1024, int.MaxValue);
            _serialization.WriteAll(league, view);
            peer.Event(S2CCode.League, 1, w =>
            {
                w.Write7BitEncodedInt(serial);
                ByteViewUtils.WriteByteView(w, new ByteView(view));
            });
        }

        private IEnumerable<LeagueMember> Members(LeagueType type, long key)
        {
            var world = _server.World;
            switch (type)
            {
                case LeagueType.Top:
                    return world.Accounts.Values
                        .Where(a => a.City != null && (key == 0 || a.Country == key))
                        .Select(a => new LeagueMember(a.Id, a.Rating, a.AttackVictories, 0));
                case LeagueType.Regular:
                    return world.Accounts.Values
                        .Where(a => a.City != null && a.League == (int)(key >> 32))
                        .Select(a => new LeagueMember(a.Id, a.Rating, a.AttackVictories, 0));
                case LeagueType.ClanTop:
                    return world.Clans.Values
                        .Where(c => key == 0 || c.Options.Country == key)
                        .Select(c => new LeagueMember(c.Id, c.Members.Sum(a => a.Rating), 0, 0));
                default:
                    return Enumerable.Empty<LeagueMember>();
            }
        }
    }
}
