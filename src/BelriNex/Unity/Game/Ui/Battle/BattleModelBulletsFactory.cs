/*
 * Builds the visual side of battle projectiles. For each model Bullet it chooses, by the shooter's
 * bullet type, a pooled effect, start and target positions, a flight duration and trajectory
 * functions. It wraps the resulting BulletComponent objects in a Container of components. Start
 * positions come from the shooter's ShoterComponent on the scene, or from the model position when
 * the shooter is gone. Target positions come from building config, the live target's 3D model, or
 * the bullet's stored target point. Trajectory, rotation and scale delegates turn a progress
 * fraction into positions, rotations or scales, and trap air bullets move the trap object itself
 * instead.
 */
using System;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using Unity.Utils;
using Common.Nexus;
using UnityEngine;
using MoverTrajectory = BelriNex.Unity.Game.Components.MoverTransform.MoverTrajectory;
using MoverRotate = BelriNex.Unity.Game.Components.MoverTransform.MoverRotate;

namespace BelriNex.Unity.Game.Ui.Battle
{
	public static class BattleModelBulletsFactory
	{
		/// <summary>
		/// Vertical lift of 0.2 added to a targeted unit model's position, and passed along with
		/// that model to the bullet or trap component.
		/// </summary>
		private static readonly Vector3 OffsetUnit = new Vector3(0, 0.2f, 0);
		/// <summary>
		/// Eased progress table with 101 samples, read only through MapK. Entry i holds
		/// (i/100)^0.75, so entry 50 is about 0.595: progress runs ahead early and slows near the
		/// end.
		/// </summary>
		private static readonly float[] ParabolaSpeeding = new float[101];

		/// <summary>
		/// Fills the table once before first use. The last entry is exactly 1, so a fully mapped
		/// flight ends on the target.
		/// </summary>
		static BattleModelBulletsFactory()
		{
			for (var i = 0; i < ParabolaSpeeding.Length; i++) {
				ParabolaSpeeding[i] = Mathf.Pow(i/(float)(ParabolaSpeeding.Length-1), 0.75f);
			}
		}

		/// <summary>
		/// Dispatches on the shooter's bullet type. Returns null for the bomb-style traps, for
		/// TrapAirDirect (after a warning) and when the healer or air shooter is not on the scene;
		/// any enum value without a case throws.
		/// </summary>
		public static Container<IComponent> CreateContainerBullet(Bullet bullet, BattleScene scene)
		{
			switch (bullet.ShooterDesc.BulletType)
			{
				case BulletType.Turret:
					return StandartBullet(bullet, scene,
						BattlePoolManager.Effect.BulletTurret, 8,
						BattlePoolManager.Effect.BulletHit, 
						new MoverTrajectory(MoverTransform.TrajectoryLinear),
						new MoverRotate(MoverTransform.RotateToTarget));
				case BulletType.TurretSniper:
					return StandartBullet(bullet, scene,
						BattlePoolManager.Effect.BulletTurretSniper, 8,
						BattlePoolManager.Effect.BulletSniperHit, 
						new MoverTrajectory(MoverTransform.TrajectoryLinear),
						new MoverRotate(MoverTransform.RotateToTarget));
				// Mortar has no hit effect, no rotation or scale mover, and shakes the camera at
				// the target; MassEffectId stays unset because the impact effect is Undefined.
				case BulletType.TurretMortar:
					return StandartBullet(bullet, scene, 
						BattlePoolManager.Effect.BulletTurretMortar, 8,
						BattlePoolManager.Effect.Undefined, 
						new MoverTrajectory(TrajectoryMortarParabola),
							null,
						null,
						true,
						true);
				// skipMassEffect is false here, so no MassEffectId is set even though an explosion
				// effect is given.
				case BulletType.TurretAir:
					return StandartBullet(bullet, scene,
						BattlePoolManager.Effect.BulletTurretAir, 4,
						BattlePoolManager.Effect.ExplosionBarrel,
						new MoverTrajectory(TrajectoryTurretAirRocket),
						new MoverRotate(MoverTransform.RotateByMove),
						null,
						false);
				// The shooter is advanced to its next target before the bullet is built;
				// StandartBullet then reads the start point from that same shooter.
				case BulletType.TurretSungun:
					DisablePrepareAttackEffect(bullet, scene);
					return StandartBullet(bullet, scene,
						BattlePoolManager.Effect.BulletTurretSungun, 4,
						BattlePoolManager.Effect.ExplosionSungun,
						new MoverTrajectory(MoverTransform.TrajectoryLinear),
						null,
						null,
						false);
				case BulletType.UnitArcher:
					return StandartBullet(bullet, scene,
						BattlePoolManager.Effect.BulletUnitArcher, 8,
						BattlePoolManager.Effect.ExplosionUnitArcher,
						new MoverTrajectory(TrajectoryArcherParabola), null);
				case BulletType.UnitBazooka:
					return StandartBullet(bullet, scene,
						BattlePoolManager.Effect.BulletUnitBazooka, 8,
						BattlePoolManager.Effect.ExplosionUnitBazooka,
						new MoverTrajectory(TrajectoryRocket),
						new MoverRotate(MoverTransform.RotateByMove));
				case BulletType.UnitDragon:
					return CreateContainerDragonBullet(bullet, scene);
				case BulletType.UnitHealer:
					return CreateContainerHealerBullet(bullet, scene);
				case BulletType.UnitAir:
					return CreateContainerAirBullet(bullet, scene);
				// These trap types get no bullet visuals, so the caller receives null.
				case BulletType.TrapBomb:
					return null;
				case BulletType.TrapBigBomb:
					return null;
				case BulletType.TrapMomentoMore:
					return null;
				case BulletType.TrapAir:
					return CreateContainerTrapAir(bullet, scene);
				case BulletType.TrapAirDirect:
					Debug.LogWarning("Need create bullet for TrapAirDirect");
					return null;
			}
			throw new ArgumentOutOfRangeException("Unknown bulletType=" + bullet.ShooterDesc.BulletType);
		}

