/*
 * Makes a destroyed building sink into the ground. When Death is first set, it gathers the model
 * transforms of every ObjectComponent in the parent container and picks a random depth and speed.
 * After a half-second pause, Update moves all of them down together until the depth is reached.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;
using Unity.Utils;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class FallDownDestroyedBuildingComponent : IShowDeath
	{
		private const float FallDownDistanceMin = 3f;
		private const float FallDownDistanceMax = 3.4f;
		private const float FallDownSpeedMin = 1.5f;
		private const float FallDownSpeedMax = 2.5f;
		private const float PauseBeforeFallDown = 0.5f;
	
		private Transform[] _objectsFallDown;
		private float _fallDownToDistance;
		private float _fallDownSpeed;
		private float _fallDownCurrentDistance;
		private float _fallDownPauseBefore;
		private bool _death;

		private readonly Container<IComponent> _parentContainer;

		public FallDownDestroyedBuildingComponent(Container<IComponent> parentContainer)
		{
			_parentContainer = parentContainer;
		}

	    public bool Death
		{
			get { return _death; }
			set
			{
				if (value && !_death)
				{
					_death = true;
					DoDeath();
				}
			}
		}

		public bool NeedDestroyContainer { get { return false;} }

		/// <summary>
		/// Walls and traps get no sinking, and callers must accept null for them.
		/// </summary>
		public static FallDownDestroyedBuildingComponent Create(BattleBuilding building, Container<IComponent> parentContainer)
		{
			if (building.Description.SpecialType == SpecialBuilding.Wall
					|| building.Description.SpecialType == SpecialBuilding.Trap)
				return null;

			return new FallDownDestroyedBuildingComponent(parentContainer);
		}

		public void PrepareForBattle() { }

		public void Update()
		{
			// A null array means idle, either before death or after sinking ends. Translate moves
			// each transform in its own local space.
			if (_objectsFallDown != null && _fallDownPauseBefore <= Time.time)
			{
				// The depth check follows the step, so the last frame can overshoot slightly. At
				// speed 2 and 0.02 s per frame each step is 0.04, so a depth of 3.2 is reached
				// after 80 frames, or 1.6 seconds.
				var dist = _fallDownSpeed*Time.deltaTime;
				_fallDownCurrentDistance += dist;
				foreach (var tr in _objectsFallDown)
					tr.Translate(0, -dist, 0);

				if (_fallDownCurrentDistance >= _fallDownToDistance)
					_objectsFallDown = null;
			}
		}

		private void DoDeath()
		{
			var transforms = new List<Transform>();
			foreach (var cmp in _parentContainer.AllOf<ObjectComponent>())
			{
				if (cmp.Model != null)
				{
					var tr = cmp.Model.transform;
					transforms.Add(tr);
				}
			}
			// If no component has a model, nothing sinks and Update stays idle.
			if (transforms.Count > 0)
			{
				_objectsFallDown = transforms.ToArray();
				// Depth falls between 3 and 3.4, and speed between 1.5 and 2.5 units per second.
				_fallDownToDistance = Random.Range(FallDownDistanceMin, FallDownDistanceMax);
				_fallDownSpeed = Random.Range(FallDownSpeedMin, FallDownSpeedMax);
				_fallDownPauseBefore = Time.time + PauseBeforeFallDown;
			}
		}
	}
}
