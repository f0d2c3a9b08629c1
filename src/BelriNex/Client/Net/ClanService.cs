/*
 * Handles the client's side of clans: public methods send clan requests through _clan, which is
 * built from a ClanLogger and a ClanProxy, and server events come back through the IClanEvents
 * methods. Each request that expects an answer takes a serial from InitAction, which writes the
 * serial to the thread's writer and maps it to the callback; ActionReply later finds that serial,
 * removes the callback and calls it once. Create and RequestHelp change local resources or timers
 * before sending, and their reply handlers undo those changes when the answer is not Success. Clan
 * chat lives in a Messages store that is pruned whenever the user's clan differs from the last one
 * seen.
 */
using System;
using System.Collections.Generic;
using Client.Net;
using Common.Nexus;
using Model.Messages;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Client.Net {
    public class ClanService : BaseService, IClanEvents {
        readonly ILogger _log;
        public readonly Messages Chat;
        /// <summary>
        /// Incremented before each use, so the first serial is 1; Done ignores serial 0, so 0 never
        /// reaches a listener.
        /// </summary>
        int _actionSerial;
        readonly IClan _clan;
        /// <summary>
        /// Holds only non-null callbacks, and each entry is removed on its first reply, so a
        /// repeated reply for the same serial finds nothing.
        /// </summary>
        readonly Dictionary<int, Action<ClanReply>> _actionListeners = new Dictionary<int, Action<ClanReply>>();
        /// <summary>
        /// Starts as ObjectId.Bad so the first CleanMessages call sees a change unless the user's
        /// clan is itself Bad.
        /// </summary>
        ObjectId _lastClan = ObjectId.Bad;

        internal ClanService(Mediator mediator) : base(mediator) {
            _log = LogMaker.GetClassLogger(LogFactory, typeof(ClanService));
            Chat = mediator.CreateMessages((int)StorageList.ClanChat);
            _clan = new ClanTee(new ClanLogger(CommandsLog), new ClanProxy(Session, ObjectId.None));
            // Incoming clan events are handed to a ClanEventsTee built from a ClanEventsLogger and
            // this instance, so they arrive at the IClanEvents methods below.
            Session.ListenHandler(MethodId.ClanEvents, new ClanEventsHandler(new ClanEventsTee(new ClanEventsLogger(CommandsLog), this), _log));
        }

        public event Action ClanChanged;
        public event Action<ObjectId, UnitDescription, int> HelpReceived;
        public event Action<ObjectId> MemberRemoved;
        public event Action<ClanMember> MemberChanged;

        void IClanEvents.ActionReply(int serial, ClanReply result) {
            Done(serial, result);
        }

        /// <summary>
        /// Acts only when the dismissed clan is the user's current one; the user is then left with
        /// no clan and rank Newbie.
        /// </summary>
        void IClanEvents.Dismiss(ObjectId clan) {
            if (clan == City.User.Clan) {
                ChangeClan(null, ClanRank.Newbie);
            }
        }

        void IClanEvents.ClanChanged(ClanInfo info, ClanRank rank) {
            ChangeClan(info, rank);
        }

        void IClanEvents.Chat(StoredMessage message) {
            Chat.Add(message, store:true, notify:true);
        }

        void IClanEvents.ChatDelete(long messageId) {
            Chat.Remove(messageId);
        }

        /// <summary>
        /// Keeps the current clan id and changes only the rank.
        /// </summary>
        void IClanEvents.RankChanged(ClanRank rank) {
            City.ChangeClan(City.User.Clan, rank);
        }

        /// <summary>
        /// Adds one clan unit of the given description and level before raising HelpReceived with
        /// the description looked up from Config.Config.Unit.
        /// </summary>
        void IClanEvents.ReceivedHelp(ObjectId sender, int descriptionId, int level) {
            City.User.City.Weapons.ChangeClanUnit(WeaponType.Unit, descriptionId, level, 1);

            // The event is copied to a local first, so the null check and the call use the same
            // delegate.
            var cb = HelpReceived;
            if (cb != null)
                cb(sender, Config.Config.Unit[descriptionId], level);
        }

        void IClanEvents.MemberRemoved(ObjectId id) {
            var cb = MemberRemoved;
            if (cb != null)
                cb(id);
        }

        void IClanEvents.MemberChanged(ClanMember member) {
            var cb = MemberChanged;
            if (cb != null)
                cb(member);
        }

        /// <summary>
        /// Syncs chat from the server: drops messages older than firstId, then keeps each
        /// help-request message only if helpRequests has its id, copying the value into its Used
        /// field, and finally appends the new messages.
        /// </summary>
        void IClanEvents.Chat(long firstId, IEnumerable<StoredMessage> messages, IEnumerable<KeyValuePair<long, int>> helpRequests) {
            Chat.RemoveWhere(message => message.Id < firstId);
            var updates = new Dictionary<long, int>();

            updates.AddAll(helpRequests);
            for (int i = 0; i < Chat.Count; i++) {
                var storedMessage = Chat[i];
                if (storedMessage.Header.MessageType() == MessageType.ClanChatHelpRequest) {
                    int result;
                    if (updates.TryGetValue(storedMessage.Id, out result)) {
                        var body = (RequestHelpMessageBody)storedMessage.Body;
                        body.Used = result;
                        // The message is assigned back into Chat so the store holds it with the
                        // new Used value.
                        Chat[i] = storedMessage;
                    }
                    else {
                        Chat.Remove(storedMessage.Id);
                        // Stepping i back offsets the removal, which shifts the next message into
                        // slot i; for example, removing at i = 3 makes i = 2, and the loop's
                        // increment examines the new slot 3.
                        i -= 1;
                    }
                }
            }
            Chat.AddAll(messages);
        }

        /// <summary>
        /// Pays the clan cost locally before sending, and CreateReply refunds it on failure. If the
        /// cost cannot be paid, the callback gets NoResources at once and nothing is sent. Here the
        /// callback is called without a null check.
        /// </summary>
        public void Create(ClanOptions options, Action<ClanReply> callback) {
            var cost = User.Config.Misc.ClanCost;
            if (!User.City.Resources.CanPay(cost)) {
                callback(ClanReply.NoResources);
                return;
            }
            User.City.Resources.Take(cost, ResourceChangeReason.CreateClan);
            int serial = InitAction(reply => CreateReply(reply, cost, callback));
            _clan.Create(serial, User.Now, options);
        }

        public void ChangeOptions(ClanOptions options, Action<ClanReply> callback) {
            _clan.ChangeOptions(InitAction(callback), options);
        }

        public void Leave(Action<ClanReply> callback) {
            // Leaving is a dismissal of the user's own id with an empty reason.
            Dismiss(Auth.User, string.Empty, callback);
        }

        public void Dismiss(ObjectId user, string reason, Action<ClanReply> callback) {
            int serial = InitAction(callback);
            _clan.Dismiss(serial, user, reason);
        }

        public void Invite(ObjectId user, string message, Action<ClanReply> callback) {
            int serial = InitAction(callback);
            _clan.Invite(serial, user, message);
        }

        public void Join(ObjectId clan, long invitation, Action<ClanReply> callback) {
            int serial = InitAction(callback);
            _clan.Join(serial, User.Now, clan, invitation);
        }

        public void RejectInvite(long invitation, Action<ClanReply> callback) {
            int serial = InitAction(callback);
            _clan.RejectInvite(serial, invitation);
        }

        /// <summary>
        /// Chat messages and replays are sent without a serial, so there is no reply callback for
        /// them.
        /// </summary>
        public void ChatMessage(string message) {
            _clan.ChatMessage(message);
        }

        public void ChatReplay(string message, ObjectId battleId) {
            _clan.ChatReplay(message, battleId);
        }

        public void Mail(string message, Action<ClanReply> callback) {
            int serial = InitAction(callback);
            _clan.MailMessage(serial, message);
        }

        public void ChangeRank(ObjectId victim, ClanRank rank, Action<ClanReply> callback) {
            int serial = InitAction(callback);
            _clan.ChangeRank(serial, victim, rank);
        }

        public void AnswerJoin(long message, bool accept, Action<ClanReply> callback) {
            int serial = InitAction(callback);
            _clan.AnswerJoin(serial, message, accept);
        }

        /// <summary>
        /// With doIt false this only predicts the outcome: nothing is paid, logged or sent. A
        /// non-zero cost means the request either costs resources (immediate) or comes too early.
        /// For example, cost 0 gives Success, cost 5 and not immediate gives TooEarly, and cost 5
        /// and immediate with enough resources gives Success, taking the 5 only when doIt is true.
        /// </summary>
        public ClanReply RequestHelp(string text, bool immediate, Action<ClanReply> callback, bool doIt) {
            DateTime now = City.Now;
            Cost cost = User.City.Weapons.ImmediateRequestHelpCost();
            // Having no valid clan returns Denied before any cost check.
            if (!User.Clan.Valid) {
                _log.Error("Request without clan {0}", Environment.StackTrace);
                return ClanReply.Denied;
            }
            if (cost.Value != 0 && immediate) {
                if (!User.City.Resources.CanPay(cost)) {
                    if (doIt) {
                        _log.Error("RequestHelp w/o money: {0}", cost);
                    }
                    return ClanReply.NoResources;
                }
                if (doIt) {
                    User.City.Resources.Take(cost, ResourceChangeReason.RequestHelp);
                }
            }
            else if (cost.Value != 0) {
                if (doIt) {
                    _log.Error("RequestHelp before time: {0}", cost);
                }
                return ClanReply.TooEarly;
            }
            if (doIt) {
                // The request time is recorded before sending; RequestHelpDone resets it and
                // refunds the cost if the server does not answer Success.
                User.City.Weapons.SetLastHelpRequest(now);
                _clan.RequestHelp(InitAction(result => RequestHelpDone(callback, result, cost)), now, text, immediate);
            }
            return ClanReply.Success;
        }

        /// <summary>
        /// The callback also receives the description id, which SendHelpDone passes back whatever
        /// the result.
        /// </summary>
        public void SendHelp(long message, UnitDescription description, Action<ClanReply, int> callback) {
            _clan.SendHelp(InitAction(result => SendHelpDone(callback, description.Id, result)), City.Now, message, description.Id);
        }

        void Load() {
            Chat.Load();
            CleanMessages();
        }

        /// <summary>
        /// Loads chat, prunes it for the current clan, and then reports the last clan and the last
        /// chat message in the enter data.
        /// </summary>
        internal void PrepareEnter(ref EnterData data) {
            Load();
            data.LastClan = _lastClan;
            data.LastClanChatMessage = Chat.LastMessage;
        }

        /// <summary>
        /// Does nothing unless the clan changed since the last call. Otherwise it removes every
        /// message that is not a ClanMessageBody or that belongs to another clan, marks the rest
        /// read, and records the clan.
        /// </summary>
        void CleanMessages() {
            var clan = City.User.Clan;
            if (clan != _lastClan) {
                Chat.RemoveWhere(message => {
                    var body = message.Body as ClanMessageBody;
                    return body == null || body.Clan != clan;
                });
                Chat.MarkRead();
                _lastClan = clan;
            }
        }

        /// <summary>
        /// A null info means the user has no clan (ObjectId.None). Chat is pruned before
        /// ClanChanged fires, so listeners see only the new clan's messages.
        /// </summary>
        void ChangeClan(ClanInfo info, ClanRank rank) {
            City.ChangeClan(info != null ? info.Id : ObjectId.None, rank);
            if (info != null) {
                Info.Clan.Upsert(info);
            }
            CleanMessages();
            var cb = ClanChanged;
            if (cb != null)
                cb();
        }

        /// <summary>
        /// Each request method calls this before its _clan call, so the serial is written to the
        /// thread's writer first. The same serial is returned and passed to _clan.
        /// </summary>
        int InitAction(Action<ClanReply> callback) {
            var writer = ThisThread.Writer();
            var serial = ++_actionSerial;
            writer.Write7BitEncodedInt(serial);
            if (callback != null) {
                _actionListeners[serial] = callback;
            }
            return serial;
        }

        /// <summary>
        /// Unknown serials and serial 0 are only logged. The entry is removed before the callback
        /// runs.
        /// </summary>
        void Done(int serial, ClanReply result) {
            _log.Debug("Done({0}, {1})", serial, result);
            Action<ClanReply> callback;
            if (serial != 0 && _actionListeners.TryGetValue(serial, out callback)) {
                _actionListeners.Remove(serial);
                callback(result);
            }
        }

        /// <summary>
        /// On failure the last help request time goes back to DateTime.MinValue and the cost is
        /// returned. On Success only the callback runs.
        /// </summary>
        void RequestHelpDone(Action<ClanReply> callback, ClanReply result, Cost cost) {
            if (result != ClanReply.Success) {
                User.City.Weapons.SetLastHelpRequest(DateTime.MinValue);
                User.City.Resources.Give(cost, ResourceChangeReason.RequestHelp);
            }
            if (callback != null)
                callback(result);
        }

        /// <summary>
        /// On success, one unit of the sent description is removed from the city, the user is
        /// completed to the current time, and _clan.Unlock is called for that description.
        /// </summary>
        void SendHelpDone(Action<ClanReply, int> callback, int descriptionId, ClanReply result) {
            if (result == ClanReply.Success) {
                City.User.City.Weapons.Change(WeaponType.Unit, descriptionId, -1, null, false);
                User.Complete(User.Now);
                _clan.Unlock(User.Now, descriptionId);
            }
            if (callback != null)
                callback(result, descriptionId);
        }

        /// <summary>
        /// Returns the clan cost taken in Create unless the server answered Success.
        /// </summary>
        void CreateReply(ClanReply reply, Cost cost, Action<ClanReply> callback) {
            if (reply != ClanReply.Success) {
                User.City.Resources.Give(cost, ResourceChangeReason.CreateClan);
            }
            callback(reply);
        }
    }
}
