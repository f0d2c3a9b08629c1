/*
 * Client side of IPve. Each method fills a ByteWriter from ThisThread with its method number, a
 * fixed 32-bit value and its arguments in parameter order. It then passes the buffer to the
 * IVoidInvoker with target 21 and this proxy's ObjectId. Method numbers run from 1 for SetPath to
 * 22 for ResetQuest in declaration order, the same order PveLogger and PveTee list the methods in.
 * Nothing is read back, so any change to an argument's order or type here must be matched by
 * whatever decodes these requests.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Pve;

namespace BelriNex.Common.Net.RPC
{
    public sealed class PveProxy: IPve
    {
        private IVoidInvoker _invoker;
        /// <summary>
        /// Names the target object on every request; it is set once in the constructor and not
        /// changed afterwards.
        /// </summary>
        private ObjectId _id;

        public PveProxy(IVoidInvoker invoker, ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }

        public static PveProxy Instantiate(IVoidInvoker invoker, ObjectId id)
        {
            return new PveProxy(invoker, id);
        }

        public void SetPath(IList<Vector> path, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            // The number identifies the method, so renumbering changes which method a request
            // names.
            data__.Write7BitEncodedInt(1);
            data__.WriteUInt32(2570721431U);
            // List elements are written with VectorIo.WriteVector, while the single points in
            // Reveal, Collect, Spawn and Work use ByteWriter's generic Write.
            data__.WriteList<Vector>(path, VectorIo.WriteVector);
            // The time follows the list, so a reader must consume the whole list before it.
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void ResetPath(DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(2);
            data__.WriteUInt32(3484636965U);
            // Only the time follows the method number and 32-bit value.
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void Reveal(Vector point, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(3);
            data__.WriteUInt32(2340232602U);
            // Point first, then time. Collect and Work use this same argument layout and differ
            // only in method number and 32-bit value.
            data__.Write(point);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void Collect(Vector point, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(4);
            data__.WriteUInt32(4286466248U);
            data__.Write(point);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void LoadUnits(BelriNex.Model.Types.Weapon[] clanUnits, BelriNex.Model.Types.Weapon[] units, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(5);
            data__.WriteUInt32(375322120U);
            // Clan units are written before units. Each element goes through WeaponIo.WriteWeapon,
            // the same writer PveIo.WriteWeapon forwards to.
            data__.WriteArray<BelriNex.Model.Types.Weapon>(clanUnits, 
                BelriNex.Model.Types.WeaponIo.WriteWeapon);
            data__.WriteArray<BelriNex.Model.Types.Weapon>(units, 
                BelriNex.Model.Types.WeaponIo.WriteWeapon);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void SinkUnits(int unit, int level, int count, bool clan, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(6);
            data__.WriteUInt32(3660412470U);
            data__.Write7BitEncodedInt(unit);
            data__.Write7BitEncodedInt(level);
            data__.Write7BitEncodedInt(count);
            // The three ints come first, then the bool, then the time. Reading them back in any
            // other order would misalign every later field.
            data__.WriteBool(clan);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void ClearEvents(DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(7);
            data__.WriteUInt32(3560303336U);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void ResetMap()
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(8);
            data__.WriteUInt32(1046291844U);
            // No arguments: the request is only the method number and the 32-bit value.
            _invoker.Invoke(21, _id, data__);
        }

        public void RevealMap()
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(9);
            data__.WriteUInt32(3599405215U);
            // A header-only request like ResetMap, under method number 9.
            _invoker.Invoke(21, _id, data__);
        }

        public void SetSeenPath(SeenPath value)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(10);
            data__.WriteUInt32(820540424U);
            // Delegates to PveIo.WriteSeenPath, which writes Point and then Return.
            PveIo.WriteSeenPath(data__, value);
            _invoker.Invoke(21, _id, data__);
        }

        public void ResetQuests(bool keepTutorial)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(11);
            data__.WriteUInt32(1271089443U);
            // A single bool is the whole argument list.
            data__.WriteBool(keepTutorial);
            _invoker.Invoke(21, _id, data__);
        }

        public void TapClose(int quest, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(12);
            data__.WriteUInt32(3843031986U);
            // Quest comes before when, the reverse of CollectReward's order.
            data__.Write7BitEncodedInt(quest);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void Spawn(Vector point, int monster)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(13);
            data__.WriteUInt32(2327068555U);
            data__.Write(point);
            // Spawn carries no time; the point is followed only by the monster number.
            data__.Write7BitEncodedInt(monster);
            _invoker.Invoke(21, _id, data__);
        }

        public void Work(Vector point, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(14);
            data__.WriteUInt32(1706762143U);
            data__.Write(point);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void TakeQuest(int id)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(15);
            data__.WriteUInt32(2436078558U);
            // One 7-bit int follows the header. CompleteQuest and ResetQuest send the same layout
            // under numbers 16 and 22.
            data__.Write7BitEncodedInt(id);
            _invoker.Invoke(21, _id, data__);
        }

        public void CompleteQuest(int id)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(16);
            data__.WriteUInt32(232154697U);
            data__.Write7BitEncodedInt(id);
            _invoker.Invoke(21, _id, data__);
        }

        public void UnloadHold(DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(17);
            data__.WriteUInt32(3480047025U);
            // Header plus time only.
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void ImmediateSail(bool withExploring, DateTime when)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(18);
            data__.WriteUInt32(3095581318U);
            // The bool is written before the time.
            data__.WriteBool(withExploring);
            data__.WriteDateTime(when);
            _invoker.Invoke(21, _id, data__);
        }

        public void LoadHold(BelriNex.Model.Types.ResourceId resource, int count)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(19);
            data__.WriteUInt32(1470177239U);
            // Resource goes through ByteWriter's generic Write, so its encoding is whatever
            // ByteWriter uses for ResourceId.
            data__.Write<BelriNex.Model.Types.ResourceId>(resource);
            data__.Write7BitEncodedInt(count);
            _invoker.Invoke(21, _id, data__);
        }

        public void ResetCampaigns()
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(20);
            data__.WriteUInt32(1384296991U);
            // A header-only request like ResetMap and RevealMap.
            _invoker.Invoke(21, _id, data__);
        }

        public void CollectReward(DateTime when, int quest)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(21);
            data__.WriteUInt32(1823819104U);
            // Time first, then quest, following this method's parameter order.
            data__.WriteDateTime(when);
            data__.Write7BitEncodedInt(quest);
            _invoker.Invoke(21, _id, data__);
        }

        public void ResetQuest(int id)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(22);
            data__.WriteUInt32(3919176608U);
            // Method number 22 is the highest in this proxy.
            data__.Write7BitEncodedInt(id);
            _invoker.Invoke(21, _id, data__);
        }

    }
}
