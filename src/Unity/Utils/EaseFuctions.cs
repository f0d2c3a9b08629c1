namespace Unity.Utils
{
	/// <summary>
	/// Easing curves over t from 0 to 1; each gives 0 at 0 and 1 at 1.
	/// </summary>
	public static class EaseFuctions
	{
		private const float BackOvershoot = 1.70158f;

		/// <summary>
		/// Fast start that slows into the end.
		/// </summary>
		public static float EaseOutCubic(float t)
		{
			var u = t - 1f;
			return u * u * u + 1f;
		}

		/// <summary>
		/// Overshoots past 1 (by about a tenth) before settling back at the end.
		/// </summary>
		public static float EaseOutBack(float t)
		{
			var u = t - 1f;
			return 1f + (BackOvershoot + 1f) * u * u * u + BackOvershoot * u * u;
		}
	}
}
