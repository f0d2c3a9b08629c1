/*
 * Static readers for composite argument types of the user-event commands; each one consumes its
 * fields from a ByteReader in a fixed order that must match what the sender wrote.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;

namespace BelriNex.Common.Net.RPC {
public sealed class UserEventsIo {
    /// <summary>
    /// Reads the same four fields in the same order as the Payment router in UserEventsHandler.
    /// </summary>
    public static BelriNex.Model.User.Payment ReadPayment(ByteReader data) {
        return new BelriNex.Model.User.Payment(){Type = (global::Common.Net.UserCredentialsType)data.Read7BitEncodedInt(), OrderId = data.ReadString(), ItemId = data.ReadString(), Time = ByteReaderUtils.ReadDateTime(data)};
    }

    public static BelriNex.Model.Config.ConfigItemId ReadConfigItemId(ByteReader data) {
        return (BelriNex.Model.Config.ConfigItemId)data.Read7BitEncodedInt();
    }

    public static byte[] ReadArrayByte(ByteReader data) {
        return ByteReaderUtils.ReadBytesWithLen(data);
    }

    /// <summary>
    /// Reads the key first and then the value by combining the two readers above; the OldConfigs
    /// router uses it as the element reader for its list.
    /// </summary>
    public static System.Collections.Generic.KeyValuePair<BelriNex.Model.Config.ConfigItemId, byte[]> ReadKeyValuePairConfigItemIdArrayByte(ByteReader data) {
        return ByteReaderUtils.ReadKeyValuePair(data, ReadConfigItemId, ReadArrayByte);
    }
}
}
