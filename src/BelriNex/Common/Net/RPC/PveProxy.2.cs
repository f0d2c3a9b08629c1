/*
 * Turns each IPve call into an encoded message for one target object and hands it to an
 * IVoidInvoker, reading nothing back. Every method follows the same steps. It takes a writer from
 * ThisThread.Writer() and writes its own method number, counting 1 to 22 in declaration order. It
 * then writes a fixed 32-bit constant and the arguments in parameter order, and finally calls
 * Invoke with 23, the stored id and the writer. The two fields are assigned only in the
 * constructor and are read by every call.
 */
using System;
using System.Collections.Generic;

using Common.Geometry;
using Common.Net;
using Common.Nexus;

using BelriNex.Model.Pve;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net.RPC {
    /// <summary>
    /// Callers can use this wherever an IPve is expected, but no member applies any effect locally;
    /// each one only encodes its arguments and forwards them.
    /// </summary>
    public sealed class PveProxy : IPve {
        /// <summary>
        /// Receives every encoded call; the constructor does not check it for null, so a null
        /// invoker would throw only on the first method call.
        /// </summary>
        private IVoidInvoker _invoker;
        /// <summary>
        /// Sent with every call so the far side knows which object the call is for; it stays fixed
        /// for the life of the proxy.
        /// </summary>
        private ObjectId _id;

        public PveProxy(IVoidInvoker invoker, ObjectId id) {
            this._invoker = invoker;
            this._id = id;
        }

        /// <summary>
        /// Builds a new proxy on every call with no caching, so two calls with the same id give two
        /// distinct objects.
        /// </summary>
        public static PveProxy Instantiate(IVoidInvoker invoker, ObjectId id) {
            return new PveProxy(invoker, id);
        }

        // void SetPath(IList<Vector> path, DateTime when)
        public void SetPath(IList<Vector> path, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            // The leading number tells SetPath apart from the other 21 methods here, since all of
            // them pass the same 23 to Invoke; a new method needs a number none of them uses.
            __writer.Write7BitEncodedInt(1);
            // Each method writes its own distinct constant after the number; keep the pair
            // together if methods are moved or renumbered.
            __writer.WriteUInt32(3964313463);
            // The list is written with PveIo.WriteVector per element, while single points
            // elsewhere go through VectorIo.WriteVector, so changing one helper does not change
            // the other.
            __writer.WriteList<Vector>(path, PveIo.WriteVector);
            // The timestamp comes after the path because the write order is the payload layout;
            // swapping these two lines would change what is sent.
            ByteWriterUtils.WriteDateTime(__writer, when);
            // The first argument is the same for every method here, so only the number written
            // first identifies which call this is.
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void ResetPath(DateTime when)
        public void ResetPath(DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(2);
            __writer.WriteUInt32(2237728628);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void Reveal(Vector point, DateTime when)
        public void Reveal(Vector point, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(3);
            __writer.WriteUInt32(2457172128);
            VectorIo.WriteVector(__writer, point);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void Collect(Vector point, DateTime when)
        public void Collect(Vector point, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(4);
            __writer.WriteUInt32(188029956);
            VectorIo.WriteVector(__writer, point);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void LoadUnits(Weapon[] clanUnits, Weapon[] units, DateTime when)
        public void LoadUnits(Weapon[] clanUnits, Weapon[] units, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(5);
            __writer.WriteUInt32(3132963127);
            // clanUnits is written before units in the same array encoding, so passing the two
            // arrays the other way round swaps their meaning.
            __writer.WriteArray<Weapon>(clanUnits, PveIo.WriteWeapon);
            __writer.WriteArray<Weapon>(units, PveIo.WriteWeapon);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void SinkUnits(int unit, int level, int count, bool clan, DateTime when)
        public void SinkUnits(int unit, int level, int count, bool clan, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(6);
            __writer.WriteUInt32(1206374554);
            // The three ints go through the same 7-bit encoded writer as the method number, in the
            // order unit, level, count, followed by the flag.
            __writer.Write7BitEncodedInt(unit);
            __writer.Write7BitEncodedInt(level);
            __writer.Write7BitEncodedInt(count);
            __writer.WriteBool(clan);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void ClearEvents(DateTime when)
        public void ClearEvents(DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(7);
            __writer.WriteUInt32(3415863791);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void ResetMap()
        public void ResetMap() {
            ByteWriter __writer = ThisThread.Writer();
            // ResetMap writes only the number 8 and its constant, with no arguments and no
            // timestamp, so its whole payload is the header.
            __writer.Write7BitEncodedInt(8);
            __writer.WriteUInt32(4052307008);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void RevealMap()
        public void RevealMap() {
            ByteWriter __writer = ThisThread.Writer();
            // Like ResetMap, this call carries no arguments and no time.
            __writer.Write7BitEncodedInt(9);
            __writer.WriteUInt32(481052158);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void SetSeenPath(SeenPath value)
        public void SetSeenPath(SeenPath value) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(10);
            __writer.WriteUInt32(3951521457);
            // The whole SeenPath value is encoded by one PveIo helper, and unlike most calls here
            // no timestamp follows.
            PveIo.WriteSeenPath(__writer, value);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void ResetQuests(bool keepTutorial)
        public void ResetQuests(bool keepTutorial) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(11);
            __writer.WriteUInt32(75476242);
            // The flag is the only argument, written with WriteBool as in SinkUnits and
            // ImmediateSail.
            __writer.WriteBool(keepTutorial);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void TapClose(int quest, DateTime when)
        public void TapClose(int quest, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(12);
            __writer.WriteUInt32(1175099683);
            // The quest number comes before the time here, matching the parameter order.
            __writer.Write7BitEncodedInt(quest);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void Spawn(Vector point, int monster)
        public void Spawn(Vector point, int monster) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(13);
            __writer.WriteUInt32(1395412300);
            VectorIo.WriteVector(__writer, point);
            // No timestamp follows the monster number, so this call carries no time at all.
            __writer.Write7BitEncodedInt(monster);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void Work(Vector point, DateTime when)
        public void Work(Vector point, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(14);
            __writer.WriteUInt32(442211450);
            VectorIo.WriteVector(__writer, point);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void TakeQuest(int id)
        public void TakeQuest(int id) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(15);
            __writer.WriteUInt32(2382549470);
            // The quest id is the only argument; CompleteQuest and ResetQuest use the same layout
            // under other numbers.
            __writer.Write7BitEncodedInt(id);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void CompleteQuest(int id)
        public void CompleteQuest(int id) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(16);
            __writer.WriteUInt32(1376509534);
            __writer.Write7BitEncodedInt(id);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void UnloadHold(DateTime when)
        public void UnloadHold(DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(17);
            __writer.WriteUInt32(3888002035);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void ImmediateSail(bool withExploring, DateTime when)
        public void ImmediateSail(bool withExploring, DateTime when) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(18);
            __writer.WriteUInt32(726165832);
            // The flag precedes the time, following the parameter order as in SinkUnits.
            __writer.WriteBool(withExploring);
            ByteWriterUtils.WriteDateTime(__writer, when);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void LoadHold(ResourceId resource, int count)
        public void LoadHold(ResourceId resource, int count) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(19);
            __writer.WriteUInt32(2345393016);
            // The enum goes out as its underlying int, so renumbering ResourceId members changes
            // the values sent for the same resource.
            __writer.Write7BitEncodedInt((int) resource);
            __writer.Write7BitEncodedInt(count);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void ResetCampaigns()
        public void ResetCampaigns() {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(20);
            // Like ResetMap and RevealMap, this sends only the number and its constant.
            __writer.WriteUInt32(2002717215);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void CollectReward(DateTime when, int quest)
        public void CollectReward(DateTime when, int quest) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(21);
            __writer.WriteUInt32(2345140013);
            // The time is written before the quest here, the reverse of TapClose, because each
            // method follows its own parameter order.
            ByteWriterUtils.WriteDateTime(__writer, when);
            __writer.Write7BitEncodedInt(quest);
            this._invoker.Invoke(23, this._id, __writer);
        }

        // void ResetQuest(int id)
        public void ResetQuest(int id) {
            ByteWriter __writer = ThisThread.Writer();
            __writer.Write7BitEncodedInt(22);
            __writer.WriteUInt32(4104931119);
            // Same layout as TakeQuest and CompleteQuest; only the number 22 and its constant tell
            // the calls apart.
            __writer.Write7BitEncodedInt(id);
            this._invoker.Invoke(23, this._id, __writer);
        }
    }
}
