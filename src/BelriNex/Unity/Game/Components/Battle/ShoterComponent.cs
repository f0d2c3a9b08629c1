/*
 * Wraps a model's ShoterUnityBase behaviour, found lazily in the model or its children and cached
 * until the model changes. Flash, bullet-position and retarget calls are forwarded to it, with
 * fallbacks when none exists.
 */
using BelriNex.Model.Battle;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class ShoterComponent : ObjectComponent
	{
        public GameObject FlashPrefab;

		private bool _inited;

		private ShoterUnityBase _shoter;

		public ShoterComponent(string name, GameObject source = null) 
			: base(name, source)
		{
			ModelUpdated += OnModelUpdated;
		}

        public float ShowFlash(LiveBattleObject target)
		{
			var shoter = Shoter;
			if (shoter != null)
				return shoter.ShowFlash(target);
			// With no shooter, no flash is shown and the caller gets 0.
			return 0f;
		}

		public void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate)
		{
			var shoter = Shoter;
			if (shoter != null)
				shoter.GetBulletWorldPosition(out pos, out rotate);
			else
			{
				// With no shooter, bullets start at the root's position and rotation.
				pos = Root.transform.position;
				rotate = Root.transform.rotation;
			}
		}

		public void GotoNextTarget()
		{
			var shoter = Shoter;
			if (shoter != null)
				shoter.GotoNextTarget();
		}

		protected void OnModelUpdated()
		{
			_shoter = null;
			_inited = false;
		}

		public override void Destroy()
		{
			base.Destroy();
			ModelUpdated -= OnModelUpdated;
		}

		protected ShoterUnityBase Shoter
		{
			get
			{
				// With no model yet, the lookup isn't marked done and is retried on a later
				// access. Once done, a missing behaviour stays null until ModelUpdated resets the
				// cache.
				if (!_inited && Model != null)
				{
					_inited = true;
					_shoter = Model.GetComponentInChildren<ShoterUnityBase>();
				}

				return _shoter;
			}
		}
	}
}
