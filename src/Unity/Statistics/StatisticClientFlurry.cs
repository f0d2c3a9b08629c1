// Plain stand-in for the Flurry analytics service: every event is written to the log, nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Statistics
{
	public class StatisticClientFlurry : IStatisticClient
	{
		/// <summary>
		/// Prefixes a PlayerPrefs key that marks a once event as sent, e.g.
		/// "statistic.sent.tutorial_done".
		/// </summary>
		private const string OncePrefix = "statistic.sent.";

		private readonly bool _debug;
		private string _deviceId;
		private string _userId;
		/// <summary>
		/// Set at construction, so session_time has a starting point even before SessionStart is
		/// called.
		/// </summary>
		private DateTime _sessionStart = DateTime.UtcNow;

		public StatisticClientFlurry(bool debug)
		{
			_debug = debug;
		}

		public string TrackingId { get; set; }

		public void SessionStart(string appVersion, string deviceId, string language)
		{
			_deviceId = deviceId;
			_sessionStart = DateTime.UtcNow;
			Log("session_start", new Dictionary<string, string> { { "version", appVersion }, { "device", deviceId }, { "lang", language } });
		}

		public void SetUserId(string userId)
		{
			_userId = userId;
		}

		public void SessionEnd()
		{
			Log("session_end", new Dictionary<string, string> { { "session_time", ((int)(DateTime.UtcNow - _sessionStart).TotalSeconds).ToString() } });
		}

		public void SendEvent(string name, bool once)
		{
			SendEvent(name, null, once);
		}

		public void SendEvent(string name, string parameter, string value, bool once)
		{
			SendEvent(name, new Dictionary<string, string> { { parameter, value } }, once);
		}

		public void SendEvent(string name, Dictionary<string, string> parameters = null, bool once = false)
		{
			if(once)
			{
				// The mark is keyed by name only, so a once event with different parameters is
				// still dropped after the first.
				if(PlayerPrefs.HasKey(OncePrefix + name))
					return;
				// Marked before logging; the mark lives in PlayerPrefs rather than in this object.
				PlayerPrefs.SetInt(OncePrefix + name, 1);
			}
			Log(name, parameters);
		}

		public void SendRepeatingEvent(string name, Dictionary<string, string> parameters = null, bool withDevice = false, bool withSessionTime = false)
		{
			// Copies the parameters, so adding device or session_time leaves the caller's
			// dictionary unchanged.
			var all = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>();
			if(withDevice && _deviceId != null)
				all["device"] = _deviceId;
			if(withSessionTime)
				all["session_time"] = ((int)(DateTime.UtcNow - _sessionStart).TotalSeconds).ToString();
			Log(name, all);
		}

		private void Log(string name, Dictionary<string, string> parameters)
		{
			// Builds a line such as "[Statistic debug] 42 buy {item=x}", with the user id only
			// once SetUserId has set one.
			var text = "[Statistic" + (_debug ? " debug" : string.Empty) + "] " + (_userId != null ? _userId + " " : string.Empty) + name;
			if(parameters != null && parameters.Count > 0)
				text += " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value).ToArray()) + "}";
			Debug.Log(text);
		}
	}
}
