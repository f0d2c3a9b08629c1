/*
 * Converts game configuration objects to and from a binary stream, with a Read method and a Write
 * method per type that walk the same fields in the same order. Composite configs are handled by
 * nesting. A top-level reader such as ReadPveConfig calls ReadPveMapConfig, which hands
 * ReadArrayMapCell and then ReadMapCell to ByteReaderUtils.ReadArray as element readers. Writers
 * mirror this through ByteWriter.WriteArray, WriteList, WriteDictionary and WriteEnumerable.
 * Shared leaf types such as Cost, Resources, FInt, FVector and Vector are handed to their own Io
 * helpers. The constructor fills three Type-keyed delegate tables by reflection, which GetRead,
 * GetReadUpdate and GetWrite return, giving null for any type without an entry.
 */
using System;
using System.Collections.Generic;

using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Common.Net.RPC;

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Builds the three lookup tables behind GetReadUpdate, GetRead and GetWrite, all eagerly,
        /// so every reflective lookup runs here. If a registered method is renamed or its
        /// parameters change, GetMethod yields null and Delegate.CreateDelegate throws during
        /// construction rather than at first use. Each instance gets its own tables, but every
        /// delegate in them is bound to the same static method, so instances behave identically.
        /// </summary>
        public ConfigIo() {
            this.InitReadUpdate();
            this.InitRead();
            this.InitWrite();
        }
        /// <summary>
        /// Allocates a new level and reads three integers in the fixed order Value, Gems, Exp. The
        /// stream carries no field names, so this order must match WriteAchievementLevel exactly.
        /// For example, a level written as Value 5, Gems 10, Exp 200 reads back as those numbers
        /// only while both sides keep this order; swapping two lines here would put the Gems number
        /// into Value without raising any error.
        /// </summary>
        public static BelriNex.Model.Config.AchievementLevel ReadAchievementLevel(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.AchievementLevel result = new BelriNex.Model.Config.AchievementLevel();
            result.Value = data.Read7BitEncodedInt();
            result.Gems = data.Read7BitEncodedInt();
            result.Exp = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Wraps ReadArray in the one-argument reader shape so that it can itself be passed as an
        /// element reader. ReadAchievementConfig uses it for the inner rows of a jagged array, and
        /// each call consumes one complete row, element by element, through ReadAchievementLevel.
        /// </summary>
        public static BelriNex.Model.Config.AchievementLevel[] ReadArrayAchievementLevel(global::Common.Nexus.ByteReader data) {
            return global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.AchievementLevel>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadAchievementLevel);
        }
        /// <summary>
        /// Fills an existing AchievementConfig instead of allocating one; this is the delegate
        /// registered for AchievementConfig in the read-update table. Achievements is an array of
        /// arrays: the outer ReadArray calls ReadArrayAchievementLevel once per row. For instance,
        /// two rows holding 3 and 1 levels are read as an outer array of 2 items, whose items are
        /// arrays of 3 and 1 levels, each level being three integers. Only the Achievements
        /// property is assigned, and it is replaced by the newly read array.
        /// </summary>
        public static void ReadAchievementConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.AchievementConfig result) {
            result.Achievements = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.AchievementLevel[]>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadArrayAchievementLevel);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Mirror of ReadAchievementLevel, writing Value, Gems and Exp through Write7BitEncodedInt
        /// in the same order. A field added to AchievementLevel has to be inserted at the same
        /// position here and in the reader, otherwise data written by one side is misread by the
        /// other from that point on.
        /// </summary>
        public static void WriteAchievementLevel(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.AchievementLevel value) {
            data.Write7BitEncodedInt(value.Value);
            data.Write7BitEncodedInt(value.Gems);
            data.Write7BitEncodedInt(value.Exp);
        }
        /// <summary>
        /// Writes one row of levels by handing each element to WriteAchievementLevel. It is
        /// registered in the write table under AchievementLevel[] and serves as the element writer
        /// for the outer array in WriteAchievementConfig.
        /// </summary>
        public static void WriteArrayAchievementLevel(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.AchievementLevel[] value) {
            data.WriteArray<BelriNex.Model.Config.AchievementLevel>(value, BelriNex.Common.Net.RPC.ConfigIo.WriteAchievementLevel);
        }
        /// <summary>
        /// Writes the jagged Achievements array: the outer WriteArray walks the rows and calls
        /// WriteArrayAchievementLevel per row, which walks that row's levels. The output can be
        /// read only by ReadAchievementConfig, whose ReadArray calls nest the same two levels deep.
        /// </summary>
        public static void WriteAchievementConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.AchievementConfig value) {
            data.WriteArray<BelriNex.Model.Config.AchievementLevel[]>(value.Achievements, BelriNex.Common.Net.RPC.ConfigIo.WriteArrayAchievementLevel);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Forwards to BuildingDescriptionIo, so the field layout of a building description lives
        /// there and not in this class. The wrapper supplies a one-argument reader that
        /// ReadBuildingConfig can pass to ReadArray. BuildingDescription has no entry in the read
        /// table, so GetRead for it returns null.
        /// </summary>
        public static BelriNex.Model.Config.BuildingDescription ReadBuildingDescription(global::Common.Nexus.ByteReader data) {
            return BelriNex.Model.Config.BuildingDescriptionIo.ReadBuildingDescription(data);
        }
        /// <summary>
        /// Allocates an ImmediateCost and reads a duration followed by an integer price. The
        /// duration format belongs to ByteReaderUtils.ReadTimeSpan, and WriteImmediateCost uses the
        /// paired ByteWriterUtils.WriteTimeSpan, so the two helpers must keep agreeing for costs to
        /// round-trip.
        /// </summary>
        public static BelriNex.Model.Config.ImmediateCost ReadImmediateCost(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ImmediateCost result = new BelriNex.Model.Config.ImmediateCost();
            result.Time = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Price = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Populates a BuildingConfig in place, consuming seven values in order: the descriptions
        /// array, the city size, the initial resources, the immediate-cost array, the builder-cost
        /// integer array, the clan bunker position and the editor flag. Each value starts exactly
        /// where the previous one ended. A change in the encoded length of any earlier value, such
        /// as an extra field inside BuildingDescriptionIo, therefore shifts every field after it.
        /// WriteBuildingConfig emits exactly this sequence.
        /// </summary>
        public static void ReadBuildingConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.BuildingConfig result) {
            result.Descriptions = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.BuildingDescription>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadBuildingDescription);
            result.CitySize = global::Common.Geometry.FSizeIo.ReadFSize(data);
            result.InitialResources = BelriNex.Model.Types.ResourcesIo.ReadResources(data);
            result.ImmediateCosts = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ImmediateCost>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadImmediateCost);
            // Reads the whole integer array in one call, unlike the element-by-element ReadArray
            // calls around it; the write side uses the paired WriteInt32SWithLen.
            result.BuilderCosts = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.ClanBunkerPosition = global::Common.Geometry.FVectorIo.ReadFVector(data);
            result.Editor = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Delegates to BuildingDescriptionIo so that reading and writing building descriptions
        /// share one layout defined outside this class. It is registered under BuildingDescription
        /// in the write table and is the element writer for the descriptions array.
        /// </summary>
        public static void WriteBuildingDescription(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.BuildingDescription value) {
            BelriNex.Model.Config.BuildingDescriptionIo.WriteBuildingDescription(data, value);
        }
        /// <summary>
        /// Writes Time before Price, the order ReadImmediateCost expects, using the writer-side
        /// TimeSpan helper paired with the reader's.
        /// </summary>
        public static void WriteImmediateCost(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ImmediateCost value) {
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.Time);
            data.Write7BitEncodedInt(value.Price);
        }
        /// <summary>
        /// Emits the seven values in the same order that ReadBuildingConfig consumes them. Nothing
        /// in the stream marks where one field ends, so reordering these lines, or inserting a
        /// field here without doing the same on the read side, corrupts every value after the point
        /// of change.
        /// </summary>
        public static void WriteBuildingConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.BuildingConfig value) {
            data.WriteArray<BelriNex.Model.Config.BuildingDescription>(value.Descriptions, BelriNex.Common.Net.RPC.ConfigIo.WriteBuildingDescription);
            global::Common.Geometry.FSizeIo.WriteFSize(data, value.CitySize);
            BelriNex.Model.Types.ResourcesIo.WriteResources(data, value.InitialResources);
            data.WriteArray<BelriNex.Model.Config.ImmediateCost>(value.ImmediateCosts, BelriNex.Common.Net.RPC.ConfigIo.WriteImmediateCost);
            data.WriteInt32SWithLen(value.BuilderCosts);
            global::Common.Geometry.FVectorIo.WriteFVector(data, value.ClanBunkerPosition);
            data.WriteBool(value.Editor);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Creates and fills a CampaignLevel from five values: Id, Name, the defender through
        /// DefenderIo, the resources through ResourcesIo, and the parent numbers as an integer
        /// array. Campaign, ObstacleDescription, Quest, SpellDescription and UnitDescription all
        /// read Id and Name last, but here they come first, and WriteCampaignLevel follows the same
        /// order. This overload is the element reader that ReadCampaign passes to ReadArray, and it
        /// is the one registered in the read table.
        /// </summary>
        public static BelriNex.Model.Config.CampaignLevel ReadCampaignLevel(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.CampaignLevel result = new BelriNex.Model.Config.CampaignLevel();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Defender = BelriNex.Model.Config.DefenderIo.ReadDefender(data);
            result.Resources = BelriNex.Model.Types.ResourcesIo.ReadResources(data);
            result.Parents = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            return result;
        }
        /// <summary>
        /// Same field sequence as the overload above, but writes into an existing object; this is
        /// the one registered for CampaignLevel in the read-update table. If a read throws partway,
        /// the fields assigned before the failure keep their new values and the rest keep their old
        /// ones, so the object can be left half-updated. Both overloads must be edited together
        /// whenever the layout changes.
        /// </summary>
        public static void ReadCampaignLevel(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.CampaignLevel result) {
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Defender = BelriNex.Model.Config.DefenderIo.ReadDefender(data);
            result.Resources = BelriNex.Model.Types.ResourcesIo.ReadResources(data);
            result.Parents = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
        }
        /// <summary>
        /// Reads the levels array first, then RequireQuest, Id and Name. For a campaign with two
        /// levels, the stream holds the two level records one after another, each in CampaignLevel
        /// order, followed by the three remaining values. The campaign's own Id is therefore only
        /// available after all of its levels have been consumed.
        /// </summary>
        public static BelriNex.Model.Config.Campaign ReadCampaign(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.Campaign result = new BelriNex.Model.Config.Campaign();
            result.Levels = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.CampaignLevel>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadCampaignLevel);
            result.RequireQuest = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }
        /// <summary>
        /// In-place variant used by the read-update table. Levels is replaced by a newly read
        /// array, not merged into the previous one, and the three scalar fields follow it in the
        /// same order as in the returning overload.
        /// </summary>
        public static void ReadCampaign(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.Campaign result) {
            result.Levels = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.CampaignLevel>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadCampaignLevel);
            result.RequireQuest = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }
        /// <summary>
        /// Assigns Descriptions a newly read array of campaigns. Each campaign is built by the
        /// one-argument ReadCampaign, which in turn reads its levels through ReadCampaignLevel, so
        /// one call descends three levels of nesting.
        /// </summary>
        public static void ReadCampaignConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.CampaignConfig result) {
            result.Descriptions = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.Campaign>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadCampaign);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes Id, Name, the defender, the resources and the parent numbers, the order both
        /// ReadCampaignLevel overloads expect; the defender and resources layouts are owned by
        /// DefenderIo and ResourcesIo.
        /// </summary>
        public static void WriteCampaignLevel(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.CampaignLevel value) {
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
            BelriNex.Model.Config.DefenderIo.WriteDefender(data, value.Defender);
            BelriNex.Model.Types.ResourcesIo.WriteResources(data, value.Resources);
            data.WriteInt32SWithLen(value.Parents);
        }
        /// <summary>
        /// Writes the levels array before the campaign's own RequireQuest, Id and Name, matching
        /// ReadCampaign; each level goes through WriteCampaignLevel.
        /// </summary>
        public static void WriteCampaign(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.Campaign value) {
            data.WriteArray<BelriNex.Model.Config.CampaignLevel>(value.Levels, BelriNex.Common.Net.RPC.ConfigIo.WriteCampaignLevel);
            data.Write7BitEncodedInt(value.RequireQuest);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }
        /// <summary>
        /// Writes the campaigns array, each element through WriteCampaign, giving the same
        /// three-level nesting that ReadCampaignConfig unwinds.
        /// </summary>
        public static void WriteCampaignConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.CampaignConfig value) {
            data.WriteArray<BelriNex.Model.Config.Campaign>(value.Descriptions, BelriNex.Common.Net.RPC.ConfigIo.WriteCampaign);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Fills MiscConfig, whose only field read here is the clan cost, through CostIo. There is
        /// no returning overload, so MiscConfig is found through GetReadUpdate but not through
        /// GetRead.
        /// </summary>
        public static void ReadMiscConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.MiscConfig result) {
            result.ClanCost = BelriNex.Model.Types.CostIo.ReadCost(data);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes the single Cost value through CostIo, the counterpart of ReadMiscConfig.
        /// </summary>
        public static void WriteMiscConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.MiscConfig value) {
            BelriNex.Model.Types.CostIo.WriteCost(data, value.ClanCost);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Allocates a reward and reads Count, Probability and HqLevel as integers. No range check
        /// is applied here; whatever integers the stream holds are stored unchanged.
        /// </summary>
        public static BelriNex.Model.Config.ObstacleReward ReadObstacleReward(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ObstacleReward result = new BelriNex.Model.Config.ObstacleReward();
            result.Count = data.Read7BitEncodedInt();
            result.Probability = data.Read7BitEncodedInt();
            result.HqLevel = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Reads Width and Height as FInt values, then the collect cost, the collect time, the
        /// reward resource, Group, Weight, the rewards array, and finally Id and Name. The reward
        /// resource arrives as an integer cast to ResourceId. C# enum casts do not validate, so a
        /// number that matches no ResourceId member is kept as is rather than rejected.
        /// </summary>
        public static BelriNex.Model.Config.ObstacleDescription ReadObstacleDescription(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ObstacleDescription result = new BelriNex.Model.Config.ObstacleDescription();
            result.Width = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.Height = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.CollectCost = BelriNex.Model.Types.CostIo.ReadCost(data);
            result.CollectTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.RewardResource = ((BelriNex.Model.Types.ResourceId)data.Read7BitEncodedInt());
            result.Group = data.Read7BitEncodedInt();
            result.Weight = data.Read7BitEncodedInt();
            result.Rewards = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ObstacleReward>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadObstacleReward);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }
        /// <summary>
        /// In-place counterpart used by the read-update table. Rewards is replaced with a newly
        /// read array; the array object previously held by result is not modified.
        /// </summary>
        public static void ReadObstacleDescription(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.ObstacleDescription result) {
            result.Width = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.Height = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.CollectCost = BelriNex.Model.Types.CostIo.ReadCost(data);
            result.CollectTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.RewardResource = ((BelriNex.Model.Types.ResourceId)data.Read7BitEncodedInt());
            result.Group = data.Read7BitEncodedInt();
            result.Weight = data.Read7BitEncodedInt();
            result.Rewards = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ObstacleReward>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadObstacleReward);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }
        /// <summary>
        /// Reads three durations (Min, Max, Inc) followed by the integer Total. It only has a
        /// returning form and is reused for the generation block of both obstacle groups and PvE
        /// map areas, so changing its layout changes both of those formats at once.
        /// </summary>
        public static BelriNex.Model.Config.GenerationConfig ReadGenerationConfig(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.GenerationConfig result = new BelriNex.Model.Config.GenerationConfig();
            result.Min = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Max = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Inc = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Total = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Reads the nested generation block through ReadGenerationConfig before the integer
        /// Initial, so the generation block's four values precede Initial in the stream.
        /// </summary>
        public static BelriNex.Model.Config.ObstacleGroupConfig ReadObstacleGroupConfig(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ObstacleGroupConfig result = new BelriNex.Model.Config.ObstacleGroupConfig();
            result.Generation = BelriNex.Common.Net.RPC.ConfigIo.ReadGenerationConfig(data);
            result.Initial = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Reads Description as a plain integer followed by an FVector position. The Description
        /// number is stored as read, with no lookup or validation against other data here.
        /// </summary>
        public static BelriNex.Model.Config.InitialObstacle ReadInitialObstacle(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.InitialObstacle result = new BelriNex.Model.Config.InitialObstacle();
            result.Description = data.Read7BitEncodedInt();
            result.Position = global::Common.Geometry.FVectorIo.ReadFVector(data);
            return result;
        }
        /// <summary>
        /// Fills ObstacleConfig with three arrays in order: descriptions, group configs and initial
        /// obstacles. Each array is fully consumed before the next begins, so the next array starts
        /// exactly where ReadArray stopped reading the previous one.
        /// </summary>
        public static void ReadObstacleConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.ObstacleConfig result) {
            result.Descriptions = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ObstacleDescription>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadObstacleDescription);
            result.Groups = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ObstacleGroupConfig>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadObstacleGroupConfig);
            result.InitialObstacles = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.InitialObstacle>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadInitialObstacle);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes Count, Probability and HqLevel in the order ReadObstacleReward reads them.
        /// </summary>
        public static void WriteObstacleReward(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ObstacleReward value) {
            data.Write7BitEncodedInt(value.Count);
            data.Write7BitEncodedInt(value.Probability);
            data.Write7BitEncodedInt(value.HqLevel);
        }
        /// <summary>
        /// Mirrors ReadObstacleDescription field for field. RewardResource is cast to int before
        /// writing, so the enum is stored only as its numeric value; renumbering ResourceId members
        /// would change how already written data is interpreted.
        /// </summary>
        public static void WriteObstacleDescription(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ObstacleDescription value) {
            global::Common.Geometry.FIntIo.WriteFInt(data, value.Width);
            global::Common.Geometry.FIntIo.WriteFInt(data, value.Height);
            BelriNex.Model.Types.CostIo.WriteCost(data, value.CollectCost);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.CollectTime);
            data.Write7BitEncodedInt(((int)(value.RewardResource)));
            data.Write7BitEncodedInt(value.Group);
            data.Write7BitEncodedInt(value.Weight);
            data.WriteArray<BelriNex.Model.Config.ObstacleReward>(value.Rewards, BelriNex.Common.Net.RPC.ConfigIo.WriteObstacleReward);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }
        /// <summary>
        /// Writes Min, Max and Inc as TimeSpans, then Total. Like its reader, it is shared by
        /// obstacle groups and PvE map areas.
        /// </summary>
        public static void WriteGenerationConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.GenerationConfig value) {
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.Min);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.Max);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.Inc);
            data.Write7BitEncodedInt(value.Total);
        }
        /// <summary>
        /// Writes the nested generation block through WriteGenerationConfig before Initial,
        /// matching ReadObstacleGroupConfig.
        /// </summary>
        public static void WriteObstacleGroupConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ObstacleGroupConfig value) {
            BelriNex.Common.Net.RPC.ConfigIo.WriteGenerationConfig(data, value.Generation);
            data.Write7BitEncodedInt(value.Initial);
        }
        /// <summary>
        /// Writes the Description number and then the position, the order ReadInitialObstacle
        /// expects.
        /// </summary>
        public static void WriteInitialObstacle(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.InitialObstacle value) {
            data.Write7BitEncodedInt(value.Description);
            global::Common.Geometry.FVectorIo.WriteFVector(data, value.Position);
        }
        /// <summary>
        /// Writes the three obstacle arrays in the same order ReadObstacleConfig reads them, each
        /// element through its own writer in this class.
        /// </summary>
        public static void WriteObstacleConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ObstacleConfig value) {
            data.WriteArray<BelriNex.Model.Config.ObstacleDescription>(value.Descriptions, BelriNex.Common.Net.RPC.ConfigIo.WriteObstacleDescription);
            data.WriteArray<BelriNex.Model.Config.ObstacleGroupConfig>(value.Groups, BelriNex.Common.Net.RPC.ConfigIo.WriteObstacleGroupConfig);
            data.WriteArray<BelriNex.Model.Config.InitialObstacle>(value.InitialObstacles, BelriNex.Common.Net.RPC.ConfigIo.WriteInitialObstacle);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Wraps VectorIo.ReadVector so that a one-argument Vector reader exists in this class;
        /// ReadQuest and ReadPveMapArea pass it to ReadArray. Vector has no entry in the read
        /// table, so GetRead for it returns null.
        /// </summary>
        public static Vector ReadVector(global::Common.Nexus.ByteReader data) {
            return global::Common.Geometry.VectorIo.ReadVector(data);
        }
        /// <summary>
        /// Allocates an item and reads three strings (Npc, Text, StatId), then the Dark flag
        /// through ByteReaderUtils.ReadBool.
        /// </summary>
        public static BelriNex.Model.Config.DialogItem ReadDialogItem(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.DialogItem result = new BelriNex.Model.Config.DialogItem();
            result.Npc = data.ReadString();
            result.Text = data.ReadString();
            result.StatId = data.ReadString();
            result.Dark = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
            return result;
        }
        /// <summary>
        /// In-place form registered for DialogItem in the read-update table; keep its field order
        /// in step with the returning overload above and with WriteDialogItem.
        /// </summary>
        public static void ReadDialogItem(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.DialogItem result) {
            result.Npc = data.ReadString();
            result.Text = data.ReadString();
            result.StatId = data.ReadString();
            result.Dark = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
        }
        /// <summary>
        /// Reads the items with ReadList rather than ReadArray, and WriteDialog uses the paired
        /// WriteList, so the two collection helpers must keep agreeing. Quest reads three dialogs
        /// with this method, separated by other fields.
        /// </summary>
        public static BelriNex.Model.Config.Dialog ReadDialog(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.Dialog result = new BelriNex.Model.Config.Dialog();
            result.Items = global::Common.Nexus.ByteReaderUtils.ReadList<BelriNex.Model.Config.DialogItem>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadDialogItem);
            return result;
        }
        /// <summary>
        /// Reads fourteen fields in a fixed order: start condition, points, start action, complete
        /// condition, icon, start dialogue, end dialogue, reward resources, reward type, extra
        /// dialog, extra data, descendants, Id and Name. StartCondition, StartAction and
        /// CompleteCondition all go through QuestConditionIo.ReadIQuestCondition, so their concrete
        /// types and layout are decided there. RewardType is an unvalidated int-to-enum cast.
        /// </summary>
        public static BelriNex.Model.Config.Quest ReadQuest(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.Quest result = new BelriNex.Model.Config.Quest();
            result.StartCondition = BelriNex.Model.Config.QuestConditionIo.ReadIQuestCondition(data);
            result.Points = global::Common.Nexus.ByteReaderUtils.ReadArray<Vector>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadVector);
            result.StartAction = BelriNex.Model.Config.QuestConditionIo.ReadIQuestCondition(data);
            result.CompleteCondition = BelriNex.Model.Config.QuestConditionIo.ReadIQuestCondition(data);
            result.Icon = data.ReadString();
            result.StartDialogue = BelriNex.Common.Net.RPC.ConfigIo.ReadDialog(data);
            result.EndDialogue = BelriNex.Common.Net.RPC.ConfigIo.ReadDialog(data);
            result.Reward = BelriNex.Model.Types.ResourcesIo.ReadResources(data);
            result.RewardType = ((BelriNex.Model.Config.RewardType)data.Read7BitEncodedInt());
            result.ExtraDialog = BelriNex.Common.Net.RPC.ConfigIo.ReadDialog(data);
            result.ExtraData = data.ReadString();
            result.Descendants = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }
        /// <summary>
        /// In-place variant registered for Quest in the read-update table. Every property,
        /// including the three dialogs, is replaced with newly read objects rather than updated in
        /// place.
        /// </summary>
        public static void ReadQuest(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.Quest result) {
            result.StartCondition = BelriNex.Model.Config.QuestConditionIo.ReadIQuestCondition(data);
            result.Points = global::Common.Nexus.ByteReaderUtils.ReadArray<Vector>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadVector);
            result.StartAction = BelriNex.Model.Config.QuestConditionIo.ReadIQuestCondition(data);
            result.CompleteCondition = BelriNex.Model.Config.QuestConditionIo.ReadIQuestCondition(data);
            result.Icon = data.ReadString();
            result.StartDialogue = BelriNex.Common.Net.RPC.ConfigIo.ReadDialog(data);
            result.EndDialogue = BelriNex.Common.Net.RPC.ConfigIo.ReadDialog(data);
            result.Reward = BelriNex.Model.Types.ResourcesIo.ReadResources(data);
            result.RewardType = ((BelriNex.Model.Config.RewardType)data.Read7BitEncodedInt());
            result.ExtraDialog = BelriNex.Common.Net.RPC.ConfigIo.ReadDialog(data);
            result.ExtraData = data.ReadString();
            result.Descendants = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }
        /// <summary>
        /// Reads the quest array and then TutorialVersion. Because TutorialVersion comes after
        /// every quest record, it cannot be reached without consuming all quests first.
        /// </summary>
        public static void ReadQuestConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.QuestConfig result) {
            result.Quests = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.Quest>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadQuest);
            result.TutorialVersion = data.Read7BitEncodedInt();
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Forwards to VectorIo. It is registered in the write table under Vector and is the
        /// element writer for quest points and PvE area cells.
        /// </summary>
        public static void WriteVector(global::Common.Nexus.ByteWriter data, Vector value) {
            global::Common.Geometry.VectorIo.WriteVector(data, value);
        }
        /// <summary>
        /// Writes the three strings and the flag in the order ReadDialogItem reads them.
        /// </summary>
        public static void WriteDialogItem(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.DialogItem value) {
            data.WriteString(value.Npc);
            data.WriteString(value.Text);
            data.WriteString(value.StatId);
            data.WriteBool(value.Dark);
        }
        /// <summary>
        /// Writes the items through WriteList, matching ReadDialog's ReadList.
        /// </summary>
        public static void WriteDialog(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.Dialog value) {
            data.WriteList<BelriNex.Model.Config.DialogItem>(value.Items, BelriNex.Common.Net.RPC.ConfigIo.WriteDialogItem);
        }
        /// <summary>
        /// Writes the fourteen quest fields in the same order as ReadQuest. The three condition
        /// fields go through QuestConditionIo.WriteIQuestCondition, and RewardType is written as
        /// its integer value.
        /// </summary>
        public static void WriteQuest(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.Quest value) {
            BelriNex.Model.Config.QuestConditionIo.WriteIQuestCondition(data, value.StartCondition);
            data.WriteArray<Vector>(value.Points, BelriNex.Common.Net.RPC.ConfigIo.WriteVector);
            BelriNex.Model.Config.QuestConditionIo.WriteIQuestCondition(data, value.StartAction);
            BelriNex.Model.Config.QuestConditionIo.WriteIQuestCondition(data, value.CompleteCondition);
            data.WriteString(value.Icon);
            BelriNex.Common.Net.RPC.ConfigIo.WriteDialog(data, value.StartDialogue);
            BelriNex.Common.Net.RPC.ConfigIo.WriteDialog(data, value.EndDialogue);
            BelriNex.Model.Types.ResourcesIo.WriteResources(data, value.Reward);
            data.Write7BitEncodedInt(((int)(value.RewardType)));
            BelriNex.Common.Net.RPC.ConfigIo.WriteDialog(data, value.ExtraDialog);
            data.WriteString(value.ExtraData);
            data.WriteInt32SWithLen(value.Descendants);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }
        /// <summary>
        /// Writes every quest before TutorialVersion, matching ReadQuestConfig.
        /// </summary>
        public static void WriteQuestConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.QuestConfig value) {
            data.WriteArray<BelriNex.Model.Config.Quest>(value.Quests, BelriNex.Common.Net.RPC.ConfigIo.WriteQuest);
            data.Write7BitEncodedInt(value.TutorialVersion);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Allocates a cell and reads the sail and explore durations, the Isle flag and the cell
        /// content. Content is read through CellContentIo.ReadICellContent, whose layout is defined
        /// there.
        /// </summary>
        public static BelriNex.Model.Config.MapCell ReadMapCell(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.MapCell result = new BelriNex.Model.Config.MapCell();
            result.SailTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.ExploreTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Isle = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
            result.Content = BelriNex.Model.Config.CellContentIo.ReadICellContent(data);
            return result;
        }
        /// <summary>
        /// Reads one row of cells; ReadPveMapConfig passes it to ReadArray to build the two-level
        /// Cells array.
        /// </summary>
        public static BelriNex.Model.Config.MapCell[] ReadArrayMapCell(global::Common.Nexus.ByteReader data) {
            return global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.MapCell>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadMapCell);
        }
        /// <summary>
        /// One-argument wrapper around Read7BitEncodedInt, so that an int reader can serve as a
        /// dictionary key reader or as both halves of a key-value pair. int has no entry in the
        /// read table, so GetRead for int returns null.
        /// </summary>
        public static int ReadInt32(global::Common.Nexus.ByteReader data) {
            return data.Read7BitEncodedInt();
        }
        /// <summary>
        /// Allocates an area and reads a generation block, the array of cell vectors and the
        /// Monsters integer array. The generation block has the same layout obstacle groups use,
        /// since both go through ReadGenerationConfig.
        /// </summary>
        public static BelriNex.Model.Config.PveMapArea ReadPveMapArea(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.PveMapArea result = new BelriNex.Model.Config.PveMapArea();
            result.Generation = BelriNex.Common.Net.RPC.ConfigIo.ReadGenerationConfig(data);
            result.Cells = global::Common.Nexus.ByteReaderUtils.ReadArray<Vector>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadVector);
            result.Monsters = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            return result;
        }
        /// <summary>
        /// In-place variant registered under PveMapArea in the read-update table; the dictionary in
        /// ReadPveMapConfig uses the returning overload above instead.
        /// </summary>
        public static void ReadPveMapArea(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.PveMapArea result) {
            result.Generation = BelriNex.Common.Net.RPC.ConfigIo.ReadGenerationConfig(data);
            result.Cells = global::Common.Nexus.ByteReaderUtils.ReadArray<Vector>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadVector);
            result.Monsters = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
        }
        /// <summary>
        /// Reads Percent and Value as two plain integers.
        /// </summary>
        public static BelriNex.Model.Config.PveSpeedDrop ReadPveSpeedDrop(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.PveSpeedDrop result = new BelriNex.Model.Config.PveSpeedDrop();
            result.Percent = data.Read7BitEncodedInt();
            result.Value = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Reads the cell grid as an array of rows, the areas as a dictionary from integer key to
        /// PveMapArea, the Hq vector, the collect interval and the speed-drop array. Dictionary
        /// keys go through ReadInt32 and values through the returning ReadPveMapArea. For a grid of
        /// 2 rows with 3 cells each, the stream holds the outer array of 2 entries, each an inner
        /// array of 3 MapCell records, before the first area begins.
        /// </summary>
        public static BelriNex.Model.Config.PveMapConfig ReadPveMapConfig(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.PveMapConfig result = new BelriNex.Model.Config.PveMapConfig();
            result.Cells = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.MapCell[]>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadArrayMapCell);
            result.Areas = global::Common.Nexus.ByteReaderUtils.ReadDictionary<int, BelriNex.Model.Config.PveMapArea>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadInt32, BelriNex.Common.Net.RPC.ConfigIo.ReadPveMapArea);
            result.Hq = global::Common.Geometry.VectorIo.ReadVector(data);
            result.CollectInterval = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.SpeedDrop = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.PveSpeedDrop>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadPveSpeedDrop);
            return result;
        }
        /// <summary>
        /// In-place variant with the same sequence; within this class it is referenced only by the
        /// read-update table, since ReadPveConfig uses the returning overload.
        /// </summary>
        public static void ReadPveMapConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.PveMapConfig result) {
            result.Cells = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.MapCell[]>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadArrayMapCell);
            result.Areas = global::Common.Nexus.ByteReaderUtils.ReadDictionary<int, BelriNex.Model.Config.PveMapArea>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadInt32, BelriNex.Common.Net.RPC.ConfigIo.ReadPveMapArea);
            result.Hq = global::Common.Geometry.VectorIo.ReadVector(data);
            result.CollectInterval = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.SpeedDrop = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.PveSpeedDrop>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadPveSpeedDrop);
        }
        /// <summary>
        /// Allocates a monster and reads Id and Name first, then Power, FightTime, the
        /// Vulnerability integer array and the Reward resources.
        /// </summary>
        public static BelriNex.Model.Config.PveMonster ReadPveMonster(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.PveMonster result = new BelriNex.Model.Config.PveMonster();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Power = data.Read7BitEncodedInt();
            result.FightTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Vulnerability = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.Reward = BelriNex.Model.Types.ResourcesIo.ReadResources(data);
            return result;
        }
        /// <summary>
        /// In-place variant registered under PveMonster in the read-update table; keep it in step
        /// with the overload above and with WritePveMonster.
        /// </summary>
        public static void ReadPveMonster(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.PveMonster result) {
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Power = data.Read7BitEncodedInt();
            result.FightTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Vulnerability = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.Reward = BelriNex.Model.Types.ResourcesIo.ReadResources(data);
        }
        /// <summary>
        /// Reads one pair as two integers, key first, using ReadInt32 for both halves; it is the
        /// element reader for RewardCount.
        /// </summary>
        public static KeyValuePair<int, int> ReadKeyValuePairInt32Int32(global::Common.Nexus.ByteReader data) {
            return global::Common.Nexus.ByteReaderUtils.ReadKeyValuePair<int, int>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadInt32, BelriNex.Common.Net.RPC.ConfigIo.ReadInt32);
        }
        /// <summary>
        /// Reads the monster array, then three integer multipliers (VulnerabilityMultiplier,
        /// LoseMultiplier, VulnerabilityLoseMultiplier), then RewardCount. RewardCount is read as
        /// an array of key-value pairs rather than a dictionary, so repeated keys stay as separate
        /// entries in stream order.
        /// </summary>
        public static BelriNex.Model.Config.PveMonsterConfig ReadPveMonsterConfig(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.PveMonsterConfig result = new BelriNex.Model.Config.PveMonsterConfig();
            result.Monsters = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.PveMonster>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadPveMonster);
            result.VulnerabilityMultiplier = data.Read7BitEncodedInt();
            result.LoseMultiplier = data.Read7BitEncodedInt();
            result.VulnerabilityLoseMultiplier = data.Read7BitEncodedInt();
            result.RewardCount = global::Common.Nexus.ByteReaderUtils.ReadArray<KeyValuePair<int, int>>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadKeyValuePairInt32Int32);
            return result;
        }
        /// <summary>
        /// In-place variant registered in the read-update table; ReadPveConfig uses the returning
        /// overload above.
        /// </summary>
        public static void ReadPveMonsterConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.PveMonsterConfig result) {
            result.Monsters = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.PveMonster>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadPveMonster);
            result.VulnerabilityMultiplier = data.Read7BitEncodedInt();
            result.LoseMultiplier = data.Read7BitEncodedInt();
            result.VulnerabilityLoseMultiplier = data.Read7BitEncodedInt();
            result.RewardCount = global::Common.Nexus.ByteReaderUtils.ReadArray<KeyValuePair<int, int>>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadKeyValuePairInt32Int32);
        }
        /// <summary>
        /// Fills PveConfig from two consecutive blocks, map config first and monster config second.
        /// Each block goes through its returning reader, so Map and Monsters are replaced with new
        /// objects.
        /// </summary>
        public static void ReadPveConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.PveConfig result) {
            result.Map = BelriNex.Common.Net.RPC.ConfigIo.ReadPveMapConfig(data);
            result.Monsters = BelriNex.Common.Net.RPC.ConfigIo.ReadPveMonsterConfig(data);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes the two durations, the Isle flag and the content in the order ReadMapCell reads
        /// them; CellContentIo owns the content layout.
        /// </summary>
        public static void WriteMapCell(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.MapCell value) {
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.SailTime);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.ExploreTime);
            data.WriteBool(value.Isle);
            BelriNex.Model.Config.CellContentIo.WriteICellContent(data, value.Content);
        }
        /// <summary>
        /// Writes one row of cells; it is the row writer for the outer array in WritePveMapConfig
        /// and is registered under MapCell[].
        /// </summary>
        public static void WriteArrayMapCell(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.MapCell[] value) {
            data.WriteArray<BelriNex.Model.Config.MapCell>(value, BelriNex.Common.Net.RPC.ConfigIo.WriteMapCell);
        }
        /// <summary>
        /// One-argument int writer, used as the key writer for dictionaries and as both halves of
        /// int pairs; registered in the write table under int.
        /// </summary>
        public static void WriteInt32(global::Common.Nexus.ByteWriter data, int value) {
            data.Write7BitEncodedInt(value);
        }
        /// <summary>
        /// Writes the generation block, the cell vectors and the Monsters array, matching
        /// ReadPveMapArea.
        /// </summary>
        public static void WritePveMapArea(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.PveMapArea value) {
            BelriNex.Common.Net.RPC.ConfigIo.WriteGenerationConfig(data, value.Generation);
            data.WriteArray<Vector>(value.Cells, BelriNex.Common.Net.RPC.ConfigIo.WriteVector);
            data.WriteInt32SWithLen(value.Monsters);
        }
        /// <summary>
        /// Writes Percent and then Value.
        /// </summary>
        public static void WritePveSpeedDrop(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.PveSpeedDrop value) {
            data.Write7BitEncodedInt(value.Percent);
            data.Write7BitEncodedInt(value.Value);
        }
        /// <summary>
        /// Writes the cell grid row by row, the areas dictionary with WriteInt32 keys and
        /// WritePveMapArea values, then Hq, the collect interval and the speed drops, in the order
        /// ReadPveMapConfig expects.
        /// </summary>
        public static void WritePveMapConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.PveMapConfig value) {
            data.WriteArray<BelriNex.Model.Config.MapCell[]>(value.Cells, BelriNex.Common.Net.RPC.ConfigIo.WriteArrayMapCell);
            data.WriteDictionary<int, BelriNex.Model.Config.PveMapArea>(value.Areas, BelriNex.Common.Net.RPC.ConfigIo.WriteInt32, BelriNex.Common.Net.RPC.ConfigIo.WritePveMapArea);
            global::Common.Geometry.VectorIo.WriteVector(data, value.Hq);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.CollectInterval);
            data.WriteArray<BelriNex.Model.Config.PveSpeedDrop>(value.SpeedDrop, BelriNex.Common.Net.RPC.ConfigIo.WritePveSpeedDrop);
        }
        /// <summary>
        /// Writes Id and Name before Power, FightTime, Vulnerability and Reward, matching both
        /// ReadPveMonster overloads.
        /// </summary>
        public static void WritePveMonster(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.PveMonster value) {
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
            data.Write7BitEncodedInt(value.Power);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.FightTime);
            data.WriteInt32SWithLen(value.Vulnerability);
            BelriNex.Model.Types.ResourcesIo.WriteResources(data, value.Reward);
        }
        /// <summary>
        /// Writes key then value, each through WriteInt32, the mirror of
        /// ReadKeyValuePairInt32Int32.
        /// </summary>
        public static void WriteKeyValuePairInt32Int32(global::Common.Nexus.ByteWriter data, KeyValuePair<int, int> value) {
            global::Common.Nexus.ByteWriterUtils.WriteKeyValuePair<int, int>(data, value, BelriNex.Common.Net.RPC.ConfigIo.WriteInt32, BelriNex.Common.Net.RPC.ConfigIo.WriteInt32);
        }
        /// <summary>
        /// Writes the monsters, the three multipliers and the RewardCount pairs in the order
        /// ReadPveMonsterConfig reads them.
        /// </summary>
        public static void WritePveMonsterConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.PveMonsterConfig value) {
            data.WriteArray<BelriNex.Model.Config.PveMonster>(value.Monsters, BelriNex.Common.Net.RPC.ConfigIo.WritePveMonster);
            data.Write7BitEncodedInt(value.VulnerabilityMultiplier);
            data.Write7BitEncodedInt(value.LoseMultiplier);
            data.Write7BitEncodedInt(value.VulnerabilityLoseMultiplier);
            data.WriteArray<KeyValuePair<int, int>>(value.RewardCount, BelriNex.Common.Net.RPC.ConfigIo.WriteKeyValuePairInt32Int32);
        }
        /// <summary>
        /// Writes the map block before the monster block, the order ReadPveConfig reads them back.
        /// </summary>
        public static void WritePveConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.PveConfig value) {
        	BelriNex.Common.Net.RPC.ConfigIo.WritePveMapConfig(data, value.Map);
            BelriNex.Common.Net.RPC.ConfigIo.WritePveMonsterConfig(data, value.Monsters);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Reads StoragePercent and then Limit as integers; no range is enforced here on the
        /// percentage.
        /// </summary>
        public static BelriNex.Model.Config.LootCap ReadLootCap(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.LootCap result = new BelriNex.Model.Config.LootCap();
            result.StoragePercent = data.Read7BitEncodedInt();
            result.Limit = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Element-reader wrapper around CostIo.ReadCost, used for the attack-cost array; CostIo
        /// defines the actual layout.
        /// </summary>
        public static BelriNex.Model.Types.Cost ReadCost(global::Common.Nexus.ByteReader data) {
            return BelriNex.Model.Types.CostIo.ReadCost(data);
        }
        /// <summary>
        /// Reads the integer Destroyed and then the Duration.
        /// </summary>
        public static BelriNex.Model.Config.ShieldTiming ReadShieldTiming(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ShieldTiming result = new BelriNex.Model.Config.ShieldTiming();
            result.Destroyed = data.Read7BitEncodedInt();
            result.Duration = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            return result;
        }
        /// <summary>
        /// Reads Name first, then the integers Min, Max and Reward. No check is made here that Min
        /// is at most Max.
        /// </summary>
        public static BelriNex.Model.Config.LeagueInfo ReadLeagueInfo(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.LeagueInfo result = new BelriNex.Model.Config.LeagueInfo();
            result.Name = data.ReadString();
            result.Min = data.Read7BitEncodedInt();
            result.Max = data.Read7BitEncodedInt();
            result.Reward = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Reads Damage, Hq and Rating as three integers; ReadRaidConfig reads a single RatingGain,
        /// not an array.
        /// </summary>
        public static BelriNex.Model.Config.RatingGain ReadRatingGain(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.RatingGain result = new BelriNex.Model.Config.RatingGain();
            result.Damage = data.Read7BitEncodedInt();
            result.Hq = data.Read7BitEncodedInt();
            result.Rating = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Fills RaidConfig with nine values in order: loot caps, mine loot cap, attack costs,
        /// shield timings, loot multiplier base, loot multipliers, leagues, rating gain and revenge
        /// multiplier. RevengeMultiplier is the only value in this class read with ReadFloat, and
        /// WriteRaidConfig writes it with WriteFloat. Moving it, or any other field, changes how
        /// every later value is decoded.
        /// </summary>
        public static void ReadRaidConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.RaidConfig result) {
            result.LootCaps = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.LootCap>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadLootCap);
            result.MineLootCap = data.Read7BitEncodedInt();
            result.AttackCosts = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Types.Cost>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadCost);
            result.ShieldTimings = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ShieldTiming>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadShieldTiming);
            result.LootMultiplierBase = data.Read7BitEncodedInt();
            result.LootMultipliers = global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
            result.Leagues = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.LeagueInfo>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadLeagueInfo);
            result.RatingGain = BelriNex.Common.Net.RPC.ConfigIo.ReadRatingGain(data);
            result.RevengeMultiplier = global::Common.Nexus.ByteReaderUtils.ReadFloat(data);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes StoragePercent then Limit, matching ReadLootCap.
        /// </summary>
        public static void WriteLootCap(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.LootCap value) {
            data.Write7BitEncodedInt(value.StoragePercent);
            data.Write7BitEncodedInt(value.Limit);
        }
        /// <summary>
        /// Forwards to CostIo; it is the element writer for attack costs and is registered in the
        /// write table under Cost.
        /// </summary>
        public static void WriteCost(global::Common.Nexus.ByteWriter data, BelriNex.Model.Types.Cost value) {
            BelriNex.Model.Types.CostIo.WriteCost(data, value);
        }
        /// <summary>
        /// Writes Destroyed before Duration, matching ReadShieldTiming.
        /// </summary>
        public static void WriteShieldTiming(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ShieldTiming value) {
            data.Write7BitEncodedInt(value.Destroyed);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.Duration);
        }
        /// <summary>
        /// Writes Name before Min, Max and Reward, the order ReadLeagueInfo expects.
        /// </summary>
        public static void WriteLeagueInfo(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.LeagueInfo value) {
            data.WriteString(value.Name);
            data.Write7BitEncodedInt(value.Min);
            data.Write7BitEncodedInt(value.Max);
            data.Write7BitEncodedInt(value.Reward);
        }
        /// <summary>
        /// Writes Damage, Hq and Rating in the order ReadRatingGain reads them.
        /// </summary>
        public static void WriteRatingGain(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.RatingGain value) {
            data.Write7BitEncodedInt(value.Damage);
            data.Write7BitEncodedInt(value.Hq);
            data.Write7BitEncodedInt(value.Rating);
        }
        /// <summary>
        /// Writes the nine raid values in the same order ReadRaidConfig reads them, ending with the
        /// float RevengeMultiplier.
        /// </summary>
        public static void WriteRaidConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.RaidConfig value) {
            data.WriteArray<BelriNex.Model.Config.LootCap>(value.LootCaps, BelriNex.Common.Net.RPC.ConfigIo.WriteLootCap);
            data.Write7BitEncodedInt(value.MineLootCap);
            data.WriteArray<BelriNex.Model.Types.Cost>(value.AttackCosts, BelriNex.Common.Net.RPC.ConfigIo.WriteCost);
            data.WriteArray<BelriNex.Model.Config.ShieldTiming>(value.ShieldTimings, BelriNex.Common.Net.RPC.ConfigIo.WriteShieldTiming);
            data.Write7BitEncodedInt(value.LootMultiplierBase);
            data.WriteInt32SWithLen(value.LootMultipliers);
            data.WriteArray<BelriNex.Model.Config.LeagueInfo>(value.Leagues, BelriNex.Common.Net.RPC.ConfigIo.WriteLeagueInfo);
            BelriNex.Common.Net.RPC.ConfigIo.WriteRatingGain(data, value.RatingGain);
            data.WriteFloat(value.RevengeMultiplier);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Allocates an entry and reads the required laboratory level, the research cost through
        /// CostIo and the research time.
        /// </summary>
        public static BelriNex.Model.Config.ResearchInfo ReadResearchInfo(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ResearchInfo result = new BelriNex.Model.Config.ResearchInfo();
            result.RequiredLaboratoryLevel = data.Read7BitEncodedInt();
            result.ResearchCost = BelriNex.Model.Types.CostIo.ReadCost(data);
            result.ResearchTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            return result;
        }
        /// <summary>
        /// Reads one array of ResearchInfo; it is the value reader for the research dictionaries.
        /// </summary>
        public static BelriNex.Model.Config.ResearchInfo[] ReadArrayResearchInfo(global::Common.Nexus.ByteReader data) {
            return global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ResearchInfo>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadResearchInfo);
        }
        /// <summary>
        /// Reads one dictionary whose keys come from ReadInt32 and whose values are ResearchInfo
        /// arrays from ReadArrayResearchInfo.
        /// </summary>
        public static IDictionary<int, BelriNex.Model.Config.ResearchInfo[]> ReadDictionaryInt32ArrayResearchInfo(global::Common.Nexus.ByteReader data) {
            return global::Common.Nexus.ByteReaderUtils.ReadDictionary<int, BelriNex.Model.Config.ResearchInfo[]>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadInt32, BelriNex.Common.Net.RPC.ConfigIo.ReadArrayResearchInfo);
        }
        /// <summary>
        /// Data is a sequence of dictionaries, each mapping an integer key to an array of
        /// ResearchInfo. ReadEnumerable calls ReadDictionaryInt32ArrayResearchInfo once per
        /// element, which uses ReadInt32 for keys and ReadArrayResearchInfo for values. For
        /// example, a single dictionary holding key 4 mapped to two entries reads as a sequence of
        /// 1 dictionary with 1 pair, whose value is an array of 2 records, each made of a level, a
        /// cost and a duration.
        /// </summary>
        public static void ReadResearchConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.ResearchConfig result) {
            result.Data = global::Common.Nexus.ByteReaderUtils.ReadEnumerable<IDictionary<int, BelriNex.Model.Config.ResearchInfo[]>>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadDictionaryInt32ArrayResearchInfo);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes the required level, the cost and the time in the order ReadResearchInfo reads
        /// them.
        /// </summary>
        public static void WriteResearchInfo(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ResearchInfo value) {
            data.Write7BitEncodedInt(value.RequiredLaboratoryLevel);
            BelriNex.Model.Types.CostIo.WriteCost(data, value.ResearchCost);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.ResearchTime);
        }
        /// <summary>
        /// Writes one ResearchInfo array; registered under ResearchInfo[] and used as the
        /// dictionary value writer.
        /// </summary>
        public static void WriteArrayResearchInfo(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ResearchInfo[] value) {
            data.WriteArray<BelriNex.Model.Config.ResearchInfo>(value, BelriNex.Common.Net.RPC.ConfigIo.WriteResearchInfo);
        }
        /// <summary>
        /// Writes one dictionary with WriteInt32 keys and WriteArrayResearchInfo values; registered
        /// under the interface type IDictionary&lt;int, ResearchInfo[]&gt;.
        /// </summary>
        public static void WriteDictionaryInt32ArrayResearchInfo(global::Common.Nexus.ByteWriter data, IDictionary<int, BelriNex.Model.Config.ResearchInfo[]> value) {
            data.WriteDictionary<int, BelriNex.Model.Config.ResearchInfo[]>(value, BelriNex.Common.Net.RPC.ConfigIo.WriteInt32, BelriNex.Common.Net.RPC.ConfigIo.WriteArrayResearchInfo);
        }
        /// <summary>
        /// Writes the sequence of dictionaries through WriteEnumerable, matching ReadEnumerable in
        /// ReadResearchConfig.
        /// </summary>
        public static void WriteResearchConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ResearchConfig value) {
            data.WriteEnumerable<IDictionary<int, BelriNex.Model.Config.ResearchInfo[]>>(value.Data, BelriNex.Common.Net.RPC.ConfigIo.WriteDictionaryInt32ArrayResearchInfo);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Allocates a level and reads the cost, Damage, Duration and Effect.
        /// </summary>
        public static BelriNex.Model.Config.SpellLevel ReadSpellLevel(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.SpellLevel result = new BelriNex.Model.Config.SpellLevel();
            result.Cost = BelriNex.Model.Types.CostIo.ReadCost(data);
            result.Damage = data.Read7BitEncodedInt();
            result.Duration = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Effect = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// In-place variant registered under SpellLevel in the read-update table; the field order
        /// matches the returning overload.
        /// </summary>
        public static void ReadSpellLevel(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.SpellLevel result) {
            result.Cost = BelriNex.Model.Types.CostIo.ReadCost(data);
            result.Damage = data.Read7BitEncodedInt();
            result.Duration = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Effect = data.Read7BitEncodedInt();
        }
        /// <summary>
        /// Reads Producer, ProducerLevel, ProduceTime, the levels through ReadEnumerable, Radius as
        /// an FInt, DamageBits, HitTime, and finally Id and Name. DamageBits is cast from an
        /// integer without validation, so any integer, including combinations of member values, is
        /// kept unchanged.
        /// </summary>
        public static BelriNex.Model.Config.SpellDescription ReadSpellDescription(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.SpellDescription result = new BelriNex.Model.Config.SpellDescription();
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.ProduceTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Levels = global::Common.Nexus.ByteReaderUtils.ReadEnumerable<BelriNex.Model.Config.SpellLevel>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadSpellLevel);
            result.Radius = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.DamageBits = ((BelriNex.Model.Config.DamageBits)data.Read7BitEncodedInt());
            result.HitTime = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }
        /// <summary>
        /// In-place variant registered under SpellDescription in the read-update table; Levels is
        /// replaced by a newly read sequence.
        /// </summary>
        public static void ReadSpellDescription(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.SpellDescription result) {
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.ProduceTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.Levels = global::Common.Nexus.ByteReaderUtils.ReadEnumerable<BelriNex.Model.Config.SpellLevel>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadSpellLevel);
            result.Radius = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.DamageBits = ((BelriNex.Model.Config.DamageBits)data.Read7BitEncodedInt());
            result.HitTime = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }
        /// <summary>
        /// Assigns Descriptions a newly read array of spell descriptions, each built by the
        /// returning ReadSpellDescription.
        /// </summary>
        public static void ReadSpellConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.SpellConfig result) {
            result.Descriptions = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.SpellDescription>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadSpellDescription);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes the cost, Damage, Duration and Effect, the order both ReadSpellLevel overloads
        /// expect.
        /// </summary>
        public static void WriteSpellLevel(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.SpellLevel value) {
            BelriNex.Model.Types.CostIo.WriteCost(data, value.Cost);
            data.Write7BitEncodedInt(value.Damage);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.Duration);
            data.Write7BitEncodedInt(value.Effect);
        }
        /// <summary>
        /// Mirrors ReadSpellDescription field for field, writing Levels through WriteEnumerable and
        /// DamageBits as its integer value.
        /// </summary>
        public static void WriteSpellDescription(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.SpellDescription value) {
            data.Write7BitEncodedInt(value.Producer);
            data.Write7BitEncodedInt(value.ProducerLevel);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.ProduceTime);
            data.WriteEnumerable<BelriNex.Model.Config.SpellLevel>(value.Levels, BelriNex.Common.Net.RPC.ConfigIo.WriteSpellLevel);
            global::Common.Geometry.FIntIo.WriteFInt(data, value.Radius);
            data.Write7BitEncodedInt(((int)(value.DamageBits)));
            data.Write7BitEncodedInt(value.HitTime);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }
        /// <summary>
        /// Writes the spell description array, each element through WriteSpellDescription.
        /// </summary>
        public static void WriteSpellConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.SpellConfig value) {
            data.WriteArray<BelriNex.Model.Config.SpellDescription>(value.Descriptions, BelriNex.Common.Net.RPC.ConfigIo.WriteSpellDescription);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// One-argument string reader, used as the key reader for the shop Categories dictionary.
        /// </summary>
        public static string ReadString(global::Common.Nexus.ByteReader data) {
            return data.ReadString();
        }
        /// <summary>
        /// One-argument wrapper around ReadInt32SWithLen, used as the value reader for the shop
        /// Categories dictionary.
        /// </summary>
        public static int[] ReadArrayInt32(global::Common.Nexus.ByteReader data) {
            return global::Common.Nexus.ByteReaderUtils.ReadInt32SWithLen(data);
        }
        /// <summary>
        /// One-argument TimeSpan reader, used as the key reader for the shop Shield dictionary.
        /// </summary>
        public static TimeSpan ReadTimeSpan(global::Common.Nexus.ByteReader data) {
            return global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
        }
        /// <summary>
        /// Reads the integer Price and then the Cooldown duration.
        /// </summary>
        public static BelriNex.Model.Config.ShieldInfo ReadShieldInfo(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ShieldInfo result = new BelriNex.Model.Config.ShieldInfo();
            result.Price = data.Read7BitEncodedInt();
            result.Cooldown = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            return result;
        }
        /// <summary>
        /// Reads Percent and then the resource as an unvalidated int-to-ResourceId cast.
        /// </summary>
        public static BelriNex.Model.Config.TreasureInfo ReadTreasureInfo(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.TreasureInfo result = new BelriNex.Model.Config.TreasureInfo();
            result.Percent = data.Read7BitEncodedInt();
            result.Resource = ((BelriNex.Model.Types.ResourceId)data.Read7BitEncodedInt());
            return result;
        }
        /// <summary>
        /// Reads Count and then Price as integers.
        /// </summary>
        public static BelriNex.Model.Config.ResourcePrice ReadResourcePrice(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.ResourcePrice result = new BelriNex.Model.Config.ResourcePrice();
            result.Count = data.Read7BitEncodedInt();
            result.Price = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Reads Id as a string, unlike the integer Id used by the description types, then Amount
        /// and Price as integers.
        /// </summary>
        public static BelriNex.Model.Config.RealGood ReadRealGood(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.RealGood result = new BelriNex.Model.Config.RealGood();
            result.Id = data.ReadString();
            result.Amount = data.Read7BitEncodedInt();
            result.Price = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// Fills ShopConfig in order: Categories as a dictionary from string to integer array,
        /// Shield as a dictionary keyed by TimeSpan, then the treasure, resource price and real
        /// goods arrays, and finally Discount. Each dictionary is given a key reader and a value
        /// reader from this class.
        /// </summary>
        public static void ReadShopConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.ShopConfig result) {
            result.Categories = global::Common.Nexus.ByteReaderUtils.ReadDictionary<string, int[]>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadString, BelriNex.Common.Net.RPC.ConfigIo.ReadArrayInt32);
            result.Shield = global::Common.Nexus.ByteReaderUtils.ReadDictionary<TimeSpan, BelriNex.Model.Config.ShieldInfo>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadTimeSpan, BelriNex.Common.Net.RPC.ConfigIo.ReadShieldInfo);
            result.Treasure = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.TreasureInfo>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadTreasureInfo);
            result.ResourcePrices = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.ResourcePrice>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadResourcePrice);
            result.RealGoods = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.RealGood>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadRealGood);
            result.Discount = data.Read7BitEncodedInt();
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// One-argument string writer, the key writer for Categories; registered in the write table
        /// under string.
        /// </summary>
        public static void WriteString(global::Common.Nexus.ByteWriter data, string value) {
            data.WriteString(value);
        }
        /// <summary>
        /// One-argument writer around WriteInt32SWithLen, the value writer for Categories;
        /// registered under int[].
        /// </summary>
        public static void WriteArrayInt32(global::Common.Nexus.ByteWriter data, int[] value) {
            data.WriteInt32SWithLen(value);
        }
        /// <summary>
        /// One-argument TimeSpan writer, the key writer for the Shield dictionary; registered under
        /// TimeSpan.
        /// </summary>
        public static void WriteTimeSpan(global::Common.Nexus.ByteWriter data, TimeSpan value) {
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value);
        }
        /// <summary>
        /// Writes Price before Cooldown, matching ReadShieldInfo.
        /// </summary>
        public static void WriteShieldInfo(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ShieldInfo value) {
            data.Write7BitEncodedInt(value.Price);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.Cooldown);
        }
        /// <summary>
        /// Writes Percent and then the resource's integer value, matching ReadTreasureInfo.
        /// </summary>
        public static void WriteTreasureInfo(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.TreasureInfo value) {
            data.Write7BitEncodedInt(value.Percent);
            data.Write7BitEncodedInt(((int)(value.Resource)));
        }
        /// <summary>
        /// Writes Count then Price, matching ReadResourcePrice.
        /// </summary>
        public static void WriteResourcePrice(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ResourcePrice value) {
            data.Write7BitEncodedInt(value.Count);
            data.Write7BitEncodedInt(value.Price);
        }
        /// <summary>
        /// Writes the string Id, Amount and Price, matching ReadRealGood.
        /// </summary>
        public static void WriteRealGood(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.RealGood value) {
            data.WriteString(value.Id);
            data.Write7BitEncodedInt(value.Amount);
            data.Write7BitEncodedInt(value.Price);
        }
        /// <summary>
        /// Writes the two dictionaries, the three arrays and Discount in the order ReadShopConfig
        /// reads them.
        /// </summary>
        public static void WriteShopConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.ShopConfig value) {
            data.WriteDictionary<string, int[]>(value.Categories, BelriNex.Common.Net.RPC.ConfigIo.WriteString, BelriNex.Common.Net.RPC.ConfigIo.WriteArrayInt32);
            data.WriteDictionary<TimeSpan, BelriNex.Model.Config.ShieldInfo>(value.Shield, BelriNex.Common.Net.RPC.ConfigIo.WriteTimeSpan, BelriNex.Common.Net.RPC.ConfigIo.WriteShieldInfo);
            data.WriteArray<BelriNex.Model.Config.TreasureInfo>(value.Treasure, BelriNex.Common.Net.RPC.ConfigIo.WriteTreasureInfo);
            data.WriteArray<BelriNex.Model.Config.ResourcePrice>(value.ResourcePrices, BelriNex.Common.Net.RPC.ConfigIo.WriteResourcePrice);
            data.WriteArray<BelriNex.Model.Config.RealGood>(value.RealGoods, BelriNex.Common.Net.RPC.ConfigIo.WriteRealGood);
            data.Write7BitEncodedInt(value.Discount);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Allocates a level and reads the cost, the shooter description through
        /// ShooterDescriptionUtils, HitPoints, PvePower and PveResurrect. The shooter description
        /// layout is owned by ShooterDescriptionUtils.
        /// </summary>
        public static BelriNex.Model.Config.UnitLevel ReadUnitLevel(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.UnitLevel result = new BelriNex.Model.Config.UnitLevel();
            result.Cost = BelriNex.Model.Types.CostIo.ReadCost(data);
            result.ShooterDesc = BelriNex.Model.Config.ShooterDescriptionUtils.ReadShooterDescription(data);
            result.HitPoints = data.Read7BitEncodedInt();
            result.PvePower = data.Read7BitEncodedInt();
            result.PveResurrect = data.Read7BitEncodedInt();
            return result;
        }
        /// <summary>
        /// In-place variant registered under UnitLevel in the read-update table; the field order
        /// matches the returning overload.
        /// </summary>
        public static void ReadUnitLevel(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.UnitLevel result) {
            result.Cost = BelriNex.Model.Types.CostIo.ReadCost(data);
            result.ShooterDesc = BelriNex.Model.Config.ShooterDescriptionUtils.ReadShooterDescription(data);
            result.HitPoints = data.Read7BitEncodedInt();
            result.PvePower = data.Read7BitEncodedInt();
            result.PveResurrect = data.Read7BitEncodedInt();
        }
        /// <summary>
        /// Reads thirteen fields: Weight, ProduceTime, ModelRange, Producer, ProducerLevel, the
        /// levels through ReadEnumerable, ModelSpeed, PrimaryTarget, the primary-target damage
        /// multiplier, ReceiveDamageBits, ShootThroughWalls, Id and Name. ModelRange, ModelSpeed
        /// and the multiplier are FInt values, not plain integers. ReceiveDamageBits is an
        /// unvalidated int-to-enum cast.
        /// </summary>
        public static BelriNex.Model.Config.UnitDescription ReadUnitDescription(global::Common.Nexus.ByteReader data) {
            BelriNex.Model.Config.UnitDescription result = new BelriNex.Model.Config.UnitDescription();
            result.Weight = data.Read7BitEncodedInt();
            result.ProduceTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.ModelRange = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.Levels = global::Common.Nexus.ByteReaderUtils.ReadEnumerable<BelriNex.Model.Config.UnitLevel>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadUnitLevel);
            result.ModelSpeed = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.PrimaryTarget = data.Read7BitEncodedInt();
            result.PrimaryTargetDamageMuliplier = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.ReceiveDamageBits = ((BelriNex.Model.Config.DamageBits)data.Read7BitEncodedInt());
            result.ShootThroughWalls = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }
        /// <summary>
        /// In-place variant registered under UnitDescription in the read-update table; Levels is
        /// replaced by a newly read sequence.
        /// </summary>
        public static void ReadUnitDescription(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.UnitDescription result) {
            result.Weight = data.Read7BitEncodedInt();
            result.ProduceTime = global::Common.Nexus.ByteReaderUtils.ReadTimeSpan(data);
            result.ModelRange = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.Levels = global::Common.Nexus.ByteReaderUtils.ReadEnumerable<BelriNex.Model.Config.UnitLevel>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadUnitLevel);
            result.ModelSpeed = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.PrimaryTarget = data.Read7BitEncodedInt();
            result.PrimaryTargetDamageMuliplier = global::Common.Geometry.FIntIo.ReadFInt(data);
            result.ReceiveDamageBits = ((BelriNex.Model.Config.DamageBits)data.Read7BitEncodedInt());
            result.ShootThroughWalls = global::Common.Nexus.ByteReaderUtils.ReadBool(data);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }
        /// <summary>
        /// Assigns Descriptions a newly read array of unit descriptions, each built by the
        /// returning ReadUnitDescription.
        /// </summary>
        public static void ReadUnitConfig(global::Common.Nexus.ByteReader data, BelriNex.Model.Config.UnitConfig result) {
            result.Descriptions = global::Common.Nexus.ByteReaderUtils.ReadArray<BelriNex.Model.Config.UnitDescription>(data, BelriNex.Common.Net.RPC.ConfigIo.ReadUnitDescription);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Writes the cost, the shooter description, HitPoints, PvePower and PveResurrect, matching
        /// both ReadUnitLevel overloads.
        /// </summary>
        public static void WriteUnitLevel(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.UnitLevel value) {
            BelriNex.Model.Types.CostIo.WriteCost(data, value.Cost);
            BelriNex.Model.Config.ShooterDescriptionUtils.WriteShooterDescription(data, value.ShooterDesc);
            data.Write7BitEncodedInt(value.HitPoints);
            data.Write7BitEncodedInt(value.PvePower);
            data.Write7BitEncodedInt(value.PveResurrect);
        }
        /// <summary>
        /// Mirrors ReadUnitDescription field for field, writing the three FInt values through
        /// FIntIo and ReceiveDamageBits as its integer value.
        /// </summary>
        public static void WriteUnitDescription(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.UnitDescription value) {
            data.Write7BitEncodedInt(value.Weight);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(data, value.ProduceTime);
            global::Common.Geometry.FIntIo.WriteFInt(data, value.ModelRange);
            data.Write7BitEncodedInt(value.Producer);
            data.Write7BitEncodedInt(value.ProducerLevel);
            data.WriteEnumerable<BelriNex.Model.Config.UnitLevel>(value.Levels, BelriNex.Common.Net.RPC.ConfigIo.WriteUnitLevel);
            global::Common.Geometry.FIntIo.WriteFInt(data, value.ModelSpeed);
            data.Write7BitEncodedInt(value.PrimaryTarget);
            global::Common.Geometry.FIntIo.WriteFInt(data, value.PrimaryTargetDamageMuliplier);
            data.Write7BitEncodedInt(((int)(value.ReceiveDamageBits)));
            data.WriteBool(value.ShootThroughWalls);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }
        /// <summary>
        /// Writes the unit description array, each element through WriteUnitDescription.
        /// </summary>
        public static void WriteUnitConfig(global::Common.Nexus.ByteWriter data, BelriNex.Model.Config.UnitConfig value) {
            data.WriteArray<BelriNex.Model.Config.UnitDescription>(value.Descriptions, BelriNex.Common.Net.RPC.ConfigIo.WriteUnitDescription);
        }
    }
}

