/*
 * Base for panels that play a reward animation. StartRewardAnimation hides the reward button and
 * enables the Animator, or ends at once when there is none. EndRewardAnimation resets scale,
 * layout height and gem icon, then invokes OnRewardAnimationEnd. ShowGemsEffect spawns a pooled
 * gem effect at the gem icon in front of the 3D camera.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui
{
	public class PanelWithRewardAnimationBase : MonoBehaviour
	{
		public GameObject GemIcon;
		public GameObject GetRewardButton;

		protected Action<PanelWithRewardAnimationBase> OnTakeReward;
		protected Action<PanelWithRewardAnimationBase> OnRewardAnimationEnd;

		protected Animator RewardAnimator;

		public void Awake() {
			// If there is no Animator, StartRewardAnimation finishes immediately instead of
			// waiting for an animation.
			RewardAnimator = GetComponent<Animator>();
		}

		public void StartRewardAnimation() {
			GetRewardButton.SetActive(false);

			if(RewardAnimator != null) {
				RewardAnimator.enabled = true;
			} else {
				EndRewardAnimation();
			}
		}

		public void EndRewardAnimation() {
			DoEndRewardAnimation();
		}

		protected virtual void DoEndRewardAnimation() {
			ResetAnimationParameters();
			if(OnRewardAnimationEnd != null)
				OnRewardAnimationEnd(this);
		}

		public void ShowGemsEffect() {
			// The effect is placed with the 3D camera, so it is skipped when the canvas is a
			// screen-space overlay.
			if(Share.UiEngine.CanvasRenderMode != RenderMode.ScreenSpaceOverlay) {
				GameObject gemsConllectingPrefab = Share.PrefabLinks.AchievementGemsCollectingPrefab;

				if(gemsConllectingPrefab != null) {
					GameObject siGemsCollectingEffect = Share.Pools.HomePool.GetFromPool(gemsConllectingPrefab, 1);
					Camera cam = Share.Graphics.Camera3D.CameraRaw;
					siGemsCollectingEffect.transform.localPosition = GetEffectPosInCameraSpace(cam);
					siGemsCollectingEffect.transform.parent = cam.transform;

					// The effect is rotated in camera space to face the viewport's top-right
					// corner (viewport point 1, 1).
					Vector3 camCorner = cam.transform.InverseTransformPoint(cam.ViewportToWorldPoint(Vector3.one));
					siGemsCollectingEffect.transform.localRotation = Quaternion.LookRotation(Vector3.forward, camCorner - siGemsCollectingEffect.transform.localPosition);
				}
			}
		}

		Vector3 GetEffectPosInCameraSpace(Camera cam) {
			Vector3 pos = cam.WorldToViewportPoint(GemIcon.CenterWorld()); // conert to Viewport point 
			// Setting viewport z to 1 puts the point one world unit in front of the camera.
			pos.z = 1f;
			return cam.ViewportToWorldPoint(pos);
		}

		protected virtual void ResetAnimationParameters() {
			if(RewardAnimator != null) {
				RewardAnimator.enabled = false;
			}

			transform.localScale = Vector3.one;

			LayoutElement layoutElement = GetComponent<LayoutElement>();
			if(layoutElement != null) {
				// The panel's preferred height goes back to 120 after the animation.
				layoutElement.preferredHeight = 120f;
			}

			if(GemIcon != null) {
				RectTransform rt = GemIcon.RectTransform();
				rt.localRotation = Quaternion.identity;
				rt.localScale = Vector3.one;
			}
		}
	}
}
