namespace Common.Nexus {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;

	/// <summary>
	/// Text forms for logs.
	/// </summary>
	public static class Output {
		public static void AppendDateTime(StringBuilder builder, DateTime value) {
			builder.Append(value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// "[a, b, c]", or "null".
		/// </summary>
		public static void AppendEnumerable<T>(StringBuilder builder, IEnumerable<T> values) {
			AppendEnumerable(builder, (IEnumerable) values);
		}

		public static string Enumerable(IEnumerable values) {
			var builder = new StringBuilder();
			AppendEnumerable(builder, values);
			return builder.ToString();
		}

		/// <summary>
		/// Lowercase hex, two digits a byte; "null" for null.
		/// </summary>
		public static string Bytes(byte[] data) {
			if (data == null)
				return "null";
			var builder = new StringBuilder(data.Length * 2);
			foreach (var b in data)
				builder.Append(b.ToString("x2"));
			return builder.ToString();
		}

		private static void AppendEnumerable(StringBuilder builder, IEnumerable values) {
			if (values == null) {
				builder.Append("null");
				return;
			}
			builder.Append('[');
			var first = true;
			foreach (var value in values) {
				if (!first)
					builder.Append(", ");
				first = false;
				if (value is DateTime)
					AppendDateTime(builder, (DateTime) value);
				else
					builder.Append(value == null ? "null" : value.ToString());
			}
			builder.Append(']');
		}
	}
}
