namespace Common.Nexus {
	using System;

	public static class ArrayUtils {
		public static T[] Fill<T>(this T[] array, T value) {
			for (var i = 0; i < array.Length; i++)
				array[i] = value;
			return array;
		}

		/// <summary>
		/// Sets array[index], first creating or growing the array so that the index exists.
		/// </summary>
		public static void SetAt<T>(ref T[] array, int index, T value) {
			if (array == null)
				array = new T[index + 1];
			else if (array.Length <= index)
				Array.Resize(ref array, index + 1);
			array[index] = value;
		}
	}
}