		/// <summary>
		/// Common path for single-projectile types. The start position is read first because that
		/// call also triggers the muzzle flash and yields the launch pause, and the target position
		/// depends on the start for building targets. The pause and the LengthTick duration go to
		/// BulletComponent with the movers; a null scaleMode is passed through unchanged.
		/// </summary>
		private static Container<IComponent> StandartBullet(Bullet bullet, BattleScene scene, 
			BattlePoolManager.Effect startEffect, int increasePoolIfEmpty,
			BattlePoolManager.Effect effectAtTargetPos,
			MoverTrajectory trajectoryPos, MoverRotate trajectoryRotate, 
			MoverTrajectory scaleMode = null,
			bool skipMassEffect = true,
			bool shakeCameraAtTarget = false)
		{
			float pause;
			Vector3 startPos;
			Quaternion startRotation;
			GetStartPos(bullet, scene, true, out startPos, out startRotation, out pause);
			
			Transform targetModel;
			var targetPos = GetTargetPos(bullet, scene, startPos, out targetModel);

			var bulletExplosion = Share.Pools.BattlePool.GetEffect(startEffect, increasePoolIfEmpty);
			var bulletComponent = new BulletComponent(bullet.Battle, bulletExplosion, startPos, targetPos, startRotation, pause, LengthTick(bullet), trajectoryPos, trajectoryRotate, scaleMode);
			// Undefined means no effect is spawned at the impact point.
			if (effectAtTargetPos != BattlePoolManager.Effect.Undefined) bulletComponent.AddEffectAtTargetPos(effectAtTargetPos);
			// Set only when GetTargetPos found a live unit model on the scene.
			if (targetModel != null) bulletComponent.SetTargetModel(targetModel, OffsetUnit);
			// MassEffectId takes the effect's enum name. It stays unset when skipMassEffect is
			// false or when there is no impact effect.
			if (skipMassEffect && effectAtTargetPos != BattlePoolManager.Effect.Undefined) bulletComponent.MassEffectId = effectAtTargetPos.ToString();
			bulletComponent.ShakeCameraAtTarget = shakeCameraAtTarget;
			
			var container = new Container<IComponent>();
			container.Add(bulletComponent);
			// Play is called only after the component has been built.
			startEffect.Play();
			return container;
		}

