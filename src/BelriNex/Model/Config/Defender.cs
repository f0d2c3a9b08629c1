/*
 * Describes a defended base and moves it between a JSON layout, in-memory structs and a compact
 * binary form. FromJson builds only the layout, and FillResources then stocks its storages from
 * config. Capacity and TotalResources sum storage limits and stored amounts. DefenderIo writes
 * version 3 but can still read older streams, leaving fields newer than the stream's version at
 * defaults. Buildings use a byte-packed, zero-terminated list, while obstacles go through
 * DefenderObstacleIo.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;
namespace BelriNex.Model.Config
{
	public struct Defender
	{
		public ObjectId Id;
		public int HqLevel;
		public int League;
		public int Rating;
		public DefenderBuilding[] Buildings;
		public DefenderObstacle[] Obstacles;
		public Weapon[] ClanUnits;

		/// <summary>
		/// Sums the resources held by every building. Storages read from JSON hold nothing until
		/// FillResources runs.
		/// </summary>
		public Resources TotalResources
		{
			get
			{
				Resources result = new Resources();
				foreach (var building in Buildings)
				{
					result += building.Resources;
				}
				return result;
			}
		}
		
		/// <summary>
		/// Fills every storage to its capacity, as a layout read from JSON holds no resources.
		/// </summary>
		public void FillResources(BuildingConfig config)
		{
			foreach (var building in Buildings)
			{
				// Buildings at level 0, and levels that aren't a StorageLevel, are skipped. Every
				// other building is set to full capacity for each resource its level lists.
				var level = building.Level > 0 ? config[building.DescriptionId].Level(building.Level) as StorageLevel : null;
				if (level == null)
					continue;
				foreach (var capacity in level.Capacities)
					building.Resources[capacity.Resource] = capacity.Capacity;
			}
		}

		/// <summary>
		/// Adds up, per resource, the capacity of each storage building's current level, whatever
		/// it currently holds.
		/// </summary>
		public Resources Capacity(BuildingConfig config)
		{
			var result = new Resources();
			foreach (var building in Buildings)
			{
				var description = config[building.DescriptionId];
				var level = description.Level(building.Level) as StorageLevel;
				if (level != null)
				{
					foreach (var capacity in level.Capacities)
					{
						result[capacity.Resource] += capacity.Capacity;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Expects a root with "buildings" and "obstacles" lists. Each entry carries x, y, id and
		/// rotation, and buildings also carry level; a missing key or a wrong type throws. Id,
		/// HqLevel, League, Rating, ClanUnits and all Resources stay at their defaults.
		/// </summary>
		public static Defender FromJson(IDictionary<string, object> root)
		{
			var result = new Defender();
			var buildings = (IList<object>) root["buildings"];
			result.Buildings = new DefenderBuilding[buildings.Count];
			var i = 0;
			foreach (var item in buildings)
			{
				var building = (Dictionary<string, object>) item;
				var x = Convert.ToInt32(building["x"]);
				var y = Convert.ToInt32(building["y"]);
				result.Buildings[i] = new DefenderBuilding
				{
					DescriptionId = Convert.ToInt32(building["id"]),
					Level = Convert.ToInt32(building["level"]),
					Rotation = EnumUtils.FromString<Rotation>((string) building["rotation"]),
					Position = new FVector(x, y, true),
				};
				++i;
			}
			var obstacles = (IList<object>) root["obstacles"];
			result.Obstacles = new DefenderObstacle[obstacles.Count];
			i = 0;
			foreach (var item in obstacles)
			{
				var obstacle = (Dictionary<string, object>) item;
				var x = Convert.ToInt32(obstacle["x"]);
				var y = Convert.ToInt32(obstacle["y"]);
				result.Obstacles[i] = new DefenderObstacle
				{
					DescriptionId = Convert.ToInt32(obstacle["id"]),
					Rotation = EnumUtils.FromString<Rotation>((string) obstacle["rotation"]),
					Position = new FVector(x, y, true),
				};
				++i;
			}
			return result;
		}

		public override string ToString()
		{
			return String.Format(
				"{{Id: {0}, HqLevel: {1}, Rating: {2}, Buildings: {3}, Obstacles: {4}}}",
				Id, HqLevel, Rating, Output.Enumerable(Buildings), Output.Enumerable(Obstacles));
		}
	}
	
	public static class DefenderIo
	{
		public static object RenderDefender(this Defender info)
		{
			throw new NotSupportedException();
		}
		
		public static void WriteDefender(this ByteWriter writer, Defender info)
		{
			// ReadDefender branches on this value, so a layout change needs a new number and a
			// matching read branch.
			writer.Write7BitEncodedInt(3); // version
			ObjectIdUtils.WriteObjectId(writer, info.Id);
			writer.Write7BitEncodedInt(info.HqLevel);
			writer.Write7BitEncodedInt(info.League);
			writer.Write7BitEncodedInt(info.Rating);
			WriteDefenderBuildings(writer, info.Buildings);
			writer.WriteArray(info.Obstacles, DefenderObstacleIo.WriteDefenderObstacle);
		}
		
		public static Defender ParseDefender(this object obj)
		{
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// Each building takes five bytes: id, level, doubled X, doubled Y and a packed rotation
		/// byte. Optional 7-bit gold and steam amounts follow. A zero byte ends the list, so
		/// description ids must be non-zero, and no count is stored.
		/// </summary>
		private static void WriteDefenderBuildings(this ByteWriter writer, IEnumerable<DefenderBuilding> buildings)
		{
			if (buildings != null)
			{
				foreach (var building in buildings)
				{
					writer.WriteUInt8(building.DescriptionId);
					writer.WriteUInt8(building.Level);
					// Doubling keeps half-cell positions in a single byte: X 12.5 is stored as 25
					// and read back as 25/2.
					writer.WriteUInt8((building.Position.X * 2).IntValue);
					writer.WriteUInt8((building.Position.Y * 2).IntValue);
					// The low bits carry rotation and the higher bits carry flags. Bits 8 and 16
					// are cleared here and reused to mark whether gold and steam amounts follow.
					var rotation = ((int) building.Rotation | (int) building.Flags) & ~(8 | 16);
					if (building.Resources.Gold != 0)
					{
						rotation |= 8;
					}
					if (building.Resources.Steam != 0)
					{
						rotation |= 16;
					}
					writer.WriteUInt8(rotation);
					if (building.Resources.Gold != 0)
					{
						writer.Write7BitEncodedInt((int) building.Resources.Gold);
					}
					if (building.Resources.Steam != 0)
					{
						writer.Write7BitEncodedInt((int) building.Resources.Steam);
					}
				}
			}
			writer.WriteUInt8(0);
		}
		
		public static Defender ReadDefender(this ByteReader reader)
		{
			// Version 0 has no HqLevel, League or obstacles; version 1 adds HqLevel, 2 adds
			// obstacles and 3 adds League. ClanUnits are not read here, so they stay null.
			var version = reader.Read7BitEncodedInt();
			return new Defender
			{
				Id = ObjectIdUtils.ReadObjectId(reader),
				HqLevel = version >= 1 ? reader.Read7BitEncodedInt() : 0,
				League = version >= 3 ? reader.Read7BitEncodedInt() : 0,
				Rating = reader.Read7BitEncodedInt(),
				Buildings = ReadDefenderBuildings(reader),
				Obstacles = version >= 2 ? reader.ReadArray(DefenderObstacleIo.ReadDefenderObstacle) : new DefenderObstacle[0],
			};
		}
		
		private static DefenderBuilding[] ReadDefenderBuildings(this ByteReader reader)
		{
			var result = new List<DefenderBuilding>();
			while (true)
			{
				var descriptionId = reader.ReadUInt8();
				if (descriptionId == 0)
				{
					break;
				}
				var building = new DefenderBuilding
				{
					DescriptionId = descriptionId,
					Level = reader.ReadUInt8(),
					Position = {X = (FInt) (int) reader.ReadUInt8()/2, Y = (FInt) (int) reader.ReadUInt8()/2},
				};
				var rotation = reader.ReadUInt8();
				// Rotation takes the low two bits. Flags keeps every other bit, including the 8
				// and 16 resource markers, which WriteDefenderBuildings clears again before
				// writing.
				building.Rotation = (Rotation) (rotation & 3);
				building.Flags = (DefenderBuildingFlags) (rotation & ~3);
				if ((rotation & 8) != 0)
				{
					building.Resources.Gold = (CryptoInt) reader.Read7BitEncodedInt();
				}
				if ((rotation & 16) != 0)
				{
					building.Resources.Steam = (CryptoInt) reader.Read7BitEncodedInt();
				}
				result.Add(building);
			}
			return result.ToArray();
		}
	}
}
