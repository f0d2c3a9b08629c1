using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// Debug drawing beyond Debug.DrawLine.
	/// </summary>
	public static class DebugX
	{
		/// <summary>
		/// Draws a cross of three lines, each size long, centred on position.
		/// </summary>
		public static void DrawPoint(Vector3 position, Color color, float size, float duration)
		{
			var half = size * 0.5f;
			Debug.DrawLine(position - Vector3.right * half, position + Vector3.right * half, color, duration);
			Debug.DrawLine(position - Vector3.up * half, position + Vector3.up * half, color, duration);
			Debug.DrawLine(position - Vector3.forward * half, position + Vector3.forward * half, color, duration);
		}
	}
}
