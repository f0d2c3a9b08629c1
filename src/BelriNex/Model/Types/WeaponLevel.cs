/*
 * A unit stack described by type, description id, level and count, with value equality and
 * byte-stream reading and writing.
 */
using Common.Nexus;

namespace BelriNex.Model.Types
{
    public struct Weapon
    {
        public WeaponType Type;

        public int DescriptionId;

        public int Level;

        public int Count;

        public Weapon(WeaponType type, int desc, int level, int count)
        {
            Type = type;
            DescriptionId = desc;
            Level = level;
            Count = count;
        }

        /// <summary>
        /// Shared zero-length array; BattleSummary.Clear assigns it to ClanUnits.
        /// </summary>
        public static readonly Weapon[] EmptyWeapons = new Weapon[0];

        public override string ToString()
        {
            return string.Format("{{Type: {0}, Description: {1}, Level: {2}, Count: {3}}}",
                Type, DescriptionId, Level, Count);
        }

        /// <summary>
        /// Compares everything except Count, so stacks of the same type, description and level
        /// match whatever their sizes. Equals and the hash include Count.
        /// </summary>
        public bool Same(Weapon weapon)
        {
            return Type == weapon.Type && DescriptionId == weapon.DescriptionId && Level == weapon.Level;
        }

        public bool Equals(Weapon other)
        {
            return Type == other.Type && DescriptionId == other.DescriptionId && Level == other.Level && Count == other.Count;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is Weapon && Equals((Weapon)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ DescriptionId;
                hashCode = (hashCode * 397) ^ Level;
                hashCode = (hashCode * 397) ^ Count;
                return hashCode;
            }
        }
    }

    public static class WeaponIo
    {
        /// <summary>
        /// Writes a leading 7-bit encoded 1, which ReadWeapon reads and discards. Then it writes
        /// type, description id and level with WriteUInt8, and the count as a 7-bit encoded int.
        /// ReadWeapon reads those three back as single bytes, so only values from 0 to 255
        /// round-trip.
        /// </summary>
        public static void WriteWeapon(this ByteWriter writer, Weapon value)
        {
            writer.Write7BitEncodedInt(1);
            writer.WriteUInt8((int)value.Type);
            writer.WriteUInt8(value.DescriptionId);
            writer.WriteUInt8(value.Level);
            writer.Write7BitEncodedInt(value.Count);
        }

        public static Weapon ReadWeapon(this ByteReader reader)
        {
            reader.Read7BitEncodedInt();
            return new Weapon
            {
                Type = (WeaponType)reader.ReadUInt8(),
                DescriptionId = reader.ReadUInt8(),
                Level = reader.ReadUInt8(),
                Count = reader.Read7BitEncodedInt()
            };
        }

        public static object RenderWeapon(this Weapon value)
        {
            throw new System.NotSupportedException();
        }

        public static Weapon ParseWeapon(this object obj)
        {
            throw new System.NotSupportedException();
        }
    }
}
