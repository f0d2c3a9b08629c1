/*
 * Ship marker that shows one of three states: travel progress, work progress, or an unload button
 * whose background swaps to a crowded sprite. Callers choose the state by calling SetProgress,
 * SetWork or SetUnload on each refresh, and each of these hides the other two containers. Init
 * supplies the action that runs when the unload button is clicked.
 */
using System;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveShipIcon : MonoBehaviour
	{
		public GameObject ProgresContainer;
		public BuildingProgressBar Progress;

		public GameObject WorkingContainer;
		public BuildingProgressBar Working;

		public GameObject UnloadHoldContainer;
		public Image UnloadBg;
		public Sprite CrowdedSprite;
		private Sprite _normalSprite;
		private bool _crowded;

		private Action _unloadHoldClick;

		/// <summary>
		/// The sprite is swapped only on a change; the sprite found on the first change is kept as
		/// the normal one so it can be restored.
		/// </summary>
		public bool Crowded
		{
			get { return _crowded; }
			set
			{
				if (_crowded != value)
				{
					_crowded = value;
					if (_normalSprite == null)
						_normalSprite = UnloadBg.sprite;
					UnloadBg.sprite = value ? CrowdedSprite : _normalSprite;
				}
			}
		}

		public void Init(Action unloadHoldClick)
		{
			_unloadHoldClick = unloadHoldClick;
		}

		/// <summary>
		/// Whole seconds of the last formatted time; SetProgress reformats only when this changes,
		/// so calls within the same second reuse _lastStr.
		/// </summary>
		private int _lastSeconds;
		private string _lastStr;

		public void SetProgress(float percent, TimeSpan left)
		{
			SetContainers(true, false, false);
			int n = (int) left.TotalSeconds;
			if (n != _lastSeconds)
			{
				_lastSeconds = n;
				_lastStr = left.ToUiString(null, false, true);
			}
			Progress.UpdateInfo(percent, _lastStr);
		}

		public void SetWork(float percent, TimeSpan left)
		{
			SetContainers(false, true, false);
			// Unlike SetProgress, this formats the time on every call.
			Working.UpdateInfo(percent, left.ToUiString(null, false, true));
		}

		public void SetUnload(bool crowded)
		{
			Crowded = crowded;
			SetContainers(false, false, true);
		}

		/// <summary>
		/// Containers not assigned on the prefab are skipped.
		/// </summary>
		private void SetContainers(bool progresVisible, bool workingVisible, bool unloadVisible)
		{
			if (ProgresContainer != null)
				ProgresContainer.SetActive(progresVisible);
			if (WorkingContainer != null)
				WorkingContainer.SetActive(workingVisible);
			if (UnloadHoldContainer != null)
				UnloadHoldContainer.SetActive(unloadVisible);
		}

		/// <summary>
		/// With no callback from Init the click does nothing.
		/// </summary>
		public void OnClickButtonUnloadHold()
		{
			if (_unloadHoldClick != null)
				_unloadHoldClick();
		}
	}
}
