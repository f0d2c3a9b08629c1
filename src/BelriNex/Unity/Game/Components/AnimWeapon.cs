/*
 * Aims a turret every frame at a position returned by a callback. The base turns about the
 * vertical axis at BaseSpeed. The trunk pitches either to a mortar arc angle or to the
 * straight-line elevation, clamped to TrunkMinAngle..TrunkMaxAngle, and an optional cogwheel spins
 * while it moves. Rotating reports whether either part is still more than one degree off.
 * ScaleSpeed multiplies both rates, and InitTarget snaps the base at once.
 */
using System;
using Common.Nexus;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class AnimWeapon : MonoBehaviour, ITurretController
	{
		[Header("Основание")]
		[Space(5f)]
		public Transform BaseBody;
		public bool BaseInverseDirection;
		public float BaseSpeed = 10;
		[Header("Ствол")]
		[Space(5f)]
		public Transform TrunkBody;
		public bool TrunkInverseDirection;
		public float TrunkMinAngle = -30;
		public float TrunkMaxAngle = 30;
		public float TrunkSpeed = 1;
		public bool ItsCatapult;
		[Header("Шестеренка поднятия ствола")]
		public Transform TrunkCogwheelBody;
		public float TrunkCogwheelSpeed = 4;

		private float _scaleSpeed = 1f;

		/// <summary>
		/// Null means no target, and Update does nothing.
		/// </summary>
		private Func<Vector3> _targetCoordinate;
		private Vector3 _direction;

		public void InitTarget(Vector3 targetPos)
		{
			var dir = BaseInverseDirection ? BaseBody.position - targetPos : targetPos - BaseBody.position;
			dir.y = 0;
			BaseBody.rotation = Quaternion.LookRotation(dir);
		}

		public void SetTarget(Func<Vector3> targetCoordinate)
		{
			_targetCoordinate = targetCoordinate;
		}

		public virtual void OnTargetChanged()
		{
		}

		public void ScaleSpeed(float scale)
		{
			_scaleSpeed = scale;
		}

		public bool Rotating { get; private set; }

		public virtual void Update()
		{
			if (_targetCoordinate == null) 
				return;

			// Turns speeds into degrees per 1/30 s. At 60 fps deltaTime is about 0.0167, giving
			// 0.5, so BaseSpeed 10 turns 5 degrees per frame.
			var deltaTime = Time.deltaTime * 30;

			var targetPosition = _targetCoordinate();
			var dir = BaseInverseDirection ? BaseBody.position - targetPosition : targetPosition - BaseBody.position;
			dir.y = 0;
			var rotateTo = Quaternion.LookRotation(dir);

			BaseBody.rotation = Quaternion.RotateTowards(BaseBody.rotation, rotateTo, BaseSpeed * _scaleSpeed * deltaTime);
			Rotating = Quaternion.Angle(BaseBody.rotation, rotateTo) > 1f;

			// A zero TrunkSpeed skips all trunk handling, and TrunkBody is never read.
			if (!TrunkSpeed.Equals(0f))
			{
				var eulerAngles = TrunkBody.localRotation.eulerAngles;
				if (ItsCatapult)
				{
					var targetParabolaAngle = BattleModelBulletsFactory.MortarParabolaAngle(TrunkBody.position, targetPosition);
					eulerAngles.x = MathUtils.Clamp(targetParabolaAngle, TrunkMinAngle, TrunkMaxAngle);
				}
				else
				{
					var dir2 = TrunkInverseDirection ? TrunkBody.position - targetPosition : targetPosition - TrunkBody.position;
					var localForwardNormVec = TrunkBody.InverseTransformDirection(TrunkInverseDirection ? Vector3.back : Vector3.forward);
					// When this test fails, eulerAngles.x keeps the trunk's current pitch and the
					// rotation below does nothing.
					if ((localForwardNormVec - dir2.normalized).sqrMagnitude > 0.001f)
					{
						_direction = dir2;
						var r = TrunkBody.localRotation;
						// Clears the pitch for a moment so the target direction is measured in the
						// unrotated trunk frame; it is restored at 282.
						TrunkBody.localRotation = Quaternion.identity;
						var localLook = Quaternion.LookRotation(TrunkBody.InverseTransformDirection(_direction));
						var localAngles = localLook.eulerAngles;
						var x = localAngles.x;
						// Euler x comes back in 0..360, so 350 becomes -10 and can be clamped
						// against signed limits such as -30..30.
						if (x > 180)
							x -= 360;
						else if (x <= -180)
							x += 360;
						eulerAngles.x = Mathf.Clamp(x, TrunkMinAngle, TrunkMaxAngle);
						TrunkBody.localRotation = r;
					}
				}
				rotateTo = Quaternion.Euler(eulerAngles);
				if (Quaternion.Angle(TrunkBody.localRotation, rotateTo) > 1.0f)
				{
				Rotating = true;
				TrunkBody.localRotation = Quaternion.RotateTowards(TrunkBody.localRotation, rotateTo, TrunkSpeed * _scaleSpeed * deltaTime);
				
				
					// The cogwheel turns about its local x only on frames where the trunk moves,
					// by deltaTime times TrunkCogwheelSpeed degrees.
					if (TrunkCogwheelBody != null)
					{
						TrunkCogwheelBody.Rotate(deltaTime * TrunkCogwheelSpeed, 0, 0);
					}
					
				}
			}
		}
	}
}
