// The stand-in game server: attack requests and IBattle calls (BattleProxy), answered with the IBattleEvents BattleEventsHandler reads.
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.GameServer
{
    /// <summary>
    /// An attack gets Victim or AttackFailed, matched by its request id. A PvP defender is built by
    /// the model from a newcomer's default city; a campaign level brings its own defender. The
    /// battle's Finish or a CancelAttack releases the attacker with BattleFinished, after adding the
    /// rating change the client reports for a PvP battle.
    /// </summary>
    internal sealed class BattleChannel
    {
        private const int VictimEvent = 1, AttackFailedEvent = 2;

        private readonly Server _server;
        private readonly ILogger _log;
        /// <summary>
        /// The open attack of each connection: its request id and whether it is a PvE one.
        /// </summary>
        private readonly Dictionary<Peer, KeyValuePair<int, bool>> _pending = new Dictionary<Peer, KeyValuePair<int, bool>>();

        public BattleChannel(Server server)
        {
            _server = server;
            _log = LogMaker.GetClassLogger(server.LogFactory, typeof(BattleChannel));
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            // Start#1 and Actions#2 only record the battle on the client's side.
            if (method != 3)
                return;
            var requestId = args.Read7BitEncodedInt();
            args.ReadDateTime();
            Finish(peer, requestId, args.ReadBattleSummary());
        }

        public void Attack(Peer peer, int requestId, long messageId, Weapon[] weapons)
        {
            var world = _server.World;
            if (!Check(peer, requestId, weapons))
                return;
            var account = peer.Account;
            var hq = account.City != null ? account.City.City.Buildings.HqLevel() : 1;
            var victim = world.MakeDefaultUser(world.NewId());
            var victimHq = victim.City.Buildings.HqLevel();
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
            var defender = DefenderUtils.Make(victim.Id, hq, victimHq, victim.League, victim.Rating, victim.City, Weapon.EmptyWeapons);
            Victim(peer, requestId, victim.Id, attacker, defender, victim.CreateInfo(), false);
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
            _pending[peer] = new KeyValuePair<int, bool>(requestId, true);
            Victim(peer, requestId, ObjectId.None, attacker, campaignLevel.Defender, new BelriNex.Model.User.UserInfo {Name = ""}, true);
        }

        /// <summary>
        /// Releases the attacker of the open request; a CancelAttack passes no summary.
        /// </summary>
        public void Finish(Peer peer, int requestId, BattleSummary summary)
        {
            KeyValuePair<int, bool> pending;
            if (!_pending.TryGetValue(peer, out pending) || pending.Key != requestId)
            {
                _log.Warn("Finish of unknown attack {0} from {1}", requestId, peer);
                return;
            }
            _pending.Remove(peer);
            var account = peer.Account;
            if (!pending.Value && summary != null)
            {
                account.Rating = System.Math.Max(0, account.Rating + summary.AttackerRatingChange);
                if (summary.AttackerWon)
                    account.AttackVictories++;
            }
            _server.UserEvents.BattleFinished(peer);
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
            _pending[peer] = new KeyValuePair<int, bool>(requestId, false);
            return true;
        }

        private void Victim(Peer peer, int requestId, ObjectId id, Attacker attacker, Defender defender, BelriNex.Model.User.UserInfo info, bool pve)
        {
            var hash = _server.World.Config.DataHash;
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
