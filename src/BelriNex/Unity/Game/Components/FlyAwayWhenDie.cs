/*
 * On removal, raises the object to HeightMax, then flies it horizontally away from the mass centre
 * of the city's buildings, or in a random direction when there is no city. It turns to face that
 * direction as it goes. Removal counts as done once its renderer has stayed out of view for 90
 * consecutive frames. An inactive object completes at once.
 */
using System;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class FlyAwayWhenDie : MonoBehaviour, IRemovableModel
	{
		private bool _startFlyAway;
		public float FlyAwaySpeed = 4f;
		public float HeightMax = 3.3f;
		private Vector3 _dirFlyAway;
		private Renderer _myRenderer;
		/// <summary>
		/// Counted in frames, not seconds, so the delay depends on frame rate.
		/// </summary>
		private const int InvisibleCounter = 90;
		private int _invisibleCounter;

		public void DoRemove()
		{
			if (gameObject.activeInHierarchy)
			{
				DoFlyAway();
			}
			else
			{
				RemoveDone = true;
			}
		}

		public bool RemoveDone { get; private set; }

		public void Update()
		{
			if (!_startFlyAway)
				return;

			Quaternion rotate = Quaternion.LookRotation(_dirFlyAway);

			// Climb phase turns at 60 degrees per second; after reaching height the object moves
			// outward and turns at 90.
			if (HeightMax - transform.position.y > 0.01f)
			{
				Vector3 pos = transform.position;
				// Example: speed 4 and a 0.02 s frame raise the object by 0.08 units.
				pos.y = Mathf.MoveTowards(pos.y, HeightMax, FlyAwaySpeed * Time.deltaTime);
				transform.position = pos;

				transform.rotation = Quaternion.RotateTowards(transform.rotation, rotate, 60f * Time.deltaTime);
			}
			else
			{
				Vector3 pos = transform.position;
				pos += _dirFlyAway * (FlyAwaySpeed * Time.deltaTime);
				transform.position = pos;
				transform.rotation = Quaternion.RotateTowards(transform.rotation, rotate, 90f * Time.deltaTime);

				if (_myRenderer.isVisible)
				{
					_invisibleCounter = 0;
				}
				else
				{
					_invisibleCounter++;
					if (_invisibleCounter >= InvisibleCounter)
					{
						DoneFlyAway();
					}
				}
			}
		}

		private void DoFlyAway()
		{
			_startFlyAway = true;
			_invisibleCounter = 0;

			if (Share.City != null && Share.City.Buildings != null)
			{
				Vector3 massCenter = View.Model2View(BuildingsUtils.MassCenter(Share.City.Buildings));
				_dirFlyAway = transform.position - massCenter;
				// The vertical part is dropped so the flight stays level after the climb.
				_dirFlyAway.y = 0f;
			}
			else
			{
				Vector2 dirFly = UnityEngine.Random.insideUnitCircle;
				_dirFlyAway = new Vector3(dirFly.x, 0f, dirFly.y);
			}
			_dirFlyAway.Normalize();

			_myRenderer = GetComponentInChildren<Renderer>();
		}

		private void DoneFlyAway()
		{
			_startFlyAway = false;
			RemoveDone = true;
			// The object is deactivated rather than destroyed.
			gameObject.SetActive(false);
		}
	}
}
