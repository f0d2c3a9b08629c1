/*
 * Static writers that serialize outgoing values into a ByteWriter field by field. The write order
 * of each method is the wire layout, so the receiving side must read the fields in the same order.
 */
using System;
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Common.Net.RPC {
public sealed class UserIo {
    public static void WriteNotificationData(ByteWriter data, global::Common.Net.NotificationData value) {
        data.Write7BitEncodedInt((int)value.Type);
        data.WriteString(value.Device);
        ByteWriterUtils.WriteDateTime(data, value.Expires);
        data.WriteBytesWithLen(value.Token);
        data.WriteString(value.Lang);
    }

    /// <summary>
    /// Used as the element writer for uint arrays and for the nullable hash in WriteMailEntry.
    /// </summary>
    public static void WriteUInt32(ByteWriter data, System.UInt32 value) {
        data.WriteUInt32((System.UInt32)value);
    }

    /// <summary>
    /// Writes the id as a 7-bit long, then the optional hash through WriteNullable using
    /// WriteUInt32.
    /// </summary>
    public static void WriteMailEntry(ByteWriter data, MailEntry value) {
        data.Write7BitEncodedLong((System.Int64)value.Id);
        ByteWriterUtils.WriteNullable(data, value.Hash, WriteUInt32);
    }

    /// <summary>
    /// Field order: last command, time, config hashes, city hash, last clan, last clan chat message
    /// as a 7-bit long, then the mail entries.
    /// </summary>
    public static void WriteEnterData(ByteWriter data, EnterData value) {
        data.Write7BitEncodedInt((System.Int32)value.LastCommand);
        ByteWriterUtils.WriteDateTime(data, value.Time);
        data.WriteArray<System.UInt32>(value.ConfigHashes, WriteUInt32);
        data.WriteArray<System.UInt32>(value.CityHash, WriteUInt32);
        ObjectIdUtils.WriteObjectId(data, value.LastClan);
        data.Write7BitEncodedLong((System.Int64)value.LastClanChatMessage);
        data.WriteArray<MailEntry>(value.Mail, WriteMailEntry);
    }

    public static void WriteWeapon(ByteWriter data, BelriNex.Model.Types.Weapon value) {
        BelriNex.Model.Types.WeaponIo.WriteWeapon(data, value);
    }

    /// <summary>
    /// Writes the item as a 7-bit int, but the hash and sign as fixed four-byte values.
    /// </summary>
    public static void WriteOldConfig(ByteWriter data, OldConfig value) {
        data.Write7BitEncodedInt((Int32)value.Item);
        data.WriteUInt32((UInt32)value.Hash);
        data.WriteUInt32((UInt32)value.Sign);
    }

    public static void WriteFVector(ByteWriter data, FVector value) {
        FVectorIo.WriteFVector(data, value);
    }

}
}
