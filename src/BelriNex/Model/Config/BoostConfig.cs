/*
 * Boost settings of duration, power and cost as a value type, with write and read extensions that
 * keep the same field order.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public struct BoostConfig
    {
        public TimeSpan Duration;
        public int Power;
        public Cost Cost;
        
        public override string ToString()
        {
            return string.Format("{{Duration: {0}, Power: {1}, Cost: {2}}}", Duration, Power, Cost);
        }
    }

    public static class BoostConfigIo
    {
        public static void WriteBoostConfig(this ByteWriter writer, BoostConfig value)
        {
            writer.WriteTimeSpan(value.Duration);
            writer.Write7BitEncodedInt(value.Power);
            writer.WriteCost(value.Cost);
        }

        /// <summary>
        /// Fields must be read in the exact order WriteBoostConfig writes them, since the record
        /// carries no version.
        /// </summary>
        public static BoostConfig ReadBoostConfig(this ByteReader reader)
        {
            var res = new BoostConfig();

            res.Duration = reader.ReadTimeSpan();
            res.Power = reader.Read7BitEncodedInt();
            res.Cost = reader.ReadCost();

            return (res);
        }
    }
}
