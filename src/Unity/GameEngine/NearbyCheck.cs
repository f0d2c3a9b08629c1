/*
 * Rate-limits events both globally and by location. An event is refused if any event was accepted
 * less than GlobalPause seconds ago, or if an accepted event within LocalDistance happened in the
 * last LocalPause seconds. Accepted events are recorded with real time, and expired records are
 * pruned during checks that pass the global pause.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
	public class NearbyCheck
	{
		private struct EventTime
		{
			public Vector3 Position;
			public float Time;
		}

		readonly List<EventTime> _events;
		float _lastTime;

		public NearbyCheck(float localDistance, float localPause, float globalPause)
		{
			LocalDistance = localDistance;
			LocalPause = localPause;
			GlobalPause = globalPause;
			_events = new List<EventTime>();
		}

		public float LocalDistance { get; private set; }
		public float LocalPause { get; private set; }
		public float GlobalPause { get; private set; }

		public bool CanPlayEvent(Vector3 position)
		{
			float time = Time.realtimeSinceStartup;
			if(time - _lastTime < GlobalPause)
				return false;
			
			var startPause = time - LocalPause;

			int count = _events.Count;
			float distanceSqr = LocalDistance*LocalDistance;
			// Walks backwards so RemoveAt does not skip entries; an early return on a nearby event
			// leaves older expired entries for a later call.
			while(count-- > 0)
			{
				if(_events[count].Time < startPause)
				{
					_events.RemoveAt(count);
				}
				else
				{
					if((_events[count].Position - position).sqrMagnitude <= distanceSqr)
						return false;
				}
			}

			_lastTime = time;
			_events.Add(new EventTime { Time = time, Position = position });
			return true;
		}
	}
}
