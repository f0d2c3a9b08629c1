/*
 * Four resource amounts held as CryptoInt, with an indexer by ResourceId and arithmetic with other
 * Resources and with Cost. It converts to and from byte streams, dictionaries and text. The
 * indexer setter is the only check against negative amounts, so only Cost arithmetic, FromCost,
 * reading and parsing throw on a negative result. The whole-struct operators change the fields
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.Types
{
    public struct Resources : IEnumerable<int>, IEquatable<Resources>
    {
        public static readonly Resources Empty = new Resources();

        public static readonly ResourceId[] All = EnumUtils.Values<ResourceId>().ToArray();

        /// <summary>
        /// Name, Render and ParseName index this array by the numeric ResourceId, so its order has
        /// to match the enum values.
        /// </summary>
        public static readonly string[] Names = new[] {
            "Gems",
            "Gold",
            "Steam",
            "Spice",
        };

        public CryptoInt Gems;

        public CryptoInt Gold;

        public CryptoInt Steam;

        public CryptoInt Spice;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The getter throws for an id outside the four cases. The setter first throws on a
        /// negative value and then does nothing for such an id.
        /// </summary>
        public int this[ResourceId index]
        {
            get
            {
                switch (index)
                {
                    case ResourceId.Gems: return Gems.Value;
                    case ResourceId.Gold: return Gold.Value;
                    case ResourceId.Steam: return Steam.Value;
                    case ResourceId.Spice: return Spice.Value;
                    default:
                        throw new ArgumentOutOfRangeException("index", index, null);
                }
            }
            set
            {
                if (value < 0)
                {
                    throw new Exception("Set negative resource " + index + " count=" + value + " at " + this);
                }
                switch (index)
                {
                    case ResourceId.Gems: Gems = new CryptoInt(value); break;
                    case ResourceId.Gold: Gold = new CryptoInt(value); break;
                    case ResourceId.Steam: Steam = new CryptoInt(value); break;
                    case ResourceId.Spice: Spice = new CryptoInt(value); break;
                }
            }
        }

        public int Total
        {
            get { return (int)(Gems + Gold + Steam + Spice); }
        }

        /// <summary>
        /// Sets the single component named by the cost through the indexer, so a negative cost
        /// throws.
        /// </summary>
        public static Resources FromCost(Cost cost)
        {
            return new Resources {[cost.Resource] = cost.Value};
        }

        public static string Name(ResourceId res)
        {
            return Names[(int)res];
        }

        public void Clear()
        {
            Gems = (CryptoInt)0;
            Gold = (CryptoInt)0;
            Steam = (CryptoInt)0;
            Spice = (CryptoInt)0;
        }

        /// <summary>
        /// Checks Gems, Gold, Steam and Spice in that order, and returns Gold when all four are
        /// zero.
        /// </summary>
        public ResourceId FirstNonZero()
        {
            return Gems != 0 ? ResourceId.Gems :
                   Gold != 0 ? ResourceId.Gold :
                   Steam != 0 ? ResourceId.Steam :
                   Spice != 0 ? ResourceId.Spice : ResourceId.Gold;
        }

        /// <summary>
        /// Matches case-insensitively, so "gold" parses; an unknown name throws.
        /// </summary>
        public static ResourceId ParseName(string name)
        {
            for (var i = 0; i != Names.Length; ++i)
            {
                if (Names[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return (ResourceId)i;
                }
            }
            throw new Exception(string.Format("Unknown resource name: {0}", name));
        }

        public IEnumerator<int> GetEnumerator()
        {
            yield return Gems.Value;
            yield return Gold.Value;
            yield return Steam.Value;
            yield return Spice.Value;
        }

        /// <summary>
        /// True only when every resource in All is at least the matching amount in rhs.
        /// </summary>
        public bool Enough(Resources rhs)
        {
            foreach (var id in All)
            {
                if (this[id] < rhs[id])
                {
                    return false;
                }
            }
            return true;
        }

        public static string Render(int count, ResourceId resource)
        {
            return string.Format("{0} {1}", count, Names[(int)resource]);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Gems.GetHashCode();
                hashCode = (hashCode * 397) ^ Gold.GetHashCode();
                hashCode = (hashCode * 397) ^ Steam.GetHashCode();
                hashCode = (hashCode * 397) ^ Spice.GetHashCode();
                return hashCode;
            }
        }

        public bool Equals(Resources other)
        {
            return Gems == other.Gems &&
                   Gold == other.Gold &&
                   Steam == other.Steam &&
                   Spice == other.Spice;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is Resources && Equals((Resources)obj);
        }

        public override string ToString()
        {
            return string.Format("{{Gems: {0}, Gold: {1}, Steam: {2}, Spice: {3}}}",
                Gems, Gold, Steam, Spice);
        }

        public static Resources operator +(Resources lhs, Resources rhs)
        {
            var result = lhs;
            result.Gems += rhs.Gems;
            result.Gold += rhs.Gold;
            result.Steam += rhs.Steam;
            result.Spice += rhs.Spice;
            return result;
        }

        /// <summary>
        /// Subtracts field by field on a copy of lhs without going through the indexer, so the
        /// setter's negative check does not apply.
        /// </summary>
        public static Resources operator -(Resources lhs, Resources rhs)
        {
            var result = lhs;
            result.Gems -= rhs.Gems;
            result.Gold -= rhs.Gold;
            result.Steam -= rhs.Steam;
            result.Spice -= rhs.Spice;
            return result;
        }

        /// <summary>
        /// Builds the negated fields through CryptoInt casts, which also bypasses the setter's
        /// check.
        /// </summary>
        public static Resources operator -(Resources res)
        {
            return new Resources
            {
                Gems = (CryptoInt)(-(int)res.Gems),
                Gold = (CryptoInt)(-(int)res.Gold),
                Steam = (CryptoInt)(-(int)res.Steam),
                Spice = (CryptoInt)(-(int)res.Spice)
            };
        }

        public static Resources operator *(Resources lhs, int mul)
        {
            var result = lhs;
            result.Gems *= mul;
            result.Gold *= mul;
            result.Steam *= mul;
            result.Spice *= mul;
            return result;
        }

        public static Resources operator /(Resources lhs, int div)
        {
            var result = lhs;
            result.Gems /= div;
            result.Gold /= div;
            result.Steam /= div;
            result.Spice /= div;
            return result;
        }

        /// <summary>
        /// Goes through the indexer, so removing more than is held throws: {Gold 5} minus {7 Gold}
        /// fails instead of giving -2.
        /// </summary>
        public static Resources operator -(Resources lhs, Cost rhs)
        {
            lhs[rhs.Resource] -= rhs.Value;
            return lhs;
        }

        public static Resources operator +(Resources lhs, Cost rhs)
        {
            lhs[rhs.Resource] += rhs.Value;
            return lhs;
        }

        public static bool operator ==(Resources left, Resources right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Resources left, Resources right)
        {
            return !left.Equals(right);
        }
    }

    public static class ResourcesIo
    {
        /// <summary>
        /// Writes one 7-bit encoded value per resource in the order of All; ReadResources reads
        /// them back in that same order.
        /// </summary>
        public static void WriteResources(this ByteWriter writer, Resources resources)
        {
            foreach (var res in Resources.All)
            {
                writer.Write7BitEncodedInt(resources[res]);
            }
        }

        public static Resources ReadResources(this ByteReader reader)
        {
            var result = new Resources();
            foreach (var res in Resources.All)
            {
                // Each value passes through the setter, so a negative amount in the stream throws.
                result[res] = reader.Read7BitEncodedInt();
            }
            return result;
        }

        /// <summary>
        /// Expects a dictionary keyed by each ResourceId's enum name, as RenderResources produces.
        /// Every value goes through Convert.ToInt32.
        /// </summary>
        public static Resources ParseResources(this object input)
        {
            var dict = (IDictionary<string, object>)input;
            var result = new Resources();
            foreach (var res in Resources.All)
            {
                result[res] = Convert.ToInt32(dict[res.ToString()]);
            }
            return result;
        }

        public static object RenderResources(this Resources resources)
        {
            var result = new Dictionary<string, object>();
            foreach (var res in Resources.All)
            {
                result[res.ToString()] = resources[res];
            }
            return result;
        }

        /// <summary>
        /// Writes one record per resource whose amount changed: a code byte, the new amount and the
        /// absolute change, then a closing 0 byte. The code is 0x80 ^ id for a gain and 0xC0 ^ id
        /// for a loss. Both set the high bit, so no record starts with 0. For id 1 going from 10 to
        /// 7 the record is 0xC1, 7, 3.
        /// </summary>
        public static void WriteResourceChange(this ByteWriter writer, Resources oldResources, Resources newResources)
        {
            var diff = newResources - oldResources;
            foreach (var res in Resources.All)
            {
                var value = diff[res];
                if (value == 0)
                {
                    continue;
                }
                writer.WriteUInt8((value > 0 ? 0x80 : 0xC0) ^ (byte)res);
                writer.Write7BitEncodedInt(newResources[res]);
                writer.Write7BitEncodedInt(Math.Abs(value));
            }
            writer.WriteUInt8(0);
        }

        /// <summary>
        /// Decodes records from WriteResourceChange: 0xC1 gives resource 0xC1 &amp; 0xF = 1, and
        /// since 0xC1 &amp; 0xC0 is not 0x80 the delta is negative. Records are read lazily, so the
        /// sequence must be fully enumerated before the reader is used for anything after it.
        /// </summary>
        public static IEnumerable<ResourceChangeItem> ReadResourceChange(this ByteReader reader)
        {
            for (;;)
            {
                var code = reader.ReadUInt8();
                if (code == 0)
                {
                    break;
                }
                var mul = (code & 0xC0) != 0x80 ? -1 : 1;
                yield return new ResourceChangeItem
                {
                    Resource = (ResourceId)(code & 0xF),
                    NewValue = reader.Read7BitEncodedInt(),
                    Delta = reader.Read7BitEncodedInt() * mul,
                };
            }
        }

        /// <summary>
        /// Accepts comma-separated "name=count" or "name count" entries, preferring '='. Repeated
        /// names add up, so "Gold=5, gold 3" gives 8 Gold. An empty string, or an entry with
        /// neither separator, throws.
        /// </summary>
        public static Resources ParseResources(this string input)
        {
            var result = new Resources();
            var parts = input.Split(',');

            foreach (var part in parts)
            {
                var trimmed = part.Trim();
                var i = trimmed.IndexOf('=');
                if (i == -1)
                {
                    i = trimmed.IndexOf(' ');
                }
                if (i == -1)
                {
                    throw new Exception(string.Format("Bad resources '{0}': {1}", input, trimmed));
                }
                var name = trimmed.Substring(0, i).Trim();
                var count = int.Parse(trimmed.Substring(i + 1));
                var res = Resources.ParseName(name);
                result[res] += count;
            }

            return result;
        }
    }
}
