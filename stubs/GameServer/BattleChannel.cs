// The stand-in game server: attack requests and IBattle calls (BattleProxy), answered with the IBattleEvents BattleEventsHandler reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Model.Messages;

namespace BelriNex.GameServer
{
    /// <summary>
    /// An attack gets Victim or AttackFailed, matched by its request id. A PvP defender is another
    /// player (the attacker named by a revenge's defence mail, else an account other than the last
    /// victim), or a newcomer's default city made up when there is none; a campaign level brings its
    /// own defender. A new search replaces an open PvP request whose battle has not started. The
    /// battle's Finish or a CancelAttack releases the attacker with BattleFinished, after adding the
    /// rating change the client reports for a PvP battle; a finished PvP battle is kept for replays
    /// and mailed to both sides, and the victim's defence waits for its next Enter. A revenge's start
    /// marks the defence mail it answers Revenged. A campaign level's defender holds only the loot
    /// that the account's earlier battles on the level (their Finish) have not taken.
    /// </summary>
    internal sealed class BattleChannel
    {
        private const int VictimEvent = 1, AttackFailedEvent = 2;

        /// <summary>
        /// An open attack: its request, the battle as the client reports it, and the victim's account
        /// (null for a made-up one or a campaign level).
        /// </summary>
        private sealed class Open
        {
            public int RequestId;
            public bool Pve;
            public CampaignLevel Level;
            public bool Started;
            /// <summary>
            /// The attacker's defence mail that a revenge answers.
            /// </summary>
            public StoredMessage Revenge;
            public Battle Battle;
            public Account Victim;
        }

        private readonly Server _server;
        private readonly ILogger _log;
        private readonly BattleSerialization _serialization;
        /// <summary>
        /// The open attack of each connection.
        /// </summary>
        private readonly Dictionary<Peer, Open> _pending = new Dictionary<Peer, Open>();
        /// <summary>
        /// The finished PvP battles, by the id their mail carries.
        /// </summary>
        private readonly Dictionary<ObjectId, Battle> _battles = new Dictionary<ObjectId, Battle>();

        public BattleChannel(Server server)
        {
            _server = server;
            _log = LogMaker.GetClassLogger(server.LogFactory, typeof(BattleChannel));
            _serialization = new BattleSerialization(server.LogFactory, true);
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            Open open;
            _pending.TryGetValue(peer, out open);
            if (method == 1 && open != null)
            {
                open.Started = true;
                if (open.Revenge != null)
                    Revenged(open.Revenge);
            }
            else if (method == 2 && open != null)
                open.Battle.Actions.AddActions(ByteViewUtils.ReadByteView(args));
            else if (method == 3)
            {
                var requestId = args.Read7BitEncodedInt();
                var when = args.ReadDateTime();
                var summary = args.ReadBattleSummary();
                args.ReadInt32SWithLen();
                var damage = args.ReadInt32SWithLen();
                if (Finish(peer, requestId, summary) && !open.Pve && summary != null)
                    Keep(peer.Account, open, summary, when, damage);
            }
        }

        /// <summary>
        /// The stored battle as IInformerEvents.BattleData carries it; null for an unknown id.
        /// </summary>
        public byte[] BattleData(ObjectId id)
        {
            Battle battle;
            if (!_battles.TryGetValue(id, out battle))
                return null;
            var data = new ByteWriter(4096, int.MaxValue);
            _serialization.WriteAll(battle, data);
            return data.MakeData(0, data.Position);
        }

