/*
 * Swaps the collect button's sprite between its original and a crowded one. It forwards button
 * clicks to an action set from code and does nothing if none is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class MineBuildingCollectIconSwitcher : MonoBehaviour
	{
		public Image Icon;
		public Sprite CrowdedSprite;

		private Sprite _normalSprite;
		private bool _crowded;
		private Action _onCollect;

		public bool Crowded {
			get { return _crowded; }
			set {
				if (_crowded != value) {
					_crowded = value;
					Icon.sprite = value ? CrowdedSprite : _normalSprite;
				}
			}
		}

		public void SetButtonAction(Action onCollect) {
			_onCollect = onCollect;
		}
		
		/// <summary>
		/// Remembers the sprite from the inspector so it can be restored.
		/// </summary>
		public void Awake() {
			_normalSprite = Icon.sprite;
		}

		public void OnButtonClick() {
			if(_onCollect != null)
				_onCollect();
		}
	}
}
