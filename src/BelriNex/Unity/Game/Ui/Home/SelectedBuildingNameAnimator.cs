/*
 * Shows a building's name and plays a fade-and-grow animation whenever the text changes. A
 * positive level also gets a separate level label. SetText rewrites the labels only when the name,
 * level or wrong-position flag differs from the previous call, and it tints the name with
 * WrongPositionColor when the flag is set. For new, non-empty text it starts a timer. Update then
 * raises the CanvasGroup alpha from 0 to 1 and scales all three labels from AnimBeginScale to 1
 * over AnimDuration. A CanvasGroup is needed on the same object.
 */
using UnityEngine;
using TMPro;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home {
	public class SelectedBuildingNameAnimator: MonoBehaviour {
		private const float AnimBeginScale = 0.2f;
		private const float AnimDuration = 0.5f;
		private static readonly Color WrongPositionColor = new Color(0.9764706f, 0.30588236f, 0.21960784f);
		public TextMeshProUGUI BuildingName;
		public TextMeshProUGUI BuildingLevel;
		public TextMeshProUGUI BuildingNameWithoutLevel;

		private RectTransform _rectTransform;
		private CanvasGroup _canvasGroup;

		private float _timeStartAnimWidth;
		private string _lastBuildingName;
		private int _lastBuildingLevel;
		private bool _lastWrongPosition;
		/// <summary>
		/// The first SetText records BuildingName's colour as the normal colour, so that call must
		/// come before any tint is applied.
		/// </summary>
		private bool _inited;
		private Color _normalNameColor;

		public void SetText(string buildingName, int level, bool wrongPosition) {
			if (!_inited) {
				_inited = true;
				_normalNameColor = BuildingName.color;
			}

			// Mapping null to empty keeps the cache comparison and the empty-name check below
			// consistent.
			if (buildingName == null) {
				buildingName = string.Empty;
			}

			// The cache starts as a null name, level 0 and no flag, so even a first call with an
			// empty name counts as new text because null differs from the empty string.
			bool newText = _lastBuildingName != buildingName || _lastBuildingLevel != level;
			if (!newText && wrongPosition == _lastWrongPosition) {
				return;
			}

			_lastBuildingName = buildingName;
			_lastBuildingLevel = level;
			_lastWrongPosition = wrongPosition;

			if (level > 0) {
				// uses name + level in second tmptext
				BuildingNameWithoutLevel.enabled = false;
				BuildingLevel.gameObject.SetActive(true);
				BuildingLevel.enabled = true;

				BuildingName.enabled = true;

				// For level 3 this gives the localized "Level" text followed by " 3".
				BuildingLevel.text = LangUtils.Lang("Level") + " " + level;
				BuildingName.text = buildingName;
				BuildingName.color = wrongPosition ? WrongPositionColor : _normalNameColor;
			}
			else {
				// just use name
				BuildingNameWithoutLevel.gameObject.SetActive(true);
				BuildingNameWithoutLevel.enabled = true;

				BuildingLevel.enabled = false;
				BuildingName.enabled = false;

				BuildingNameWithoutLevel.text = buildingName;
				BuildingNameWithoutLevel.color = wrongPosition ? WrongPositionColor : _normalNameColor;
			}

			// A change in wrongPosition alone recolours the labels without restarting the
			// animation.
			if (newText) {
				// call smooth show animation
				_timeStartAnimWidth = string.IsNullOrEmpty(buildingName) ? 0.0f : Time.time;
				// Running Update now applies alpha 0 at once, so new text does not show at full
				// opacity until the next frame.
				Update();
			}
		}

		public void Update() {
			// call smooth show animation
			if (_timeStartAnimWidth > 0.0f) {
				float k = (Time.time - _timeStartAnimWidth) / AnimDuration;
				// Clamping to 1 applies the end state once, and clearing the timer makes later
				// Updates idle.
				if (k >= 1.0f) {
					k = 1.0f;
					_timeStartAnimWidth = 0.0f;
				}

				if (_rectTransform == null) {
					// Fetched lazily; _rectTransform only serves as the marker for first use.
					_rectTransform = transform as RectTransform;
					_canvasGroup = GetComponent<CanvasGroup>();
				}

				_canvasGroup.alpha = k;

				// Maps progress onto scale, for example k 0.5 gives 0.2 + 0.8 * EaseOutBack(0.5).
				k = AnimBeginScale + (1.0f - AnimBeginScale) * EaseFuctions.EaseOutBack(k);
				var scale = new Vector3(k, k, k);
				BuildingLevel.transform.localScale = scale;
				BuildingName.transform.localScale = scale;
				BuildingNameWithoutLevel.transform.localScale = scale;
			}
		}
	}
}
