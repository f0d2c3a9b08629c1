/*
 * Timer widget for the PvE ship with three exclusive looks: idle, unload with a crowded background
 * sprite, and a countdown bar. UpdateInfo is called repeatedly with the full state, toggles each
 * container only when its active flag differs, and reformats the time only when the whole-second
 * count changes. The unload button runs the action given to Init.
 */
using System;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveShipTimer : MonoBehaviour
	{
		public GameObject IdleContainer;
		public GameObject NormalContainer;
		public GameObject UnloadContainer;
		public Image UnloadBg;
		public Sprite CrowdedSprite;
		public BuildingProgressBar ProgressBar;
		private Sprite _normalSprite;
		private bool _crowded;

		private Action _unloadPveShip;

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

		public void Init(Action unloadPveShip)
		{
			_unloadPveShip = unloadPveShip;
		}

		private int _lastSeconds;
		private string _lastStr;

		public void UpdateInfo(bool idle, bool unload, bool crowded, float percent, TimeSpan leftTime)
		{
			// Unload wins over idle, so idle shows only while not unloading.
			if (IdleContainer.activeSelf != (idle && !unload))
				IdleContainer.SetActive(idle && !unload);
			if (UnloadContainer.activeSelf != unload)
				UnloadContainer.SetActive(unload);
			if (unload)
				Crowded = crowded;
			// The countdown shows only when neither idle nor unloading and time remains; e.g. idle
			// false, unload false and zero seconds left hide all three.
			var normal = !unload && !idle && leftTime > TimeSpan.Zero;
			if (NormalContainer.activeSelf != normal)
				NormalContainer.SetActive(normal);
			if (normal)
			{
				int n = (int) leftTime.TotalSeconds;
				if (n != _lastSeconds)
				{
					_lastSeconds = n;
					_lastStr = leftTime.ToUiString(null, false, true);
				}
				ProgressBar.UpdateInfo(percent, _lastStr);
			}
		}

		public void OnUnloadButtonClick()
		{
			if (_unloadPveShip != null)
				_unloadPveShip();
		}
	}
}
