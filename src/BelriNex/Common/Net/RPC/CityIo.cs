/*
 * Serialises city model values onto a ByteWriter.
 */
namespace BelriNex.Common.Net.RPC {
  using global::Common.Geometry;
  using global::Common.Nexus;

  /// <summary>
  /// Network event(s) io helper
  /// </summary>
  public sealed class CityIo {
    public CityIo() {
    }
    /// <summary>
    /// Fields go out as start time, paused flag, then Queue as a 7-bit int; a reader must take them
    /// in the same order.
    /// </summary>
    public static void WriteProducerState(ByteWriter data, BelriNex.Model.User.ProducerState value) {
      ByteWriterUtils.WriteDateTime(data, value.ProductionStart);
      data.WriteBool(value.Paused);
      data.Write7BitEncodedInt(value.Queue);
    }
    public static void WriteFVector(ByteWriter data, FVector value) {
      FVectorIo.WriteFVector(data, value);
    }
    public static void WriteLayout(ByteWriter data, BelriNex.Model.User.Layout value) {
      // Each position is written through WriteFVector, which delegates to FVectorIo.
      data.WriteList(value.Position, WriteFVector);
    }
  }
}
