/*
 * Spawns EffectPrefab at this position on Start and on each later enable, taking it from the
 * battle pool when one exists. _inited skips the OnEnable that runs before the first Start.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleEffectOnEnable : MonoBehaviour
	{
		public GameObject EffectPrefab;
		private bool _inited;

		public void Play()
		{
			GameObject view;
			if (Share.Pools != null && Share.Pools.BattlePool != null)
				view = Share.Pools.BattlePool.GetFromPool(EffectPrefab);
			else
				view = Object.Instantiate(EffectPrefab);
			view.transform.position = transform.position;
		}

		public void Start()
		{	
			_inited = true;
			Play();
		}

		public void OnEnable()
		{	
			if (_inited)
				Play();
		}
	}
}
