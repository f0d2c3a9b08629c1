/*
 * Serializes building descriptions to and from a byte stream as a one-byte type index, the shared
 * description-with-levels block, width, height and available counts. Each level is written in two
 * passes: WriteLevel/ReadLevel handle the fields common to every BuildingLevel, then Accept
 * dispatches to a visitor that handles the subtype's own fields. The reader mirrors the writer
 * field by field in the same order, so a change on one side must be made on the other. The type
 * index is the position in the static Types table, so reordering that table changes how stored
 * bytes are read.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public static class BuildingDescriptionIo
    {
        /// <summary>
        /// Building type whose CreateLevel returns a new TLevel and whose Name is taken from the
        /// level class name.
        /// </summary>
        class BuildingTypeImpl<TLevel> : BuildingType where TLevel : BuildingLevel, new()
        {
            public BuildingTypeImpl()
            {
                var levelTypeName = typeof(TLevel).Name;
                var dotIx = levelTypeName.LastIndexOf('.');
                // Worked example: "TowerLevel" has no dot, so dotIx is -1, the start is 0 and the
                // length is 10 + 1 - 1 - 5 = 5, giving "Tower"; a name without the "Level" suffix
                // is kept whole.
                Name = levelTypeName.Substring(dotIx + 1, levelTypeName.Length - dotIx - 1 - (levelTypeName.EndsWith("Level") ? "Level".Length : 0));
            }

            public override BuildingLevel CreateLevel()
            {
                return new TLevel();
            }
        }

        /// <summary>
        /// Writes only the subtype-specific fields; the empty visits mean generic, wall, builder
        /// and laboratory levels carry nothing beyond the common fields.
        /// </summary>
        class BuildingLevelWriter : IBuildingLevelVisitor
        {
            /// <summary>
            /// Set by Write just before Accept; every Visit method writes through it, so Accept
            /// must not run without Write.
            /// </summary>
            private ByteWriter _writer;

            void IBuildingLevelVisitor.Visit(GenericLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(TowerLevel level)
            {
                _writer.WriteCoordinate(level.Range);
                _writer.WriteCoordinate(level.MinRange);
                _writer.WriteShooterDescription(level.ShooterDesc);
            }

            void IBuildingLevelVisitor.Visit(ProducerLevel level)
            {
                // The enum goes out as its integer value, and the reader casts it back to
                // WeaponType.
                _writer.Write7BitEncodedInt((int) level.ProduceType);
                _writer.Write7BitEncodedInt(level.QueueLength);
                _writer.WriteBoostConfig(level.Boost);
            }

            void IBuildingLevelVisitor.Visit(StorageLevel level)
            {
                _writer.WriteArray(level.Capacities, ResourceCapacityIo.WriteResourceCapacity);
            }

            void IBuildingLevelVisitor.Visit(MineLevel level)
            {
                // Stored as a single byte and read back with ReadUInt8, so the resource id must
                // fit in 0..255 to round-trip.
                _writer.WriteUInt8((byte) level.ProductionResource);
                _writer.Write7BitEncodedInt(level.Production);
                _writer.Write7BitEncodedInt(level.Capacity);
                _writer.WriteBoostConfig(level.Boost);
            }

            void IBuildingLevelVisitor.Visit(TrapLevel level)
            {
                _writer.WriteCost(level.ReloadCost);
                // The fixed-point range is written as its raw integer, and the reader rebuilds it
                // with FInt.FromRaw.
                _writer.Write7BitEncodedInt(level.ActivationRange.RawValue);
                _writer.WriteShooterDescription(level.ShooterDesc);
            }

            void IBuildingLevelVisitor.Visit(WallLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(BuilderLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(LaboratoryLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(CampLevel level)
            {
                _writer.Write7BitEncodedInt(level.Capacity);
            }

            void IBuildingLevelVisitor.Visit(ClanBunkerLevel level)
            {
                _writer.Write7BitEncodedInt(level.UnitCapacity);
                _writer.WriteArray(level.Capacities, ResourceCapacityIo.WriteResourceCapacity);
            }

            /// <summary>
            /// Common fields come first, then Accept adds the subtype fields; Read consumes them in
            /// the same order.
            /// </summary>
            public void Write(ByteWriter writer, BuildingLevel level)
            {
                _writer = writer;
                WriteLevel(level, writer);
                level.Accept(this);
            }

            /// <summary>
            /// Hold, Room and ClanRoom are written in this order, which the reader's ShipLevel
            /// visit expects.
            /// </summary>
            public void Visit(ShipLevel level)
            {
                _writer.Write7BitEncodedInt(level.Hold);
                _writer.Write7BitEncodedInt(level.Room);
                _writer.Write7BitEncodedInt(level.ClanRoom);
            }
        }

        /// <summary>
        /// Mirror of BuildingLevelWriter: each visit assigns fields in the order the writer emitted
        /// them.
        /// </summary>
        class BuildingLevelReader : IBuildingLevelVisitor
        {
            private ByteReader _reader;

            void IBuildingLevelVisitor.Visit(GenericLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(TowerLevel level)
            {
                level.Range = _reader.ReadCoordinate();
                level.MinRange = _reader.ReadCoordinate();
                level.ShooterDesc = _reader.ReadShooterDescription();
            }

            void IBuildingLevelVisitor.Visit(ProducerLevel level)
            {
                level.ProduceType = (WeaponType) _reader.Read7BitEncodedInt();
                level.QueueLength = _reader.Read7BitEncodedInt();
                level.Boost = _reader.ReadBoostConfig();
            }

            void IBuildingLevelVisitor.Visit(StorageLevel level)
            {
                level.Capacities = _reader.ReadArray(ResourceCapacityIo.ReadResourceCapacity);
            }

            void IBuildingLevelVisitor.Visit(MineLevel level)
            {
                level.ProductionResource = (ResourceId) _reader.ReadUInt8();
                level.Production = _reader.Read7BitEncodedInt();
                level.Capacity = _reader.Read7BitEncodedInt();
                level.Boost = _reader.ReadBoostConfig();
            }

            void IBuildingLevelVisitor.Visit(TrapLevel level)
            {
                level.ReloadCost = _reader.ReadCost();
                level.ActivationRange = FInt.FromRaw(_reader.Read7BitEncodedInt());
                level.ShooterDesc = _reader.ReadShooterDescription();
            }

            void IBuildingLevelVisitor.Visit(WallLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(BuilderLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(LaboratoryLevel level)
            {
            }

            void IBuildingLevelVisitor.Visit(CampLevel level)
            {
                level.Capacity = _reader.Read7BitEncodedInt();
            }

            void IBuildingLevelVisitor.Visit(ClanBunkerLevel level)
            {
                level.UnitCapacity = _reader.Read7BitEncodedInt();
                level.Capacities = _reader.ReadArray(ResourceCapacityIo.ReadResourceCapacity);
            }

            /// <summary>
            /// Stores the stream for the Visit methods, fills the common fields, then lets the
            /// level's Accept pick the subtype reader.
            /// </summary>
            public void Read(ByteReader reader, BuildingLevel level)
            {
                _reader = reader;
                ReadLevel(level, reader);
                level.Accept(this);
            }

            public void Visit(ShipLevel level)
            {
                level.Hold = _reader.Read7BitEncodedInt();
                level.Room = _reader.Read7BitEncodedInt();
                level.ClanRoom = _reader.Read7BitEncodedInt();
            }
        }

        /// <summary>
        /// Each thread lazily gets its own visitor because the visitors keep the current stream in
        /// a field; on a new thread these start out null.
        /// </summary>
        [ThreadStatic] static BuildingLevelWriter _levelWriter;
        [ThreadStatic] static BuildingLevelReader _levelReader;
        /// <summary>
        /// Indexed by BuildingType.Id, which is the byte written at the start of each building
        /// description.
        /// </summary>
        private static readonly BuildingType[] Types;

        static BuildingDescriptionIo()
        {
            Types = new BuildingType[]
            {
                new BuildingTypeImpl<StorageLevel>(),
                new BuildingTypeImpl<MineLevel>(),
                new BuildingTypeImpl<TowerLevel>(),
                new BuildingTypeImpl<ProducerLevel>(),
                new BuildingTypeImpl<GenericLevel>(),
                new BuildingTypeImpl<TrapLevel>(),
                new BuildingTypeImpl<WallLevel>(),
                new BuildingTypeImpl<LaboratoryLevel>(),
                new BuildingTypeImpl<BuilderLevel>(),
                new BuildingTypeImpl<CampLevel>(),
                new BuildingTypeImpl<ClanBunkerLevel>(),
                new BuildingTypeImpl<ShipLevel>()
            };
            // Ids are the array positions: StorageLevel gets 0 and ShipLevel gets 11.
            for (var i = 0; i != Types.Length; ++i)
                Types[i].Id = i;
        }

        /// <summary>
        /// Field order here must match ReadBuildingDescription exactly.
        /// </summary>
        public static void WriteBuildingDescription(this ByteWriter writer, BuildingDescription value)
        {
            if (_levelWriter == null)
                _levelWriter = new BuildingLevelWriter();

            writer.WriteUInt8(value.Type.Id);
            writer.WriteDescriptionWithLevels<BuildingLevel>(value, _levelWriter.Write);
            writer.WriteCoordinate(value.Width);
            writer.WriteCoordinate(value.Height);
            writer.WriteInt32SWithLen(value.AvailableCounts);
        }

        public static BuildingDescription ReadBuildingDescription(this ByteReader reader)
        {
            var type = reader.ReadUInt8();
            // The type byte indexes Types directly, so a value of 12 or more throws
            // IndexOutOfRangeException.
            var description = new BuildingDescription(Types[type]);

            if (_levelReader == null)
                _levelReader = new BuildingLevelReader();

            // The per-thread reader's Read is passed as the callback that fills each level.
            reader.ReadDescriptionWithLevels<BuildingDescription, BuildingLevel>(description, _levelReader.Read);
            description.Width = reader.ReadCoordinate();
            description.Height = reader.ReadCoordinate();
            description.AvailableCounts = reader.ReadInt32SWithLen();

            return description;
        }

        /// <summary>
        /// Linear search by derived name, such as "Tower"; returns null when no type matches.
        /// </summary>
        public static BuildingType TypeByName(string name)
        {
            foreach (var type in Types)
                if (type != null && type.Name == name)
                    return type;
            return null;
        }

        /// <summary>
        /// Fields shared by every level kind, written before the subtype fields.
        /// </summary>
        public static void WriteLevel(BuildingLevel level, ByteWriter writer)
        {
            writer.WriteCost(level.Cost);
            // The int cast truncates to whole milliseconds; for example, 1500.7 ms is stored as
            // 1500.
            writer.Write7BitEncodedInt((int) level.BuildTime.TotalMilliseconds);
            // Stored as one byte, so RequiresHq must be 0..255 to round-trip.
            writer.WriteUInt8((byte) level.RequiresHq);
            writer.Write7BitEncodedInt(level.HitPoints);
            writer.WriteArray(level.Colliders, FRectIo.WriteFRect);
            writer.WriteArray(level.CollidersPve, FRectIo.WriteFRect);
        }

        /// <summary>
        /// Reads the common fields in the order WriteLevel wrote them.
        /// </summary>
        public static void ReadLevel(BuildingLevel level, ByteReader reader)
        {
            level.Cost = reader.ReadCost();
            level.BuildTime = TimeSpan.FromMilliseconds(reader.Read7BitEncodedInt());
            level.RequiresHq = reader.ReadUInt8();
            level.HitPoints = reader.Read7BitEncodedInt();
            level.Colliders = reader.ReadArray(FRectIo.ReadFRect);
            level.CollidersPve = reader.ReadArray(FRectIo.ReadFRect);
        }
    }
}
