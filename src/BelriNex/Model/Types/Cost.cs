/*
 * An amount of a single resource with scaling and addition operators. It is written to byte
 * streams as one resource byte followed by a 7-bit encoded value.
 */
using Common.Nexus;
using System.ComponentModel;

namespace BelriNex.Model.Types
{
    public struct Cost
    {
        public int Value;

        public ResourceId Resource;

        public Cost(ResourceId res, int value)
        {
            Resource = res;
            Value = value;
        }

        public override string ToString()
        {
            return string.Format("{{{0} {1}}}", Value, Resource);
        }

        /// <summary>
        /// Works on the copy passed in and uses integer division, so {7 Gold} / 2 gives {3 Gold}.
        /// </summary>
        public static Cost operator /(Cost cost, int div)
        {
            cost.Value /= div;
            return cost;
        }

        public static Cost operator *(Cost cost, int mul)
        {
            cost.Value *= mul;
            return cost;
        }

        /// <summary>
        /// A zero-valued side returns the other unchanged, so a default Cost can start a sum: {0
        /// Gems} + {5 Gold} gives {5 Gold}. Two non-zero costs of different resources throw
        /// InvalidEnumArgumentException.
        /// </summary>
        public static Cost operator +(Cost lhs, Cost rhs)
        {
            if (lhs.Value == 0)
            {
                return rhs;
            }
            if (rhs.Value == 0)
            {
                return lhs;
            }
            if (lhs.Resource != rhs.Resource)
            {
                throw new InvalidEnumArgumentException(
                    string.Format("Adding different cost resources: {0} and {1}",
                    lhs.Resource, rhs.Resource));
            }
            return new Cost(lhs.Resource, lhs.Value + rhs.Value);
        }
    }

    public static class CostIo
    {
        public static void WriteCost(this ByteWriter writer, Cost value)
        {
            writer.WriteUInt8((byte)value.Resource);
            writer.Write7BitEncodedInt(value.Value);
        }

        public static Cost ReadCost(this ByteReader reader)
        {
            return new Cost
            {
                Resource = (ResourceId)reader.ReadUInt8(),
                Value = reader.Read7BitEncodedInt()
            };
        }
    }
}
