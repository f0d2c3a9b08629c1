/*
 * Places four arrows at the edges of a selected building's footprint and moves them back and forth
 * along the line from the building's centre. UpdatePosition stores a base position and a unit
 * direction for each arrow. Update then offsets each arrow along its direction every frame. When
 * UpdatePosition is asked to, Update first plays an eased animation over FirstAnimDuration and
 * then switches to a short sine pulse that repeats every SmallAnimPeriod. Update does nothing
 * until UpdatePosition has run once, because the arrow array is built there.
 */
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home {
	public class SelectedBuildingArrowAnimator: MonoBehaviour {
		public float FirstAnimDuration = 0.5f;
		public float FirstAnimDeltaPos = 0.5f;
		public float SmallAnimPeriod = 1.0f;
		public float SmallAnimDuration = 0.3f;
		public float SmallAnimDeltaPos = 0.1f;

		public GameObject LeftArrow;
		public GameObject RightArrow;
		public GameObject ForwardArrow;
		public GameObject BackArrow;

		private bool _disabled;
		/// <summary>
		/// Interleaved pairs: the even index holds an arrow's base position and the odd index after
		/// it holds its unit direction away from the centre, in the same order as _arrows.
		/// </summary>
		private Vector3[] _arrowsAnimation;
		/// <summary>
		/// Zero means no first animation is running, which is why Update tests for a value above
		/// zero.
		/// </summary>
		private float _arrowsAnimationBigStartTime;
		private float _arrowsAnimationSmallTime;
		private GameObject[] _arrows;

		public bool Disabled {
			get { return _disabled; }
			set {
				if (_disabled != value) {
					_disabled = value;
					LeftArrow.SetActive(!value);
					ForwardArrow.SetActive(!value);
					RightArrow.SetActive(!value);
					BackArrow.SetActive(!value);
				}
			}
		}

		public void UpdatePosition(Vector3 center, Vector3 min, Vector3 max, bool startFirstAnimation) {
			if (_arrowsAnimation == null) {
				_arrowsAnimation = new Vector3[8];
				// The order Left, Right, Back, Forward must match the loop below: i 0 and 1 take
				// min.x and max.x, and i 2 and 3 take min.z and max.z.
				_arrows = new[] { LeftArrow, RightArrow, BackArrow, ForwardArrow };
			}

			// A start at Time.time of exactly 0 reads as no first animation.
			_arrowsAnimationBigStartTime = startFirstAnimation ? Time.time : 0.0f;

			for (int i = 0; i < 4; i++) {
				float x, z;
				if (i < 2) {
					x = i == 0 ? min.x : max.x;
					z = center.z;
				}
				else {
					x = center.x;
					z = i == 2 ? min.z : max.z;
				}

				var arrowPos = new Vector3(x, 0.0f, z);
				// If an edge coincides with the centre, the vector is zero and normalized returns
				// zero, so that arrow stays still.
				var unitCenterToArrow = (arrowPos - center).normalized;

				_arrowsAnimation[i * 2] = arrowPos;
				_arrowsAnimation[i * 2 + 1] = unitCenterToArrow;
			}
		}

		public void Update() {
			if (Disabled || _arrows == null) {
				return;
			}

			float delta;
			if (_arrowsAnimationBigStartTime > 0.0f) {
				delta = (Time.time - _arrowsAnimationBigStartTime) / FirstAnimDuration;
				if (delta >= 1.0f) {
					delta = 0.0f;
					_arrowsAnimationBigStartTime = 0.0f;
					// Backdating by SmallAnimDuration puts the pulse at its end (clamped to 1, sin
					// of pi is 0), so the loop starts without a jump and the next pulse begins
					// SmallAnimPeriod minus SmallAnimDuration seconds later.
					_arrowsAnimationSmallTime = Time.time - SmallAnimDuration;
				}
				else {
					delta = (EaseFuctions.EaseOutBack(delta) - 1.0f) * FirstAnimDeltaPos;
				}
			}
			else {
				// With period 1 and duration 0.3, the first 0.3 s of each second map from 0 to 1
				// and the rest clamps to 1, so the sine gives one bump up to 0.1 and then rests at
				// 0.
				delta = Mathf.Clamp01((Time.time - _arrowsAnimationSmallTime) % SmallAnimPeriod / SmallAnimDuration);
				delta = Mathf.Sin(delta * Mathf.PI) * SmallAnimDeltaPos;
			}

			// animate
			for (int i = 0; i < _arrows.Length; i++) {
				var arrowPos = _arrowsAnimation[i * 2];
				var arrowRot = _arrowsAnimation[i * 2 + 1];
				// Stored points are applied as local positions, so they are in the parent's space.
				_arrows[i].transform.localPosition = arrowPos + arrowRot * delta;
			}
		}
	}
}
