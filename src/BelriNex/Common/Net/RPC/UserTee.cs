/*
 * Fans every IUser call out to two other IUser implementations, calling the first and then the
 * second with the same arguments. It keeps no state beyond the two targets and adds no logic of
 * its own. Pairing a UserProxy with a UserLogger, for instance, sends each call and records it
 * too. Calls run one after the other on the caller's thread; if the first target throws, the
 * exception propagates and the second target is not called.
 */
using System;
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net.RPC
{
    public sealed class UserTee: IUserBase, IUser
    {
        /// <summary>
        /// Called first in every method.
        /// </summary>
        private IUser _pipe1;
        /// <summary>
        /// Called second, and only once _pipe1 has returned normally.
        /// </summary>
        private IUser _pipe2;

        /// <summary>
        /// Either pipe may itself be a UserTee, so Tee(a, Tee(b, c)) forwards each call to a, b and
        /// c in that order.
        /// </summary>
        public UserTee(IUser pipe1, IUser pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static UserTee Instantiate(IUser pipe1, IUser pipe2)
        {
            return new UserTee(pipe1, pipe2);
        }

        /// <summary>
        /// The order is the same in every method: pipe1, then pipe2.
        /// </summary>
        public void EnterChat(int room)
        {
            _pipe1.EnterChat(room);
            _pipe2.EnterChat(room);
        }
        
        public void Mute(ObjectId victim, DateTime expires)
        {
            _pipe1.Mute(victim, expires);
            _pipe2.Mute(victim, expires);
        }
        
        public void SendComplaint(int command, ObjectId victim)
        {
            _pipe1.SendComplaint(command, victim);
            _pipe2.SendComplaint(command, victim);
        }
        
        public void SetupNotification(NotificationData data)
        {
            _pipe1.SetupNotification(data);
            _pipe2.SetupNotification(data);
        }
        
        public void Purchase(UserCredentialsType type, string receipt)
        {
            _pipe1.Purchase(type, receipt);
            _pipe2.Purchase(type, receipt);
        }
        
        public void ScheduleNotification(int id, DateTime when, string message)
        {
            _pipe1.ScheduleNotification(id, when, message);
            _pipe2.ScheduleNotification(id, when, message);
        }
        
        public void CancelNotification(int id)
        {
            _pipe1.CancelNotification(id);
            _pipe2.CancelNotification(id);
        }
        
        /// <summary>
        /// EnterData is a struct, so each pipe receives its own copy, but the arrays inside it are
        /// the same instances for both.
        /// </summary>
        public void Enter(EnterData data)
        {
            _pipe1.Enter(data);
            _pipe2.Enter(data);
        }
        
        public void ConfigItem(int id, uint hash)
        {
            _pipe1.ConfigItem(id, hash);
            _pipe2.ConfigItem(id, hash);
        }
        
        public void RemoveMail(long id)
        {
            _pipe1.RemoveMail(id);
            _pipe2.RemoveMail(id);
        }
        
        /// <summary>
        /// The same weapons array instance goes to both pipes, so any change the first makes to it
        /// is seen by the second.
        /// </summary>
        public void Attack(int requestId, DateTime now, long messageId, Weapon[] weapons)
        {
            _pipe1.Attack(requestId, now, messageId, weapons);
            _pipe2.Attack(requestId, now, messageId, weapons);
        }

        public void PveAttack(int requestId, DateTime now, int campaign, int level, bool shipArmy, Weapon[] weapons)
        {
            _pipe1.PveAttack(requestId, now, campaign, level, shipArmy, weapons);
            _pipe2.PveAttack(requestId, now, campaign, level, shipArmy, weapons);
        }

        public void CancelAttack(int requestId)
        {
            _pipe1.CancelAttack(requestId);
            _pipe2.CancelAttack(requestId);
        }
        
        public void SkipTime(TimeSpan time, DateTime now)
        {
            _pipe1.SkipTime(time, now);
            _pipe2.SkipTime(time, now);
        }
        
        /// <summary>
        /// Likewise, both pipes get the same list instance.
        /// </summary>
        public void OldConfigs(System.Collections.Generic.IList<OldConfig> request)
        {
            _pipe1.OldConfigs(request);
            _pipe2.OldConfigs(request);
        }
        
        public void AttackMe(bool resetShield)
        {
            _pipe1.AttackMe(resetShield);
            _pipe2.AttackMe(resetShield);
        }
        
        public void Reset(bool hide)
        {
            _pipe1.Reset(hide);
            _pipe2.Reset(hide);
        }
        
        public void SetRating(int rating)
        {
            _pipe1.SetRating(rating);
            _pipe2.SetRating(rating);
        }
        
        public void SeenLeagueChange(int league, int leagueIndex)
        {
            _pipe1.SeenLeagueChange(league, leagueIndex);
            _pipe2.SeenLeagueChange(league, leagueIndex);
        }
        
        /// <summary>
        /// The graves array is shared between the two pipes in the same way as the weapons array.
        /// </summary>
        public void AddGraves(global::Common.Geometry.FVector[] graves)
        {
            _pipe1.AddGraves(graves);
            _pipe2.AddGraves(graves);
        }

        public void ResetStatistics()
        {
            _pipe1.ResetStatistics();
            _pipe2.ResetStatistics();
        }

        public void ResetAchievements()
        {
            _pipe1.ResetAchievements();
            _pipe2.ResetAchievements();
        }
    }
}
