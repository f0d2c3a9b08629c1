using System;
using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// Arc lengths of a curve given as t (0..1) to point, sampled at even steps of t, so a point
	/// can be moved along the curve by a distance instead of by t.
	/// </summary>
	public class CurveDistanceTable
	{
		private float[] _lengths;

		public float Length
		{
			get { return _lengths == null ? 0f : _lengths[_lengths.Length - 1]; }
		}

		public void Init(int samples, Func<float, Vector3> getPoint)
		{
			if(samples < 1)
				samples = 1;
			_lengths = new float[samples + 1];
			var prev = getPoint(0f);
			for(var i = 1; i <= samples; i++)
			{
				var point = getPoint((float)i / samples);
				_lengths[i] = _lengths[i - 1] + Vector3.Distance(prev, point);
				prev = point;
			}
		}

		/// <summary>
		/// The t that lies dist further along the curve than t. Past the end the result is above
		/// 1, in proportion to the overshoot.
		/// </summary>
		public float GetTimeMoveByDist(float t, float dist)
		{
			var total = Length;
			if(total <= 0f)
				return 1f + Mathf.Max(dist, 0f);
			var target = DistanceAt(t) + dist;
			if(target >= total)
				return 1f + (target - total) / total;
			if(target <= 0f)
				return 0f;
			var samples = _lengths.Length - 1;
			var i = 1;
			while(_lengths[i] < target)
				i++;
			var segment = _lengths[i] - _lengths[i - 1];
			var inSegment = segment > 0f ? (target - _lengths[i - 1]) / segment : 0f;
			return (i - 1 + inSegment) / samples;
		}

		private float DistanceAt(float t)
		{
			var samples = _lengths.Length - 1;
			var x = Mathf.Clamp01(t) * samples;
			var i = Mathf.Min((int)x, samples - 1);
			return Mathf.Lerp(_lengths[i], _lengths[i + 1], x - i);
		}
	}
}
