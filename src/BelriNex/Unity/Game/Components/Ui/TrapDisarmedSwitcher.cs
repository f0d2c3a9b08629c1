/*
 * Switches a trap model between ready and disarmed looks from the trap's disarmed flag. It plays a
 * disarmed particle effect that is created on first need and then reused. While the trap is
 * disarmed, moving it stops the effect, which restarts once the trap has stood still for the set
 * pause.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class TrapDisarmedSwitcher : MonoBehaviour, IBuildingEnvironment
	{
		public GameObject ReadyContainer;
		public GameObject DisarmedContainer;
		public GameObject DisarmedEffectPrefab;
		public float PauseDisarmedEffectWhenMoved = 2.5f;

		private ParticleSystemWaitDone _disarmedEffectController;
		private Transform _transform;
		private bool _lastDisarmed;
		private Vector3 _lastPos;
		private float _waitPlayDisarmedEffect;

		/// <summary>
		/// normal true shows the ready look and stops the effect; false shows the disarmed look and
		/// plays it. Active flags are only changed when they differ.
		/// </summary>
		public void Switch(bool normal) {
			_lastDisarmed = !normal;
			if (ReadyContainer != null && ReadyContainer.activeSelf != normal)
				ReadyContainer.SetActive(normal);
			if (DisarmedContainer != null && DisarmedContainer.activeSelf == normal)
				DisarmedContainer.SetActive(!normal);

			if (DisarmedEffectPrefab != null) {
				if (normal) {
					if (_disarmedEffectController != null)
						_disarmedEffectController.Stop();
				}
				else {
					if (_disarmedEffectController == null)
						_disarmedEffectController = CreateDisarmedEffect(DisarmedEffectPrefab);
					else
						_disarmedEffectController.Play();
				}
			}
		}

		public void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null) {
			// Fake city objects are unwrapped to their original object; anything that is not a
			// trap is ignored.
			var trap = building is BuildingGameObject.IFakeCityObject ? ((BuildingGameObject.IFakeCityObject)building).OriginalCityObject as TrapBuilding : building as TrapBuilding;
			if (trap != null) {
				Switch(!trap.Disarmed);
			}
		}
		
		#region Unity

		public void Start() {
			_transform = transform;
			_lastPos = _transform.position;
		}
		
		/// <summary>
		/// Example with pause 2.5: a move at time 10 stops the effect, and the first still frame at
		/// or after 12.5 plays it again; each further move pushes that time back.
		/// </summary>
		public void Update() {
			if (!_lastDisarmed || _disarmedEffectController == null)
				return;
			// stop the effect while the trap is moving, play it again after a pause
			if (_lastPos != _transform.position) {
				_lastPos = _transform.position;
				_disarmedEffectController.Stop();
				_waitPlayDisarmedEffect = Time.time + PauseDisarmedEffectWhenMoved;
			}
			else if (_waitPlayDisarmedEffect > 0f && _waitPlayDisarmedEffect <= Time.time) {
				_waitPlayDisarmedEffect = 0;
				_disarmedEffectController.Play();
			}
		}

		/// <summary>
		/// Destroys the effect only when the trap is not disarmed, so a disarmed trap keeps its
		/// effect across a disable.
		/// </summary>
		public void OnDisable() {
			if (!_lastDisarmed && _disarmedEffectController != null) {
				_disarmedEffectController.Destroy();
				_disarmedEffectController = null;
			}
		}

		#endregion
		
		#region Effects
		private ParticleSystemWaitDone CreateDisarmedEffect(GameObject disarmedEffectPrefab) {
			var effect = Instantiate(disarmedEffectPrefab);
			effect.transform.SetParent(transform, false);
			effect.transform.localPosition = Vector3.zero;
			return new ParticleSystemWaitDone(effect, true);
		}
		#endregion
	}
}
