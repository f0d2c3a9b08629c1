using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// A chain of cubic Bezier curves in local space: Points 0-3 are the first curve, 3-6 the
	/// second, and so on. GetPoint walks the whole chain as t goes from 0 to 1.
	/// </summary>
	public class BezierSpline : MonoBehaviour
	{
		public Vector3[] Points;

		public int CurveCount
		{
			get { return Points == null || Points.Length < 4 ? 0 : (Points.Length - 1) / 3; }
		}

		/// <summary>
		/// The world point at t, clamped to the ends.
		/// </summary>
		public Vector3 GetPoint(float t)
		{
			var curves = CurveCount;
			if(curves == 0)
				return transform.position;
			int i;
			if(t >= 1f)
			{
				t = 1f;
				i = (curves - 1) * 3;
			}
			else
			{
				t = Mathf.Clamp01(t) * curves;
				var curve = (int)t;
				t -= curve;
				i = curve * 3;
			}
			return transform.TransformPoint(Cubic(Points[i], Points[i + 1], Points[i + 2], Points[i + 3], t));
		}

		private static Vector3 Cubic(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			var u = 1f - t;
			return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
		}
	}
}
