/*
 * Serialization helpers for IPve argument types. Vectors and weapons forward to their own Io
 * classes, while SeenPath is written field by field here.
 */
using Common.Geometry;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Pve;

namespace BelriNex.Common.Net.RPC
{
    public sealed class PveIo
    {
        public static void WriteVector(ByteWriter data, Vector value)
        {
            VectorIo.WriteVector(data, value);
        }

        public static void WriteWeapon(ByteWriter data, BelriNex.Model.Types.Weapon value)
        {
            BelriNex.Model.Types.WeaponIo.WriteWeapon(data, value);
        }

        public static void WriteSeenPath(ByteWriter data, SeenPath value)
        {
            // Point is written before Return, so a reader must take the 7-bit int first and then
            // the bool.
            data.Write7BitEncodedInt(value.Point);
            data.WriteBool(value.Return);
        }

    }
}
