using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// The particle systems on an object and below, played and stopped together, with how long
	/// they run. An owned object is destroyed by Destroy.
	/// </summary>
	public class ParticleSystemWaitDone
	{
		private readonly GameObject _root;
		private readonly bool _owned;
		private readonly ParticleSystem[] _systems;

		public ParticleSystemWaitDone(GameObject root, bool owned = false)
		{
			_root = root;
			_owned = owned;
			_systems = root.GetComponentsInChildren<ParticleSystem>(true);
			foreach(var system in _systems)
			{
				var main = system.main;
				var duration = main.duration + main.startLifetime.constant + main.startDelay.constant;
				if(duration > MaxDuration)
					MaxDuration = duration;
				if(main.loop)
					HasLoopParticles = true;
			}
		}

		/// <summary>
		/// The longest run of one system: duration, start delay and particle lifetime.
		/// </summary>
		public float MaxDuration { get; private set; }

		public bool HasLoopParticles { get; private set; }

		public void Play()
		{
			foreach(var system in _systems)
				system.Play();
		}

		public void Stop()
		{
			foreach(var system in _systems)
				system.Stop();
		}

		public void RestartParticles()
		{
			foreach(var system in _systems)
			{
				system.Clear();
				system.Play();
			}
		}

		/// <summary>
		/// True while some system still emits or has particles alive.
		/// </summary>
		public bool CheckAlive()
		{
			foreach(var system in _systems)
			{
				if(system.IsAlive())
					return true;
			}
			return false;
		}

		public void Destroy()
		{
			Stop();
			if(_owned && _root != null)
				Object.Destroy(_root);
		}
	}
}
