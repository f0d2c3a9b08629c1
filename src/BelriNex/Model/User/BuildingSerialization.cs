/*
 * Reads and writes a building's binary record in two parts: a fixed header, then extra data that
 * depends on the building type. The header holds the description id, level, position and rotation.
 * The extra part goes through visitors, where the building's Accept picks the Visit for its class,
 * so each class decides which fields follow. One reader visitor and one writer visitor are cached
 * per thread and rebound to the current stream before every use. Writing always emits the newest
 * layout, while reading checks the stored version so older records that lack some fields still
 * load.
 */
using System;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;

namespace BelriNex.Model.User {
  public class BuildingSerialization {
    public BuildingSerialization() {
    }

    public void WriteHeader(ByteWriter writer, Building building) {
      writer.WriteUInt8(building.Description.Id);
      writer.WriteUInt8(building.Level);
      writer.WritePosition(building.Position);
      writer.WriteUInt8((int)building.Rotation);
    }

    /// <summary>
    /// Reading starts at the level byte, so the caller must already have read the description id
    /// that WriteHeader writes first.
    /// </summary>
    public void ReadHeader(Int32 version, ByteReader reader, Building building) {
      building.Level = reader.ReadUInt8();
      building.Position = reader.ReadPosition();
      building.Rotation = (Rotation)reader.ReadUInt8();
    }

    /// <summary>
    /// Bind must come before Accept so the cached visitor uses this call's stream and version, not
    /// those left over from an earlier call on the same thread.
    /// </summary>
    public void ReadExtra(Int32 version, ByteReader reader, Building building) {
      if (_extraReader == null) {
        _extraReader = new ExtraReader();
      }

      _extraReader.Bind(version, reader);

      building.Accept(_extraReader);
    }

    public void WriteExtra(ByteWriter writer, Building building) {
      if (_extraWriter == null) {
        _extraWriter = new ExtraWriter();
      }

      _extraWriter.Bind(writer);

      building.Accept(_extraWriter);
    }

    /// <summary>
    /// ThreadStatic fields start as null on every thread, which is why ReadExtra and WriteExtra
    /// create the visitors lazily; each thread then reuses its own instance.
    /// </summary>
    [ThreadStatic]
    private static ExtraReader _extraReader;
    [ThreadStatic]
    private static ExtraWriter _extraWriter;

    private class ExtraReader : IBuildingVisitor {
      public ExtraReader() {
      }

      public void Bind(Int32 version, ByteReader reader) {
        this._version = version;
        this._reader = reader;
      }

      public void Visit(ProducerBuilding building) {
        building.ProductionStart = _reader.ReadDateTime();

        var queue = building.Queue;

        _reader.ReadCollection(queue, QueuedProductionIo.ReadQueuedProduction);

        // Boost fields are stored only from version 18 on; for older records they are not read and
        // the building keeps its current values.
        if (_version >= 18) {
          building.BoostStart = _reader.ReadDateTime();
          building.BoostStop = _reader.ReadDateTime();
          building.BoostLeft = _reader.ReadTimeSpan();
        }

        // Records before version 21 carry no pause flag, so such buildings load as not paused.
        building.Paused = _version >= 21 ? _reader.ReadBool() : false;
      }

      public void Visit(MineBuilding building) {
        building.ProductionStart = _reader.ReadDateTime();

        // Mine boost times are present from version 17 on.
        if (_version >= 17) {
          building.BoostStart = _reader.ReadDateTime();
          building.BoostStop = _reader.ReadDateTime();
        }
      }

      public void Visit(TrapBuilding building) {
        // The disarmed flag is stored from version 16 on.
        if (_version >= 16) {
          building.Disarmed = _reader.ReadBool();
        }
      }

      public void Visit(LaboratoryBuilding building) {
        building.ResearchStart = _reader.ReadDateTime();

        // A default start time means no research is running, and the writer then stores no
        // research fields, so none may be read here.
        if (building.ResearchStart != default(System.DateTime)) {
          building.ResearchType = (WeaponType)_reader.Read7BitEncodedInt();
          building.ResearchId = _reader.Read7BitEncodedInt();
          building.ResearchLevel = _reader.Read7BitEncodedInt();
        }
      }

      public void Visit(ClanBunkerBuilding building) {
        building.Resources = _reader.ReadResources();
      }

      public void Visit(TowerBuilding building) {
      }

      public void Visit(StorageBuilding building) {
      }

      public void Visit(BuilderBuilding building) {
      }

      public void Visit(CampBuilding building) {
      }

      public void Visit(ShipBuilding building) {
      }

      public void Visit(WallBuilding building) {
      }

      private Int32 _version;
      private ByteReader _reader;
    }

    private class ExtraWriter : IBuildingVisitor {
      public ExtraWriter() {
      }

      public void Bind(ByteWriter writer) {
        this._writer = writer;
      }

      public void Visit(TrapBuilding building) {
        _writer.WriteBool(building.Disarmed);
      }

      /// <summary>
      /// Field order must match ExtraReader.Visit(ProducerBuilding) for the newest version, or
      /// every later field in the record would be read at the wrong offset.
      /// </summary>
      public void Visit(ProducerBuilding building) {
        _writer.WriteDateTime(building.ProductionStart);

        var queue = building.Queue;

        _writer.WriteCollection(queue, QueuedProductionIo.WriteQueuedProduction);

        _writer.WriteDateTime(building.BoostStart);
        _writer.WriteDateTime(building.BoostStop);
        _writer.WriteTimeSpan(building.BoostLeft);

        _writer.WriteBool(building.Paused);
      }

      public void Visit(MineBuilding building) {
        _writer.WriteDateTime(building.ProductionStart);
        _writer.WriteDateTime(building.BoostStart);
        _writer.WriteDateTime(building.BoostStop);
      }

      public void Visit(LaboratoryBuilding building) {
        _writer.WriteDateTime(building.ResearchStart);

        // This condition must stay identical to the reader's, because the reader uses it to decide
        // whether the three research fields follow.
        if (building.ResearchStart != default(System.DateTime)) {
          _writer.Write7BitEncodedInt((int)building.ResearchType);
          _writer.Write7BitEncodedInt(building.ResearchId);
          _writer.Write7BitEncodedInt(building.ResearchLevel);
        }
      }

      public void Visit(ClanBunkerBuilding building) {
        _writer.WriteResources(building.Resources);
      }

      public void Visit(TowerBuilding building) {
      }

      public void Visit(StorageBuilding building) {
      }

      public void Visit(BuilderBuilding building) {
      }

      public void Visit(CampBuilding building) {
      }

      public void Visit(ShipBuilding building) {
      }

      public void Visit(WallBuilding building) {
      }

      private ByteWriter _writer;
    }
  }
}
