/*
 * Client-side stub for IUser: each call is packed into the thread's ByteWriter and handed to an
 * IVoidInvoker together with the target ObjectId, with no return value. Every message starts with
 * the method's ordinal as a 7-bit encoded int, 1 for EnterChat through 22 for ResetAchievements in
 * declaration order. A fixed 32-bit constant specific to that method follows, then the arguments
 * in parameter order. Compound arguments go through the UserIo, ObjectIdUtils and ByteWriterUtils
 * helpers, and arrays and lists through WriteArray or WriteList with a per-element writer.
 */
using System;
using Common.Net;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net.RPC
{
    /// <summary>
    /// The invoker and id are set once and never changed, so one instance can serve every call to
    /// the same target.
    /// </summary>
    public sealed class UserProxy: IUserBase, IUser
    {
        /// <summary>
        /// Receives each finished payload; every method passes 2 as the first Invoke argument.
        /// </summary>
        private IVoidInvoker _invoker;
        /// <summary>
        /// Sent with every call as the target of the invocation.
        /// </summary>
        private ObjectId _id;

        public UserProxy(IVoidInvoker invoker, ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }

        public static UserProxy Instantiate(IVoidInvoker invoker, ObjectId id)
        {
            return new UserProxy(invoker, id);
        }

        public void EnterChat(int room)
        {
            // Fetched from ThisThread on each call, filled here and passed straight to Invoke; the
            // proxy keeps no reference to it.
            ByteWriter writer = ThisThread.Writer();
            // Each method writes a different ordinal and constant, so a method added here needs
            // values not used by the other 22.
            writer.Write7BitEncodedInt(1);
            writer.WriteUInt32(532561966u);
            // In the 7-bit scheme small values take fewer bytes: room 3 fits in one byte, room 300
            // needs two.
            writer.Write7BitEncodedInt(room);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void Mute(ObjectId victim, DateTime expires)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(2);
            writer.WriteUInt32(2741461838u);
            // The victim id is written before the expiry, matching the parameter order.
            ObjectIdUtils.WriteObjectId(writer, victim);
            ByteWriterUtils.WriteDateTime(writer, expires);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void SendComplaint(int command, ObjectId victim)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(3);
            writer.WriteUInt32(2456403818u);
            writer.Write7BitEncodedInt(command);
            ObjectIdUtils.WriteObjectId(writer, victim);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void SetupNotification(NotificationData data)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(4);
            writer.WriteUInt32(2273456049u);
            // The whole NotificationData is written by UserIo.WriteNotificationData after the
            // header.
            UserIo.WriteNotificationData(writer, data);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void Purchase(UserCredentialsType type, string receipt)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(5);
            writer.WriteUInt32(1252982988u);
            // The enum is sent as its integer value, so renumbering UserCredentialsType members
            // changes the bytes sent for the same call.
            writer.Write7BitEncodedInt((int)type);
            writer.WriteString(receipt);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void ScheduleNotification(int id, DateTime when, string message)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(6);
            writer.WriteUInt32(183666359u);
            // The id is written first, then the time, then the message text.
            writer.Write7BitEncodedInt(id);
            ByteWriterUtils.WriteDateTime(writer, when);
            writer.WriteString(message);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void CancelNotification(int id)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(7);
            writer.WriteUInt32(4266942311u);
            writer.Write7BitEncodedInt(id);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void Enter(EnterData data)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(8);
            writer.WriteUInt32(421453270u);
            // EnterData, with its arrays, is serialized by UserIo.WriteEnterData.
            UserIo.WriteEnterData(writer, data);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void ConfigItem(int id, uint hash)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(9);
            writer.WriteUInt32(1761819778u);
            writer.Write7BitEncodedInt(id);
            // The hash is written as a fixed-width UInt32, unlike the 7-bit encoded id before it.
            writer.WriteUInt32(hash);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void RemoveMail(long id)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(10);
            writer.WriteUInt32(3375583506u);
            // The mail id is a long, so the long form of the 7-bit encoding is used.
            writer.Write7BitEncodedLong(id);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void Attack(int requestId, DateTime now, long messageId, Weapon[] weapons)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(11);
            writer.WriteUInt32(3947747429u);
            writer.Write7BitEncodedInt(requestId);
            ByteWriterUtils.WriteDateTime(writer, now);
            writer.Write7BitEncodedLong(messageId);
            // UserIo.WriteWeapon is the per-element writer that WriteArray uses for each weapon.
            writer.WriteArray(weapons, UserIo.WriteWeapon);
            _invoker.Invoke(2, _id, writer);
        }

        public void PveAttack(int requestId, DateTime now, int campaign, int level, bool shipArmy, Weapon[] weapons)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(12);
            writer.WriteUInt32(42383449u);
            writer.Write7BitEncodedInt(requestId);
            ByteWriterUtils.WriteDateTime(writer, now);
            writer.Write7BitEncodedInt(campaign);
            writer.Write7BitEncodedInt(level);
            // shipArmy is written between level and the weapons array.
            writer.WriteBool(shipArmy);
            writer.WriteArray(weapons, UserIo.WriteWeapon);
            _invoker.Invoke(2, _id, writer);
        }

        public void CancelAttack(int requestId)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(13);
            writer.WriteUInt32(1823200946u);
            writer.Write7BitEncodedInt(requestId);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void SkipTime(TimeSpan time, DateTime now)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(14);
            writer.WriteUInt32(1706575228u);
            // The TimeSpan is written before the DateTime, each through ByteWriterUtils.
            ByteWriterUtils.WriteTimeSpan(writer, time);
            ByteWriterUtils.WriteDateTime(writer, now);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void OldConfigs(System.Collections.Generic.IList<OldConfig> request)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(15);
            writer.WriteUInt32(1980587377u);
            // The list counterpart of WriteArray, with UserIo.WriteOldConfig writing each element.
            writer.WriteList(request, UserIo.WriteOldConfig);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void AttackMe(bool resetShield)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(16);
            writer.WriteUInt32(1994325186u);
            writer.WriteBool(resetShield);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void Reset(bool hide)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(17);
            writer.WriteUInt32(1349499776u);
            writer.WriteBool(hide);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void SetRating(int rating)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(18);
            writer.WriteUInt32(141959674u);
            writer.Write7BitEncodedInt(rating);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void SeenLeagueChange(int league, int leagueIndex)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(19);
            writer.WriteUInt32(501516350u);
            writer.Write7BitEncodedInt(league);
            writer.Write7BitEncodedInt(leagueIndex);
            _invoker.Invoke(2, _id, writer);
        }
        
        public void AddGraves(global::Common.Geometry.FVector[] graves)
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(20);
            writer.WriteUInt32(2384680787u);
            // Each grave vector is written by UserIo.WriteFVector.
            writer.WriteArray(graves, UserIo.WriteFVector);
            _invoker.Invoke(2, _id, writer);
        }

        public void ResetStatistics()
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(21);
            // With no arguments the payload is only the ordinal and the constant.
            writer.WriteUInt32(3227311099u);
            _invoker.Invoke(2, _id, writer);
        }

        public void ResetAchievements()
        {
            ByteWriter writer = ThisThread.Writer();
            writer.Write7BitEncodedInt(22);
            writer.WriteUInt32(1959929832u);
            _invoker.Invoke(2, _id, writer);
        }
    }
}
