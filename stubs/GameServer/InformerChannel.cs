// The stand-in game server: IInformer calls (InformerProxy) and the IInformerEvents InformerEventsHandler reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;

namespace BelriNex.GameServer
{
    /// <summary>
    /// GetInfo answers with the short info of a known user or clan, and with no bytes for anything
    /// else. A user's profile is the city the server keeps, a clan's its options and members, a
    /// battle's the battle the server kept. Clan searches look through the clans in memory. Events:
    /// Info 1, UserProfile 2, ClanProfile 3, BattleData 4, FindResult 5.
    /// </summary>
    internal sealed class InformerChannel
    {
        private const int InfoEvent = 1, UserProfileEvent = 2, ClanProfileEvent = 3, BattleDataEvent = 4, FindResultEvent = 5;

        private readonly Server _server;
        private readonly ILogger _log;
        private readonly ClanSerialization _clans;

        public InformerChannel(Server server)
        {
            _server = server;
            _log = LogMaker.GetClassLogger(server.LogFactory, typeof(InformerChannel));
            _clans = new ClanSerialization(server.LogFactory, true, false);
        }

        private World World
        {
            get { return _server.World; }
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            switch (method)
            {
                case 1: // GetInfo(int kind, ObjectId id)
                {
                    var kind = args.Read7BitEncodedInt();
                    var id = args.ReadObjectId();
                    var data = Info((ObjectKind)kind, id);
                    peer.Event(S2CCode.Informer, InfoEvent, w =>
                    {
                        w.Write7BitEncodedInt(kind);
                        w.WriteObjectId(id);
                        w.WriteBytesWithLen(data);
                    });
                    break;
                }
                case 2: // Profile(int kind, ObjectId id)
                {
                    var kind = (ObjectKind)args.Read7BitEncodedInt();
                    var id = args.ReadObjectId();
                    var battle = kind == ObjectKind.Battle ? _server.Battles.BattleData(id) : null;
                    if (battle != null)
                    {
                        peer.Event(S2CCode.Informer, BattleDataEvent, w =>
                        {
                            w.WriteObjectId(id);
                            ByteViewUtils.WriteByteView(w, new ByteView(battle));
                        });
                        break;
                    }
                    var account = kind == ObjectKind.User ? World.Find(id) : null;
                    var found = kind == ObjectKind.Clan ? World.FindClan(id) : null;
                    if (found != null)
                    {
                        var data = new ByteWriter(1024, int.MaxValue);
                        _clans.WriteAll(found.Profile(_clans), data);
                        peer.Event(S2CCode.Informer, ClanProfileEvent, w =>
                        {
                            w.WriteObjectId(id);
                            ByteViewUtils.WriteByteView(w, new ByteView(data));
                        });
                        break;
                    }
                    if (account == null || account.City == null)
                    {
                        _log.Warn("No profile of {0} {1}", kind, id);
                        break;
                    }
                    var profile = new ByteWriter(4096, int.MaxValue);
                    World.Serialization.WriteAll(account.City, profile);
                    var clan = World.FindClan(account.Clan);
                    var clanInfo = clan != null ? clan.Info : new ClanInfo {Id = ObjectId.None, Name = ""};
                    peer.Event(S2CCode.Informer, UserProfileEvent, w =>
                    {
                        w.WriteObjectId(id);
                        ByteViewUtils.WriteByteView(w, new ByteView(profile));
                        InfoIo.WriteClanInfo(w, clanInfo);
                    });
                    break;
                }
                case 3: // RecommendedClans(int serial, int country, int rating)
                {
                    var serial = args.Read7BitEncodedInt();
                    var country = args.Read7BitEncodedInt();
                    var rating = args.Read7BitEncodedInt();
                    FindResult(peer, serial, World.Clans.Values.Where(c =>
                        c.Options.Open && c.Options.MinRating <= rating && (country == 0 || c.Options.Country == country)));
                    break;
                }
                case 4: // FindClans(int serial, IEnumerable<string> tokens)
                {
                    var serial = args.Read7BitEncodedInt();
                    var tokens = args.ReadList(r => r.ReadString()).Where(t => t.Length > 0).ToList();
                    FindResult(peer, serial, World.Clans.Values.Where(c =>
                        tokens.Any(t => c.Options.Name.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0)));
                    break;
                }
            }
        }

        private byte[] Info(ObjectKind kind, ObjectId id)
        {
            var w = new ByteWriter(64, 1024);
            if (kind == ObjectKind.User && World.Find(id) != null)
                InfoIo.WriteUserInfo(w, World.Find(id).Info);
            else if (kind == ObjectKind.Clan && World.FindClan(id) != null)
                InfoIo.WriteClanInfo(w, World.FindClan(id).Info);
            else
                return null;
            return w.MakeData(0, w.Position);
        }

        private static void FindResult(Peer peer, int serial, IEnumerable<ServerClan> clans)
        {
            var infos = clans.Select(c => c.Info).ToList();
            peer.Event(S2CCode.Informer, FindResultEvent, w =>
            {
                w.Write7BitEncodedInt(serial);
                w.WriteList(infos, InfoIo.WriteClanInfo);
            });
        }
    }
}
