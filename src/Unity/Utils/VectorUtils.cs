using UnityEngine;

namespace Unity.Utils
{
	public static class VectorUtils
	{
		/// <summary>
		/// The angle in degrees that turns from onto to, counter-clockwise positive, in -180..180.
		/// </summary>
		public static float SignedAngle(Vector2 from, Vector2 to)
		{
			return Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg;
		}
	}
}
