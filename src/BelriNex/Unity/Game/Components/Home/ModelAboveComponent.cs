/*
 * Keeps a separate model above an owner transform. Each Update places the model at an owner-local
 * offset whose height is raised by the top of the owner's bounds. The bounds are measured on the
 * first Update in which the owner has children, and measured again after Owner changes. Destroy
 * destroys the model object.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Home {
	public class ModelAboveComponent : IComponent, IDestroyableComponent, IUpdatableComponent {
		private Transform _owner;
		private bool _initedLocalOffset;
		private readonly Vector3 _offset;
		private Vector3 _localOffset;

		public ModelAboveComponent(GameObject model, Transform owner, Vector3 offset) {
			_owner = owner;
			Model = model;
			_offset = offset;
			_localOffset = offset;
		}

		public Transform Owner {
			get { return _owner; }
			set {
				if (value != _owner) {
					_owner = value;
					_initedLocalOffset = false;
				}
			}
		}

		public GameObject Model { get; private set; }

		public void Update() {
			if (Owner == null) return;
			// Until the owner has children, the model uses the raw offset.
			if (!_initedLocalOffset && Owner.childCount > 0) {
				_initedLocalOffset = true;
				CalcLocalOffsetPosition();
			}
			Model.transform.position = Owner.TransformPoint(_localOffset);
		}

		public void Destroy() {
			if (Model != null) {
				Object.Destroy(Model);
				Model = null;
			}
		}

		protected virtual void CalcLocalOffsetPosition() {
			// s is the world-space distance from the owner's pivot to the top corner of its
			// bounds. Example: a bounds top at 3.5 with the owner at height 1 raises the offset by
			// 2.5.
			var s = global::Unity.Utils.Utils.CalcBounds(Owner.gameObject).max - Owner.position;
			_localOffset = _offset;
			_localOffset.y += s.y;
		}
	}
}
