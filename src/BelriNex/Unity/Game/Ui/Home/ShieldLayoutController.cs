/*
 * Shows whether the user's shield is active. When the shield time has passed, it shows the off
 * sprite, stops the timer and shows a localized no-shield text. Otherwise it shows the on sprite
 * and counts down to the shield's end. OnClick only forwards the UI click to Click subscribers.
 */
using BelriNex.Unity.Game.Common;
using Unity.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class ShieldLayoutController : MonoBehaviour
	{
		public CountDownTimerScript Timer;
		public TMPro.TextMeshProUGUI TimerText;
		public Image ShieldImage;
		public Sprite ShieldOn;
		public Sprite ShieldOff;
		public event UnityAction Click;

		public void Set()
		{
			if (Share.User.Shield <= Share.City.Now)
			{
				ShieldImage.sprite = ShieldOff;
				Timer.Stop(true);
				TimerText.text = "NoShield".Lang();
			}
			else
			{
				ShieldImage.sprite = ShieldOn;
				Timer.Set(Share.User.Shield).Start();
				// Passes Set itself back to the timer, so the timer can rerun this check.
				Timer.SetAction(Set);
			}
		}

		public void OnClick()
		{
			if (Click != null) Click();
		}
	}
}
