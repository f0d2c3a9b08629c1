/*
 * Extension methods that write a ResourceCapacity as the resource id in one byte followed by the
 * 7-bit encoded capacity, and read it back in the same order.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
  public static class ResourceCapacityIo
  {
    #region Public members

    public static void WriteResourceCapacity(this ByteWriter writer, ResourceCapacity value)
    {
      writer.WriteUInt8((int) value.Resource);
      writer.Write7BitEncodedInt(value.Capacity);
    }

    public static ResourceCapacity ReadResourceCapacity(this ByteReader reader)
    {
      return new ResourceCapacity
        {
          Resource = (ResourceId) reader.ReadUInt8(),
          Capacity = reader.Read7BitEncodedInt()
        };
    }

    #endregion
  }
}
