/*
 * Creates a name-label prefab instance as a UI element that follows a selected building's model,
 * with the tracking done by the UiJointTransformComponent base. ShowBuildingName points the base
 * at the model and passes the text to the animator, and Hide clears the text and disables the
 * element. Update raises the label to the top of the model's mesh bounds, capped at 2.2 units,
 * once the model has children.
 */
using System;
using Unity.Localization;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home {
	public class SelectedBuildingNameIcon: UiJointTransformComponent {
		private readonly SelectedBuildingNameAnimator _anim;
		private bool _initedLocalOffset;

		public SelectedBuildingNameIcon(Transform parentLayer): base(null, null, Vector3.zero) {
			// Parented without keeping world position, so the instance takes on parentLayer's
			// layout.
			var go = UnityEngine.Object.Instantiate(Share.PrefabLinks.UiSelectedBuildingNamePrefab);
			go.transform.SetParent(parentLayer, false);

			UiComponent = go.transform as RectTransform;
			_anim = go.GetComponent<SelectedBuildingNameAnimator>();

			// Hide's empty text and level 0 also make the animator record its normal colour before
			// any tint.
			Hide();
		}

		public void Hide() {
			_anim.SetText(string.Empty, 0, false);
			Enabled = false;
		}

		public void ShowBuildingName(GameObject model, string buildingName, int level, bool wrongPosition) {
			if (string.IsNullOrEmpty(buildingName) || model == null) {
				Hide();
			}
			else {
				GlobalOffsetPosition.y = 0.0f;
				OwnerTransform = model.transform;
				// Reset so the next Update measures the height for the new model.
				_initedLocalOffset = false;

				// position calc first frame Enabled == false
				Enabled = true;

				_anim.SetText(buildingName, level, wrongPosition);
			}
		}

		public override void Update() {
			if (!_initedLocalOffset) {
				if (OwnerTransform != null) {
					// Height is measured only after the model has a child, and Update retries
					// every frame until then.
					if (OwnerTransform.childCount > 0) {
						_initedLocalOffset = true;
						// Offset is the bound's top minus the model's origin; a top 3.0 above the
						// origin is capped to 2.2.
						GlobalOffsetPosition.y = Mathf.Min(2.2f, (OwnerTransform.gameObject.CalcBigBoundOnlyMeshRender().max - OwnerTransform.position).y);
					}
				}
			}

			base.Update();
		}
	}
}
