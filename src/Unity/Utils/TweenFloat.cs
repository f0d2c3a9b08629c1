using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// A value that runs linearly between From and To over a given time, driven by Update once a
	/// frame. It starts finished, at From.
	/// </summary>
	public class TweenFloat
	{
		public readonly float From;
		public readonly float To;

		private float _start;
		private float _target;
		private float _startTime;
		private float _duration;

		public TweenFloat(float from, float to)
		{
			From = from;
			To = to;
			Value = from;
			_target = from;
			Finished = true;
		}

		public float Value { get; private set; }

		public bool Finished { get; private set; }

		/// <summary>
		/// Runs towards To, or towards From when inverse, starting from the current value; the time
		/// shrinks with the distance left. False when nothing runs: a duration of zero or less, or
		/// the value already there; the value is then set at once.
		/// </summary>
		public bool StartTween(float duration, bool inverse)
		{
			_start = Value;
			_target = inverse ? From : To;
			var span = Mathf.Abs(To - From);
			var left = Mathf.Abs(_target - _start);
			if (duration <= 0 || left <= 0 || span <= 0)
			{
				Value = _target;
				Finished = true;
				return false;
			}
			_duration = duration * left / span;
			_startTime = Time.time;
			Finished = false;
			return true;
		}

		public void Update()
		{
			if (Finished)
				return;
			var t = (Time.time - _startTime) / _duration;
			if (t >= 1)
			{
				Value = _target;
				Finished = true;
				return;
			}
			Value = Mathf.Lerp(_start, _target, t);
		}
	}
}
