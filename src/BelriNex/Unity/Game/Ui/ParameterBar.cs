/*
 * Draws a labelled value bar with an optional upgrade preview. Set computes the main and upgrade
 * fills from the min..max range and formats the label, with mul10 meaning the values are in
 * tenths. The child components are looked up by name on the first Set.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Utils;
using Unity.Localization;

using TextMeshPro = TMPro.TextMeshProUGUI;

namespace BelriNex.Unity.Game.Ui
{
	public class ParameterBar : MonoBehaviour
	{
		public Sprite InitialImage;
		public string Name;

		Image _upgBar;
		Image _mainBar;
		TextMeshPro _text;
		Image _icon;

        public void Set(long min, long max, long val, long plus)
		{
			Set(InitialImage, Name, min, max, val, plus);
		}

		public void Set(Sprite icon, string name, long min, long max, long val, long plus, bool mul10 = false)
		{
			FindComponents();
			// Fill is (val - min) / (max - min); for min 0, max 200 and val 50 it is 0.25, and
			// with plus 30 the upgrade bar is 0.4.
			_mainBar.fillAmount = ((float)(val - min)) / (max - min);
			if (plus > 0)
				_upgBar.fillAmount = ((float)(val + plus - min)) / (max - min);
			else
				_upgBar.fillAmount = 0f;

			_icon.sprite = icon;
			_icon.gameObject.SetActive(icon != null);

			// An empty name drops the ": " separator.
			var prefix = name == string.Empty ? name : name + ": ";
			if (!mul10) {
				if (plus > 0)
					_text.text = string.Format("{0}{1} + {2}", prefix, ((int)val).ToStringWithSpaces(), ((int) plus).ToStringWithSpaces());
				else
				{
					if (max == val)
                        _text.text = string.Format("{0}{1}", prefix, ((int) val).ToStringWithSpaces());
					else
                        _text.text = string.Format("{0}{1}", prefix, ((int) val).ToStringWithSpaces());
				}
			}
			else {
				// In tenths mode, 25 shows as "2.5" and 30 as "3".
				var sVal = val % 10 == 0 ? (val/10).ToString() : (val/10) + "." + (val%10);
				if (plus > 0) {
					var sPlus = plus % 10 == 0 ? (plus / 10).ToString() : (plus / 10) + "." + (plus % 10);
					_text.text = string.Format("{0}{1} + {2}", prefix, sVal, sPlus);
				}
				else {
					_text.text = string.Format("{0}{1}", prefix, sVal);
				}
			}
		}

		void FindComponents()
		{
			// Only _text is checked, because all four components are found together in one pass.
			if (_text == null)
			{
				_text = gameObject.FindRecursive("Label").GetComponent<TextMeshPro>();
				_icon = gameObject.FindRecursive("Icon").GetComponent<Image>();
				_mainBar = gameObject.FindRecursive("MainBar").GetComponent<Image>();
				_upgBar = gameObject.FindRecursive("UpgradeBar").GetComponent<Image>();
			}
		}
	}
}
