namespace Common.Nexus {
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	public static class Utils {
		public static string ToDebugString(DateTime value) {
			return value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A JSON number (long, double or numeric string) times factor, rounded to an int; for
		/// example 1.5 with factor 256 gives 384.
		/// </summary>
		public static int GetIntMul(object value, int factor) {
			return (int) Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture) * factor);
		}

		/// <summary>
		/// Drops items from the end until count remain.
		/// </summary>
		public static void Trim<T>(IList<T> list, int count) {
			while (list.Count > count)
				list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// Adds delta to the value under key, a missing key counting as 0, and returns the sum.
		/// </summary>
		public static int Increase<TKey>(this IDictionary<TKey, int> dictionary, TKey key, int delta = 1) {
			int value;
			dictionary.TryGetValue(key, out value);
			return dictionary[key] = value + delta;
		}

		public static void CreateAndAdd<T>(ref List<T> list, T item) {
			if (list == null)
				list = new List<T>();
			list.Add(item);
		}

		public static void Swap<T>(ref T a, ref T b) {
			var t = a;
			a = b;
			b = t;
		}
	}
}
