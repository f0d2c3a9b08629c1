/*
 * Each queue entry pairs a description id with a unit count. The extension methods store an entry
 * as two 7-bit encoded ints, id first and then count, so the reader must take them back in that
 * order. Because this is a struct, ProductionQueue changes a count by writing the whole entry
 * back.
 */
using Common.Nexus;

namespace BelriNex.Model.User
{
    /// <summary>
    /// One queue entry of a producer: Count weapons of the description id Description.
    /// </summary>
    public struct QueuedProduction
    {
        public int Description;
        public int Count;

        public QueuedProduction(int description, int count)
        {
            Description = description;
            Count = count;
        }

        public override string ToString()
        {
            return string.Format("{{Description: {0}, Count: {1}}}", Description, Count);
        }
    }

    public static class QueuedProductionIo
    {
        public static void WriteQueuedProduction(this ByteWriter writer, QueuedProduction value)
        {
            writer.Write7BitEncodedInt(value.Description);
            writer.Write7BitEncodedInt(value.Count);
        }

        public static QueuedProduction ReadQueuedProduction(this ByteReader reader)
        {
            // The id goes into a local first so that it is read before the count, in the order the
            // writer used.
            var description = reader.Read7BitEncodedInt();
            return new QueuedProduction(description, reader.Read7BitEncodedInt());
        }
    }
}