		/// <summary>
		/// Two linear projectiles, each reading start and target again, so the shooter flash and
		/// position are evaluated once per projectile. The flash pause from GetStartPos is
		/// discarded; the pauses are 0 and 1 instead. Duration is the usual flight minus 1, floored
		/// at 0.1, so with LengthTick 4.75 the second projectile's pause plus duration is 1 + 3.75
		/// = 4.75.
		/// </summary>
		private static Container<IComponent> CreateContainerDragonBullet(Bullet bullet, BattleScene scene)
		{
			var container = new Container<IComponent>();

			var length = 2;
			var duration = Mathf.Max(0.1f, LengthTick(bullet) - 1);
			for (var i = 0; i < length; i++)
			{
				float pause;
				Vector3 startPos;
				Quaternion startRotation;
				GetStartPos(bullet, scene, true, out startPos, out startRotation, out pause);

				Transform targetModel;
				var targetPos = GetTargetPos(bullet, scene, startPos, out targetModel);

				var effectObj = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.BulletUnitDragon, 4);
				var bulletComponent = new BulletComponent(bullet.Battle, effectObj, startPos, targetPos, startRotation, i * 1, duration,
					new MoverTrajectory(MoverTransform.TrajectoryLinear), 
					new MoverRotate(MoverTransform.RotateToTarget));
				container.Add(bulletComponent);
			}
			BattlePoolManager.Effect.BulletUnitDragon.Play();

			return container;
		}

		/// <summary>
		/// Three pulses share one start and target point, read once after advancing the shooter's
		/// target. Pauses are 0, 1 and 2, and duration is the usual flight minus 2 (floor 0.1).
		/// With LengthTick 4.75 the duration is 2.75, so the third pulse's pause plus duration
		/// equals 4.75.
		/// </summary>
		private static Container<IComponent> CreateContainerHealerBullet(Bullet bullet, BattleScene scene)
		{
			var shooterComponent = FindShoter(scene, bullet.ShooterUnit.Id);
			// Unlike GetStartPos, there is no fallback position here: a missing shooter yields no
			// bullet.
			if (shooterComponent == null) return null;
			shooterComponent.GotoNextTarget();
			Vector3 startPos;
			Quaternion startRotation;
			shooterComponent.GetBulletWorldPosition(out startPos, out startRotation);

			Transform targetModel;
			var targetPos = GetTargetPos(bullet, scene, startPos, out targetModel);
			
			var container = new Container<IComponent>();

			var length = 3;
			var duration = Mathf.Max(0.1f, LengthTick(bullet) - 2);
			for (var i = 0; i < length; i++)
			{
				// Index 0, 1 and 2 select effect variants 1, 2 and 3.
				var effect = i == 0 
					? BattlePoolManager.Effect.BulletUnitHealer1 
					: (i == 1 
						? BattlePoolManager.Effect.BulletUnitHealer2 
						: BattlePoolManager.Effect.BulletUnitHealer3);
				var effectObj = Share.Pools.BattlePool.GetEffect(effect, 8);
				var bulletComponent = new BulletComponent(bullet.Battle, effectObj, startPos, targetPos, startRotation, 
					i * 1,// пауза между бомбами одного юниты
					duration,
					new MoverTrajectory(MoverTransform.TrajectoryLinear),
					new MoverRotate(MoverTransform.RotateToTarget),
					new MoverTrajectory(ScaleHealerBullet));
				if (targetModel != null) bulletComponent.SetTargetModel(targetModel, OffsetUnit);
				container.Add(bulletComponent);
			}

			// Play is called only for the first variant.
			BattlePoolManager.Effect.BulletUnitHealer1.Play();

			return container;
		}

		/// <summary>
		/// Builds two barrels, each with its own pooled effect, start read and target. Both speed
		/// up along TrajectorySpeedup while tumbling toward end rotations of +90 and -90 degrees
		/// about random axes. Both explode with ExplosionBarrel at their target.
		/// </summary>
		private static Container<IComponent> CreateContainerAirBullet(Bullet bullet, BattleScene scene)
		{
			var shooterComponent = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shooterComponent == null) return null;
			shooterComponent.GotoNextTarget();
			var container = new Container<IComponent>();

