/*
 * Implements the same IUser calls as UserProxy, but sends nothing: it turns each call into one
 * readable line and adds it to a caller-supplied string collection. Every method follows one
 * pattern. It writes "IUser." plus the method name, then the target id in square brackets unless
 * _id reports Empty, then the arguments in parameter order inside parentheses, separated by ", ".
 * Dates go through Output.AppendDateTime and arrays or lists through Output.AppendEnumerable;
 * everything else uses StringBuilder.Append, so strings appear without quotes. Placed in a UserTee
 * beside another IUser, it records calls as they are made.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net.RPC
{
    public sealed class UserLogger: IUserBase, IUser
    {
        /// <summary>
        /// Receives exactly one string per call, in call order; this class only adds to it and
        /// never reads or clears it.
        /// </summary>
        private ICollection<string> _feed;
        /// <summary>
        /// Id shown in the brackets; the one-argument constructor leaves it at default(ObjectId).
        /// </summary>
        private ObjectId _id;

        public UserLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        /// <summary>
        /// Whether the bracketed id is then printed depends on what Empty returns for a default
        /// ObjectId.
        /// </summary>
        public UserLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        /// <summary>
        /// Static factory with the same shape as UserProxy.Instantiate and UserTee.Instantiate; it
        /// only calls the constructor.
        /// </summary>
        public static UserLogger Instantiate(ICollection<string> feed, ObjectId id)
        {
            return new UserLogger(feed, id);
        }

        public static UserLogger Instantiate(ICollection<string> feed)
        {
            return new UserLogger(feed);
        }

        /// <summary>
        /// With a non-empty id and room 3 this adds "IUser.EnterChat[&lt;id&gt;](3)"; with an empty
        /// id it adds "IUser.EnterChat(3)".
        /// </summary>
        public void EnterChat(int room)
        {
            var data = new StringBuilder();
            data.Append("IUser.EnterChat");
            // This bracket block is repeated in every method, so a change to how the id is shown
            // has to be made in each of them.
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(room);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// The victim uses its own ToString; the expiry goes through Output.AppendDateTime, so its
        /// layout is whatever that helper produces.
        /// </summary>
        public void Mute(ObjectId victim, DateTime expires)
        {
            var data = new StringBuilder();
            data.Append("IUser.Mute");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(victim);
            data.Append(", ");
            Output.AppendDateTime(data, expires);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// Text order follows parameter order, command first: SendComplaint(4, v) logs "(4, v)"
        /// after the name and id.
        /// </summary>
        public void SendComplaint(int command, ObjectId victim)
        {
            var data = new StringBuilder();
            data.Append("IUser.SendComplaint");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(command);
            data.Append(", ");
            data.Append(victim);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// The builder is called builder here because the parameter already takes the name data;
        /// the NotificationData is rendered by its own ToString.
        /// </summary>
        public void SetupNotification(NotificationData data)
        {
            var builder = new StringBuilder();
            builder.Append("IUser.SetupNotification");
            if (!_id.Empty)
            {
                builder.Append('[');
                builder.Append(_id);
                builder.Append(']');
            }
            builder.Append('(');
            builder.Append(data);
            builder.Append(')');
            _feed.Add(builder.ToString());
        }
        
        /// <summary>
        /// type is an enum, so Append(object) writes its name through ToString, or the number when
        /// no member has that value.
        /// </summary>
        public void Purchase(UserCredentialsType type, string receipt)
        {
            var data = new StringBuilder();
            data.Append("IUser.Purchase");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(type);
            data.Append(", ");
            // The receipt is written as it is, without quotes; a null receipt appends nothing,
            // giving "(type, )".
            data.Append(receipt);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// ScheduleNotification(5, t, "hi") logs "IUser.ScheduleNotification[&lt;id&gt;](5,
        /// &lt;t&gt;, hi)", with t formatted by Output.AppendDateTime.
        /// </summary>
        public void ScheduleNotification(int id, DateTime when, string message)
        {
            var data = new StringBuilder();
            data.Append("IUser.ScheduleNotification");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(id);
            data.Append(", ");
            Output.AppendDateTime(data, when);
            data.Append(", ");
            data.Append(message);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// Single int argument, e.g. "IUser.CancelNotification[&lt;id&gt;](5)".
        /// </summary>
        public void CancelNotification(int id)
        {
            var data = new StringBuilder();
            data.Append("IUser.CancelNotification");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(id);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// Named builder for the same reason as in SetupNotification; EnterData.ToString supplies
        /// the {LastCommand: ..., Mail: ...} text inside the parentheses.
        /// </summary>
        public void Enter(EnterData data)
        {
            var builder = new StringBuilder();
            builder.Append("IUser.Enter");
            if (!_id.Empty)
            {
                builder.Append('[');
                builder.Append(_id);
                builder.Append(']');
            }
            builder.Append('(');
            builder.Append(data);
            builder.Append(')');
            _feed.Add(builder.ToString());
        }
        
        /// <summary>
        /// Both values print in decimal, e.g. "(12, 4000000000)" for id 12 and that uint hash.
        /// </summary>
        public void ConfigItem(int id, uint hash)
        {
            var data = new StringBuilder();
            data.Append("IUser.ConfigItem");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(id);
            data.Append(", ");
            data.Append(hash);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// The long mail id is printed in decimal inside the parentheses.
        /// </summary>
        public void RemoveMail(long id)
        {
            var data = new StringBuilder();
            data.Append("IUser.RemoveMail");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(id);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// The weapons array comes last, after the three scalar arguments; how a null or empty
        /// array looks is decided by Output.AppendEnumerable.
        /// </summary>
        public void Attack(int requestId, DateTime now, long messageId, Weapon[] weapons)
        {
            var data = new StringBuilder();
            data.Append("IUser.Attack");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(requestId);
            data.Append(", ");
            Output.AppendDateTime(data, now);
            data.Append(", ");
            data.Append(messageId);
            data.Append(", ");
            Output.AppendEnumerable(data, weapons);
            data.Append(')');
            _feed.Add(data.ToString());
        }

        /// <summary>
        /// shipArmy prints as True or False through Boolean.ToString, between level and the weapons
        /// list.
        /// </summary>
        public void PveAttack(int requestId, DateTime now, int campaign, int level, bool shipArmy, Weapon[] weapons)
        {
            var data = new StringBuilder();
            data.Append("IUser.PveAttack");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(requestId);
            data.Append(", ");
            Output.AppendDateTime(data, now);
            data.Append(", ");
            data.Append(campaign);
            data.Append(", ");
            data.Append(level);
            data.Append(", ");
            data.Append(shipArmy);
            data.Append(", ");
            Output.AppendEnumerable(data, weapons);
            data.Append(')');
            _feed.Add(data.ToString());
        }

        /// <summary>
        /// Logs only the request id, e.g. "IUser.CancelAttack[&lt;id&gt;](42)".
        /// </summary>
        public void CancelAttack(int requestId)
        {
            var data = new StringBuilder();
            data.Append("IUser.CancelAttack");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(requestId);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// The TimeSpan uses its default ToString, so ninety minutes appears as "01:30:00",
        /// followed by the formatted now.
        /// </summary>
        public void SkipTime(TimeSpan time, DateTime now)
        {
            var data = new StringBuilder();
            data.Append("IUser.SkipTime");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(time);
            data.Append(", ");
            Output.AppendDateTime(data, now);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// The whole request list is one argument, passed to Output.AppendEnumerable as it is.
        /// </summary>
        public void OldConfigs(IList<OldConfig> request)
        {
            var data = new StringBuilder();
            data.Append("IUser.OldConfigs");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            Output.AppendEnumerable(data, request);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// Logs "(True)" or "(False)".
        /// </summary>
        public void AttackMe(bool resetShield)
        {
            var data = new StringBuilder();
            data.Append("IUser.AttackMe");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(resetShield);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// Same bool layout as AttackMe.
        /// </summary>
        public void Reset(bool hide)
        {
            var data = new StringBuilder();
            data.Append("IUser.Reset");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(hide);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// e.g. SetRating(1500) logs "IUser.SetRating[&lt;id&gt;](1500)".
        /// </summary>
        public void SetRating(int rating)
        {
            var data = new StringBuilder();
            data.Append("IUser.SetRating");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(rating);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// e.g. SeenLeagueChange(2, 7) logs "(2, 7)" after the name and id.
        /// </summary>
        public void SeenLeagueChange(int league, int leagueIndex)
        {
            var data = new StringBuilder();
            data.Append("IUser.SeenLeagueChange");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            data.Append(league);
            data.Append(", ");
            data.Append(leagueIndex);
            data.Append(')');
            _feed.Add(data.ToString());
        }
        
        /// <summary>
        /// The global:: prefix is needed because inside BelriNex.Common.Net.RPC the bare name
        /// Common would resolve to BelriNex.Common.
        /// </summary>
        public void AddGraves(global::Common.Geometry.FVector[] graves)
        {
            var data = new StringBuilder();
            data.Append("IUser.AddGraves");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');
            Output.AppendEnumerable(data, graves);
            data.Append(')');
            _feed.Add(data.ToString());
        }

        /// <summary>
        /// With no arguments the line ends in "()", e.g. "IUser.ResetStatistics[&lt;id&gt;]()".
        /// </summary>
        public void ResetStatistics()
        {
            var data = new StringBuilder();
            data.Append("IUser.ResetStatistics");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');data.Append(')');
            _feed.Add(data.ToString());
        }

        /// <summary>
        /// Same layout as ResetStatistics, with only the name changed.
        /// </summary>
        public void ResetAchievements()
        {
            var data = new StringBuilder();
            data.Append("IUser.ResetAchievements");
            if (!_id.Empty)
            {
                data.Append('[');
                data.Append(_id);
                data.Append(']');
            }
            data.Append('(');data.Append(')');
            _feed.Add(data.ToString());
        }
    }
}
