namespace Common.Nexus {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Facts about an enum type, worked out once per type.
	/// </summary>
	public static class EnumUtils {
		private static class Cache<T> where T : struct, Enum {
			public static readonly T[] Values = (T[]) Enum.GetValues(typeof(T));
			public static readonly int[] Codes = Values.Select(v => Convert.ToInt32(v)).ToArray();
			public static readonly int Max = Codes.Length > 0 ? Codes.Max() : -1;
		}

		/// <summary>
		/// The defined values, ordered by value.
		/// </summary>
		public static T[] Values<T>() where T : struct, Enum {
			return (T[]) Cache<T>.Values.Clone();
		}

		public static IEnumerable<int> Codes<T>() where T : struct, Enum {
			return Cache<T>.Codes;
		}

		/// <summary>
		/// The number of defined values.
		/// </summary>
		public static int Length<T>() where T : struct, Enum {
			return Cache<T>.Values.Length;
		}

		public static int Max<T>() where T : struct, Enum {
			return Cache<T>.Max;
		}

		/// <summary>
		/// The size of an array indexed by the enum's values: Max + 1.
		/// </summary>
		public static int MapSize<T>() where T : struct, Enum {
			return Cache<T>.Max + 1;
		}

		/// <summary>
		/// Parses a name (any case) or a number; throws ArgumentException on anything else.
		/// </summary>
		public static T FromString<T>(string text) where T : struct, Enum {
			return (T) Enum.Parse(typeof(T), text, true);
		}
	}
}
