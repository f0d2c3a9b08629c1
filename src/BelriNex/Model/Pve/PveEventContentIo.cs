/*
 * Serializes the polymorphic PVE event content as a 7-bit integer tag followed by the body, and
 * reads it back by switching on that tag. Tag 0 stands for null content.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Pve
{
    public static class PveEventContentIo
    {
        [ThreadStatic]
        private static PveEventContentWrite _write;

        public static void WriteIPveEventContent(this ByteWriter writer, IPveEventContent content)
        {
            if (content == null)
                writer.Write7BitEncodedInt(0);
            else
            {
                // One writer visitor is kept per thread and rebound to the current writer on each
                // call, so calls on different threads do not share it.
                var vw = _write ?? (_write = new PveEventContentWrite());
                vw.Bind(writer);
                // The visitor writes the tag and the body, and its codes must match the switch in
                // ReadIPveEventContent.
                content.Accept(vw);
            }
        }

        public static IPveEventContent ReadIPveEventContent(this ByteReader reader)
        {
            var type = reader.Read7BitEncodedInt();
            switch (type)
            {
                case 0:
                    return null;
                case 1:
                    return reader.ReadPveFightResult();
                case 2:
                    return reader.ReadPvePickedTreasure();
                case 3:
                    return reader.ReadPveWorkComplete();
                case 4:
                    return reader.ReadQuestComplete();
                case 5:
                    return reader.ReadQuestTaken();
                default:
                    // An unknown tag stops the read, because the length of the remaining bytes
                    // cannot be known.
                    throw new Exception(string.Format("Unknown pve event content code: {0}", type));
            }
        }
    }
}
