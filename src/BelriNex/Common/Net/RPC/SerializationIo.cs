/*
 * Converts game state records (campaign progress, notifications, payments, PvE map, ship, path and
 * events, quests, recent defences) to and from a compact binary stream in which each record starts
 * with a 7-bit encoded version number. Each reader takes that version first: 0 yields null, a
 * default value or an untouched target. Fields added in later versions are read only when the
 * version is high enough, so streams written with older layouts still load. Writers emit the
 * current layout's version and every current field, and reference-type writers emit 0 for null.
 * The constructor fills three type-keyed delegate tables by reflection, and the generic getters
 * hand out typed readers and writers from them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Geometry;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Common.Net.RPC {
	/// <summary>
	/// Static methods do the encoding; an instance exists only to own the lookup tables that the
	/// three generic getters serve.
	/// </summary>
	public sealed class SerializationIo : IVersionedIoProvider {
		/// <summary>
		/// Keyed by model type; each value is an Action&lt;ByteReader, T&gt; that reads into an
		/// already existing instance instead of creating one.
		/// </summary>
		Dictionary<Type, Delegate> _implReadUpdateVersioned;
		/// <summary>
		/// Keyed by model type; each value is a Func&lt;ByteReader, T&gt; that builds and returns a
		/// new value from the stream.
		/// </summary>
		Dictionary<Type, Delegate> _implReadVersioned;
		/// <summary>
		/// Keyed by model type; each value is an Action&lt;ByteWriter, T&gt;. It holds more entries
		/// than the read tables, including the primitive and helper types.
		/// </summary>
		Dictionary<Type, Delegate> _implWriteVersioned;
		/// <summary>
		/// All three tables are built here, before any getter can run, so the getters never see a
		/// null dictionary.
		/// </summary>
		public SerializationIo() {
			InitReadUpdateVersioned();
			InitReadVersioned();
			InitWriteVersioned();
		}
		/// <summary>
		/// No version prefix: bare values like this are used as key or element readers inside
		/// dictionaries and sets, where the enclosing record carries the version.
		/// </summary>
		public static Int32 ReadInt32Versioned(ByteReader data) {
			return data.Read7BitEncodedInt();
		}
		/// <summary>
		/// A leading 0 gives default(CampaignLevelStatus). Any other version reads the Stolen
		/// resources and then the Stars count, the order the writer below emits them.
		/// </summary>
		public static CampaignLevelStatus ReadCampaignLevelStatusVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return default(CampaignLevelStatus);
			}
			return new CampaignLevelStatus { Stolen = ResourcesIo.ReadResources(data), Stars = data.Read7BitEncodedInt() };
		}
		/// <summary>
		/// Version 0 stands for a null status written by WriteCampaignStatusVersioned. Otherwise a
		/// new instance is built whose Levels dictionary is read as int keys paired with level
		/// statuses.
		/// </summary>
		public static CampaignStatus ReadCampaignStatusVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return null;
			}
			return new CampaignStatus { Levels = ByteReaderUtils.ReadDictionary(data, ReadInt32Versioned, ReadCampaignLevelStatusVersioned) };
		}
		/// <summary>
		/// Overload that reads into an existing status. Its Levels collection receives the entries,
		/// and a version 0 leaves the target as it was. GetMethod tells the two overloads apart by
		/// their parameter lists.
		/// </summary>
		public static void ReadCampaignStatusVersioned(ByteReader data, CampaignStatus result) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return;
			}
			ByteReaderUtils.ReadDictionary(data, result.Levels, ReadInt32Versioned, ReadCampaignLevelStatusVersioned);
		}
		public static void WriteInt32Versioned(ByteWriter data, Int32 value) {
			data.Write7BitEncodedInt(value);
		}
		/// <summary>
		/// The version 1 is written unconditionally, with no null branch, so the reader's version 0
		/// case is never produced by this writer.
		/// </summary>
		public static void WriteCampaignLevelStatusVersioned(ByteWriter data, CampaignLevelStatus value) {
			data.Write7BitEncodedInt(1);
			ResourcesIo.WriteResources(data, value.Stolen);
			data.Write7BitEncodedInt(value.Stars);
		}
		/// <summary>
		/// Writes 0 for a null status, otherwise version 1 followed by the level dictionary; this
		/// matches both read overloads.
		/// </summary>
		public static void WriteCampaignStatusVersioned(ByteWriter data, CampaignStatus value) {
			if (value == null) {
				data.Write7BitEncodedInt(0);
				return;
			}
			data.Write7BitEncodedInt(1);
			data.WriteDictionary(value.Levels, WriteInt32Versioned, WriteCampaignLevelStatusVersioned);
		}
		public static Int64 ReadInt64Versioned(ByteReader data) {
			return data.Read7BitEncodedLong();
		}
		/// <summary>
		/// A version of 0 gives the default event. Otherwise a 7-bit long Event and a DateTime
		/// follow, in that order.
		/// </summary>
		public static MineFullEvent ReadMineFullEventVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return default(MineFullEvent);
			}
			return new MineFullEvent { Event = data.Read7BitEncodedLong(), Time = ByteReaderUtils.ReadDateTime(data) };
		}
		/// <summary>
		/// Streams with version 1 or 2 hold only the Value dictionary. MineEvents follows from
		/// version 3 on. Example: a version 2 record fills Value and leaves MineEvents as it was on
		/// the target.
		/// </summary>
		public static void ReadNotificationsVersioned(ByteReader data, Notifications result) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return;
			}
			ByteReaderUtils.ReadDictionary(data, result.Value, ReadInt32Versioned, ReadInt64Versioned);
			// This gate keeps older records readable: without it the reader would consume bytes
			// belonging to the next record.
			if (version >= 3) {
				result.MineEvents = ByteReaderUtils.ReadArray(data, ReadMineFullEventVersioned);
			}
		}
		public static void WriteInt64Versioned(ByteWriter data, Int64 value) {
			data.Write7BitEncodedLong(value);
		}
		public static void WriteMineFullEventVersioned(ByteWriter data, MineFullEvent value) {
			data.Write7BitEncodedInt(1);
			data.Write7BitEncodedLong(value.Event);
			ByteWriterUtils.WriteDateTime(data, value.Time);
		}
		/// <summary>
		/// Version 3 is the newest layout the reader knows, so the dictionary and the mine event
		/// array are both always written.
		/// </summary>
		public static void WriteNotificationsVersioned(ByteWriter data, Notifications value) {
			if (value == null) {
				data.Write7BitEncodedInt(0);
				return;
			}
			data.Write7BitEncodedInt(3);
			data.WriteDictionary(value.Value, WriteInt32Versioned, WriteInt64Versioned);
			data.WriteArray(value.MineEvents, WriteMineFullEventVersioned);
		}
		/// <summary>
		/// Type is stored as the enum's int value and cast back. OrderId and ItemId are read as
		/// strings before Time, matching WritePaymentVersioned.
		/// </summary>
		public static Payment ReadPaymentVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return default(Payment);
			}
			return new Payment { Type = (UserCredentialsType)data.Read7BitEncodedInt(), OrderId = data.ReadString(), ItemId = data.ReadString(), Time = ByteReaderUtils.ReadDateTime(data) };
		}
		/// <summary>
		/// The payment list is read for every nonzero version; Total exists only from version 2 on.
		/// </summary>
		public static void ReadPaymentsVersioned(ByteReader data, Payments result) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return;
			}
			ByteReaderUtils.ReadList(data, result.Value, ReadPaymentVersioned);
			if (version >= 2) {
				result.Total = data.Read7BitEncodedInt();
			}
		}
		public static void WritePaymentVersioned(ByteWriter data, Payment value) {
			data.Write7BitEncodedInt(1);
			data.Write7BitEncodedInt((Int32)value.Type);
			data.WriteString(value.OrderId);
			data.WriteString(value.ItemId);
			ByteWriterUtils.WriteDateTime(data, value.Time);
		}
		/// <summary>
		/// Writes 2, the reader's newest layout, and then both the list and Total.
		/// </summary>
		public static void WritePaymentsVersioned(ByteWriter data, Payments value) {
			if (value == null) {
				data.Write7BitEncodedInt(0);
				return;
			}
			data.Write7BitEncodedInt(2);
			data.WriteList(value.Value, WritePaymentVersioned);
			data.Write7BitEncodedInt(value.Total);
		}
		public static DateTime ReadDateTimeVersioned(ByteReader data) {
			return ByteReaderUtils.ReadDateTime(data);
		}
		public static BelriNex.Model.Types.Weapon ReadWeaponVersioned(ByteReader data) {
			return WeaponIo.ReadWeapon(data);
		}
		/// <summary>
		/// Hold and Units are present from version 1. ClanUnits was added in version 2 and is
		/// skipped for version 1 records.
		/// </summary>
		public static void ReadPveShipVersioned(ByteReader data, PveShip result) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return;
			}
			result.Hold = ResourcesIo.ReadResources(data);
			ByteReaderUtils.ReadList(data, result.Units, ReadWeaponVersioned);
			if (version >= 2) {
				ByteReaderUtils.ReadList(data, result.ClanUnits, ReadWeaponVersioned);
			}
		}
		public static Vector ReadVectorVersioned(ByteReader data) {
			return VectorIo.ReadVector(data);
		}
		/// <summary>
		/// Version 1 records hold only Position and Content. From version 2 the hold, units and
		/// clan units as they were before the event follow.
		/// </summary>
		public static PveEvent ReadPveEventVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return default(PveEvent);
			}
			var pveEvent = new PveEvent();
			pveEvent.Position = VectorIo.ReadVector(data);
			pveEvent.Content = PveEventContentIo.ReadIPveEventContent(data);
			if (version >= 2) {
				pveEvent.HoldBeforeEvent = ResourcesIo.ReadResources(data);
				pveEvent.UnitsBeforeEvent = ByteReaderUtils.ReadArray(data, ReadWeaponVersioned);
				pveEvent.ClanUnitsBeforeEvent = ByteReaderUtils.ReadArray(data, ReadWeaponVersioned);
			}
			return pveEvent;
		}
		/// <summary>
		/// Point is a 7-bit int and Return a bool. Version 0 gives the default value.
		/// </summary>
		public static SeenPath ReadSeenPathVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return default(SeenPath);
			}
			return new SeenPath { Point = data.Read7BitEncodedInt(), Return = ByteReaderUtils.ReadBool(data) };
		}
		/// <summary>
		/// Each block is gated by the version range in which it exists. Version 2 alone carries the
		/// __PickableList ints, and version 3 alone carries the __IgnoreThisTreasure bool. Example:
		/// a version 3 record reads Position, Start and Points, then one bool into
		/// __IgnoreThisTreasure, and stops there. A version 8 record skips both single-version
		/// blocks and reads everything from Events through Work.
		/// </summary>
		public static void ReadPvePathVersioned(ByteReader data, PvePath result) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return;
			}
			result.Position = VectorIo.ReadVector(data);
			result.Start = ByteReaderUtils.ReadDateTime(data);
			ByteReaderUtils.ReadList(data, result.Points, ReadVectorVersioned);
			// The upper bounds matter: later layouts no longer contain these fields, and reading
			// them would misalign every following value.
			if (version >= 2 && version < 3) {
				ByteReaderUtils.ReadList(data, result.__PickableList, ReadInt32Versioned);
			}
			if (version >= 3 && version < 4) {
				result.__IgnoreThisTreasure = ByteReaderUtils.ReadBool(data);
			}
			if (version >= 4) {
				ByteReaderUtils.ReadList(data, result.Events, ReadPveEventVersioned);
			}
			if (version >= 5) {
				result.__Return = ByteReaderUtils.ReadBool(data);
			}
			// PointIndex and the Return vector list arrived together in version 6 and must stay in
			// this order.
			if (version >= 6) {
				result.PointIndex = data.Read7BitEncodedInt();
				ByteReaderUtils.ReadList(data, result.Return, ReadVectorVersioned);
			}
			if (version >= 7) {
				result.Seen = ReadSeenPathVersioned(data);
			}
			if (version >= 8) {
				result.Work = data.Read7BitEncodedInt();
			}
		}
		/// <summary>
		/// Fixed-width 32-bit read, unlike the 7-bit encoded ints used almost everywhere else in
		/// this class.
		/// </summary>
		public static UInt32 ReadUInt32Versioned(ByteReader data) {
			return data.ReadUInt32();
		}
		public static ICellContent ReadICellContentVersioned(ByteReader data) {
			return CellContentIo.ReadICellContent(data);
		}
		/// <summary>
		/// NextGeneration was added in version 6 but sits at the very front of the stream, before
		/// Ship, and WritePveMapVersioned writes it first as well. Ship and Path carry their own
		/// nested version numbers, so they evolve independently of the map's number. Example: a
		/// version 5 record reads Ship, Path, RevealedMask, ExploredSet, PickedSet, LastCollect,
		/// DefeatedSet and Dynamic, with no NextGeneration and no LastWork.
		/// </summary>
		public static void ReadPveMapVersioned(ByteReader data, PveMap result) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return;
			}
			if (version >= 6) {
				result.NextGeneration = ByteReaderUtils.ReadArray(data, ReadDateTimeVersioned);
			}
			// The nested readers fill the Ship and Path objects the map already holds rather than
			// replacing them.
			ReadPveShipVersioned(data, result.Ship);
			ReadPvePathVersioned(data, result.Path);
			ByteReaderUtils.ReadList(data, result.RevealedMask, ReadUInt32Versioned);
			ByteReaderUtils.ReadEnumerable(data, result.ExploredSet, ReadVectorVersioned);
			if (version >= 2) {
				ByteReaderUtils.ReadEnumerable(data, result.PickedSet, ReadInt32Versioned);
			}
			if (version >= 3) {
				ByteReaderUtils.ReadDictionary(data, result.LastCollect, ReadInt32Versioned, ReadDateTimeVersioned);
			}
			if (version >= 4) {
				ByteReaderUtils.ReadEnumerable(data, result.DefeatedSet, ReadInt32Versioned);
			}
			if (version >= 5) {
				// Dynamic maps grid vectors to cell contents; each content is encoded by
				// CellContentIo.
				ByteReaderUtils.ReadDictionary(data, result.Dynamic, ReadVectorVersioned, ReadICellContentVersioned);
			}
			if (version >= 7) {
				ByteReaderUtils.ReadDictionary(data, result.LastWork, ReadInt32Versioned, ReadDateTimeVersioned);
			}
		}
		public static void WriteDateTimeVersioned(ByteWriter data, DateTime value) {
			ByteWriterUtils.WriteDateTime(data, value);
		}
		public static void WriteWeaponVersioned(ByteWriter data, BelriNex.Model.Types.Weapon value) {
			WeaponIo.WriteWeapon(data, value);
		}
		/// <summary>
		/// Writes version 2 and always includes ClanUnits, matching ReadPveShipVersioned's newest
		/// branch.
		/// </summary>
		public static void WritePveShipVersioned(ByteWriter data, PveShip value) {
			if (value == null) {
				data.Write7BitEncodedInt(0);
				return;
			}
			data.Write7BitEncodedInt(2);
			ResourcesIo.WriteResources(data, value.Hold);
			data.WriteList(value.Units, WriteWeaponVersioned);
			data.WriteList(value.ClanUnits, WriteWeaponVersioned);
		}
		public static void WriteVectorVersioned(ByteWriter data, Vector value) {
			VectorIo.WriteVector(data, value);
		}
		/// <summary>
		/// Always writes version 2 with the before-event snapshot. There is no null branch here,
		/// unlike the record writers.
		/// </summary>
		public static void WritePveEventVersioned(ByteWriter data, PveEvent value) {
			data.Write7BitEncodedInt(2);
			VectorIo.WriteVector(data, value.Position);
			PveEventContentIo.WriteIPveEventContent(data, value.Content);
			ResourcesIo.WriteResources(data, value.HoldBeforeEvent);
			data.WriteArray(value.UnitsBeforeEvent, WriteWeaponVersioned);
			data.WriteArray(value.ClanUnitsBeforeEvent, WriteWeaponVersioned);
		}
		/// <summary>
		/// Version 1, followed by the point as a 7-bit int and the return flag.
		/// </summary>
		public static void WriteSeenPathVersioned(ByteWriter data, SeenPath value) {
			data.Write7BitEncodedInt(1);
			data.Write7BitEncodedInt(value.Point);
			data.WriteBool(value.Return);
		}
		/// <summary>
		/// Version 8 is written, so the single-version __PickableList and __IgnoreThisTreasure
		/// blocks are omitted. The remaining fields follow the reader's order for versions 4
		/// through 8.
		/// </summary>
		public static void WritePvePathVersioned(ByteWriter data, PvePath value) {
			if (value == null) {
				data.Write7BitEncodedInt(0);
				return;
			}
			data.Write7BitEncodedInt(8);
			VectorIo.WriteVector(data, value.Position);
			ByteWriterUtils.WriteDateTime(data, value.Start);
			data.WriteList(value.Points, WriteVectorVersioned);
			data.WriteList(value.Events, WritePveEventVersioned);
			data.WriteBool(value.__Return);
			data.Write7BitEncodedInt(value.PointIndex);
			data.WriteList(value.Return, WriteVectorVersioned);
			// Seen carries its own version number inside the path record.
			WriteSeenPathVersioned(data, value.Seen);
			data.Write7BitEncodedInt(value.Work);
		}
		public static void WriteUInt32Versioned(ByteWriter data, UInt32 value) {
			data.WriteUInt32(value);
		}
		public static void WriteICellContentVersioned(ByteWriter data, ICellContent value) {
			CellContentIo.WriteICellContent(data, value);
		}
		/// <summary>
		/// Writes version 7, so the reader takes the NextGeneration branch first and the LastWork
		/// dictionary last. Every field after the version must keep this order to match
		/// ReadPveMapVersioned.
		/// </summary>
		public static void WritePveMapVersioned(ByteWriter data, PveMap value) {
			if (value == null) {
				data.Write7BitEncodedInt(0);
				return;
			}
			data.Write7BitEncodedInt(7);
			data.WriteArray(value.NextGeneration, WriteDateTimeVersioned);
			WritePveShipVersioned(data, value.Ship);
			WritePvePathVersioned(data, value.Path);
			data.WriteList(value.RevealedMask, WriteUInt32Versioned);
			data.WriteEnumerable(value.ExploredSet, WriteVectorVersioned);
			data.WriteEnumerable(value.PickedSet, WriteInt32Versioned);
			data.WriteDictionary(value.LastCollect, WriteInt32Versioned, WriteDateTimeVersioned);
			data.WriteEnumerable(value.DefeatedSet, WriteInt32Versioned);
			data.WriteDictionary(value.Dynamic, WriteVectorVersioned, WriteICellContentVersioned);
			data.WriteDictionary(value.LastWork, WriteInt32Versioned, WriteDateTimeVersioned);
		}
		/// <summary>
		/// Type is stored as an enum int and Id as a 7-bit int. Version 0 gives the default.
		/// </summary>
		public static QuestEvent ReadQuestEventVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return default(QuestEvent);
			}
			return new QuestEvent { Type = (QuestEventType)data.Read7BitEncodedInt(), Id = data.Read7BitEncodedInt() };
		}
		/// <summary>
		/// Taken and Completed are present in every nonzero version. __Unseen exists only in
		/// versions 1 to 3. Version 4 adds nothing read here and differs from 3 only by dropping
		/// __Unseen. Collectable arrives in 5 and TutorialVersion in 6. Example: a version 3 record
		/// reads Taken, Completed, __Unseen, States and Artifact.
		/// </summary>
		public static void ReadQuestsVersioned(ByteReader data, Quests result) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return;
			}
			ListSetIo.ReadListSet(data, result.Taken);
			ByteReaderUtils.ReadEnumerable(data, result.Completed, ReadInt32Versioned);
			if (version >= 1 && version < 4) {
				ByteReaderUtils.ReadList(data, result.__Unseen, ReadQuestEventVersioned);
			}
			if (version >= 2) {
				ByteReaderUtils.ReadDictionary(data, result.States, ReadInt32Versioned, ReadInt32Versioned);
			}
			if (version >= 3) {
				result.Artifact = data.Read7BitEncodedInt();
			}
			if (version >= 5) {
				ByteReaderUtils.ReadEnumerable(data, result.Collectable, ReadInt32Versioned);
			}
			if (version >= 6) {
				result.TutorialVersion = data.Read7BitEncodedInt();
			}
		}
		/// <summary>
		/// Writes version 6, which has no __Unseen block, then the fields in the reader's order.
		/// </summary>
		public static void WriteQuestsVersioned(ByteWriter data, Quests value) {
			if (value == null) {
				data.Write7BitEncodedInt(0);
				return;
			}
			data.Write7BitEncodedInt(6);
			ListSetIo.WriteListSet(data, value.Taken);
			data.WriteEnumerable(value.Completed, WriteInt32Versioned);
			data.WriteDictionary(value.States, WriteInt32Versioned, WriteInt32Versioned);
			data.Write7BitEncodedInt(value.Artifact);
			data.WriteEnumerable(value.Collectable, WriteInt32Versioned);
			data.Write7BitEncodedInt(value.TutorialVersion);
		}
		/// <summary>
		/// Reads an object id, a DateTime and a signed byte; that byte limits RatingChange to the
		/// range -128 to 127.
		/// </summary>
		public static RecentDefence ReadRecentDefenceVersioned(ByteReader data) {
			var version = data.Read7BitEncodedInt();
			if (version == 0) {
				return default(RecentDefence);
			}
			return new RecentDefence { Attacker = ObjectIdUtils.ReadObjectId(data), Time = ByteReaderUtils.ReadDateTime(data), RatingChange = ByteReaderUtils.ReadSByte(data) };
		}
		/// <summary>
		/// Version 1 is written unconditionally, followed by the id, the time and the signed byte.
		/// </summary>
		public static void WriteRecentDefenceVersioned(ByteWriter data, RecentDefence value) {
			data.Write7BitEncodedInt(1);
			ObjectIdUtils.WriteObjectId(data, value.Attacker);
			ByteWriterUtils.WriteDateTime(data, value.Time);
			data.WriteSByte(value.RatingChange);
		}
		/// <summary>
		/// Registers seven record types whose readers fill an existing instance. GetMethod is given
		/// explicit parameter types so that the two-argument overload of
		/// ReadCampaignStatusVersioned is chosen. If a method is renamed or its signature changes,
		/// GetMethod returns null and CreateDelegate throws while the constructor runs. A second
		/// registration for the same type makes Dictionary.Add throw.
		/// </summary>
		void InitReadUpdateVersioned() {
			_implReadUpdateVersioned = new Dictionary<Type, Delegate>();
			var type = typeof(SerializationIo);
			var campaignStatusMethod = type.GetMethod("ReadCampaignStatusVersioned", new[] { typeof(ByteReader), typeof(CampaignStatus) });
			var campaignStatusDelegate = typeof(Action<ByteReader, CampaignStatus>);
			_implReadUpdateVersioned.Add(typeof(CampaignStatus), Delegate.CreateDelegate(campaignStatusDelegate, campaignStatusMethod));
			var notificationsMethod = type.GetMethod("ReadNotificationsVersioned", new[] { typeof(ByteReader), typeof(Notifications) });
			var notificationsDelegate = typeof(Action<ByteReader, Notifications>);
			_implReadUpdateVersioned.Add(typeof(Notifications), Delegate.CreateDelegate(notificationsDelegate, notificationsMethod));
			var paymentsMethod = type.GetMethod("ReadPaymentsVersioned", new[] { typeof(ByteReader), typeof(Payments) });
			var paymentsDelegate = typeof(Action<ByteReader, Payments>);
			_implReadUpdateVersioned.Add(typeof(Payments), Delegate.CreateDelegate(paymentsDelegate, paymentsMethod));
			var pveMapMethod = type.GetMethod("ReadPveMapVersioned", new[] { typeof(ByteReader), typeof(PveMap) });
			var pveMapDelegate = typeof(Action<ByteReader, PveMap>);
			_implReadUpdateVersioned.Add(typeof(PveMap), Delegate.CreateDelegate(pveMapDelegate, pveMapMethod));
			var pveShipMethod = type.GetMethod("ReadPveShipVersioned", new[] { typeof(ByteReader), typeof(PveShip) });
			var pveShipDelegate = typeof(Action<ByteReader, PveShip>);
			_implReadUpdateVersioned.Add(typeof(PveShip), Delegate.CreateDelegate(pveShipDelegate, pveShipMethod));
			var pvePathMethod = type.GetMethod("ReadPvePathVersioned", new[] { typeof(ByteReader), typeof(PvePath) });
			var pvePathDelegate = typeof(Action<ByteReader, PvePath>);
			_implReadUpdateVersioned.Add(typeof(PvePath), Delegate.CreateDelegate(pvePathDelegate, pvePathMethod));
			var questsMethod = type.GetMethod("ReadQuestsVersioned", new[] { typeof(ByteReader), typeof(Quests) });
			var questsDelegate = typeof(Action<ByteReader, Quests>);
			_implReadUpdateVersioned.Add(typeof(Quests), Delegate.CreateDelegate(questsDelegate, questsMethod));
		}
		#pragma warning disable 0067
		/// <summary>
		/// Lookup is by exact type: a derived type or an interface type gets null unless it was
		/// registered itself. The cast succeeds because each entry was created as exactly
		/// Action&lt;ByteReader, T&gt; for its key type.
		/// </summary>
		public Action<ByteReader, TValue> GetReadUpdateVersioned<TValue>() {
			Delegate handler;
			if (_implReadUpdateVersioned.TryGetValue(typeof(TValue), out handler)) {
				return (Action<ByteReader, TValue>)(Object)handler;
			}
			return null;
		}
		/// <summary>
		/// Registers eight types whose readers return a new value. The bare primitive readers such
		/// as ReadInt32Versioned are not registered, so GetReadVersioned&lt;Int32&gt; returns null.
		/// </summary>
		void InitReadVersioned() {
			_implReadVersioned = new Dictionary<Type, Delegate>();
			var type = typeof(SerializationIo);
			// A single ByteReader parameter selects the overload of ReadCampaignStatusVersioned
			// that returns a new status.
			var campaignStatusMethod = type.GetMethod("ReadCampaignStatusVersioned", new[] { typeof(ByteReader) });
			var campaignStatusDelegate = typeof(Func<ByteReader, CampaignStatus>);
			_implReadVersioned.Add(typeof(CampaignStatus), Delegate.CreateDelegate(campaignStatusDelegate, campaignStatusMethod));
			var campaignLevelStatusMethod = type.GetMethod("ReadCampaignLevelStatusVersioned", new[] { typeof(ByteReader) });
			var campaignLevelStatusDelegate = typeof(Func<ByteReader, CampaignLevelStatus>);
			_implReadVersioned.Add(typeof(CampaignLevelStatus), Delegate.CreateDelegate(campaignLevelStatusDelegate, campaignLevelStatusMethod));
			var mineFullEventMethod = type.GetMethod("ReadMineFullEventVersioned", new[] { typeof(ByteReader) });
			var mineFullEventDelegate = typeof(Func<ByteReader, MineFullEvent>);
			_implReadVersioned.Add(typeof(MineFullEvent), Delegate.CreateDelegate(mineFullEventDelegate, mineFullEventMethod));
			var paymentMethod = type.GetMethod("ReadPaymentVersioned", new[] { typeof(ByteReader) });
			var paymentDelegate = typeof(Func<ByteReader, Payment>);
			_implReadVersioned.Add(typeof(Payment), Delegate.CreateDelegate(paymentDelegate, paymentMethod));
			var pveEventMethod = type.GetMethod("ReadPveEventVersioned", new[] { typeof(ByteReader) });
			var pveEventDelegate = typeof(Func<ByteReader, PveEvent>);
			_implReadVersioned.Add(typeof(PveEvent), Delegate.CreateDelegate(pveEventDelegate, pveEventMethod));
			var seenPathMethod = type.GetMethod("ReadSeenPathVersioned", new[] { typeof(ByteReader) });
			var seenPathDelegate = typeof(Func<ByteReader, SeenPath>);
			_implReadVersioned.Add(typeof(SeenPath), Delegate.CreateDelegate(seenPathDelegate, seenPathMethod));
			var questEventMethod = type.GetMethod("ReadQuestEventVersioned", new[] { typeof(ByteReader) });
			var questEventDelegate = typeof(Func<ByteReader, QuestEvent>);
			_implReadVersioned.Add(typeof(QuestEvent), Delegate.CreateDelegate(questEventDelegate, questEventMethod));
			var recentDefenceMethod = type.GetMethod("ReadRecentDefenceVersioned", new[] { typeof(ByteReader) });
			var recentDefenceDelegate = typeof(Func<ByteReader, RecentDefence>);
			_implReadVersioned.Add(typeof(RecentDefence), Delegate.CreateDelegate(recentDefenceDelegate, recentDefenceMethod));
		}
		/// <summary>
		/// Returns null for any type not registered in InitReadVersioned; callers have to handle
		/// that.
		/// </summary>
		public Func<ByteReader, TValue> GetReadVersioned<TValue>() {
			Delegate handler;
			if (_implReadVersioned.TryGetValue(typeof(TValue), out handler)) {
				return (Func<ByteReader, TValue>)(Object)handler;
			}
			return null;
		}
		/// <summary>
		/// Registers twenty writer types. These include the bare wrappers for Int32, Int64, UInt32,
		/// DateTime, Vector, Weapon and ICellContent, which none of the read tables hold.
		/// </summary>
		void InitWriteVersioned() {
			_implWriteVersioned = new Dictionary<Type, Delegate>();
			var type = typeof(SerializationIo);
			var campaignStatusMethod = type.GetMethod("WriteCampaignStatusVersioned", new[] { typeof(ByteWriter), typeof(CampaignStatus) });
			var campaignStatusDelegate = typeof(Action<ByteWriter, CampaignStatus>);
			_implWriteVersioned.Add(typeof(CampaignStatus), Delegate.CreateDelegate(campaignStatusDelegate, campaignStatusMethod));
			var int32Method = type.GetMethod("WriteInt32Versioned", new[] { typeof(ByteWriter), typeof(Int32) });
			var int32Delegate = typeof(Action<ByteWriter, Int32>);
			_implWriteVersioned.Add(typeof(Int32), Delegate.CreateDelegate(int32Delegate, int32Method));
			var campaignLevelStatusMethod = type.GetMethod("WriteCampaignLevelStatusVersioned", new[] { typeof(ByteWriter), typeof(CampaignLevelStatus) });
			var campaignLevelStatusDelegate = typeof(Action<ByteWriter, CampaignLevelStatus>);
			_implWriteVersioned.Add(typeof(CampaignLevelStatus), Delegate.CreateDelegate(campaignLevelStatusDelegate, campaignLevelStatusMethod));
			var notificationsMethod = type.GetMethod("WriteNotificationsVersioned", new[] { typeof(ByteWriter), typeof(Notifications) });
			var notificationsDelegate = typeof(Action<ByteWriter, Notifications>);
			_implWriteVersioned.Add(typeof(Notifications), Delegate.CreateDelegate(notificationsDelegate, notificationsMethod));
			var int64Method = type.GetMethod("WriteInt64Versioned", new[] { typeof(ByteWriter), typeof(Int64) });
			var int64Delegate = typeof(Action<ByteWriter, Int64>);
			_implWriteVersioned.Add(typeof(Int64), Delegate.CreateDelegate(int64Delegate, int64Method));
			var mineFullEventMethod = type.GetMethod("WriteMineFullEventVersioned", new[] { typeof(ByteWriter), typeof(MineFullEvent) });
			var mineFullEventDelegate = typeof(Action<ByteWriter, MineFullEvent>);
			_implWriteVersioned.Add(typeof(MineFullEvent), Delegate.CreateDelegate(mineFullEventDelegate, mineFullEventMethod));
			var paymentsMethod = type.GetMethod("WritePaymentsVersioned", new[] { typeof(ByteWriter), typeof(Payments) });
			var paymentsDelegate = typeof(Action<ByteWriter, Payments>);
			_implWriteVersioned.Add(typeof(Payments), Delegate.CreateDelegate(paymentsDelegate, paymentsMethod));
			var paymentMethod = type.GetMethod("WritePaymentVersioned", new[] { typeof(ByteWriter), typeof(Payment) });
			var paymentDelegate = typeof(Action<ByteWriter, Payment>);
			_implWriteVersioned.Add(typeof(Payment), Delegate.CreateDelegate(paymentDelegate, paymentMethod));
			var pveMapMethod = type.GetMethod("WritePveMapVersioned", new[] { typeof(ByteWriter), typeof(PveMap) });
			var pveMapDelegate = typeof(Action<ByteWriter, PveMap>);
			_implWriteVersioned.Add(typeof(PveMap), Delegate.CreateDelegate(pveMapDelegate, pveMapMethod));
			var dateTimeMethod = type.GetMethod("WriteDateTimeVersioned", new[] { typeof(ByteWriter), typeof(DateTime) });
			var dateTimeDelegate = typeof(Action<ByteWriter, DateTime>);
			_implWriteVersioned.Add(typeof(DateTime), Delegate.CreateDelegate(dateTimeDelegate, dateTimeMethod));
			var pveShipMethod = type.GetMethod("WritePveShipVersioned", new[] { typeof(ByteWriter), typeof(PveShip) });
			var pveShipDelegate = typeof(Action<ByteWriter, PveShip>);
			_implWriteVersioned.Add(typeof(PveShip), Delegate.CreateDelegate(pveShipDelegate, pveShipMethod));
			var weaponMethod = type.GetMethod("WriteWeaponVersioned", new[] { typeof(ByteWriter), typeof(BelriNex.Model.Types.Weapon) });
			var weaponDelegate = typeof(Action<ByteWriter, BelriNex.Model.Types.Weapon>);
			_implWriteVersioned.Add(typeof(BelriNex.Model.Types.Weapon), Delegate.CreateDelegate(weaponDelegate, weaponMethod));
			var pvePathMethod = type.GetMethod("WritePvePathVersioned", new[] { typeof(ByteWriter), typeof(PvePath) });
			var pvePathDelegate = typeof(Action<ByteWriter, PvePath>);
			_implWriteVersioned.Add(typeof(PvePath), Delegate.CreateDelegate(pvePathDelegate, pvePathMethod));
			var vectorMethod = type.GetMethod("WriteVectorVersioned", new[] { typeof(ByteWriter), typeof(Vector) });
			var vectorDelegate = typeof(Action<ByteWriter, Vector>);
			_implWriteVersioned.Add(typeof(Vector), Delegate.CreateDelegate(vectorDelegate, vectorMethod));
			var pveEventMethod = type.GetMethod("WritePveEventVersioned", new[] { typeof(ByteWriter), typeof(PveEvent) });
			var pveEventDelegate = typeof(Action<ByteWriter, PveEvent>);
			_implWriteVersioned.Add(typeof(PveEvent), Delegate.CreateDelegate(pveEventDelegate, pveEventMethod));
			var seenPathMethod = type.GetMethod("WriteSeenPathVersioned", new[] { typeof(ByteWriter), typeof(SeenPath) });
			var seenPathDelegate = typeof(Action<ByteWriter, SeenPath>);
			_implWriteVersioned.Add(typeof(SeenPath), Delegate.CreateDelegate(seenPathDelegate, seenPathMethod));
			var uint32Method = type.GetMethod("WriteUInt32Versioned", new[] { typeof(ByteWriter), typeof(UInt32) });
			var uint32Delegate = typeof(Action<ByteWriter, UInt32>);
			_implWriteVersioned.Add(typeof(UInt32), Delegate.CreateDelegate(uint32Delegate, uint32Method));
			// The key is the interface type itself, so callers must ask with ICellContent, not
			// with a concrete content class.
			var cellContentMethod = type.GetMethod("WriteICellContentVersioned", new[] { typeof(ByteWriter), typeof(ICellContent) });
			var cellContentDelegate = typeof(Action<ByteWriter, ICellContent>);
			_implWriteVersioned.Add(typeof(ICellContent), Delegate.CreateDelegate(cellContentDelegate, cellContentMethod));
			var questsMethod = type.GetMethod("WriteQuestsVersioned", new[] { typeof(ByteWriter), typeof(Quests) });
			var questsDelegate = typeof(Action<ByteWriter, Quests>);
			_implWriteVersioned.Add(typeof(Quests), Delegate.CreateDelegate(questsDelegate, questsMethod));
			var recentDefenceMethod = type.GetMethod("WriteRecentDefenceVersioned", new[] { typeof(ByteWriter), typeof(RecentDefence) });
			var recentDefenceDelegate = typeof(Action<ByteWriter, RecentDefence>);
			_implWriteVersioned.Add(typeof(RecentDefence), Delegate.CreateDelegate(recentDefenceDelegate, recentDefenceMethod));
		}
		/// <summary>
		/// Same exact-type lookup as the read getters. A null result means no writer is registered
		/// for that type.
		/// </summary>
		public Action<ByteWriter, TValue> GetWriteVersioned<TValue>() {
			Delegate handler;
			if (_implWriteVersioned.TryGetValue(typeof(TValue), out handler)) {
				return (Action<ByteWriter, TValue>)(Object)handler;
			}
			return null;
		}
		#pragma warning restore 0067
	}
}
