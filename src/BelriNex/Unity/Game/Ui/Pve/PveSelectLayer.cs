/*
 * Fills the mode-selection screen each time it becomes active: rating, attack cost for the current
 * HQ level, shield timer and percentage of the PVE map revealed. It routes the player's choice to
 * the callbacks given to Init. Choosing PVP while a battle is still finishing freezes the UI and
 * defers the choice.
 */
using System;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveSelectLayer : global::Unity.GameEngine.UiLayerBase
	{
		public TextMeshProUGUI Rating;
				
		public TextMeshProUGUI PveProgress;
		
		public ResourceAmount MatchCost;

		public ShieldLayoutController Shield;

		public Button PvpButton;

		public GameObject TutorialArrow;
		
		private Action _onChoisePve;

		private Action _onChoisePvp;

		private Action _onGoHome;

		public void Init(Action onChoisePvp, Action onChoisePve, Action onGoHome)
		{
			_onChoisePvp = onChoisePvp;
			_onChoisePve = onChoisePve;
			_onGoHome = onGoHome;
		}
		
		public override void OnSceneActivated()
		{
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			if (value)
			{
				PvpButton.interactable = !QuestsUtils.InTutorial();
				TutorialArrow.SetActive(QuestsUtils.InTutorial());
				Rating.text = Share.User.Rating.ToString();
				MatchCost.SetAmount(Share.ConfigCity.Raid.AttackCost(BuildingsUtils.HqLevel(Share.City.Buildings)).Value);
				// The shield is hidden once its end time is not after the city's current time.
				if (Share.User.Shield <= Share.City.Now)
				{
					Shield.gameObject.SetActive(false);
				}
				else
				{
					Shield.gameObject.SetActive(true);
					Shield.Set();
				}
				// Multiplying by 100L first keeps the sum in long and gives a whole percent,
				// truncated by integer division.
				long num = Share.User.Statistics[StatisticId.PveRevealed] * 100L / (Share.ConfigCity.Pve.Map.Cols * Share.ConfigCity.Pve.Map.Rows - 13);
				PveProgress.text = num + "%";
			}
		}
		
		public void OnPvp()
		{
			// The deferred action lifts the same freeze key and goes on only if this layer is
			// still active when the battle finishes.
			if (Share.Client.Battle.WaitingForFinish)
			{
				Share.Client.Battle.OnFinishAction = delegate
				{
					Share.UiEngine.Freezer.Unfreeze(3);
					if (Active)
					{
						_onChoisePvp();
					}
				};
				Share.UiEngine.Freezer.Freeze(3, true);
			}
			else
			{
				_onChoisePvp();
			}
		}

		public void OnClose()
		{
		    // Closing is ignored during the tutorial.
		    if (!QuestsUtils.InTutorial())
		    {
		        _onGoHome();
		    }
		}

		public void OnPve()
		{
            FlurryUtils.ExploreSky();
		    _onChoisePve();
		}
	}
}
