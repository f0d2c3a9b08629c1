/*
 * Shows how long ago a moment was, measured on the city clock and rounded down to whole minutes.
 * The text is rewritten only when the time since the last shown value reaches a minute, or when
 * SetTime forces it.
 */
using System;
using BelriNex.Unity.Game.Ui;
using TMPro;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class TimeAgoScript : MonoBehaviour
	{
		private static readonly TimeSpan _step = new TimeSpan(0, 0, 1, 0);

		private DateTime _startTime;

		private TimeSpan _currentSpan;

		public void SetTime(DateTime startTime)
		{
			_startTime = startTime;
			UpdateText(true);
		}

		public void Update()
		{
			UpdateText();
		}

		void UpdateText(bool updateAnyway = false)
		{
			var timeDiff = Share.City.Now - _startTime;

			if (updateAnyway || (timeDiff - _currentSpan) >= _step)
			{
				_currentSpan = new TimeSpan(timeDiff.Days, timeDiff.Hours, timeDiff.Minutes, 0);

				// Spans under one minute show empty text.
				GetComponent<TextMeshProUGUI>().text = _currentSpan < _step ? string.Empty : _currentSpan.ToUIString_Ago();
			}
		}
	}
}