namespace BelriNex.Common.Net.RPC {
    public sealed partial class ConfigIo : global::Common.Nexus.IIoProvider
    {
        /// <summary>
        /// Maps each config type to an Action&lt;ByteReader, T&gt; that fills an existing instance.
        /// Lookups use typeof(TValue) as the key, so only the exact registered type matches; a
        /// derived or interface type does not find its base type's entry.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Type, System.Delegate> _implReadUpdate;
        /// <summary>
        /// Registers 25 in-place readers. GetMethod receives both parameter types, so it picks the
        /// two-argument overload even where a returning overload shares the name. CreateDelegate
        /// then binds the static method to the matching Action type and throws here if the
        /// signature does not fit. Dictionary.Add throws on a repeated key, so each type can appear
        /// only once.
        /// </summary>
        private void InitReadUpdate() {
            this._implReadUpdate = new System.Collections.Generic.Dictionary<System.Type, System.Delegate>();
            System.Type iot = typeof(ConfigIo);
            System.Reflection.MethodInfo infoIoT;
            System.Type infoActT;
            infoIoT = iot.GetMethod("ReadAchievementConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.AchievementConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.AchievementConfig>);
            System.Delegate delAchievementConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.AchievementConfig), delAchievementConfig);
            infoIoT = iot.GetMethod("ReadBuildingConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.BuildingConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.BuildingConfig>);
            System.Delegate delBuildingConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.BuildingConfig), delBuildingConfig);
            infoIoT = iot.GetMethod("ReadCampaignConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.CampaignConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.CampaignConfig>);
            System.Delegate delCampaignConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.CampaignConfig), delCampaignConfig);
            // Campaign has both a returning and an in-place reader; the two-element parameter
            // array is what makes GetMethod return the in-place one.
            infoIoT = iot.GetMethod("ReadCampaign", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.Campaign)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.Campaign>);
            System.Delegate delCampaign = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.Campaign), delCampaign);
            infoIoT = iot.GetMethod("ReadCampaignLevel", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.CampaignLevel)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.CampaignLevel>);
            System.Delegate delCampaignLevel = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.CampaignLevel), delCampaignLevel);
            infoIoT = iot.GetMethod("ReadMiscConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.MiscConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.MiscConfig>);
            System.Delegate delMiscConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.MiscConfig), delMiscConfig);
            infoIoT = iot.GetMethod("ReadObstacleConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.ObstacleConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ObstacleConfig>);
            System.Delegate delObstacleConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.ObstacleConfig), delObstacleConfig);
            infoIoT = iot.GetMethod("ReadObstacleDescription", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.ObstacleDescription)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ObstacleDescription>);
            System.Delegate delObstacleDescription = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.ObstacleDescription), delObstacleDescription);
            infoIoT = iot.GetMethod("ReadQuestConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.QuestConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.QuestConfig>);
            System.Delegate delQuestConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.QuestConfig), delQuestConfig);
            infoIoT = iot.GetMethod("ReadQuest", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.Quest)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.Quest>);
            System.Delegate delQuest = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.Quest), delQuest);
            infoIoT = iot.GetMethod("ReadDialogItem", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.DialogItem)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.DialogItem>);
            System.Delegate delDialogItem = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.DialogItem), delDialogItem);
            infoIoT = iot.GetMethod("ReadPveConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.PveConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveConfig>);
            System.Delegate delPveConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.PveConfig), delPveConfig);
            infoIoT = iot.GetMethod("ReadPveMapConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.PveMapConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMapConfig>);
            System.Delegate delPveMapConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.PveMapConfig), delPveMapConfig);
            infoIoT = iot.GetMethod("ReadPveMapArea", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.PveMapArea)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMapArea>);
            System.Delegate delPveMapArea = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.PveMapArea), delPveMapArea);
            infoIoT = iot.GetMethod("ReadPveMonsterConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.PveMonsterConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMonsterConfig>);
            System.Delegate delPveMonsterConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.PveMonsterConfig), delPveMonsterConfig);
            infoIoT = iot.GetMethod("ReadPveMonster", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.PveMonster)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMonster>);
            System.Delegate delPveMonster = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.PveMonster), delPveMonster);
            infoIoT = iot.GetMethod("ReadRaidConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.RaidConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.RaidConfig>);
            System.Delegate delRaidConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.RaidConfig), delRaidConfig);
            infoIoT = iot.GetMethod("ReadResearchConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.ResearchConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ResearchConfig>);
            System.Delegate delResearchConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.ResearchConfig), delResearchConfig);
            infoIoT = iot.GetMethod("ReadSpellConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.SpellConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.SpellConfig>);
            System.Delegate delSpellConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.SpellConfig), delSpellConfig);
            infoIoT = iot.GetMethod("ReadSpellDescription", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.SpellDescription)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.SpellDescription>);
            System.Delegate delSpellDescription = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.SpellDescription), delSpellDescription);
            infoIoT = iot.GetMethod("ReadSpellLevel", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.SpellLevel)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.SpellLevel>);
            System.Delegate delSpellLevel = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.SpellLevel), delSpellLevel);
            infoIoT = iot.GetMethod("ReadShopConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.ShopConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ShopConfig>);
            System.Delegate delShopConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.ShopConfig), delShopConfig);
            infoIoT = iot.GetMethod("ReadUnitConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.UnitConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.UnitConfig>);
            System.Delegate delUnitConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.UnitConfig), delUnitConfig);
            infoIoT = iot.GetMethod("ReadUnitDescription", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.UnitDescription)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.UnitDescription>);
            System.Delegate delUnitDescription = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.UnitDescription), delUnitDescription);
            infoIoT = iot.GetMethod("ReadUnitLevel", new System.Type[] {typeof(global::Common.Nexus.ByteReader), typeof(BelriNex.Model.Config.UnitLevel)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteReader, BelriNex.Model.Config.UnitLevel>);
            System.Delegate delUnitLevel = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implReadUpdate.Add(typeof(BelriNex.Model.Config.UnitLevel), delUnitLevel);
        }
        /// <summary>
        /// Returns the in-place reader for TValue, or null when TValue has no entry, for example
        /// AchievementLevel, which only has a returning reader. The cast succeeds because each
        /// entry was created with exactly the Action type for its key. Callers must check for null
        /// before invoking.
        /// </summary>
        public System.Action<global::Common.Nexus.ByteReader, TValue> GetReadUpdate<TValue>() {
            System.Delegate d;
            if (this._implReadUpdate.TryGetValue(typeof(TValue), out d)) {
                return ((System.Action<global::Common.Nexus.ByteReader, TValue>)(object)(d));
            }
            return null;
        }
        /// <summary>
        /// Maps each type to a Func&lt;ByteReader, T&gt; that allocates and returns a new instance;
        /// keyed by exact type like the read-update table.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Type, System.Delegate> _implRead;
        /// <summary>
        /// Registers 31 returning readers. Passing only ByteReader as the parameter type makes
        /// GetMethod choose the one-argument overload where both exist. Config types that have only
        /// in-place readers, such as AchievementConfig or ShopConfig, are absent, so GetRead
        /// returns null for them, as it does for wrapper-only types like Vector, int and string.
        /// </summary>
        private void InitRead() {
            this._implRead = new System.Collections.Generic.Dictionary<System.Type, System.Delegate>();
            System.Type iot = typeof(ConfigIo);
            System.Reflection.MethodInfo infoIoT;
            System.Type infoFunU;
            infoIoT = iot.GetMethod("ReadAchievementLevel", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.AchievementLevel>);
            System.Delegate delAchievementLevel = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.AchievementLevel), delAchievementLevel);
            infoIoT = iot.GetMethod("ReadImmediateCost", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ImmediateCost>);
            System.Delegate delImmediateCost = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ImmediateCost), delImmediateCost);
            // Passing only ByteReader here resolves to the returning ReadCampaign rather than the
            // in-place one registered in the read-update table.
            infoIoT = iot.GetMethod("ReadCampaign", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.Campaign>);
            System.Delegate delCampaign = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.Campaign), delCampaign);
            infoIoT = iot.GetMethod("ReadCampaignLevel", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.CampaignLevel>);
            System.Delegate delCampaignLevel = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.CampaignLevel), delCampaignLevel);
            infoIoT = iot.GetMethod("ReadObstacleDescription", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ObstacleDescription>);
            System.Delegate delObstacleDescription = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ObstacleDescription), delObstacleDescription);
            infoIoT = iot.GetMethod("ReadObstacleReward", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ObstacleReward>);
            System.Delegate delObstacleReward = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ObstacleReward), delObstacleReward);
            infoIoT = iot.GetMethod("ReadObstacleGroupConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ObstacleGroupConfig>);
            System.Delegate delObstacleGroupConfig = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ObstacleGroupConfig), delObstacleGroupConfig);
            infoIoT = iot.GetMethod("ReadGenerationConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.GenerationConfig>);
            System.Delegate delGenerationConfig = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.GenerationConfig), delGenerationConfig);
            infoIoT = iot.GetMethod("ReadInitialObstacle", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.InitialObstacle>);
            System.Delegate delInitialObstacle = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.InitialObstacle), delInitialObstacle);
            infoIoT = iot.GetMethod("ReadQuest", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.Quest>);
            System.Delegate delQuest = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.Quest), delQuest);
            infoIoT = iot.GetMethod("ReadDialog", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.Dialog>);
            System.Delegate delDialog = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.Dialog), delDialog);
            infoIoT = iot.GetMethod("ReadDialogItem", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.DialogItem>);
            System.Delegate delDialogItem = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.DialogItem), delDialogItem);
            infoIoT = iot.GetMethod("ReadPveMapConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMapConfig>);
            System.Delegate delPveMapConfig = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.PveMapConfig), delPveMapConfig);
            infoIoT = iot.GetMethod("ReadMapCell", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.MapCell>);
            System.Delegate delMapCell = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.MapCell), delMapCell);
            infoIoT = iot.GetMethod("ReadPveMapArea", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMapArea>);
            System.Delegate delPveMapArea = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.PveMapArea), delPveMapArea);
            infoIoT = iot.GetMethod("ReadPveSpeedDrop", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveSpeedDrop>);
            System.Delegate delPveSpeedDrop = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.PveSpeedDrop), delPveSpeedDrop);
            infoIoT = iot.GetMethod("ReadPveMonsterConfig", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMonsterConfig>);
            System.Delegate delPveMonsterConfig = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.PveMonsterConfig), delPveMonsterConfig);
            infoIoT = iot.GetMethod("ReadPveMonster", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.PveMonster>);
            System.Delegate delPveMonster = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.PveMonster), delPveMonster);
            infoIoT = iot.GetMethod("ReadLootCap", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.LootCap>);
            System.Delegate delLootCap = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.LootCap), delLootCap);
            infoIoT = iot.GetMethod("ReadShieldTiming", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ShieldTiming>);
            System.Delegate delShieldTiming = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ShieldTiming), delShieldTiming);
            infoIoT = iot.GetMethod("ReadLeagueInfo", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.LeagueInfo>);
            System.Delegate delLeagueInfo = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.LeagueInfo), delLeagueInfo);
            infoIoT = iot.GetMethod("ReadRatingGain", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.RatingGain>);
            System.Delegate delRatingGain = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.RatingGain), delRatingGain);
            infoIoT = iot.GetMethod("ReadResearchInfo", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ResearchInfo>);
            System.Delegate delResearchInfo = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ResearchInfo), delResearchInfo);
            infoIoT = iot.GetMethod("ReadSpellDescription", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.SpellDescription>);
            System.Delegate delSpellDescription = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.SpellDescription), delSpellDescription);
            infoIoT = iot.GetMethod("ReadSpellLevel", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.SpellLevel>);
            System.Delegate delSpellLevel = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.SpellLevel), delSpellLevel);
            infoIoT = iot.GetMethod("ReadShieldInfo", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ShieldInfo>);
            System.Delegate delShieldInfo = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ShieldInfo), delShieldInfo);
            infoIoT = iot.GetMethod("ReadTreasureInfo", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.TreasureInfo>);
            System.Delegate delTreasureInfo = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.TreasureInfo), delTreasureInfo);
            infoIoT = iot.GetMethod("ReadResourcePrice", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.ResourcePrice>);
            System.Delegate delResourcePrice = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.ResourcePrice), delResourcePrice);
            infoIoT = iot.GetMethod("ReadRealGood", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.RealGood>);
            System.Delegate delRealGood = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.RealGood), delRealGood);
            infoIoT = iot.GetMethod("ReadUnitDescription", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.UnitDescription>);
            System.Delegate delUnitDescription = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.UnitDescription), delUnitDescription);
            infoIoT = iot.GetMethod("ReadUnitLevel", new System.Type[] {typeof(global::Common.Nexus.ByteReader)});
            infoFunU = typeof(System.Func<global::Common.Nexus.ByteReader, BelriNex.Model.Config.UnitLevel>);
            System.Delegate delUnitLevel = System.Delegate.CreateDelegate(infoFunU, infoIoT);
            this._implRead.Add(typeof(BelriNex.Model.Config.UnitLevel), delUnitLevel);
        }
        /// <summary>
        /// Returns the allocating reader for TValue, or null when TValue was not registered in
        /// InitRead; the cast relies on each entry having been created with the Func type for its
        /// key.
        /// </summary>
        public System.Func<global::Common.Nexus.ByteReader, TValue> GetRead<TValue>() {
            System.Delegate d;
            if (this._implRead.TryGetValue(typeof(TValue), out d)) {
                return ((System.Func<global::Common.Nexus.ByteReader, TValue>)(object)(d));
            }
            return null;
        }
        /// <summary>
        /// Maps each type to an Action&lt;ByteWriter, T&gt;. Unlike the reader tables, it also
        /// holds wrapper writers for int, string, int[], TimeSpan, Vector, Cost, key-value pairs
        /// and the array and dictionary shapes.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Type, System.Delegate> _implWrite;
        /// <summary>
        /// Registers every Write method defined in this class, one entry per type. As in the reader
        /// tables, a renamed method or a changed parameter type makes GetMethod return null and
        /// CreateDelegate throw, and a repeated type makes Dictionary.Add throw.
        /// </summary>
        private void InitWrite() {
            this._implWrite = new System.Collections.Generic.Dictionary<System.Type, System.Delegate>();
            System.Type iot = typeof(ConfigIo);
            System.Reflection.MethodInfo infoIoT;
            System.Type infoActT;
            infoIoT = iot.GetMethod("WriteAchievementConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.AchievementConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.AchievementConfig>);
            System.Delegate delAchievementConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.AchievementConfig), delAchievementConfig);
            infoIoT = iot.GetMethod("WriteArrayAchievementLevel", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.AchievementLevel[])});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.AchievementLevel[]>);
            System.Delegate delArrayAchievementLevelIo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.AchievementLevel[]), delArrayAchievementLevelIo);
            infoIoT = iot.GetMethod("WriteAchievementLevel", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.AchievementLevel)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.AchievementLevel>);
            System.Delegate delAchievementLevel = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.AchievementLevel), delAchievementLevel);
            infoIoT = iot.GetMethod("WriteBuildingConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.BuildingConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.BuildingConfig>);
            System.Delegate delBuildingConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.BuildingConfig), delBuildingConfig);
            infoIoT = iot.GetMethod("WriteBuildingDescription", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.BuildingDescription)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.BuildingDescription>);
            System.Delegate delBuildingDescription = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.BuildingDescription), delBuildingDescription);
            infoIoT = iot.GetMethod("WriteImmediateCost", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ImmediateCost)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ImmediateCost>);
            System.Delegate delImmediateCost = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ImmediateCost), delImmediateCost);
            infoIoT = iot.GetMethod("WriteCampaignConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.CampaignConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.CampaignConfig>);
            System.Delegate delCampaignConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.CampaignConfig), delCampaignConfig);
            infoIoT = iot.GetMethod("WriteCampaign", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.Campaign)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.Campaign>);
            System.Delegate delCampaign = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.Campaign), delCampaign);
            infoIoT = iot.GetMethod("WriteCampaignLevel", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.CampaignLevel)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.CampaignLevel>);
            System.Delegate delCampaignLevel = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.CampaignLevel), delCampaignLevel);
            infoIoT = iot.GetMethod("WriteMiscConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.MiscConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.MiscConfig>);
            System.Delegate delMiscConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.MiscConfig), delMiscConfig);
            infoIoT = iot.GetMethod("WriteObstacleConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ObstacleConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ObstacleConfig>);
            System.Delegate delObstacleConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ObstacleConfig), delObstacleConfig);
            infoIoT = iot.GetMethod("WriteObstacleDescription", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ObstacleDescription)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ObstacleDescription>);
            System.Delegate delObstacleDescription = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ObstacleDescription), delObstacleDescription);
            infoIoT = iot.GetMethod("WriteObstacleReward", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ObstacleReward)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ObstacleReward>);
            System.Delegate delObstacleReward = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ObstacleReward), delObstacleReward);
            infoIoT = iot.GetMethod("WriteObstacleGroupConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ObstacleGroupConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ObstacleGroupConfig>);
            System.Delegate delObstacleGroupConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ObstacleGroupConfig), delObstacleGroupConfig);
            infoIoT = iot.GetMethod("WriteGenerationConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.GenerationConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.GenerationConfig>);
            System.Delegate delGenerationConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.GenerationConfig), delGenerationConfig);
            infoIoT = iot.GetMethod("WriteInitialObstacle", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.InitialObstacle)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.InitialObstacle>);
            System.Delegate delInitialObstacle = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.InitialObstacle), delInitialObstacle);
            infoIoT = iot.GetMethod("WriteQuestConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.QuestConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.QuestConfig>);
            System.Delegate delQuestConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.QuestConfig), delQuestConfig);
            infoIoT = iot.GetMethod("WriteQuest", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.Quest)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.Quest>);
            System.Delegate delQuest = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.Quest), delQuest);
            infoIoT = iot.GetMethod("WriteVector", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(Vector)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, Vector>);
            System.Delegate delVector = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(Vector), delVector);
            infoIoT = iot.GetMethod("WriteDialog", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.Dialog)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.Dialog>);
            System.Delegate delDialog = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.Dialog), delDialog);
            infoIoT = iot.GetMethod("WriteDialogItem", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.DialogItem)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.DialogItem>);
            System.Delegate delDialogItem = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.DialogItem), delDialogItem);
            infoIoT = iot.GetMethod("WritePveConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.PveConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.PveConfig>);
            System.Delegate delPveConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.PveConfig), delPveConfig);
            infoIoT = iot.GetMethod("WritePveMapConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.PveMapConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.PveMapConfig>);
            System.Delegate delPveMapConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.PveMapConfig), delPveMapConfig);
            infoIoT = iot.GetMethod("WriteArrayMapCell", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.MapCell[])});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.MapCell[]>);
            System.Delegate delArrayMapCellIo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.MapCell[]), delArrayMapCellIo);
            infoIoT = iot.GetMethod("WriteMapCell", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.MapCell)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.MapCell>);
            System.Delegate delMapCell = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.MapCell), delMapCell);
            // Registering int means GetWrite for int returns the same writer WriteInt32 that
            // serves as a dictionary key writer.
            infoIoT = iot.GetMethod("WriteInt32", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(int)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, int>);
            System.Delegate delInt32 = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(int), delInt32);
            infoIoT = iot.GetMethod("WritePveMapArea", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.PveMapArea)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.PveMapArea>);
            System.Delegate delPveMapArea = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.PveMapArea), delPveMapArea);
            infoIoT = iot.GetMethod("WritePveSpeedDrop", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.PveSpeedDrop)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.PveSpeedDrop>);
            System.Delegate delPveSpeedDrop = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.PveSpeedDrop), delPveSpeedDrop);
            infoIoT = iot.GetMethod("WritePveMonsterConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.PveMonsterConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.PveMonsterConfig>);
            System.Delegate delPveMonsterConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.PveMonsterConfig), delPveMonsterConfig);
            infoIoT = iot.GetMethod("WritePveMonster", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.PveMonster)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.PveMonster>);
            System.Delegate delPveMonster = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.PveMonster), delPveMonster);
            infoIoT = iot.GetMethod("WriteKeyValuePairInt32Int32", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(KeyValuePair<int, int>)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, KeyValuePair<int, int>>);
            System.Delegate delKeyValuePairInt32Int32 = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(KeyValuePair<int, int>), delKeyValuePairInt32Int32);
            infoIoT = iot.GetMethod("WriteRaidConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.RaidConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.RaidConfig>);
            System.Delegate delRaidConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.RaidConfig), delRaidConfig);
            infoIoT = iot.GetMethod("WriteLootCap", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.LootCap)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.LootCap>);
            System.Delegate delLootCap = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.LootCap), delLootCap);
            infoIoT = iot.GetMethod("WriteCost", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Types.Cost)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Types.Cost>);
            System.Delegate delCost = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Types.Cost), delCost);
            infoIoT = iot.GetMethod("WriteShieldTiming", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ShieldTiming)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ShieldTiming>);
            System.Delegate delShieldTiming = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ShieldTiming), delShieldTiming);
            infoIoT = iot.GetMethod("WriteLeagueInfo", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.LeagueInfo)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.LeagueInfo>);
            System.Delegate delLeagueInfo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.LeagueInfo), delLeagueInfo);
            infoIoT = iot.GetMethod("WriteRatingGain", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.RatingGain)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.RatingGain>);
            System.Delegate delRatingGain = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.RatingGain), delRatingGain);
            infoIoT = iot.GetMethod("WriteResearchConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ResearchConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ResearchConfig>);
            System.Delegate delResearchConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ResearchConfig), delResearchConfig);
            // Keyed by the interface type IDictionary<int, ResearchInfo[]>; because lookup is by
            // exact type, asking GetWrite for a concrete dictionary class as TValue does not find
            // this entry.
            infoIoT = iot.GetMethod("WriteDictionaryInt32ArrayResearchInfo", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(IDictionary<int, BelriNex.Model.Config.ResearchInfo[]>)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, IDictionary<int, BelriNex.Model.Config.ResearchInfo[]>>);
            System.Delegate delDictionaryInt32ArrayResearchInfoIo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(IDictionary<int, BelriNex.Model.Config.ResearchInfo[]>), delDictionaryInt32ArrayResearchInfoIo);
            infoIoT = iot.GetMethod("WriteArrayResearchInfo", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ResearchInfo[])});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ResearchInfo[]>);
            System.Delegate delArrayResearchInfo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ResearchInfo[]), delArrayResearchInfo);
            infoIoT = iot.GetMethod("WriteResearchInfo", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ResearchInfo)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ResearchInfo>);
            System.Delegate delResearchInfo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ResearchInfo), delResearchInfo);
            infoIoT = iot.GetMethod("WriteSpellConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.SpellConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.SpellConfig>);
            System.Delegate delSpellConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.SpellConfig), delSpellConfig);
            infoIoT = iot.GetMethod("WriteSpellDescription", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.SpellDescription)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.SpellDescription>);
            System.Delegate delSpellDescription = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.SpellDescription), delSpellDescription);
            infoIoT = iot.GetMethod("WriteSpellLevel", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.SpellLevel)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.SpellLevel>);
            System.Delegate delSpellLevel = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.SpellLevel), delSpellLevel);
            infoIoT = iot.GetMethod("WriteShopConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ShopConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ShopConfig>);
            System.Delegate delShopConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ShopConfig), delShopConfig);
            infoIoT = iot.GetMethod("WriteString", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(string)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, string>);
            System.Delegate delString = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(string), delString);
            infoIoT = iot.GetMethod("WriteArrayInt32", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(int[])});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, int[]>);
            System.Delegate delArrayInt32 = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(int[]), delArrayInt32);
            infoIoT = iot.GetMethod("WriteTimeSpan", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(TimeSpan)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, TimeSpan>);
            System.Delegate delTimeSpan = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(TimeSpan), delTimeSpan);
            infoIoT = iot.GetMethod("WriteShieldInfo", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ShieldInfo)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ShieldInfo>);
            System.Delegate delShieldInfo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ShieldInfo), delShieldInfo);
            infoIoT = iot.GetMethod("WriteTreasureInfo", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.TreasureInfo)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.TreasureInfo>);
            System.Delegate delTreasureInfo = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.TreasureInfo), delTreasureInfo);
            infoIoT = iot.GetMethod("WriteResourcePrice", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.ResourcePrice)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.ResourcePrice>);
            System.Delegate delResourcePrice = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.ResourcePrice), delResourcePrice);
            infoIoT = iot.GetMethod("WriteRealGood", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.RealGood)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.RealGood>);
            System.Delegate delRealGood = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.RealGood), delRealGood);
            infoIoT = iot.GetMethod("WriteUnitConfig", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.UnitConfig)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.UnitConfig>);
            System.Delegate delUnitConfig = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.UnitConfig), delUnitConfig);
            infoIoT = iot.GetMethod("WriteUnitDescription", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.UnitDescription)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.UnitDescription>);
            System.Delegate delUnitDescription = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.UnitDescription), delUnitDescription);
            infoIoT = iot.GetMethod("WriteUnitLevel", new System.Type[] {typeof(global::Common.Nexus.ByteWriter), typeof(BelriNex.Model.Config.UnitLevel)});
            infoActT = typeof(System.Action<global::Common.Nexus.ByteWriter, BelriNex.Model.Config.UnitLevel>);
            System.Delegate delUnitLevel = System.Delegate.CreateDelegate(infoActT, infoIoT);
            this._implWrite.Add(typeof(BelriNex.Model.Config.UnitLevel), delUnitLevel);
        }
        /// <summary>
        /// Returns the writer for TValue, or null when TValue was not registered in InitWrite. The
        /// lookup is by exact type, so the caller's TValue must be the registered type itself, not
        /// a derived class or another implementation.
        /// </summary>
        public System.Action<global::Common.Nexus.ByteWriter, TValue> GetWrite<TValue>() {
            System.Delegate d;
            if (this._implWrite.TryGetValue(typeof(TValue), out d)) {
                return ((System.Action<global::Common.Nexus.ByteWriter, TValue>)(object)(d));
            }
            return null;
        }
    }
}
