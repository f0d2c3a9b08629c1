/*
 * Keeps one ship model under this transform, instantiated from the PVE prefab links for a level
 * and shown or hidden on request. It can also slide the model up from FlyFromDepth to the origin
 * over AnimationDuration seconds with cubic ease-out.
 */
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
	public class PveShipAtHomeBase : MonoBehaviour
	{
		private const float AnimationDuration = 2.0f;
		private const float FlyFromDepth = -7;

		private GameObject _model;
		private int _lastLevel;
		private float _startTime;

		public void UpdateShowShip(bool showShipModel, int level)
		{
			var modelIsActive = _model != null && _model.activeSelf;

			// Returns early when visibility already matches, so a level change alone does not
			// rebuild the model.
			if (modelIsActive == showShipModel)
			{
				return;
			}

			if (_model == null || _lastLevel != level)
			{
				_lastLevel = level;

				if (_model != null)
				{
					GameObject.Destroy(_model);
				}

				// Without PVE links no model is created and visibility is left unchanged.
				if (Share.PrefabLinks.PveLinks == null)
				{
					return;
				}

				_model = (GameObject) GameObject.Instantiate(Share.PrefabLinks.PveLinks.GetShip(level, false));
				_model.transform.SetParent(transform, false);
				_model.transform.localPosition = Vector3.zero;
				_model.transform.localRotation = Quaternion.identity;
			}

			_model.SetActive(showShipModel);
		}

		public void StartAnimationReturnToBase()
		{
			_startTime = Time.time;
		}

		public void Update()
		{
			// A zero start time means no return animation is running.
			if (_startTime == 0 || _model == null)
			{
				return;
			}

			// The fraction of AnimationDuration elapsed is clamped at 1, and the animation then
			// stops by zeroing the start time.
			var percent = (Time.time - _startTime)/AnimationDuration;
			if (percent >= 1)
			{
				percent = 1;
				_startTime = 0;
			}

			var startPos = new Vector3(0, FlyFromDepth, 0);
			_model.transform.localPosition = Vector3.Lerp(startPos, Vector3.zero, EaseFuctions.EaseOutCubic(percent));
		}
	}
}
