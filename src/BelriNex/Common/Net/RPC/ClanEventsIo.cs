/*
 * Provides static read helpers that decode clan-event values from a ByteReader, each consuming its
 * fields in a fixed order from the reader's current position.
 */
namespace BelriNex.Common.Net.RPC
{
	public sealed class ClanEventsIo
	{
		/// <summary>
		/// C# evaluates object initializers in source order, so the reads consume Id, Name, Icon
		/// and Members in exactly that sequence.
		/// </summary>
		public static global::BelriNex.Model.Clan.ClanInfo ReadClanInfo(global::Common.Nexus.ByteReader data)
		{
			return new global::BelriNex.Model.Clan.ClanInfo{Id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data), Name = data.ReadString(), Icon = data.Read7BitEncodedInt(), Members = data.Read7BitEncodedInt()};
		}
		
		/// <summary>
		/// Fills an existing ClanInfo with the same four reads in the same order, instead of
		/// allocating a new one.
		/// </summary>
		public static void ReadClanInfo(global::Common.Nexus.ByteReader data, global::BelriNex.Model.Clan.ClanInfo result)
		{
			result.Id = global::Common.Nexus.ObjectIdUtils.ReadObjectId(data);
			result.Name = data.ReadString();
			result.Icon = data.Read7BitEncodedInt();
			result.Members = data.Read7BitEncodedInt();
		}
		
		public static global::Model.Messages.StoredMessage ReadStoredMessage(global::Common.Nexus.ByteReader data)
		{
			return global::Model.Messages.StoredMessageIo.ReadStoredMessage(data);
		}
		
		public static long ReadInt64(global::Common.Nexus.ByteReader data)
		{
			return data.Read7BitEncodedLong();
		}
		
		public static int ReadInt32(global::Common.Nexus.ByteReader data)
		{
			return data.Read7BitEncodedInt();
		}
		
		public static global::System.Collections.Generic.KeyValuePair<long, int> ReadKeyValuePairInt64Int32(global::Common.Nexus.ByteReader data)
		{
			// ReadInt64 and ReadInt32 are passed as method groups that ReadKeyValuePair uses to
			// decode the long key and the int value.
			return global::Common.Nexus.ByteReaderUtils.ReadKeyValuePair(data, ReadInt64, ReadInt32);
		}
	}
}