			Vector3 startPos;
			Quaternion startRotation;
			shooterComponent.GetBulletWorldPosition(out startPos, out startRotation);
			var targetPos = FindTargetPosForBarrel(bullet, startPos);
			var effectObj = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.BulletUnitAir, 8);
			var randomBarrelRotate = new RandomBarrelRotate(startRotation, 90);
			var bulletComponent = new BulletComponent(bullet.Battle, effectObj, startPos, targetPos, startRotation, 0,
				LengthTick(bullet),
				new MoverTrajectory(MoverTransform.TrajectorySpeedup), 
				new MoverRotate(randomBarrelRotate.Rotate));
			bulletComponent.AddEffectAtTargetPos(BattlePoolManager.Effect.ExplosionBarrel);
			container.Add(bulletComponent);

			shooterComponent.GetBulletWorldPosition(out startPos, out startRotation);
			targetPos = FindTargetPosForBarrel(bullet, startPos);
			effectObj = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.BulletUnitAir, 8);
			randomBarrelRotate = new RandomBarrelRotate(startRotation, -90);
			bulletComponent = new BulletComponent(bullet.Battle, effectObj, startPos, targetPos, startRotation, 0,
				LengthTick(bullet),
				new MoverTrajectory(MoverTransform.TrajectorySpeedup),
				new MoverRotate(randomBarrelRotate.Rotate));
			bulletComponent.AddEffectAtTargetPos(BattlePoolManager.Effect.ExplosionBarrel);
			container.Add(bulletComponent);

			BattlePoolManager.Effect.BulletUnitAir.Play();

			return container;
		}

		/// <summary>
		/// Instead of spawning projectiles, moves the trap's own model to the bullet target over
		/// the flight time using TrajectoryTrapAir, with TrapAirExplosion passed along. It follows
		/// the targeted unit's model when one is found. It always returns an empty, non-null
		/// container, including when the trap or its component is missing.
		/// </summary>
		private static Container<IComponent> CreateContainerTrapAir(Bullet bullet, BattleScene scene)
		{
			var trapContainer = scene.FindObject(bullet.ShooterUnit.Id);
			if (trapContainer != null)
			{
				var trapComponent = trapContainer.Get<TrapBattleModelComponent>();
				if (trapComponent != null)
				{
					var targetPos = View.Model2View(bullet.TargetPos);
					Transform targetContainer = null;
					// The target transform is looked up only when the behaviour exposes a target;
					// otherwise the trap flies to the fixed point alone.
					var trapBehaviour = bullet.ShooterUnit.Behaviour as ITargetingBehaviour;
					if (trapBehaviour != null && trapBehaviour.Target != null)
					{
						var container = scene.FindObject(trapBehaviour.Target.Id);
						if (container != null)
						{
							var model3DComponent = container.Get<I3DModelComponent>();
							if (model3DComponent != null) targetContainer = model3DComponent.Model.transform;
						}
					}
					trapComponent.MoveTo(LengthTick(bullet), targetPos, targetContainer, OffsetUnit,
						new MoverTrajectory(TrajectoryTrapAir), null, BattlePoolManager.Effect.TrapAirExplosion);
				}
				else
				{
					Debug.LogError("Undefined TrapBattleModelComponent for trap " + bullet.ShooterUnit);
				}
			}
			else
			{
				Debug.LogWarning("Undefined container for trap " + bullet.ShooterUnit);
			}
			return new Container<IComponent>();
		}

		/// <summary>
		/// For a building target, uses its top bullet point only when that point lies within
		/// horizontal squared distance 0.3 of the start (about 0.55 units). Otherwise it aims at
		/// ground level directly under the start. Example: start (5,3,5) and top (5.4,6,5) give a
		/// squared delta of 0.16, so the top point is used.
		/// </summary>
		private static Vector3 FindTargetPosForBarrel(Bullet bullet, Vector3 startPos)
		{
			Vector3 pos;
			// для агрессивных бочек, пускают ракету в верхнюю точку объекта
			var building = bullet.Target as IBuilding;
			if (building != null)
			{
				pos = ConfigBulletsPos.GetTopBulletPos(building, startPos, bullet.Battle.Pve);
				var delta = (pos - startPos);
				delta.y = 0;
				if (delta.sqrMagnitude < 0.3f)
				{
					return pos;
				}
			}
			pos = startPos;
			// будет без наклона взрывы
			pos.y = 0;
			return pos;
		}

		/// <summary>
		/// Resolution order: buildings use ConfigBulletsPos relative to the start. Other targets
		/// use their 3D model lifted by OffsetUnit, and that transform is reported back so the
		/// bullet can follow it. If the target is null or not found on the scene, the stored model
		/// target point is converted to view space.
		/// </summary>
		private static Vector3 GetTargetPos(Bullet bullet, BattleScene scene, Vector3 startPos, out Transform targetModel)
		{
			targetModel = null;
			var building = bullet.Target as IBuilding;
			if (building != null) return ConfigBulletsPos.GetBulletPos(building, startPos, bullet.Battle.Pve);
			
			if (bullet.Target != null)
			{
				var container = scene.FindObject(bullet.Target.Id);
				if (container != null)
				{
					var model3DComponent = container.Get<I3DModelComponent>();
					if (model3DComponent != null)
					{
						targetModel = model3DComponent.Model.transform;
						return targetModel.position + OffsetUnit;
					}
				}
			}

			// цель мертва. летим туда куда указано
			return View.Model2View(bullet.TargetPos);
		}

		/// <summary>
		/// Получить позицию пули и паузу через которую нужно отображать эффект выстрела 
		/// </summary>
		private static void GetStartPos(Bullet bullet, BattleScene scene, bool showFlash,
			out Vector3 startPos, out Quaternion startRotation, out float pause)
		{
			// найдем на сцене юнита из которого вылетает пуля
			var shooterComponent = FindShoter(scene, bullet.ShooterUnit.Id);
			
			// Without a shooter, the bullet starts from its model position with identity rotation
			// and no launch pause.
			if (shooterComponent == null)
			{
				// стрелок мертв. пуля должна полететь 
				pause = 0;
				startPos = View.Model2View(bullet.Position);
				startRotation = Quaternion.identity;
			}
			else
			{
				// пауза нужна чтобы показать эффект выстрела раньше чем он пройдет
				shooterComponent.GetBulletWorldPosition(out startPos, out startRotation);
				// ShowFlash's result is multiplied by 20 to become the pause; every caller in this
				// class passes true.
				if (showFlash)
				{
					// паузу только у оружия, у оружия есть эффект выстрела
					pause = shooterComponent.ShowFlash(bullet.Target) * 20.0f;
				}
				else
				{
					pause = 0;
				}
			}
		}

		/// <summary>
		/// Returns null when the id is not on the scene or the object has no ShoterComponent.
		/// </summary>
		private static ShoterComponent FindShoter(BattleScene scene, int shoterId)
		{
			var findShoter = scene.FindObject(shoterId);
			return findShoter == null ? null : findShoter.Get<ShoterComponent>();
		}

		/// <summary>
		/// Only advances the shooter's target; no bullet data is changed.
		/// </summary>
		private static void DisablePrepareAttackEffect(Bullet bullet, BattleScene scene)
		{
			var shooterScmponent = FindShoter(scene, bullet.ShooterUnit.Id);
			if (shooterScmponent != null) shooterScmponent.GotoNextTarget();
		}

		/// <summary>
		/// Изменим данные map таким образом чтобы на percent = 1, рузультат был максимальным  
		/// </summary>
		private static float MapK(float[] data, float percent)
		{
			// Clamps the progress, then interpolates linearly between neighbouring table entries.
			// With 101 entries, percent 0.505 gives pos 50 and fraction (0.505 − 0.5)·100 = 0.5,
			// halfway between entries 50 and 51. Percent 1 returns the last entry directly, so
			// there is no read past the end.
			percent = percent.Clamp01();
			var lastIndex = data.Length - 1;
			var pos = (int)(percent * lastIndex);
			if (pos == lastIndex) return data[lastIndex];
			return Mathf.Lerp(data[pos], data[pos + 1], (percent - pos / (float)lastIndex) * lastIndex);
		}

		/// <summary>
		/// Eased ground travel plus an arc of height 20·t·(1−t) in the mapped progress t, which
		/// peaks 5 units above the straight line at t = 0.5.
		/// </summary>
		private static Vector3 TrajectoryMortarParabola(Vector3 startPos, Vector3 targetPos, float percent)
		{
			percent = MapK(ParabolaSpeeding, percent);

			var position = Vector3.Lerp(startPos, targetPos, percent);
			position.y += 20.0f * percent * (1 - percent);
			return position;
		}

		/// <summary>
		/// Launch elevation in degrees. It samples the mortar path at progress 0.02 (mapped to
		/// about 0.053) and measures the angle between that first step and its horizontal
		/// projection.
		/// </summary>
		public static float MortarParabolaAngle(Vector3 startPos, Vector3 targetPos)
		{
			var parabolaPos = TrajectoryMortarParabola(startPos, targetPos, 0.02f);
			var launchDir = parabolaPos - startPos;
			return Vector3.Angle(launchDir, new Vector3(launchDir.x, 0, launchDir.z));
		}

		/// <summary>
		/// Same eased path as the mortar with a lower arc, 5·t·(1−t), which peaks at 1.25 units.
		/// </summary>
		private static Vector3 TrajectoryArcherParabola(Vector3 startPos, Vector3 targetPos, float percent)
		{
			percent = MapK(ParabolaSpeeding, percent);

			Vector3 position = Vector3.Lerp(startPos, targetPos, percent);
			position.y += 5.0f * percent * (1 - percent);
			return position;
		}

		/// <summary>
		/// Squaring the progress makes the rocket start slowly and accelerate. The arc 10·q·(1−q)
		/// peaks at 2.5 units when q = 0.5, that is p ≈ 0.71.
		/// </summary>
		private static Vector3 TrajectoryRocket(Vector3 startPos, Vector3 targetPos, float p)
		{
			var percent = p * p;
			var position = Vector3.Lerp(startPos, targetPos, percent);
			position.y += 10.0f * percent * (1 - percent);
			return position;
		}

		/// <summary>
		/// Axes move at different rates depending on the dominant direction. When the x or z
		/// distance exceeds the height difference, height reaches the target at p = 0.625
		/// (Mathf.Lerp clamps beyond 1) while x and z ease in with p². Otherwise x and z arrive at
		/// p ≈ 0.77 and height eases in.
		/// </summary>
		private static Vector3 TrajectoryTurretAirRocket(Vector3 startPos, Vector3 targetPos, float p)
		{
			var percent = p * p;
			var delta = (targetPos - startPos);
			var dis = Mathf.Abs(delta.y);
			Vector3 position;
			if (dis < Mathf.Abs(delta.x) || dis < Mathf.Abs(delta.z))
			{
				position.y = Mathf.Lerp(startPos.y, targetPos.y, p * 1.6f);
				position.x = Mathf.Lerp(startPos.x, targetPos.x, percent);
				position.z = Mathf.Lerp(startPos.z, targetPos.z, percent);
			}
			else
			{
				position.y = Mathf.Lerp(startPos.y, targetPos.y, percent);
				position.x = Mathf.Lerp(startPos.x, targetPos.x, p * 1.3f);
				position.z = Mathf.Lerp(startPos.z, targetPos.z, p * 1.3f);
			}
			return position;
		}

		/// <summary>
		/// Height reaches the target by p = 0.5 while horizontal travel eases in with p². At p =
		/// 0.5 the trap is therefore at target height but only a quarter of the way across.
		/// </summary>
		private static Vector3 TrajectoryTrapAir(Vector3 startPos, Vector3 targetPos, float p)
		{
			var percent = p * p;
			var position = Vector3.Lerp(startPos, targetPos, percent);
			position.y = Mathf.Lerp(startPos.y, targetPos.y, p * 2);
			return position;
		}

		/// <summary>
		/// Ignores both positions and returns a uniform scale growing linearly from 0.2 to 0.5.
		/// </summary>
		private static Vector3 ScaleHealerBullet(Vector3 startPos, Vector3 targetPos, float percent)
		{
			var scale = Mathf.Lerp(0.2f, 0.5f, percent);
			return new Vector3(scale, scale, scale);
		}

		/// <summary>
		/// Flight time is the ticks left until ExplodeTick minus 0.25, never below 0.1. Example:
		/// ExplodeTick 30 at CurrentTick 25 gives 4.75, and a tick already passed gives 0.1.
		/// </summary>
		private static float LengthTick(Bullet bullet)
		{
			return Mathf.Max(0.1f, bullet.ExplodeTick - bullet.Battle.CurrentTick - 0.25f);
		}

		/// <summary>
		/// Установить для бочек случайное вращение при вылете и пролете снаряда бочки 
		/// </summary>
		private class RandomBarrelRotate
		{
			private readonly Quaternion _startRotate;
			/// <summary>
			/// End rotation is the start rotation followed by a turn of the given angle about a
			/// random axis, drawn once per barrel.
			/// </summary>
			private readonly Quaternion _endRotate;

			public RandomBarrelRotate(Quaternion startRotate, float angle)
			{
				_startRotate = startRotate;
				_endRotate = startRotate * Quaternion.AngleAxis(angle, UnityEngine.Random.insideUnitSphere);
			}

			/// <summary>
			/// Positions are ignored. The barrel turns from start to end with progress squared, so
			/// it spins slowly at launch and faster near the end.
			/// </summary>
			public void Rotate(Vector3 lastPos, Vector3 currentPos, Vector3 targetPos, float percent, Transform applyTo)
			{
				applyTo.rotation = Quaternion.Lerp(_startRotate, _endRotate, percent * percent);
			}
		}
	}
}
