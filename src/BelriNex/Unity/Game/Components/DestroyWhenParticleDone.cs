/*
 * Destroys its GameObject once its particle systems have had time to finish. On enable it
 * schedules a check at their longest duration plus 0.1 s, and Update keeps postponing by 0.3 s
 * while looping particles are still alive. The _destroying flag keeps DoDestroy to once per
 * activation. Disabling the object after at least one Update also triggers it. Subclasses override
 * DoDestroy to change what destroying means.
 */
using Unity.Utils;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class DestroyWhenParticleDone : MonoBehaviour
	{
		protected ParticleSystemWaitDone ParticlesWait;
		private float _waitTime;
		private bool _destroying;
		private bool _started;

		public void Destroy()
		{
			if (_destroying)
				return;

			_destroying = true;
			DoDestroy();
		}

		public void Start()
		{
			if (ParticlesWait == null)
				ParticlesWait = new ParticleSystemWaitDone(gameObject, false);

			// Unity calls OnEnable before Start, while ParticlesWait is still null, so the first
			// schedule is set here.
			OnEnable();
		}

		public void OnDisable()
		{
			if (!_destroying && _started)
			{
				Destroy();
			}
			// Reset so a re-enabled object can be destroyed again.
			_destroying = false;
			_started = false;
		}

		public void OnEnable()
		{
			if (ParticlesWait != null)
			{
				_waitTime = Time.time + ParticlesWait.MaxDuration + 0.1f;
				_destroying = false;
				_started = false;
			}
		}

		public void Update()
		{
			// Marks that a frame has run, so objects disabled before their first Update are not
			// destroyed by OnDisable.
			_started = true;
			if (_waitTime > Time.time) return;

			if (ParticlesWait.HasLoopParticles && ParticlesWait.CheckAlive())
			{
				_waitTime = Time.time + 0.3f;
				return;
			}
			Destroy();
		}

		protected virtual void DoDestroy()
		{
			Destroy(gameObject);
		}
	}
}
