/*
 * Grows an object's scale from zero to one along an ease-out-back curve after an optional delay.
 * Restart sets the time window and zeroes the scale. Update maps the current time into that
 * window, and at the end clears _endTime and disables itself unless RestartOnEnable is set. Create
 * restarts an existing component or adds a new one.
 */
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class AnimScaleUp : MonoBehaviour
	{
		public float Duration = 0.4f;
		public Transform ScaledObject;
		public float Delay;
		public bool RestartOnEnable;

		private float _beginTime;
		private float _endTime;

		public static AnimScaleUp Create(GameObject obj)
		{
			AnimScaleUp scaleComp = obj.GetComponent<AnimScaleUp>();
			if (scaleComp != null)
				scaleComp.Restart();
			else
				scaleComp = obj.AddComponent<AnimScaleUp>();
			return scaleComp;
		}

		public void Restart()
		{
			enabled = true;
			if (ScaledObject == null)
				ScaledObject = gameObject.transform;
			_beginTime = Time.time + Delay;
			_endTime = _beginTime + Duration;
			ScaledObject.localScale = Vector3.zero;
		}

		public void Start()
		{
			// _endTime starts at 0, so a newly added component normally restarts here.
			if (Time.time > _endTime)
				Restart();
		}

		public void OnEnable()
		{
			if (RestartOnEnable && Time.time > _endTime)
				Restart();
		}

		public void Update ()
		{
			if (_endTime <= 0f)
				return;

			var t = Mathf.InverseLerp(_beginTime, _endTime, Time.time);
			var ggg = EaseFuctions.EaseOutBack(t);
			ScaledObject.localScale = new Vector3(ggg, ggg, ggg);
			if (t >= 1)
			{
				if (!RestartOnEnable)
					enabled = false;
				_endTime = 0;
			}
		}
	}
}
