namespace Common.Nexus {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Writes matching ByteReaderUtils. Null collections are written as empty.
	/// </summary>
	public static class ByteWriterUtils {
		public static void WriteDateTime(this ByteWriter writer, DateTime value) {
			// Only the ticks are written; the DateTime's Kind is not kept.
			writer.WriteInt64(value.Ticks);
		}

		public static void WriteTimeSpan(this ByteWriter writer, TimeSpan value) {
			writer.WriteInt64(value.Ticks);
		}

		/// <summary>
		/// A plain static method, not an extension, so it can be passed as the write delegate for
		/// int items.
		/// </summary>
		public static void Write7BitEncodedInt(ByteWriter writer, int value) {
			writer.Write7BitEncodedInt(value);
		}

		/// <summary>
		/// An enum value as a 7-bit int.
		/// </summary>
		public static void Write<T>(this ByteWriter writer, T value) where T : struct, Enum {
			// Convert.ToInt32 throws for enum values outside the int range.
			writer.Write7BitEncodedInt(Convert.ToInt32(value));
		}

		public static void WriteIntInt(this ByteWriter writer, KeyValuePair<int, int> pair) {
			writer.Write7BitEncodedInt(pair.Key);
			writer.Write7BitEncodedInt(pair.Value);
		}

		public static void WriteKeyValuePair<TKey, TValue>(this ByteWriter writer, KeyValuePair<TKey, TValue> pair,
			Action<ByteWriter, TKey> writeKey, Action<ByteWriter, TValue> writeValue) {
			writeKey(writer, pair.Key);
			writeValue(writer, pair.Value);
		}

		/// <summary>
		/// A bool flag, then the value when there is one.
		/// </summary>
		public static void WriteNullable<T>(this ByteWriter writer, T? value, Action<ByteWriter, T> write) where T : struct {
			// The flag is always written, so the reader knows whether a value follows.
			writer.WriteBool(value.HasValue);
			if (value.HasValue)
				write(writer, value.Value);
		}

		public static void WriteArray<T>(this ByteWriter writer, T[] values, Action<ByteWriter, T> write) {
			// Null writes a count of 0 and no items, so it reads back as empty.
			var count = values != null ? values.Length : 0;
			writer.Write7BitEncodedInt(count);
			for (var i = 0; i < count; i++)
				write(writer, values[i]);
		}

		public static void WriteList<T>(this ByteWriter writer, IList<T> values, Action<ByteWriter, T> write) {
			var count = values != null ? values.Count : 0;
			writer.Write7BitEncodedInt(count);
			for (var i = 0; i < count; i++)
				write(writer, values[i]);
		}

		public static void WriteCollection<T>(this ByteWriter writer, ICollection<T> values, Action<ByteWriter, T> write) {
			writer.Write7BitEncodedInt(values != null ? values.Count : 0);
			if (values != null) {
				foreach (var value in values)
					write(writer, value);
			}
		}

		public static void WriteEnumerable<T>(this ByteWriter writer, IEnumerable<T> values, Action<ByteWriter, T> write) {
			// Other enumerables are copied to a list first, so the count can go before the items.
			var list = values as ICollection<T> ?? (values != null ? values.ToList() : null);
			WriteCollection(writer, list, write);
		}

		public static void WriteDictionary<TKey, TValue>(this ByteWriter writer, IDictionary<TKey, TValue> values,
			Action<ByteWriter, TKey> writeKey, Action<ByteWriter, TValue> writeValue) {
			writer.Write7BitEncodedInt(values != null ? values.Count : 0);
			if (values != null) {
				foreach (var pair in values) {
					writeKey(writer, pair.Key);
					writeValue(writer, pair.Value);
				}
			}
		}
	}
}
