/*
 * Holds the resources and artifact id handed out when a PvE work finishes. It is dispatched
 * through the event-content visitor and serialized after a version number. The writer always emits
 * version 2, and the reader also accepts older data without Artifact, which then reads as 0.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public struct PveWorkComplete : IPveEventContent
    {
        public Resources Resources;

        public int Artifact;

        public void Accept(IPveEventContentVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override string ToString()
        {
            return string.Format("{{Resources: {0}, Artifact: {1}}}", Resources, Artifact);
        }
    }

    public static class PveWorkCompleteIo
    {
        public static void WritePveWorkComplete(this ByteWriter writer, PveWorkComplete value)
        {
            // Version tag read back by ReadPveWorkComplete to decide whether Artifact follows.
            writer.Write7BitEncodedInt(2);
            writer.WriteResources(value.Resources);
            writer.Write7BitEncodedInt(value.Artifact);
        }

        public static PveWorkComplete ReadPveWorkComplete(this ByteReader reader)
        {
            int version = reader.Read7BitEncodedInt();
            // Initializers run in order, so Resources is read before Artifact, matching the write
            // order.
            return new PveWorkComplete
                       {
                           Resources = reader.ReadResources(),
                           Artifact = version >= 2 ? reader.Read7BitEncodedInt() : 0
                       };
        }
    }
}
