/*
 * Writes battle results into a ByteWriter. A result is its time, its summary and its damage, and
 * damage is two length-tagged integers followed by arrays of mine damages and grave positions. The
 * write order here is the layout that any reader of these bytes must follow.
 */
using System;

using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Types;
using BelriNex.Model.Battle;

namespace BelriNex.Common.Net.RPC
{
    public sealed class BattleIo
    {
        public BattleIo()
        {
        }
        
        public static void WriteMineDamage(ByteWriter data, MineDamage value)
        {
            data.Write7BitEncodedInt(value.Index);
            data.Write7BitEncodedInt(value.ResourceLost);
        }
        
        /// <summary>
        /// Wraps FVectorIo.WriteFVector so it can be passed as the element writer in
        /// WriteBattleDamage, the same way WriteMineDamage is.
        /// </summary>
        public static void WriteFVector(ByteWriter data, FVector value)
        {
            FVectorIo.WriteFVector(data, value);
        }
        
        public static void WriteBattleDamage(ByteWriter data, BattleDamage value)
        {
            data.WriteInt32SWithLen(value.BuildingId);
            data.WriteInt32SWithLen(value.BuildingDamage);
            // WriteArray applies the given method to each element, so mines and graves use the
            // per-element layouts defined above.
            data.WriteArray<MineDamage>(value.Mines, WriteMineDamage);
            data.WriteArray<FVector>(value.Graves, WriteFVector);
        }
        
        public static void WriteBattleResult(ByteWriter data, BattleResult value)
        {
            // Time first, then summary, then damage. This order is part of the byte layout.
            ByteWriterUtils.WriteDateTime(data, value.When);
            BattleSummaryIo.WriteBattleSummary(data, value.Summary);
            WriteBattleDamage(data, value.Damage);
        }

    } // class BattleIo
    
} // namespace BelriNex.Common.Net.RPC
