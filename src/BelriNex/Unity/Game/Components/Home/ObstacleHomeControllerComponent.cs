/*
 * Wanders a home obstacle unit from cell to cell along eight directions, turning when the home
 * animation reports a collision. Each Tick either counts down a post-collision pause or probes the
 * neighbouring cell in the current face. A free cell moves the unit to its previous target point,
 * and a blocked cell picks a new face and restarts the pause. A separate random timer of 50000 to
 * 90000 ms, reduced only on unpaused ticks, periodically turns the unit back toward the HQ center.
 * Nothing advances while the owner's collect progress is active.
 */
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Components.Home
{
	public class ObstacleHomeControllerComponent : ITickComponent
	{
		/// <summary>
		/// Pause after a collision before the next probe, reduced by the tick length each paused
		/// tick.
		/// </summary>
		private const int RotationCheckDelay = 200; //ms
		
		public readonly UnitObstacleAtHome Unit;
		private readonly UnitsHomeAnimation _unitsAnimation;
		
		/// <summary>
		/// Consecutive entries are neighbouring directions 45 degrees apart, so adding k to an
		/// index rotates by k steps and entries 4 apart are opposite.
		/// </summary>
		private static readonly FVector[] Faces = new []
		                                          	{
		                                          		new FVector(-1, 0),
		                                          		new FVector(-1, 1),
		                                          		new FVector(0, 1),
		                                          		new FVector(1, 1),
		                                          		new FVector(1, 0),
		                                          		new FVector(1, -1),
		                                          		new FVector(0, -1),
		                                          		new FVector(-1, -1),
		                                          	};

		private int _rotationTimeLeft;
		private UnitsHomeAnimation.ObstacleCollidionData _collisionData;
		/// <summary>
		/// Count of free moves since the last collision; a nonzero value marks the next collision
		/// as the first after drifting.
		/// </summary>
		private int _driftTicksCount;
		private int _currentFaceIndex;
		/// <summary>
		/// How many face steps to rotate on the next collision; it grows while collisions repeat
		/// without a move and resets to 1 after a free move.
		/// </summary>
		private int _nextFaceIncrement = 1;
		/// <summary>
		/// Rotation direction, +1 or -1, applied with _nextFaceIncrement.
		/// </summary>
		private int _lastCollisionSide = 1;
		private int _backToHQTimeLeft;

		public ObstacleHomeControllerComponent(UnitObstacleAtHome unit, UnitsHomeAnimation unitsAnimation)
		{
			Unit = unit;
			_unitsAnimation = unitsAnimation;

			// The constructor reads the HQ center through unitsAnimation, so it must be non-null
			// here even though Tick tolerates null.
			SetRandomFace(true);
			SetBackToHqTime();

			// The target is one ModelSpeed-length step along the current face from the current
			// position.
			Unit.TargetPoint = Unit.Position + Faces[_currentFaceIndex].Norm((FInt)Unit.ModelSpeed);
		}

		private void SetBackToHqTime()
		{
			_backToHQTimeLeft = Random.Range(50000, 90001);
		}

		public void Tick()
		{
			if (ObstacleUtils.InCollectProgress(Unit.Owner))
			{
				return;
			}

			if (_rotationTimeLeft <= 0)
			{
				if (_backToHQTimeLeft <= 0)
				{
					SetRandomFace(true);
					SetBackToHqTime();
				}
				else
				{
					_backToHQTimeLeft -= Share.Tick.TickMilliseconds;
				}

				// The collision probe is the center of the adjacent cell in the face direction,
				// not the target point.
				var newPoint = FVector.CellCenter(
					Unit.Position.XInt + Faces[_currentFaceIndex].XInt,
					Unit.Position.YInt + Faces[_currentFaceIndex].YInt
				);

				if (_unitsAnimation != null && _unitsAnimation.DoesObstacleCollide(
					Unit.Owner,
					newPoint,
					Unit.Position,
					(FInt) 1,
					ref _collisionData))
				{
					if (_collisionData.CityBorder)
					{
						// At the city border the new face is random, half of the time restricted
						// to the three faces toward HQ.
						SetRandomFace(UnityEngine.Random.value > 0.5f);
					}
					else
					{

						// Repeated hits zigzag ever wider around the blocked face. From face 2,
						// with the reported side negative: face 3, then 3-2=1, then 1+3=4, then
						// 4-4=0.
						if (_driftTicksCount > 0)
						{
							_driftTicksCount = 0;

							_lastCollisionSide = _collisionData.Side < 0 ? 1 : -1;
						}
						else
						{
							_nextFaceIncrement = (_nextFaceIncrement + 1) % Faces.Length;
							_lastCollisionSide = -_lastCollisionSide;
						}

						// The sum stays within -7..14, so the single wrap in SetFaceIndex is
						// enough.
						SetFaceIndex(_currentFaceIndex + _lastCollisionSide*_nextFaceIncrement);
					}

					_rotationTimeLeft = RotationCheckDelay;
				}
				else
				{
					_nextFaceIncrement = 1;
					_driftTicksCount++;

					// The unit jumps to the target computed on the previous tick, not to the
					// probed cell center.
					Unit.Position = Unit.TargetPoint;
				}

				// Recomputed after any face change so the next free move follows the new face.
				Unit.TargetPoint = Unit.Position + Faces[_currentFaceIndex].Norm((FInt)Unit.ModelSpeed);
			}
			else
			{
				_rotationTimeLeft -= Share.Tick.TickMilliseconds;
			}
		}

		/// <summary>
		/// When looking to the center, the quadrant of the HQ relative to the unit selects three
		/// adjacent faces. For example, HQ up and right gives faces 2..4, which are (0,1), (1,1)
		/// and (1,0). A zero X or Y counts as non-positive.
		/// </summary>
		private void SetRandomFace(bool lookToCityCenter = false)
		{
			if (lookToCityCenter)
			{
				int firstFaceIndex;
				int lastFaceIndex;

				var hqCenter = _unitsAnimation.GetHqCenter();
				var faceToCenter = hqCenter - Unit.Position;

				if (faceToCenter.X > 0)
				{
					if (faceToCenter.Y > 0)
					{
						firstFaceIndex = 2;
						lastFaceIndex = 4;
					}
					else
					{
						firstFaceIndex = 4;
						lastFaceIndex = 6;
					}
				}
				else
				{
					if (faceToCenter.Y > 0)
					{
						firstFaceIndex = 0;
						lastFaceIndex = 2;
					}
					else
					{
						firstFaceIndex = 6;
						// Index 8 wraps to 0 in SetFaceIndex, so this range is (0,-1), (-1,-1) and
						// (-1,0).
						lastFaceIndex = 8;
					}
				}


				// Random.Range with ints excludes the upper bound, hence the +1.
				SetFaceIndex(Random.Range(firstFaceIndex, lastFaceIndex + 1));
			}
			else
			{
				SetFaceIndex(Random.Range(0, Faces.Length));
			}
		}

		/// <summary>
		/// Stores the face index, wrapping by one array length in either direction. For example, 9
		/// becomes 1 and -2 becomes 6.
		/// </summary>
		private void SetFaceIndex(int value)
		{
			if (_currentFaceIndex != value)
			{
				_currentFaceIndex = value;

				//normalize possible index values

				if (_currentFaceIndex >= Faces.Length)
				{
					_currentFaceIndex -= Faces.Length;
				}
				else if (_currentFaceIndex < 0)
				{
					_currentFaceIndex = Faces.Length + _currentFaceIndex;
				}
			}
		}
	}
}
