namespace Common.Nexus {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Lookups with a fallback and small list helpers, called as extensions.
	/// </summary>
	public static class CollectionUtils {
		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value = default(TValue)) {
			TValue result;
			return dictionary.TryGetValue(key, out result) ? result : value;
		}

		public static TValue FindOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) {
			return GetOrDefault(dictionary, key);
		}

		public static TValue FindOrValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) {
			return GetOrDefault(dictionary, key, value);
		}

		/// <summary>
		/// Returns the value under key, first adding a new one when there is none.
		/// </summary>
		public static TValue FindOrAddNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new() {
			TValue result;
			if (!dictionary.TryGetValue(key, out result)) {
				result = new TValue();
				dictionary.Add(key, result);
			}
			return result;
		}

		/// <summary>
		/// The item at index, or the last item when index is past the end.
		/// </summary>
		public static T GetOrLast<T>(this IList<T> list, int index) {
			return list[Math.Min(index, list.Count - 1)];
		}

		/// <summary>
		/// Random order (Fisher-Yates) from the shared Random.
		/// </summary>
		public static string Join<T>(this IEnumerable<T> items, string separator) {
			return string.Join(separator, items);
		}

		public static void Shuffle<T>(this IList<T> list) {
			for (var i = list.Count - 1; i > 0; i--) {
				var j = Random.Next(i + 1);
				var item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
		}

		public static void AddAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items) {
			foreach (var item in items)
				dictionary[item.Key] = item.Value;
		}

		public static int RemoveWhere<T>(this List<T> list, Predicate<T> match) {
			return list.RemoveAll(match);
		}
	}
}
