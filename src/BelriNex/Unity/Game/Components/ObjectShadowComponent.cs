/*
 * Keeps a pooled shadow flat under its owner each frame and returns it to the pool on destroy
 * while its model still exists.
 */
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class ObjectShadowComponent : global::Unity.Utils.IComponent, IDestroyableComponent, IUpdatableComponent
	{
		private readonly Transform _owner;
		private PooledObject _shadow;
		private readonly Transform _transform;

		public ObjectShadowComponent(Transform owner, PooledObject shadow) {
			_owner = owner;
			_shadow = shadow;
			_transform = _shadow.Model.transform;
		}
		
		public void Update() {
			if (_owner != null) {
				var pos = _owner.localPosition;
				// Zeroing y pins the shadow at height zero in local space while it follows x and
				// z.
				pos.y = 0;
				_transform.localPosition = pos;
			}
		}

		public void Destroy() {
			if (_shadow.Model != null)
				_shadow.Destroy();
		}
	}
}
