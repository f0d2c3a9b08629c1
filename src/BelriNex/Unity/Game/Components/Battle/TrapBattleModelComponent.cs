/*
 * Shows a trap building in battle. The root starts hidden; once the building reports the trap
 * visible, Update shows it and blinks the model briefly. MoveTo can then fly the model to a point
 * or to a target model, timed in battle ticks. When the move ends, it may spawn a pooled effect,
 * hides the root and asks for the container's removal; a death during the move waits for that end.
 */
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.Battle;
using BelriNex.Model.User;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Audio;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class TrapBattleModelComponent : BuildingModelComponent, IComponent, IUpdatableComponent
	{
		private const float AnimDuration = 0.2f;
		private const float AnimPeriod = 0.03f;

	    private bool _lastVisible;
        private readonly BattleBuilding _building;
		private float _animStartTime;
		private MoverTransform _mover;
	    private BattlePoolManager.Effect _effectAtDone;

		public TrapBattleModelComponent(BattleBuilding building)
			: base(building, true, building.Battle.Pve)
		{
			_building = building;
			_lastVisible = false;
			Root.SetActive(false);
		}

		public void MoveTo(float lengthTick, Vector3 targetPos, Transform targetModel, Vector3 targetModelWorldOffset, MoverTransform.MoverTrajectory trajectory, MoverTransform.MoverRotate rotate, BattlePoolManager.Effect effectAtDone)
		{
			_mover = new MoverTransform(Model.transform, Space.World, lengthTick, trajectory, rotate, null);
			_mover.SetStart(_building.Battle.CurrentTick + Share.Tick.CurrentTickProgress, Model.transform.position);
			if (targetModel != null)
			{
				_mover.SetTarget(targetModel, targetModelWorldOffset, Vector3.zero);
			}
			else
			{
				_mover.SetTarget(targetPos);
			}
		    _effectAtDone = effectAtDone;

		}

		public void Update()
		{
			// Visibility is only ever switched on here, and _lastVisible keeps the blink from
			// restarting.
			if (_building.VisibleTrap && !_lastVisible)
				ChangeVisible(_building.VisibleTrap);
			if (_animStartTime > 0)
			{
				var animLength = Time.time - _animStartTime;
				if (animLength >= AnimDuration || Model == null)
				{
					if (Model != null)
						Model.SetActive(true);
					_animStartTime = 0;
				}
				else
				{
					// The model blinks in 0.03 s steps. At 0.01 s the ceiling is 1, which is odd,
					// so the model is hidden; at 0.04 s it is 2 and the model shows. After 0.2 s
					// it is left shown.
					Model.SetActive((Mathf.CeilToInt(animLength/AnimPeriod)&1) == 0);
				}
			}

			// Update returns true when the move has finished.
			if (_mover != null && _mover.Update(_building.Battle.CurrentTick + Share.Tick.CurrentTickProgress))
				MoverDone();
		}

		protected override void DoDeath()
		{
			// While a move is running, removal waits for MoverDone.
			if (_mover == null)
				NeedDestroyContainer = true;
		}

		protected override void DropDownNeighborIslands() {}

		private void MoverDone()
		{
			_mover = null;
            if (_effectAtDone != BattlePoolManager.Effect.Undefined)
            {
				var effect = Share.Pools.BattlePool.GetEffect(_effectAtDone, 1);
                // The effect spawns where the model ended its move.
                effect.transform.position = Model.transform.position;
            }
		    Root.SetActive(false);
            NeedDestroyContainer = true;
		}

		private void ChangeVisible(bool visible)
		{
			if (!_lastVisible && visible)
				_animStartTime = Time.time;
			_lastVisible = visible;
			Root.SetActive(visible);
		}
	}
}
