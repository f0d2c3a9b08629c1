namespace Common.Nexus {
	using System;
	using System.Globalization;

	/// <summary>
	/// On the wire an ObjectId is its high part as a 7-bit int, then its low part as a 7-bit long.
	/// </summary>
	public static class ObjectIdUtils {
		public static ObjectId ReadObjectId(this ByteReader reader) {
			var hi = reader.Read7BitEncodedInt();
			var lo = reader.Read7BitEncodedLong();
			return new ObjectId(hi, lo);
		}

		public static void WriteObjectId(this ByteWriter writer, ObjectId id) {
			writer.Write7BitEncodedInt(id.Hi);
			writer.Write7BitEncodedLong(id.Lo);
		}

		/// <summary>
		/// Reads the ToString form ("lo" or "hi.lo"). Throws FormatException on anything else.
		/// </summary>
		public static ObjectId ToObjectId(this string text) {
			if (text == null)
				throw new ArgumentNullException("text");
			text = text.Trim();
			var dot = text.IndexOf('.');
			if (dot < 0)
				return new ObjectId(long.Parse(text, CultureInfo.InvariantCulture));
			return new ObjectId(int.Parse(text.Substring(0, dot), CultureInfo.InvariantCulture),
				long.Parse(text.Substring(dot + 1), CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Lenient form of ToObjectId: null or blank gives None, unreadable text gives Bad.
		/// </summary>
		public static ObjectId ParseObjectId(string text) {
			if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
				return ObjectId.None;
			try {
				return ToObjectId(text);
			} catch (FormatException) {
				return ObjectId.Bad;
			} catch (OverflowException) {
				return ObjectId.Bad;
			}
		}
	}
}
