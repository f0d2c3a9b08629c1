/*
 * Converts a User to and from a block-based binary format. The constructor registers a writer and
 * reader for each UserBlock with the BlockSerialization base, plus versioned handlers for payments
 * and notifications, and a common handler for per-building extra data. Each reader gets the
 * block's stored version, so older layouts are filled with defaults or converted on load.
 * CompleteRead runs after every block is read: it links the worker records that ReadHeader parked
 * in a thread-static list to buildings and obstacles. When _mangled is set, gems are written as
 * zero and the offline-event and layout blocks are skipped.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
	public partial class UserSerialization : BlockSerialization<User, UserBlock>
	{
		/// <summary>
		/// Version is also the current format that ReadMap and ReadQuests compare against, to run
		/// one-time conversions on data saved by any earlier version.
		/// </summary>
		private const Int32 Signature = 0x45E9DA7A;
		private const Int32 Version = 30;
		/// <summary>
		/// Thread-static, so concurrent reads on different threads never share worker records.
		/// ReadHeader fills it and CompleteRead drains it, so both must run on the same thread. The
		/// list is cleared and reused across reads.
		/// </summary>
		[ThreadStatic]
		private static List<WorkerData> _workers;
		private readonly ILogger _log;
		private readonly BuildingSerialization _buildingSerialization = new BuildingSerialization();
		/// <summary>
		/// When true, WriteResources zeroes gems, WriteOfflineEvents and WriteLayouts write
		/// nothing, and the flag is passed on to the Payments handler.
		/// </summary>
		private readonly Boolean _mangled;
		private readonly Func<ByteReader, CampaignStatus> _readCampaignStatus;
		private readonly Action<ByteWriter, CampaignStatus> _writeCampaignStatus;
		private readonly Func<ByteReader, RecentDefence> _readRecentDefence;
		private readonly Action<ByteWriter, RecentDefence> _writeRecentDefence;
		private readonly Func<ByteReader, Payment> _readPayment;
		private readonly Action<ByteWriter, Payment> _writePayment;
		/// <summary>
		/// Optional per-user callback. When it returns true for the user id, ReadHeader and
		/// ReadObstacles pass true as the add flag to Buildings.Add and Obstacles.DoAdd.
		/// </summary>
		public Func<ObjectId, Boolean> FixOverlap;

		/// <summary>
		/// Kept as fields because reading goes through ReadMap and ReadQuests, which call these and
		/// then post-process. Writing is registered directly.
		/// </summary>
		private readonly VersionedIo<User, PveMap> _mapIo;
		private readonly VersionedIo<User, Quests> _questsIo;

		public UserSerialization(LogMaker.Factory logFactory, IVersionedIoProvider ioProvider,
			Boolean onlyLatest, Boolean mangled) : base(logFactory, Signature, Version, onlyLatest)
		{
			_log = LogMaker.GetClassLogger(logFactory, typeof (UserSerialization));
			_mangled = mangled;

			_readCampaignStatus = ioProvider.GetReadVersioned<CampaignStatus>();
			_writeCampaignStatus = ioProvider.GetWriteVersioned<CampaignStatus>();
			_readRecentDefence = ioProvider.GetReadVersioned<RecentDefence>();
			_writeRecentDefence = ioProvider.GetWriteVersioned<RecentDefence>();
			_readPayment = ioProvider.GetReadVersioned<Payment>();
			_writePayment = ioProvider.GetWriteVersioned<Payment>();

			BlockHandler(UserBlock.Header, WriteHeader, ReadHeader);
			BlockHandler(UserBlock.Info, WriteInfo, ReadInfo);
			BlockHandler(UserBlock.Resources, WriteResources, ReadResources);
			BlockHandler(UserBlock.Weapons, WriteWeapons, ReadWeapons);
			BlockHandler(UserBlock.Research, WriteResearch, ReadResearch);
			BlockHandler(UserBlock.OfflineEvents, WriteOfflineEvents, ReadOfflineEvents);
			BlockHandler(UserBlock.Obstacles, WriteObstacles, ReadObstacles);
			BlockHandler(UserBlock.PveCampaigns, WritePveCampaigns, ReadPveCampaigns);
			BlockHandler(UserBlock.Achievement, WriteAchievements, ReadAchievements);

			_mapIo = new VersionedIo<User, PveMap>(ioProvider, user => user.Pve.Map, false);
			BlockHandler(UserBlock.PveMap, _mapIo.Write, ReadMap);

			BlockHandler(UserBlock.Statistics, WriteStatistics, ReadStatistics);

			// Payments and Notifications use the generic versioned handler instead of hand-written
			// read and write methods.
			VersionedHandler(UserBlock.Payments, ioProvider, user => user.Payments, _mangled);
			BlockHandler(UserBlock.Chat, WriteChat, ReadChat);

			_questsIo = new VersionedIo<User, Quests>(ioProvider, user => user.Pve.Quests, false);
			BlockHandler(UserBlock.Quests, _questsIo.Write, ReadQuests);
			VersionedHandler(UserBlock.Notifications, ioProvider, user => user.Notifications, false);

			BlockHandler(UserBlock.Layouts, WriteLayouts, ReadLayouts);

			// Handles blocks not registered above, which carry extra data for constructed
			// buildings whose ExtraBlock equals the block id.
			CommonHandler(WriteCommon, ReadCommon);
		}

		/// <summary>
		/// Resolves deferred worker records. Buildings and obstacles must already be loaded, and
		/// obstacles come from a different block than the header, so this waits for all blocks.
		/// Type 1 indexes Buildings directly. Type 2 is bounds-checked against Obstacles and logged
		/// when out of range. Other types are ignored.
		/// </summary>
		public override void CompleteRead(User value)
		{
			base.CompleteRead(value);
			for (Int32 i = 0; i != _workers.Count; ++i)
			{
				WorkerData data = _workers[i];
				if (data.Type == 1)
				{
					value.City.Workers.Add(
						WorkerBuilding.Create(value.City.Buildings[data.Index], data.StartTime));
				}
				else if (data.Type == 2)
				{
					if (data.Index < value.City.Obstacles.Count)
					{
						value.City.Workers.Add(
							new WorkerObstacle(value.City.Obstacles[data.Index], data.StartTime));
					}
					else
					{
						_log.Error("Obstacle worker out of index[{0}]: {1} of {2}",
							value.Id, data.Index, value.City.Obstacles.Count);
					}
				}
			}
			// Gives a user whose obstacle block left NextObstacle unset the same SetNextObstacle
			// call that ReadObstacles makes with stored dates.
			if (value.City.Obstacles.NextObstacle == null)
			{
				value.City.Obstacles.SetNextObstacle(null);
			}
			// Positions and map initialisation are finalised only after every block, including the
			// map, has been read.
			value.City.FixPosition();
			value.Pve.Map.CompleteInit();
		}

		/// <summary>
		/// Layout: building count, then a type byte and header for each building, an extra value
		/// for versions below 5, then a worker count and records. Workers are not resolved here.
		/// </summary>
		private void ReadHeader(User user, Int32 block, Int32 version, ByteReader reader)
		{
			Buildings buildings = user.City.Buildings;
			Int32 buildingCount = reader.Read7BitEncodedInt();
			// For versions below 19, buildings are always added with the flag set. Otherwise the
			// flag comes from FixOverlap.
			Boolean doAdd = version < 19 || (FixOverlap != null && FixOverlap(user.Id));
			for (Int32 i = 0; i != buildingCount; ++i)
			{
				Int32 type = reader.ReadUInt8();
				Building building = BuildingFactoryUtils.CreateBuilding(buildings.Config.Building, type);
				_buildingSerialization.ReadHeader(version, reader, building);
				FVector pos = building.Rect().LeftBottomCorner;
				// A building whose left-bottom corner is not on integer coordinates is still
				// added, but marked bad. The error is logged only for versions 28 and up.
				Boolean bad = !pos.X.IsInt || !pos.Y.IsInt;
				buildings.Add(building, doAdd, bad);
				if (bad && version >= 28)
				{
					_log.Error("Bad building position [{3}]: {0}, {1}, {2}", building, building.Position,
						building.Size, user.Id);
				}
			}
			if (version < 5)
			{
				// Older data carries an extra value here. It is read and discarded to keep the
				// reader aligned.
				reader.Read7BitEncodedInt();
			}
			buildingCount = reader.Read7BitEncodedInt();
			List<WorkerData> workerData;
			if (_workers == null)
			{
				workerData = new List<WorkerData>();
				_workers = workerData;
			}
			else
			{
				workerData = _workers;
				workerData.Clear();
			}
			for (Int32 i = 0; i != buildingCount; ++i)
			{
				WorkerData data = new WorkerData
				{
					Type = reader.ReadUInt8(),
					StartTime = reader.ReadDateTime()
				};
				// Only types 1 and 2 carry an index. This matches WriteHeader, which writes an
				// index only for WorkerBuilding and WorkerObstacle.
				if (data.Type == 1)
				{
					data.Index = reader.Read7BitEncodedInt();
				}
				else if (data.Type == 2)
				{
					data.Index = reader.Read7BitEncodedInt();
				}
				workerData.Add(data);
			}
		}

		private Boolean WriteHeader(User user, Int32 block, ByteWriter writer)
		{
			writer.Write7BitEncodedInt(user.City.Buildings.Count);
			foreach (Building building in user.City.Buildings)
			{
				_buildingSerialization.WriteHeader(writer, building);
			}
			writer.Write7BitEncodedInt(user.City.Workers.Count);
			foreach (IWorker worker in user.City.Workers)
			{
				writer.WriteUInt8(worker.Type);
				writer.WriteDateTime(worker.StartTime);
				WorkerBuilding wb = worker as WorkerBuilding;
				if (wb != null)
				{
					// CompleteRead looks this up as Buildings[index], so it must equal the
					// building's position in the order written above.
					writer.Write7BitEncodedInt(wb.Building.Index);
				}
				else
				{
					WorkerObstacle wo = worker as WorkerObstacle;
					if (wo != null)
					{
						writer.Write7BitEncodedInt(wo.Obstacle.Index);
					}
				}
			}
			return true;
		}

		private void ReadResources(User user, Int32 block, Int32 version, ByteReader reader)
		{
			City city = user.City;
			city.Resources.Set(ResourcesIo.ReadResources(reader));
		}

		private Boolean WriteResources(User user, Int32 block, ByteWriter writer)
		{
			Resources resources = user.City.Resources.Resources.Value;
			// Mangled output carries no gems. Every other resource is written unchanged.
			if (_mangled) resources.Gems = 0;
			ResourcesIo.WriteResources(writer, resources);
			return true;
		}

		/// <summary>
		/// The entry count is a single byte. From version 7 the type byte is stored as is. In
		/// version 6 it was stored one lower, so a stored 0 becomes type 1. Before version 6 there
		/// is no type byte and every entry is a Unit.
		/// </summary>
		private void ReadWeapons(User user, Int32 block, Int32 version, ByteReader reader)
		{
			City city = user.City;
			Byte count = reader.ReadUInt8();
			for (Int32 i = 0; i != count; ++i)
			{
				WeaponType type;
				if (version >= 7)
				{
					type = (WeaponType)reader.ReadUInt8();
				}
				else if (version >= 6)
				{
					type = (WeaponType)(reader.ReadUInt8() + 1);
				}
				else
				{
					type = WeaponType.Unit;
				}
				ProducedWeapon weapon = new ProducedWeapon
				{
					DescriptionId = reader.ReadUInt8(),
					Count = reader.Read7BitEncodedInt()
				};
				city.Weapons.Add(type, weapon);
			}
			// Clan help data exists only from version 14. WriteWeapons stores
			// ClanUnits.LastRequest here, and it comes back as LastHelpRequest.
			if (version >= 14)
			{
				city.Weapons.LastHelpRequest = reader.ReadDateTime();
				foreach (Weapon weapon in reader.ReadEnumerable(WeaponIo.ReadWeapon))
				{
					city.Weapons.AddClanUnit(weapon);
				}
			}
		}

		private Boolean WriteWeapons(User user, Int32 block, ByteWriter writer)
		{
			City city = user.City;
			// Writes a placeholder byte, then overwrites it with the real count once the entries
			// are written. Only the low byte of the count is kept.
			Int32 countOffset = writer.Position;
			writer.WriteUInt8(0);
			Int32 count = 0;
			foreach (WeaponType type in EnumUtils.Values<WeaponType>())
			{
				foreach (ProducedWeapon weapon in city.Weapons[type])
				{
					writer.WriteUInt8((Int32)type);
					writer.WriteUInt8(weapon.DescriptionId);
					writer.Write7BitEncodedInt(weapon.Count);
					++count;
				}
			}
			writer.Data[countOffset] = (Byte)count;
			writer.WriteDateTime(city.Weapons.ClanUnits.LastRequest);
			writer.WriteEnumerable(city.Weapons.ClanUnits, WeaponIo.WriteWeapon);
			return true;
		}

		/// <summary>
		/// Format: for each weapon type, a signed type byte followed by (index, level) pairs ending
		/// at index 0. The whole list ends with type -1. An index of 0 therefore cannot be stored.
		/// </summary>
		private void ReadResearch(User user, Int32 block, Int32 version, ByteReader reader)
		{
			City city = user.City;
			List<KeyValuePair<Int32, Int32>> researches = new List<KeyValuePair<Int32, Int32>>();
			while (true)
			{
				SByte type = reader.ReadInt8();
				if (type == -1) break;
				researches.Clear();
				while (true)
				{
					Int32 index = reader.Read7BitEncodedInt();
					if (index == 0) break;
					Int32 level = reader.Read7BitEncodedInt();
					researches.Add(new KeyValuePair<Int32, Int32>(index, level));
				}
				city.Research.SetLearnedLevel((WeaponType)type, researches);
			}
		}

		private Boolean WriteResearch(User user, Int32 block, ByteWriter writer)
		{
			City city = user.City;
			foreach (WeaponType type in EnumUtils.Values<WeaponType>())
			{
				// Every weapon type is written, even one with no levels. It then consists of just
				// the type and the 0 terminator.
				writer.WriteInt8((SByte)type);
				IEnumerable<KeyValuePair<Int32, Int32>> levels = city.Research.LearnedLevel(type);
				if (levels != null)
				{
					foreach (KeyValuePair<int, int> pair in levels)
					{
						writer.Write7BitEncodedInt(pair.Key);
						writer.Write7BitEncodedInt(pair.Value);
					}
				}
				writer.Write7BitEncodedInt(0);
			}
			writer.WriteInt8(-1);
			return true;
		}

		private void ReadInfo(User user, Int32 block, Int32 version, ByteReader reader)
		{
			// Each field missing from older versions gets a fixed default. The league index
			// defaults to a random value from 0 to 65535.
			user.Country = version >= 8 ? reader.Read7BitEncodedInt() : 643;
			user.Name = reader.ReadString();
			user.RenameCounter = version >= 22 ? reader.Read7BitEncodedInt() : 0;
			user.Experience = version >= 10 ? reader.Read7BitEncodedLong() : 0;
			user.Rating = reader.Read7BitEncodedInt();
			user.League = version >= 11 ? reader.Read7BitEncodedInt() : 0;
			user.LeagueIndex = version >= 12 ? reader.Read7BitEncodedInt() : global::Common.Nexus.Random.Next(0x10000);
			// The && short-circuits, so no byte is consumed for versions below 20.
			user.UnseenLeagueChange = version >= 20 && reader.ReadBool();
			// Before version 4, the clan was stored as a 7-bit long and is wrapped into an
			// ObjectId.
			user.Clan = version >= 4 ? reader.ReadObjectId() : new ObjectId(reader.Read7BitEncodedLong());
			user.ClanRank = (ClanRank)(version >= 9 ? reader.ReadUInt8() : 0);
			if (version >= 2) user.Shield = reader.ReadDateTime();
			user.Registered = version >= 20 ? reader.ReadDateTime() : DateTime.UtcNow;
			// A stored minimum date counts as unknown and is replaced by the current time, like
			// data from before version 20.
			if (user.Registered == DateTime.MinValue) user.Registered = DateTime.UtcNow;
			if (version >= 3)
			{
				Byte count = reader.ReadUInt8();
				if (count > 0)
				{
					user.LastShieldPurchase = new List<KeyValuePair<TimeSpan, DateTime>>(count);
					for (Int32 i = 0; i != count; ++i)
					{
						TimeSpan key = reader.ReadTimeSpan();
						DateTime value = reader.ReadDateTime();
						user.LastShieldPurchase.Add(new KeyValuePair<TimeSpan, DateTime>(key, value));
					}
				}
			}
		}

		private Boolean WriteInfo(User user, Int32 block, ByteWriter writer)
		{
			writer.Write7BitEncodedInt(user.Country);
			writer.WriteString(user.Name);
			writer.Write7BitEncodedInt(user.RenameCounter);
			writer.Write7BitEncodedLong(user.Experience);
			writer.Write7BitEncodedInt(user.Rating);
			writer.Write7BitEncodedInt(user.League);
			writer.Write7BitEncodedInt(user.LeagueIndex);
			writer.WriteBool(user.UnseenLeagueChange);
			writer.WriteObjectId(user.Clan);
			writer.WriteUInt8((Byte)user.ClanRank);
			writer.WriteDateTime(user.Shield);
			writer.WriteDateTime(user.Registered);
			// Count placeholder, patched once the entries are written. Only purchases whose shield
			// still exists in the shop config and whose cooldown has not run out by City.Now are
			// kept. Example: bought at 10:00 with a 4h cooldown is kept at 13:00 and dropped at
			// 15:00.
			Int32 lastShieldsCountOffset = writer.Position;
			writer.WriteUInt8(0);
			UInt32 lastShieldsCount = 0;
			if (user.LastShieldPurchase != null)
			{
				City city = user.City;
				for (Int32 i = 0; i != user.LastShieldPurchase.Count; ++i)
				{
					KeyValuePair<TimeSpan, DateTime> data = user.LastShieldPurchase[i];
					ShieldInfo info;
					if (city.Config.Shop.Shield.TryGetValue(data.Key, out info) &&
						data.Value + info.Cooldown > user.City.Now)
					{
						writer.WriteTimeSpan(data.Key);
						writer.WriteDateTime(data.Value);
						++lastShieldsCount;
					}
				}
			}
			writer.Data[lastShieldsCountOffset] = (Byte)lastShieldsCount;
			return true;
		}

		private void ReadOfflineEvents(User user, Int32 block, Int32 version, ByteReader reader)
		{
			// Defences and Payments are read into the user's existing lists. Payments exist only
			// from version 26.
			reader.ReadList(user.OfflineEvents.Defences, _readRecentDefence);
			user.OfflineEvents.Damages = reader.ReadInt32SWithLen();
			if (version >= 26)
			{
				reader.ReadList(user.OfflineEvents.Payments, _readPayment);
			}
		}

		private Boolean WriteOfflineEvents(User user, int block, ByteWriter writer)
		{
			// Returns false with nothing written when mangled.
			if (!_mangled)
			{
				writer.WriteCollection(user.OfflineEvents.Defences, _writeRecentDefence);
				writer.WriteInt32SWithLen(user.OfflineEvents.Damages);
				writer.WriteCollection(user.OfflineEvents.Payments, _writePayment);
				return true;
			}
			return false;
		}

		private void ReadObstacles(User user, Int32 block, Int32 version, ByteReader reader)
		{
			Obstacles obstacles = user.City.Obstacles;
			// Data from before version 25 is ignored. A default obstacle set is built and the
			// block is marked modified so it is rewritten in the new format.
			if (version >= 25)
			{
				Boolean fix = FixOverlap != null && FixOverlap(user.Id);
				ObstacleConfig config = obstacles.Config.Obstacle;
				Int32 count = reader.Read7BitEncodedInt();
				for (Int32 i = 0; i != count; ++i)
				{
					Obstacle obstacle = ObstacleIo.ReadObstacle(reader, config);
					FRect rect = obstacle.Rect;
					// An obstacle whose X1 or Y1 is not an integer is dropped and logged, not
					// added.
					if (rect.X1.IsInt && rect.Y1.IsInt)
					{
						obstacles.DoAdd(obstacle, fix);
					}
					else
					{
						_log.Error("Invalid obstacle position: {0}", obstacle);
					}
				}
				DateTime[] next = reader.ReadArray(ByteReaderUtils.ReadDateTime);
				obstacles.SetNextObstacle(next);
				// The trailing flag is read only if bytes remain, so blocks that end after the
				// next-obstacle dates still load.
				if (reader.Left > 0)
				{
					obstacles.TutorialGravesAdded = reader.ReadBool();
				}
			}
			else
			{
				obstacles.CreateDefault1();
				user.SetModified(UserBlock.Obstacles);
			}
		}

		private void ReadPveCampaigns(User user, Int32 block, Int32 version, ByteReader reader)
		{
			// Campaign statuses are keyed by a 7-bit int and read into the existing dictionary
			// through the versioned reader.
			reader.ReadDictionary(user.Pve.Campaigns, ByteReaderUtils.Read7BitEncodedInt, _readCampaignStatus);
		}

		private Boolean WritePveCampaigns(User user, Int32 block, ByteWriter writer)
		{
			writer.WriteDictionary(user.Pve.Campaigns, ByteWriterUtils.Write7BitEncodedInt, _writeCampaignStatus);
			return true;
		}

		/// <summary>
		/// Entries end at id -1. An id beyond the States array is still fully read, keeping the
		/// stream aligned, but then dropped. Before version 15, Collected defaults to the level.
		/// </summary>
		private void ReadAchievements(User user, Int32 block, Int32 version, ByteReader reader)
		{
			AchievementState[] achievements = user.Achievements.States;
			while (true)
			{
				Int32 id = reader.Read7BitEncodedInt();
				if (id == -1) break;
				Int32 level = reader.Read7BitEncodedInt();
				AchievementState state = new AchievementState
				{
					Level = level,
					Value = reader.Read7BitEncodedLong(),
					Collected = version >= 15 ? reader.Read7BitEncodedInt() : level
				};
				if (id < achievements.Length)
				{
					achievements[id] = state;
				}
			}
		}

		private Boolean WriteAchievements(User user, Int32 block, ByteWriter writer)
		{
			AchievementState[] achievements = user.Achievements.States;
			// Each AchievementId code is used directly as an index into States, so every code must
			// be within the array.
			foreach (Int32 iid in EnumUtils.Codes<AchievementId>())
			{
				writer.Write7BitEncodedInt(iid);
				writer.Write7BitEncodedInt(achievements[iid].Level);
				writer.Write7BitEncodedLong(achievements[iid].Value);
				writer.Write7BitEncodedInt(achievements[iid].Collected);
			}
			writer.Write7BitEncodedInt(-1);
			return true;
		}

		/// <summary>
		/// Ids are stored one higher so that 0 can end the list. For example, statistic 0 is stored
		/// as 1. Ids beyond the array are skipped. LeagueSeason follows only from version 27.
		/// </summary>
		private void ReadStatistics(User user, Int32 block, Int32 version, ByteReader reader)
		{
			Int64[] statistics = user.Statistics.Value;
			while (true)
			{
				Int32 id = reader.Read7BitEncodedInt();
				if (id == 0) break;
				id--;
				Int64 value = reader.Read7BitEncodedLong();
				if (id < statistics.Length)
				{
					statistics[id] = value;
				}
			}
			if (version >= 27)
			{
				user.Statistics.LeagueSeason = reader.Read7BitEncodedInt();
			}
		}

		private Boolean WriteStatistics(User user, Int32 block, ByteWriter writer)
		{
			Int64[] statistics = user.Statistics.Value;
			foreach (Int32 iid in EnumUtils.Codes<StatisticId>())
			{
				writer.Write7BitEncodedInt(iid + 1);
				writer.Write7BitEncodedLong(statistics[iid]);
			}
			writer.Write7BitEncodedInt(0);
			writer.Write7BitEncodedInt(user.Statistics.LeagueSeason);
			return true;
		}

		private static void ReadChat(User user, Int32 block, Int32 version, ByteReader reader)
		{
			user.Chat.Load(false, reader);
		}

		private static Boolean WriteChat(User user, Int32 block, ByteWriter writer)
		{
			user.Chat.Save(writer);
			return true;
		}

		/// <summary>
		/// For data from any earlier version, path events are cleared after the map is read.
		/// </summary>
		private void ReadMap(User user, Int32 block, Int32 version, ByteReader reader)
		{
			_mapIo.Read(user, block, version, reader);
			if (version < Version)
			{
				user.Pve.Map.Path.Events.Clear();
			}
		}

		private void ReadQuests(User user, Int32 block, Int32 version, ByteReader reader)
		{
			_questsIo.Read(user, block, version, reader);
			// For data from any earlier version, every taken or completed quest that is neither
			// tutorial nor base helper is removed. They are collected first so the sets are not
			// changed while being enumerated.
			if (version < Version)
			{
				List<Int32> toDelete = null;
				foreach (Int32 quest in user.Pve.Quests.Taken)
				{
					if (!Quest.IsTutorial(quest) && !Quest.IsBaseHelper(quest))
					{
						Utils.CreateAndAdd(ref toDelete, quest);
					}
				}
				foreach (Int32 quest in user.Pve.Quests.Completed)
				{
					if (!Quest.IsTutorial(quest) && !Quest.IsBaseHelper(quest))
					{
						Utils.CreateAndAdd(ref toDelete, quest);
					}
				}
				if (toDelete != null)
				{
					foreach (Int32 quest in toDelete)
					{
						user.Pve.Quests.Taken.Remove(quest);
						user.Pve.Quests.Completed.Remove(quest);
					}
				}
			}
			// Unknown taken quests are only logged. They stay in the list.
			ListSet<Int32> taken = user.Pve.Quests.Taken;
			for (Int32 i = 0; i != taken.Count; ++i)
			{
				if (!user.Config.Quest.HasQuest(taken[i]))
				{
					_log.Error("User has unknown quest: {0}", taken[i]);
				}
			}
		}

		/// <summary>
		/// ActiveLayout comes first, then each layout as a position count and positions. The list
		/// ends with a count of -1. Layouts are appended to the existing list.
		/// </summary>
		private void ReadLayouts(User user, Int32 block, Int32 version, ByteReader reader)
		{
			user.City.ActiveLayout = reader.Read7BitEncodedInt();
			while (true)
			{
				Int32 size = reader.Read7BitEncodedInt();
				if (size == -1) break;
				Layout layout = new Layout();
				for (Int32 i = 0; i != size; ++i)
				{
					layout.Position.Add(reader.ReadPosition());
				}
				user.City.Layouts.Add(layout);
			}
		}

		private Boolean WriteLayouts(User user, Int32 block, ByteWriter writer)
		{
			// Returns false with nothing written when mangled.
			if (!_mangled)
			{
				writer.Write7BitEncodedInt(user.City.ActiveLayout);
				foreach (Layout layout in user.City.Layouts)
				{
					writer.Write7BitEncodedInt(layout.Position.Count);
					foreach (FVector v in layout.Position)
					{
						writer.WritePosition(v);
					}
				}
				writer.Write7BitEncodedInt(-1);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads extras for constructed buildings whose ExtraBlock matches, in Buildings order.
		/// WriteCommon uses the same filter and order, so reads and writes line up.
		/// </summary>
		private void ReadCommon(User user, Int32 block, Int32 version, ByteReader reader)
		{
			foreach (Building building in user.City.Buildings)
			{
				if (building.Constructed && building.ExtraBlock == (Int32)block)
				{
					_buildingSerialization.ReadExtra(version, reader, building);
				}
			}
		}

		private Boolean WriteCommon(User user, Int32 block, ByteWriter writer)
		{
			// Stays false when no building uses this block, telling the caller nothing was
			// written.
			Boolean data = false;
			foreach (Building building in user.City.Buildings)
			{
				if (building.Constructed && building.ExtraBlock == (Int32)block)
				{
					_buildingSerialization.WriteExtra(writer, building);
					data = true;
				}
			}
			return data;
		}
	}
}
