/*
 * Flies a pooled bullet model from a start point to a target with a MoverTransform timed in battle
 * ticks. Update steps the mover with the current tick plus its fraction. On arrival the bullet may
 * spawn a pooled hit effect, then hides its model or lets its particles fade, and it can shake the
 * camera. The container may drop the bullet once the flight is over, Death is set and any
 * particles have finished; Destroy then returns the model to the pool.
 */
using System.Collections.Generic;
using Unity.GameEngine;
using BelriNex.Unity.Game.Audio;
using Unity.Utils.Animations;
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.Battle;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BulletComponent : IShowDeath, IDestroyableComponent
	{
		private const float LocalDistance = 2f;
		private const float LocalPause = 0.3f;
		private const float GlobalPause = 0f;

		/// <summary>
		/// Shared by every bullet for the life of the process. It holds one NearbyCheck per mass
		/// effect id, and that check decides whether a hit effect of that id plays.
		/// </summary>
		private static readonly Dictionary<string, NearbyCheck> NearbyEvents = new Dictionary<string, NearbyCheck>();

		public string MassEffectId { get; set; }
		public bool ShakeCameraAtTarget { get; set; }
		public bool Death { get; set; }

		public bool NeedDestroyContainer
		{
			get { return _mover.Done && Death && (_particlesEnded || _waitParticles == null); }
		}

		private readonly ISmothHideAnimation _waitParticles;
		private readonly BelriNex.Model.Battle.Battle _battle;
		private readonly MoverTransform _mover;
		private BattlePoolManager.Effect _effectAtTargetPos;
		private GameObject _model;
		private bool _particlesEnded;

		public BulletComponent(BelriNex.Model.Battle.Battle battle, GameObject model, Vector3 startPos, Vector3 targetPos, Quaternion startRotation, float pauseTick, float lengthTick, MoverTransform.MoverTrajectory trajectory, MoverTransform.MoverRotate rotate, MoverTransform.MoverTrajectory scale = null)
		{
			_battle = battle;
			_model = model;
			_waitParticles = _model.GetComponent<ISmothHideAnimation>();
			_mover = new MoverTransform(model.transform, Space.World, lengthTick, trajectory, rotate, scale);
			// The start is offset by pauseTick, so a bullet made now can launch later; the
			// fractional tick progress keeps the flight smooth between ticks.
			_mover.SetStart(
                battle.CurrentTick + Share.Tick.CurrentTickProgress + pauseTick,
				startPos, startRotation);
			_mover.SetTarget(targetPos);
			_mover.OnDone += OnDone;
			// With a delay, the model stays hidden until the mover's OnStart shows it.
			if (pauseTick > 0)
			{
				model.SetActive(false);
				_mover.OnStart += OnStart;
			}
		}

		public void AddEffectAtTargetPos(BattlePoolManager.Effect effectAtTargetPos)
		{
			_effectAtTargetPos = effectAtTargetPos;
		}

		public void SetTargetModel(Transform targetModel, Vector3 worldOffset)
		{
			_mover.SetTarget(targetModel, worldOffset, Vector3.zero);
		}

		public void PrepareForBattle()
		{
         
		}

		public void Update()
		{
			if (_mover.Done)
			{
				// After arrival only the particle fade is watched; the flag latches, so
				// NeedDestroyContainer stays true.
				if (!_particlesEnded && _waitParticles != null && _waitParticles.Done)
					_particlesEnded = true; 
				return;
			}
			_mover.Update(_battle.CurrentTick + Share.Tick.CurrentTickProgress);
		}

		public void Destroy()
		{
			if (_model != null)
			{
				// Nulling the model makes a second Destroy do nothing, so the model goes back to
				// the pool once.
				Share.Pools.BattlePool.ReturnToPool(_model, false, false);
				_model = null;
			}
		}

		private void OnStart()
		{
			_model.SetActive(true);
		}

		private void OnDone()
		{
			if (PlayFinalEffect)
			{
				var eff = Share.Pools.BattlePool.GetEffect(_effectAtTargetPos, 8);
				eff.transform.position = _mover.LastPos;
	            _effectAtTargetPos.Play();
			}
			if (_waitParticles != null)
				_waitParticles.Hide();
			else
				_model.SetActive(false);
			if (ShakeCameraAtTarget)
				Share.Graphics.Camera3D.Shake();
		}

		private bool PlayFinalEffect
		{
			get
			{
				// No configured effect means nothing plays, and no mass id means every bullet
				// plays its own. Otherwise the shared check for that id decides, built with
				// LocalDistance 2, LocalPause 0.3 and GlobalPause 0 and given the arrival point.
				if (_effectAtTargetPos == BattlePoolManager.Effect.Undefined)
					return false;
				if (string.IsNullOrEmpty(MassEffectId))
					return true;
				NearbyCheck check;
				if (!NearbyEvents.TryGetValue(MassEffectId, out check))
				{
					check = new NearbyCheck(LocalDistance, LocalPause, GlobalPause);
					NearbyEvents[MassEffectId] = check;
				}
				var checkResult = check.CanPlayEvent(_mover.LastPos);
				return checkResult;
			}
		}
	}
}