        public void Attack(Peer peer, int requestId, long messageId, Weapon[] weapons)
        {
            var world = _server.World;
            Open last;
            _pending.TryGetValue(peer, out last);
            if (last != null && !last.Pve && !last.Started)
                _pending.Remove(peer);
            if (!Check(peer, requestId, weapons))
                return;
            var account = peer.Account;
            var hq = account.City != null ? account.City.City.Buildings.HqLevel() : 1;
            var revenge = account.Mail.FirstOrDefault(m => m.Id == messageId && m.Type == (int)MessageType.MailDefence);
            var found = revenge != null ? world.Find(revenge.From)
                : world.Accounts.Values.FirstOrDefault(a => a != account && a.City != null && (last == null || a != last.Victim));
            var victim = found != null ? found.City : world.MakeDefaultUser(world.NewId());
            var victimHq = victim.City.Buildings.HqLevel();
            var info = found != null ? found.Info : victim.CreateInfo();
            var attacker = new Attacker
            {
                Id = account.Id,
                Revenge = messageId != 0,
                HqLevel = hq,
                Clan = account.Clan,
                League = account.League,
                Rating = account.Rating,
                Weapons = weapons,
                ClanUnits = Weapon.EmptyWeapons,
            };
            var defender = DefenderUtils.Make(victim.Id, hq, victimHq, info.League, info.Rating, victim.City, Weapon.EmptyWeapons);
            _pending[peer].Victim = found;
            _pending[peer].Revenge = revenge;
            Victim(peer, requestId, victim.Id, attacker, defender, info, false);
        }

        public void PveAttack(Peer peer, int requestId, int campaign, int level, Weapon[] weapons)
        {
            var world = _server.World;
            var campaigns = world.Config.Campaign;
            var found = campaigns.Descriptions.FirstOrDefault(c => c.Id == campaign);
            var campaignLevel = found != null ? found.Levels.FirstOrDefault(l => l.Id == level) : null;
            if (campaignLevel == null)
            {
                Failed(peer, requestId, AttackResult.Failed);
                return;
            }
            if (!Check(peer, requestId, weapons))
                return;
            var account = peer.Account;
            var attacker = new Attacker
            {
                Id = account.Id,
                HqLevel = account.City != null ? account.City.City.Buildings.HqLevel() : 1,
                Clan = account.Clan,
                League = account.League,
                Rating = account.Rating,
                Weapons = weapons,
                ClanUnits = Weapon.EmptyWeapons,
            };
            _pending[peer].Pve = true;
            _pending[peer].Level = campaignLevel;
            Victim(peer, requestId, ObjectId.None, attacker, Untaken(account, campaignLevel), new BelriNex.Model.User.UserInfo {Name = ""}, true);
        }

        /// <summary>
        /// Releases the attacker of the open request; a CancelAttack passes no summary. False when
        /// the request is not the open one.
        /// </summary>
        public bool Finish(Peer peer, int requestId, BattleSummary summary)
        {
            Open pending;
            if (!_pending.TryGetValue(peer, out pending) || pending.RequestId != requestId)
            {
                _log.Warn("Finish of unknown attack {0} from {1}", requestId, peer);
                return false;
            }
            _pending.Remove(peer);
            var account = peer.Account;
            if (!pending.Pve && summary != null)
            {
                account.Rating = System.Math.Max(0, account.Rating + summary.AttackerRatingChange);
                if (summary.AttackerWon)
                    account.AttackVictories++;
            }
            else if (summary != null)
            {
                Resources taken;
                account.Taken.TryGetValue(pending.Level, out taken);
                account.Taken[pending.Level] = taken + summary.Resources;
            }
            _server.UserEvents.BattleFinished(peer);
            return true;
        }

        /// <summary>
        /// Keeps a finished PvP battle, mails its summary to the attacker (type 35) and to a real
        /// victim (type 36), and records the victim's defence for its next Enter.
        /// </summary>
        private void Keep(Account attacker, Open open, BattleSummary summary, DateTime when, int[] damage)
        {
            var battle = open.Battle;
            var id = _server.World.NewId();
            // The summary the client reports, read in as its block and stamped with the config the
            // battle was fought on, as a replay needs.
            var block = new ByteWriter(256, int.MaxValue);
            block.Write7BitEncodedInt(BattleSerialization.Version);
            block.WriteBattleSummary(summary);
            _serialization.ReadBlock(battle, (int)BattleBlock.Summary, new ByteReader(block.MakeData(0, block.Position)));
            battle.UpdateConfig(battle.Config);
            _battles.Add(id, battle);
            var body = new BattleSummaryEx
            {
                Id = id,
                Flags = open.Revenge != null ? BattleFlags.Revenge : BattleFlags.None,
                Attacker = attacker.Id,
                Defender = battle.Defender.Id,
                Summary = battle.Summary,
            };
            var bytes = Bytes(body);
            _server.Mail.Send(attacker, battle.Defender.Id, (int)MessageType.MailAttack, "", bytes);
            if (open.Victim == null)
                return;
            _server.Mail.Send(open.Victim, attacker.Id, (int)MessageType.MailDefence, "", bytes);
            open.Victim.City.OfflineEvents.AddDefence(attacker.Id, summary.DefenderRatingChange, when, damage);
        }

