/*
 * Reports removal as done Pause seconds after DoRemove by polling in Update; it only sets
 * RemoveDone and destroys nothing itself.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class DestroyAfterPause : MonoBehaviour, IRemovableModel
	{
		private float _endTime;

		public float Pause = 1.0f;

		public void DoRemove()
		{
			_endTime = Time.time + Pause;
		}

		public bool RemoveDone { get; private set; }

		public void Update()
		{
			// A zero _endTime means no removal is pending.
			if (_endTime > 0F && Time.time >= _endTime)
			{
				_endTime = 0F;
				RemoveDone = true;
			}
		}
	}
}
