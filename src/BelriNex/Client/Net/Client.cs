/*
 * Wraps a Mediator built from the given context and exposes its services, user and events through
 * pass-through properties and event accessors. The constructor registers a bug-events handler and
 * subscribes to Auth.Authed, so a successful authentication registers custom info for the user and
 * sends the enter request. The user-changing methods mostly apply the change to the local User
 * first and then send it, with any resulting time, through Mediator.UserProxy.
 */
using System;
using System.Collections.Generic;
using Client.Net;
using Common.Net;
using Common.Net.RPC;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.User;

namespace BelriNex.Client.Net {
    public class Client : ClientBase {
        readonly ILogger _log;

        public Client(IClientContext context) : base(new Mediator(context)) {
            _log = LogMaker.GetClassLogger(LogFactory, typeof(Client));
            Session.ListenHandler(MethodId.BugEvents, new BugEventsHandler(Mediator, _log));
            Auth.Authed += Authed;
        }

        /// <summary>
        /// Add and remove go straight to the Mediator's event, so handlers are attached there and
        /// not stored in this class.
        /// </summary>
        public event Action Entered {
            add { Mediator.Entered += value; }
            remove { Mediator.Entered -= value; }
        }

        public event Action<string, string> BugEx {
            add { Mediator.BugEx += value; }
            remove { Mediator.BugEx -= value; }
        }

        public event Action<DateTime> Shutdown {
            add { Mediator.Shutdown += value; }
            remove { Mediator.Shutdown -= value; }
        }

        public event Action<FailureReason, TimeSpan> EnterFailed {
            add { Mediator.EnterFailed += value; }
            remove { Mediator.EnterFailed -= value; }
        }

        public event Action BattleReleased {
            add { Mediator.BattleReleased += value; }
            remove { Mediator.BattleReleased -= value; }
        }

        public event Action UserUpdated {
            add { Mediator.UserUpdated += value; }
            remove { Mediator.UserUpdated -= value; }
        }

        public event Action<Payment> Payment {
            add { Mediator.Payment += value; }
            remove { Mediator.Payment -= value; }
        }

        public event Action<string> PurchaseProcessed {
            add { Mediator.PurchaseProcessed += value; }
            remove { Mediator.PurchaseProcessed -= value; }
        }

        public event Action LeagueChanged {
            add { Mediator.LeagueChanged += value; }
            remove { Mediator.LeagueChanged -= value; }
        }

        public AuthService Auth {
            get { return Mediator.Auth; }
        }

        /// <summary>
        /// The cast throws if the Mediator's Notification is not a NotificationService.
        /// </summary>
        public NotificationService Notification {
            get { return (NotificationService) Mediator.Notification; }
        }

        public PingService Ping {
            get { return Mediator.Ping; }
        }

        public ConfigService Config {
            get { return Mediator.Config; }
        }

        public InfoService Info {
            get { return Mediator.Info; }
        }

        public CityService City {
            get { return Mediator.City; }
        }

        public EditorService Editor {
            get { return Mediator.Editor; }
        }

        public ClanService Clan {
            get { return Mediator.Clan; }
        }

        public MailService Mail {
            get { return Mediator.Mail; }
        }

        public BattleService Battle {
            get { return Mediator.Battle; }
        }

        public ChatService Chat {
            get { return Mediator.Chat; }
        }

        public LeagueService League {
            get { return Mediator.League; }
        }

        public PveService Pve {
            get { return Mediator.Pve; }
        }

        public User User {
            get { return Mediator.User; }
        }

        /// <summary>
        /// Every service, event and proxy accessor in this class goes through this cast of so.
        /// </summary>
        Mediator Mediator {
            get { return (Mediator) so; }
        }

        public ILogger Log {
            get { return _log; }
        }

        public IEnumerable<string> CommandsLog {
            get { return Mediator.CommandsLog; }
        }

        public Messages Messages(MessageList list) {
            return Mediator.Messages(list);
        }

        /// <summary>
        /// Advances local time, calls User.Complete with the new User.Now, then sends both the
        /// skipped span and that resulting time to the server.
        /// </summary>
        public void SkipTime(TimeSpan time) {
            User.SkipTime(time);
            User.Complete(User.Now);
            Mediator.UserProxy.SkipTime(time, User.Now);
        }

        /// <summary>
        /// The server is notified only when User.SeenLeagueChange returns true; otherwise nothing
        /// is sent.
        /// </summary>
        public void SeenLeagueChange(int league, int leagueIndex) {
            if (User.SeenLeagueChange(league, leagueIndex)) {
                Mediator.UserProxy.SeenLeagueChange(league, leagueIndex);
            }
        }

        /// <summary>
        /// Only sent to the server; no local state changes here.
        /// </summary>
        public void Reset(bool hide) {
            Mediator.UserProxy.Reset(hide);
        }

        public void ResetStatistics() {
            User.Statistics.Reset();
            Mediator.UserProxy.ResetStatistics();
        }

        public void ResetAchievements() {
            User.Achievements.Reset();
            Mediator.UserProxy.ResetAchievements();
        }

        /// <summary>
        /// Failed results are ignored. On success, the user's info is registered as a factory that
        /// reads City.User when it is called, and then the enter request is sent.
        /// </summary>
        void Authed(AuthResult result) {
            if (result == AuthResult.Success) {
                Info.CustomUserInfo(Auth.User, () => City.User.CreateInfo());
                Mediator.SendEnter();
            }
        }

        public void SetRating(int rating) {
            Mediator.UserProxy.SetRating(rating);
        }

        public DateTime ServerToClientTime(DateTime time) {
            return Mediator.ServerToClientTime(time);
        }
    }
}
