/*
 * Plays a unit's death on its model in timed stages. DoDeath sets the animator trigger or boolean
 * and either starts the effects at once or schedules them. Update polls two Time.time deadlines:
 * first StartDeath shows the effect submesh, explosion and optional grave, then DoneDeath hides
 * everything else. Awake runs first, so the submesh starts hidden and any explosion instance
 * exists as a disabled child. A deadline of zero means nothing is pending.
 */
using UnityEngine;
using BelriNex.Unity.Game.Audio;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleUnitDeath : MonoBehaviour
	{
		private const bool RandomRotateYGrave = true;

		public Animator Animator;
		public string DeathAnimTriggerName;
		public string DeathAnimBooleanName;
		public float PauseBeforeHideModel = 0.2f;
		public float PauseBeforeEnableDeathEffect;
		public GameObject DeathExplosionPrefab;
		public GameObject DeathEffectSubmesh;
		public GameObject GravePrefab;

		private float _hideAfter;
		private float _enableAfter;
		private GameObject _deathExplosionModel;
		private GameObject _graveModel;

		/// <summary>
		/// The hide deadline counts from this call, not from the effect start. With
		/// PauseBeforeEnableDeathEffect 0.5 and PauseBeforeHideModel 0.2, the effects appear at
		/// t+0.5 and the model hides at t+0.7. Passing false clears GravePrefab on this instance,
		/// so this call and any later one spawn no grave.
		/// </summary>
		public void DoDeath(bool withGrave)
		{
			if (!withGrave)
				GravePrefab = null;

			if (Animator != null)
			{
				if (!string.IsNullOrEmpty(DeathAnimTriggerName))
					Animator.SetTrigger(DeathAnimTriggerName);
				if (!string.IsNullOrEmpty(DeathAnimBooleanName))
					Animator.SetBool(DeathAnimBooleanName, true);
			}

			if (PauseBeforeEnableDeathEffect > 0f)
				_enableAfter = Time.time + PauseBeforeEnableDeathEffect;
			else
				StartDeath();

			_hideAfter = Time.time + PauseBeforeEnableDeathEffect + PauseBeforeHideModel;
		}

		public void Awake()
		{
			if (DeathEffectSubmesh != null)
			{
				if (DeathEffectSubmesh.activeSelf)
					DeathEffectSubmesh.SetActive(false);

				var preInstantiate = global::Unity.Utils.Animations.InstantiateOnAwakeBase.PreInstantiate(DeathEffectSubmesh);
				if (preInstantiate != null)
					global::Unity.GameEngine.PreRenderEffects.AddPrefab(preInstantiate.PrefabLink);
			}

			if (DeathExplosionPrefab != null)
			{
				// The explosion is built up front only when no pools exist, or when a battle pool
				// exists and the top scene is not the home scene; otherwise no explosion is shown.
				if (Share.Pools == null || (Share.Pools.BattlePool != null && Share.Scenes.TopScene != Share.PrimaryScenes.HomeScene))
				{
					_deathExplosionModel = (GameObject)Instantiate(DeathExplosionPrefab);
					_deathExplosionModel.transform.localPosition = Vector3.zero;
					global::Unity.GameEngine.PreRenderEffects.AddPrefab(DeathExplosionPrefab);
				}

				if (_deathExplosionModel != null)
				{
					_deathExplosionModel.SetActive(false);
					_deathExplosionModel.transform.SetParent(transform, false);
				}
			}
		}

		public void Update()
		{
			// Each deadline is zeroed before its action runs, so each action fires once.
			if (_enableAfter > 0 && Time.time >= _enableAfter)
			{
				_enableAfter = 0;
				StartDeath();
			}

			if (_hideAfter > 0 && Time.time >= _hideAfter)
			{
				_hideAfter = 0;
				DoneDeath();
			}
		}

		private void StartDeath()
		{
			if (DeathEffectSubmesh != null)
				DeathEffectSubmesh.SetActive(true);

			if (_deathExplosionModel != null)
				_deathExplosionModel.SetActive(true);

			if (GravePrefab != null)
			{
				_graveModel = (GameObject)Instantiate(GravePrefab);
				_graveModel.transform.SetParent(transform, false);
				// Random.Range with int arguments excludes the upper bound, so the grave yaw is a
				// whole degree from -180 to 179.
				_graveModel.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(-180,+180), 0);
			}
		}

		private void DoneDeath()
		{
			if (Animator != null)
				Animator.enabled = false;
			var mr = GetComponent<MeshRenderer>();
			if (mr != null)
				mr.enabled = false;

			Transform exceptObject1 = null;
			Transform exceptObject2 = null;
			Transform exceptObject3 = null;
			if (DeathEffectSubmesh != null)
				exceptObject1 = DeathEffectSubmesh.transform;
			if (_deathExplosionModel != null)
				exceptObject2 = _deathExplosionModel.transform;
			if (_graveModel != null)
				exceptObject3 = _graveModel.transform;

			// Every direct child except the submesh, explosion and grave is deactivated, so the
			// death effects keep playing while the unit body vanishes.
			var units = this.transform;
			var childCount = units.childCount;
			while (--childCount >= 0)
			{
				var unitTr = units.GetChild(childCount);
				if (unitTr != exceptObject1 && unitTr != exceptObject2 && unitTr != exceptObject3)
					unitTr.gameObject.SetActive(false);
			}
			// Disabling the component stops Update, which ends the sequence.
			enabled = false;
		}
	}
}