        /// <summary>
        /// Marks a defence mail Revenged, as the client does when its revenge starts, with a new
        /// hash so that the next Enter sends it again.
        /// </summary>
        private static void Revenged(StoredMessage defence)
        {
            var body = new ByteReader(defence.Body).ReadBattleSummaryEx();
            body.Flags |= BattleFlags.Revenged;
            defence.Body = Bytes(body);
            defence.Hash = Hashing.Crc32(defence.Body);
        }

        /// <summary>
        /// An attack or defence mail's body.
        /// </summary>
        private static byte[] Bytes(BattleSummaryEx body)
        {
            var w = new ByteWriter(256, int.MaxValue);
            w.WriteBattleSummaryEx(body);
            return w.MakeData(0, w.Position);
        }

        /// <summary>
        /// A copy of the level's defender whose buildings, in their order, hold only the loot the
        /// account has not taken from the level yet.
        /// </summary>
        private static Defender Untaken(Account account, CampaignLevel level)
        {
            Resources taken;
            account.Taken.TryGetValue(level, out taken);
            var defender = level.Defender;
            defender.Buildings = defender.Buildings.Select(b => new DefenderBuilding
            {
                DescriptionId = b.DescriptionId, Level = b.Level, Position = b.Position, Rotation = b.Rotation, Flags = b.Flags, Resources = b.Resources,
            }).ToArray();
            foreach (var resource in Resources.All)
            {
                foreach (var building in defender.Buildings)
                {
                    var take = System.Math.Min(taken[resource], building.Resources[resource]);
                    building.Resources[resource] -= take;
                    taken[resource] -= take;
                }
            }
            return defender;
        }

        public void Closed(Peer peer)
        {
            _pending.Remove(peer);
        }

        /// <summary>
        /// Fails the request and returns false while another attack is open or no unit is sent;
        /// otherwise records it as open.
        /// </summary>
        private bool Check(Peer peer, int requestId, Weapon[] weapons)
        {
            if (_pending.ContainsKey(peer))
            {
                Failed(peer, requestId, AttackResult.AleadyInBattle);
                return false;
            }
            if (weapons.All(w => w.Count <= 0))
            {
                Failed(peer, requestId, AttackResult.NoUnits);
                return false;
            }
            _pending[peer] = new Open {RequestId = requestId};
            return true;
        }

        private void Victim(Peer peer, int requestId, ObjectId id, Attacker attacker, Defender defender, BelriNex.Model.User.UserInfo info, bool pve)
        {
            var hash = _server.World.Config.DataHash;
            _pending[peer].Battle = new Battle(_serialization, _server.World.Config, _server.LogFactory, BattleMode.Replay) {Attacker = attacker, Defender = defender, Pve = pve};
            peer.Event(S2CCode.Battle, VictimEvent, w =>
            {
                w.Write7BitEncodedInt(requestId);
                w.WriteObjectId(id);
                w.WriteUInt32(hash);
                w.WriteAttacker(attacker);
                w.WriteDefender(defender);
                InfoIo.WriteUserInfo(w, info);
                InfoIo.WriteClanInfo(w, new ClanInfo {Id = ObjectId.None, Name = ""});
                w.WriteBool(pve);
            });
        }

        private static void Failed(Peer peer, int requestId, AttackResult result)
        {
            peer.Event(S2CCode.Battle, AttackFailedEvent, w =>
            {
                w.Write7BitEncodedInt(requestId);
                w.Write7BitEncodedInt((int)result);
            });
        }
    }
}
