/*
 * Offers methods, called as animation events, that show or hide five target objects and a group.
 * The ForDuration variants set a target's state now, record an end time and the opposite state,
 * and Update applies that opposite state once the time passes. While a slot's window is open,
 * further ForDuration calls for that slot are ignored. A non-empty MassEventsId also routes each
 * ForDuration call through a NearbyCheck shared by every instance with the same ID.
 */
using System.Collections.Generic;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	[RequireComponent(typeof (Animator))]
	public class AnimationEventEnableDisable : MonoBehaviour
	{
		public GameObject Target1;
		public GameObject Target2;
		public GameObject Target3;
		public GameObject Target4;
		public GameObject Target5;
		public GameObject[] TargetGroup;

		[Header("Ограничение кол-ва одновременных эффектов")]
		public string MassEventsId;
		public float Duration1 = 1;
		public float Duration2 = 1;
		public float Duration3 = 1;
		public float Duration4 = 1;
		public float Duration5 = 1;
		public float GlobalPause;
		public float LocalDistance = 1;
		public float LocalPause = 0.2f;

		/// <summary>
		/// Static, so it is shared by all instances. Each entry is built with the LocalDistance,
		/// LocalPause and GlobalPause of the first instance that asks for that ID, and later
		/// instances' values are ignored for it.
		/// </summary>
		private static readonly Dictionary<string, NearbyCheck> NearbyEvents = new Dictionary<string, NearbyCheck>();
		
		/// <summary>
		/// Zero means no restore is pending for that slot.
		/// </summary>
		private float _endTime1;
		private float _endTime2;
		private float _endTime3;
		private float _endTime4;
		private float _endTime5;

		/// <summary>
		/// The state Update applies to the slot's target when its window ends.
		/// </summary>
		private bool _enable1;
		private bool _enable2;
		private bool _enable3;
		private bool _enable4;
		private bool _enable5;

		/// <summary>
		/// The plain Enable and Disable methods neither check nor clear the slot timer, so a
		/// pending restore still overrides them.
		/// </summary>
		public void EnableTarget1()
		{
			Target1.SetActive(true);
		}
		
		public void DisableTarget1()
		{
			Target1.SetActive(false);
		}
		
		/// <summary>
		/// With Duration1 1 and a call at t = 5, Target1 shows, _endTime1 becomes 6, calls before 6
		/// return early, and the first Update at 6 or later hides it.
		/// </summary>
		public void EnableTarget1ForDuration1()
		{
			if (Time.time < _endTime1 || !CanPlayEvent)
				return;
			_endTime1 = Time.time + Duration1;
			_enable1 = false;
			Target1.SetActive(true);
		}

		/// <summary>
		/// Mirror of the method above: hides now and shows again after Duration1.
		/// </summary>
		public void DisableTarget1ForDuration1()
		{
			if (Time.time < _endTime1 || !CanPlayEvent)
				return;
			_endTime1 = Time.time + Duration1;
			_enable1 = true;
			Target1.SetActive(false);
		}

		public void EnableTarget2()
		{
			Target2.SetActive(true);
		}
		
		public void DisableTarget2()
		{
			Target2.SetActive(false);
		}
		
		public void EnableTarget2ForDuration2()
		{
			if (Time.time < _endTime2 || !CanPlayEvent)
				return;
			_endTime2 = Time.time + Duration2;
			_enable2 = false;
			Target2.SetActive(true);
		}

		public void DisableTarget2ForDuration2()
		{
			if (Time.time < _endTime2 || !CanPlayEvent)
				return;
			_endTime2 = Time.time + Duration2;
			_enable2 = true;
			Target2.SetActive(false);
		}

		public void EnableTarget3()
		{
			Target3.SetActive(true);
		}
		
		public void DisableTarget3()
		{
			Target3.SetActive(false);
		}
		
		public void EnableTarget3ForDuration3()
		{
			if (Time.time < _endTime3 || !CanPlayEvent)
				return;
			_endTime3 = Time.time + Duration3;
			_enable3 = false;
			Target3.SetActive(true);
		}

		public void DisableTarget3ForDuration3()
		{
			if (Time.time < _endTime3 || !CanPlayEvent)
				return;
			_endTime3 = Time.time + Duration3;
			_enable3 = true;
			Target3.SetActive(false);
		}

		public void EnableTarget4()
		{
			Target4.SetActive(true);
		}
		
		public void DisableTarget4()
		{
			Target4.SetActive(false);
		}
		
		public void EnableTarget4ForDuration4()
		{
			if (Time.time < _endTime4 || !CanPlayEvent)
				return;
			_endTime4 = Time.time + Duration4;
			_enable4 = false;
			Target4.SetActive(true);
		}

		public void DisableTarget4ForDuration4()
		{
			if (Time.time < _endTime4 || !CanPlayEvent)
				return;
			_endTime4 = Time.time + Duration4;
			_enable4 = true;
			Target4.SetActive(false);
		}

		public void EnableTarget5()
		{
			Target5.SetActive(true);
		}
		
		public void DisableTarget5()
		{
			Target5.SetActive(false);
		}
		
		public void EnableTarget5ForDuration5()
		{
			if (Time.time < _endTime5 || !CanPlayEvent)
				return;
			_endTime5 = Time.time + Duration5;
			_enable5 = false;
			Target5.SetActive(true);
		}

		public void DisableTarget5ForDuration5()
		{
			if (Time.time < _endTime5 || !CanPlayEvent)
				return;
			_endTime5 = Time.time + Duration5;
			_enable5 = true;
			Target5.SetActive(false);
		}

		public void EnableTargetGroup()
		{
			foreach (var targetGroup in TargetGroup)
				targetGroup.SetActive(true);
		}

		public void DisableTargetGroup()
		{
			foreach (var targetGroup in TargetGroup)
			{
				targetGroup.SetActive(false);
			}
		}

		/// <summary>
		/// Clearing the end time before applying the state makes each restore happen only once.
		/// </summary>
		public void Update()
		{
			var time = Time.time;

			if (_endTime1 > 0 && time >= _endTime1)
			{
				_endTime1 = 0;
				Target1.SetActive(_enable1);
			}
			if (_endTime2 > 0 && time >= _endTime2)
			{
				_endTime2 = 0;
				Target2.SetActive(_enable2);
			}
			if (_endTime3 > 0 && time >= _endTime3)
			{
				_endTime3 = 0;
				Target3.SetActive(_enable3);
			}
			if (_endTime4 > 0 && time >= _endTime4)
			{
				_endTime4 = 0;
				Target4.SetActive(_enable4);
			}
			if (_endTime5 > 0 && time >= _endTime5)
			{
				_endTime5 = 0;
				Target5.SetActive(_enable5);
			}
		}

		/// <summary>
		/// An inactive object refuses every event, and an empty ID means no throttling. Because
		/// callers test this after the time guard, a refused call opens no window.
		/// </summary>
		private bool CanPlayEvent 
		{
			get
			{
				if (!gameObject.activeSelf)
					return false;

				if (string.IsNullOrEmpty(MassEventsId))
					return true;

				NearbyCheck check;
				if (!NearbyEvents.TryGetValue(MassEventsId, out check))
				{
					check = new NearbyCheck(LocalDistance, LocalPause, GlobalPause);
					NearbyEvents[MassEventsId] = check;
				}
				return check.CanPlayEvent(transform.position);
			} 
		}
	}
}
