namespace Common.Nexus {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Reads beyond ByteReader's own: times as Int64 ticks, and collections as a 7-bit count
	/// followed by the items. The static forms also serve as Func&lt;ByteReader, T&gt; method groups.
	/// </summary>
	public static class ByteReaderUtils {
		public static DateTime ReadDateTime(this ByteReader reader) {
			return new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
		}

		public static TimeSpan ReadTimeSpan(this ByteReader reader) {
			return new TimeSpan(reader.ReadInt64());
		}

		public static bool ReadBool(ByteReader reader) {
			return reader.ReadBool();
		}

		public static float ReadFloat(ByteReader reader) {
			return reader.ReadFloat();
		}

		public static sbyte ReadSByte(this ByteReader reader) {
			return reader.ReadInt8();
		}

		public static int Read7BitEncodedInt(ByteReader reader) {
			return reader.Read7BitEncodedInt();
		}

		public static byte[] ReadBytesWithLen(ByteReader reader) {
			return reader.ReadBytesWithLen();
		}

		public static int[] ReadInt32SWithLen(ByteReader reader) {
			return reader.ReadInt32SWithLen();
		}

		/// <summary>
		/// Two 7-bit ints, key first.
		/// </summary>
		public static KeyValuePair<int, int> ReadIntInt(this ByteReader reader) {
			var key = reader.Read7BitEncodedInt();
			var value = reader.Read7BitEncodedInt();
			return new KeyValuePair<int, int>(key, value);
		}

		public static KeyValuePair<TKey, TValue> ReadKeyValuePair<TKey, TValue>(this ByteReader reader,
			Func<ByteReader, TKey> readKey, Func<ByteReader, TValue> readValue) {
			var key = readKey(reader);
			var value = readValue(reader);
			return new KeyValuePair<TKey, TValue>(key, value);
		}

		public static T[] ReadArray<T>(this ByteReader reader, Func<ByteReader, T> read) {
			var result = new T[reader.ReadLength()];
			for (var i = 0; i < result.Length; i++)
				result[i] = read(reader);
			return result;
		}

		public static IList<T> ReadList<T>(this ByteReader reader, Func<ByteReader, T> read) {
			var count = reader.ReadLength();
			var result = new List<T>(count);
			for (var i = 0; i < count; i++)
				result.Add(read(reader));
			return result;
		}

		/// <summary>
		/// Clears the list, then adds the items read.
		/// </summary>
		public static void ReadList<T>(this ByteReader reader, ICollection<T> list, Func<ByteReader, T> read) {
			ReadCollection(reader, list, read);
		}

		public static IEnumerable<T> ReadEnumerable<T>(this ByteReader reader, Func<ByteReader, T> read) {
			return ReadArray(reader, read);
		}

		/// <summary>
		/// Clears the collection, then adds the items read.
		/// </summary>
		public static void ReadEnumerable<T>(this ByteReader reader, ICollection<T> collection, Func<ByteReader, T> read) {
			ReadCollection(reader, collection, read);
		}

		/// <summary>
		/// Clears the collection, then adds the items read.
		/// </summary>
		public static void ReadCollection<T>(this ByteReader reader, ICollection<T> collection, Func<ByteReader, T> read) {
			var count = reader.ReadLength();
			collection.Clear();
			for (var i = 0; i < count; i++)
				collection.Add(read(reader));
		}

		public static IDictionary<TKey, TValue> ReadDictionary<TKey, TValue>(this ByteReader reader,
			Func<ByteReader, TKey> readKey, Func<ByteReader, TValue> readValue) {
			var result = new Dictionary<TKey, TValue>();
			ReadDictionary(reader, result, readKey, readValue);
			return result;
		}

		/// <summary>
		/// Clears the dictionary, then sets each pair read; a repeated key keeps its last value.
		/// </summary>
		public static void ReadDictionary<TKey, TValue>(this ByteReader reader, IDictionary<TKey, TValue> dictionary,
			Func<ByteReader, TKey> readKey, Func<ByteReader, TValue> readValue) {
			var count = reader.ReadLength();
			dictionary.Clear();
			for (var i = 0; i < count; i++) {
				var key = readKey(reader);
				dictionary[key] = readValue(reader);
			}
		}
	}
}
