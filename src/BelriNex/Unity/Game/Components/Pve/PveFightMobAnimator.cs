/*
 * Runs a mob's fight Animator and the visual exchange of fire with the player's ship held in
 * ShipContainer. AnimateFightStart attaches and shows the ship, warms the pool of damage effects
 * and schedules the Animator "Fight" flag, which Update raises once. AnimateFightDone cancels the
 * schedule, clears the flag and hides the ship. The shot methods flash indexed shooters on either
 * side. UserDamaged spawns a pooled hit effect at the ship damage point closest to the mob.
 */
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.User;
using UnityEngine;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Components.Pve
{
	[RequireComponent(typeof(Animator))]
	public class PveFightMobAnimator : MonoBehaviour
	{
		public Transform ShipContainer;

		public ShoterUnityBase[] MobShoters;
		public ShoterUnityBase[] MobDamages;
        
        public GameObject[] DamagesEffectPrefab;

		public float TransitionToFightDuration = 0.25f;

		private Animator _animator;
		private GameObject _ship;
		private PveFightShipAnimator _shipAnimator;
		private float _startFightAnimationTime;
		private bool _inFight;

		/// <summary>
		/// For example, duration 1 and pause 0.5 set the Fight flag 1.0 s later.
		/// </summary>
		public void AnimateFightStart(GameObject ship, float duration = 0, float pause = 0)
		{
			// delayed start fight animation, because ship need more time for duration
			_startFightAnimationTime = Time.time + pause + duration/2;

			if (Share.Pools != null && Share.Pools.PvePool != null)
			{
				foreach (var effect in DamagesEffectPrefab)
				{
					// One instance of each damage effect is pooled on every fight start.
					Share.Pools.PvePool.CreatePool(effect, 1);
				}
			}

			_ship = ship;

			if (ship != null)
			{
				ship.SetActive(true);

				var shipTr = ship.transform;
				if (shipTr.parent != ShipContainer)
				{
					// Reparented without keeping world position, then reset to the container's
					// origin.
					shipTr.SetParent(ShipContainer, false);
				}
				shipTr.localPosition = Vector3.zero;
				shipTr.localRotation = Quaternion.identity;

				_shipAnimator = ship.GetComponent<PveFightShipAnimator>();

				var propellers = ship.GetComponent<PveShipPropellers>();

				if (propellers != null)
				{
					// The propellers are first hidden with zero timings and then made visible with
					// half-duration timings matching the fight-start delay.
					propellers.AnimateVisible(false, 0, 0);
					propellers.AnimateVisible(true, duration/2, pause + duration/2);
				}
				else
				{
					Debug.LogWarning("Undefined PveShipPropellers at " + Utils.FullName(ship), ship);
					ship.SetActive(true);
				}
			}
			else
			{
				Debug.LogWarning("ship is null");
				_shipAnimator = null;
			}
		}

		/// <summary>
		/// Cancels any pending start. Dropping the ship and its animator makes later UserShot and
		/// UserDamaged do nothing.
		/// </summary>
		public void AnimateFightDone(float duration)
		{
			_inFight = false;

			_startFightAnimationTime = 0;

			if (_animator != null)
			{
				_animator.SetBool("Fight", false);
			}

			_shipAnimator = null;

			if (_ship != null)
			{
				var propellers = _ship.GetComponent<PveShipPropellers>();
				if (propellers != null)
				{
					propellers.AnimateVisible(false, duration, 0);
				}
				else
				{
					_ship.SetActive(false);
				}
				_ship = null;
			}
		}

		public void MobShot(int gunIndex = 0)
		{
			// gunIndex must be within MobShoters; a null entry is logged instead of flashed.
			var shoter = MobShoters[gunIndex];
			if (shoter != null)
			{
				shoter.ShowFlash(null);
			}
			else
			{
				Debug.LogError("MobShoters index=" + gunIndex + " is null at " + Utils.FullName(gameObject), gameObject);
			}
		}

		public void MobShotWithDamage(int gunIndex = 0)
		{
			MobShot(gunIndex);
			UserDamaged();
		}

		public void MobRandomShot()
		{
			MobShot(Random.Range(0, MobShoters.Length));
		}

		public void MobRandomShotWithDamage()
		{
			// Same as MobShotWithDamage with a random gun.
			MobShot(Random.Range(0, MobShoters.Length));
			UserDamaged();
		}

		public void MobDamage(int hitIndex = 0)
		{
			// hitIndex must be within MobDamages; a null entry is logged.
			var dmgit = MobDamages[hitIndex];
			if (dmgit != null)
			{
				dmgit.ShowFlash(null);
			}
			else
			{
				Debug.LogError("MobHits index=" + hitIndex + " is null at " + Utils.FullName(gameObject), gameObject);
			}
		}

		public void MobRandomDamage()
		{
			MobDamage(Random.Range(0, MobDamages.Length));
		}

		public void UserShot()
		{
			if (_shipAnimator != null && _shipAnimator.GunFire != null)
			{
				_shipAnimator.GunFire.ShowFlash(null);
			}
		}

		public void UserShotWithDamage()
		{
			UserShot();
			MobRandomDamage();
		}

		public void UserDamaged()
		{
			if (_shipAnimator == null)
			{
				return;
			}
			// The mob's root position expressed in the ship container's local space. It is
			// compared with each damage point's local position to find the side facing the mob.
			var direction = ShipContainer.InverseTransformDirection(_animator.rootPosition - ShipContainer.position);

			Transform nearest = null;
			var nearestDistance = float.MaxValue;
			for (var index = 0; index < _shipAnimator.Damages.Length; index++)
			{
				var damage = _shipAnimator.Damages[index];

				var sqrMagnitude = (damage.localPosition - direction).sqrMagnitude;
				if (sqrMagnitude < nearestDistance)
				{
					nearestDistance = sqrMagnitude;
					nearest = damage;
				}
			}

			// Stays null when the ship has no damage points, which gives the warning below.
			if (nearest != null)
			{
				// Picks a random effect. Nothing is spawned when the pool is absent or returns
				// null.
				var prefab = DamagesEffectPrefab[Random.Range(0, DamagesEffectPrefab.Length)];
				GameObject instance = null;
				if (Share.Pools != null && Share.Pools.PvePool != null)
				{
					instance = Share.Pools.PvePool.GetFromPool(prefab, 1);
				}
				else
				{
					Debug.LogError("PvePool is null");
				}

				if (instance != null)
				{
					instance.transform.position = nearest.position;
					instance.transform.rotation = nearest.rotation;
				}
			}
			else
			{
				Debug.LogWarning("Undefined PVE ship damage at side=" + direction);
			}
		}

		public void Awake()
		{
			// RequireComponent guarantees an Animator exists.
			_animator = GetComponent<Animator>();
		}

		public void Update()
		{	
			if (_startFightAnimationTime != 0 && Time.time >= _startFightAnimationTime)
			{
				// Zeroing the time makes this fire once per AnimateFightStart.
				_startFightAnimationTime = 0;
				_inFight = true;
				_animator.SetBool("Fight", true);
			}
		}

		public void OnEnable()
		{
			// Reapplies the flag when re-enabled during a fight.
			if (_inFight && _animator != null)
			{
				_animator.SetBool("Fight", true);
			}
		}
	}
}
