/*
 * Animates a Transform from a start toward a fixed or followed target over Duration, with optional
 * delegates for path, rotation and scale. The caller supplies the clock to Update each frame. If
 * SetStart was not called, the first Update starts the motion at that time. Update waits while the
 * time is before the start, raises OnStart once and raises OnDone when the fraction reaches 1.
 * Position is read and written in world or local space per the chosen Space, and scale is always
 * local.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class MoverTransform
	{
		/// <summary>
		/// Maps start, target and a fraction clamped to 0..1 to a point. The scale delegate also
		/// has this shape and receives the start and target positions.
		/// </summary>
		public delegate Vector3 MoverTrajectory(Vector3 startPos, Vector3 targetPos, float percent);

		public delegate void MoverRotate(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent,
			Transform applyTo);

		private readonly Space _space;
		private readonly MoverTrajectory _trajectory;
		private readonly MoverRotate _rotate;
		private readonly MoverTrajectory _scale;

		private float _startTime;
		private Vector3 _startPos;
		private Vector3 _targetPos;
		private Transform _targetTransform;
		private Vector3 _targetTransformWorldOffset;
		private Vector3 _targetTransformLocalOffset;
		private bool _inited;
		private bool _started;

		public event Action OnStart;
		public event Action OnDone;

		public Transform ApplyTo { get; private set; }
		public float Duration { get; private set; }

		public Vector3 LastPos { get; private set; }
		public bool Done { get; private set; }

		public MoverTransform(Transform applyTo, Space space, float duration,
			MoverTrajectory trajectory = null,
			MoverRotate rotate = null,
			MoverTrajectory scale = null)
		{
			ApplyTo = applyTo;
			_space = space;
			Duration = duration;
			_trajectory = trajectory;
			_rotate = rotate;
			_scale = scale;

			// The target defaults to the start, so a mover without SetTarget keeps its position.
			_startPos = space == Space.World ? applyTo.position : applyTo.localPosition;

			LastPos = _targetPos = _startPos;
		}

		public static Vector3 TrajectoryLinear(Vector3 startPos, Vector3 targetPos, float percent)
		{
			return Vector3.Lerp(startPos, targetPos, percent);
		}

		public static Vector3 TrajectorySpeedup(Vector3 startPos, Vector3 targetPos, float percent)
		{
			// Quadratic ease-in: at 0.5 the point is a quarter of the way.
			return Vector3.Lerp(startPos, targetPos, percent*percent);
		}

		public static Vector3 TrajectorySlowdown(Vector3 startPos, Vector3 targetPos, float percent)
		{
			var p = 1 - percent;
			// Quadratic ease-out: at 0.5 the point is three quarters of the way.
			return Vector3.Lerp(startPos, targetPos, 1 - p*p);
		}

		public static void RotateByMove(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent,
			Transform applyTo)
		{
			var dir = currentPos - lastPos;
			// The threshold skips LookRotation on a near-zero step; rotation is set in world space
			// whatever the mover's space.
			if (dir.sqrMagnitude > 0.00001f)
			{
				applyTo.rotation = Quaternion.LookRotation(dir);
			}
		}

		public static void RotateToTarget(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent,
			Transform applyTo)
		{
			var dir = targetPos - currentPos;
			if (dir.sqrMagnitude > 0.00001f)
			{
				applyTo.rotation = Quaternion.LookRotation(dir);
			}
		}

		/// <summary>
		/// Clears Done so the mover can run again. _started is never reset, so OnStart fires only
		/// once per instance.
		/// </summary>
		public void SetStart(float startTime)
		{
			_startTime = startTime;
			_inited = true;
			Done = false;
		}

		/// <summary>
		/// The overloads chain: scale, then rotation, then position in the mover's space, then the
		/// start time.
		/// </summary>
		public void SetStart(float startTime, Vector3 startPos)
		{
			LastPos = _startPos = startPos;

			if (_space == Space.World)
			{
				ApplyTo.position = _startPos;
			}
			else
			{
				ApplyTo.localPosition = _startPos;
			}

			SetStart(startTime);
		}

		public void SetStart(float startTime, Vector3 startPos, Quaternion startRotation)
		{
			if (_space == Space.World)
			{
				ApplyTo.rotation = startRotation;
			}
			else
			{
				ApplyTo.localRotation = startRotation;
			}

			SetStart(startTime, startPos);
		}

		public void SetStart(float startTime, Vector3 startPos, Quaternion startRotation, Vector3 startScale)
		{
			ApplyTo.localScale = startScale;
			SetStart(startTime, startPos, startRotation);
		}

		public void SetTarget(Vector3 targetWorldPos)
		{
			// The value is used as given in the mover's space.
			_targetPos = targetWorldPos;
		}

		/// <summary>
		/// While set, the target is recomputed on every Update from this transform and overrides
		/// any fixed target.
		/// </summary>
		public void SetTarget(Transform targetTransform, Vector3 targetTransformWorldOffset,
			Vector3 targetTransformLocalOffset)
		{
			_targetTransform = targetTransform;
			_targetTransformWorldOffset = targetTransformWorldOffset;
			_targetTransformLocalOffset = targetTransformLocalOffset;
		}

		/// <summary>
		/// Returns true once the motion has finished, and keeps returning true until restarted.
		/// </summary>
		public bool Update(float currentTime)
		{
			if (Done)
			{
				return true;
			}

			if (!_inited)
			{
				SetStart(currentTime);
			}

			var percent = (currentTime - _startTime)/Duration;

			// A start time in the future leaves the transform untouched.
			if (percent < 0f)
			{
				return false;
			}

			if (!_started)
			{
				_started = true;
				if (OnStart != null)
				{
					OnStart();
				}
			}

			if (_targetTransform != null)
			{
				_targetPos = _targetTransform.TransformPoint(_targetTransformLocalOffset) + _targetTransformWorldOffset;
			}

			percent = percent > 1f ? 1f : percent;

			var nowPos = Vector3.zero;

			if (_trajectory != null)
			{
				nowPos = _trajectory(_startPos, _targetPos, percent);
				if (_space == Space.World)
				{
					ApplyTo.position = nowPos;
				}
				else
				{
					ApplyTo.localPosition = nowPos;
				}
			}
			else
			{
				// Without a trajectory the transform is not moved, but its current position still
				// feeds rotation and LastPos.
				nowPos = _space == Space.World ? ApplyTo.position : ApplyTo.localPosition;
			}

			if (_rotate != null)
			{
				_rotate(LastPos, nowPos, _targetPos, percent, ApplyTo);
			}

			if (_scale != null)
			{
				ApplyTo.localScale = _scale(_startPos, _targetPos, percent);
			}

			// The next rotation step measures movement from this point.
			LastPos = nowPos;

			if (percent >= 1)
			{
				Done = true;

				if (OnDone != null)
				{
					OnDone();
				}

				return true;
			}

			return false;
		}
	}
}
