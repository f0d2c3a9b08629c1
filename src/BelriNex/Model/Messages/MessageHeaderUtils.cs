/*
 * Thin wrappers that convert between the typed MessageType enum and the integer type code used by
 * the shared message header writer and reader.
 */
using Common.Nexus;
using Model.Messages;

namespace BelriNex.Model.Messages
{
    public static class MessageHeaderUtils
    {
        public static void WriteMessageHeader(this ByteWriter writer, MessageType type, ObjectId from,
                                              string message)
        {
            // The enum is cast to int here, and MessageType below casts it back, so enum values
            // and stored codes must stay in step.
            global::Model.Messages.MessageHeaderUtils.WriteMessageHeader(writer, (int) type, from, message);
        }

        public static MessageType MessageType(this MessageHeader header)
        {
            return (MessageType) header.Type;
        }
    }
}
