/*
 * Offers a choice between PvP, PvE and going home, passing each button to the callback given to
 * Init and skipping any callback that was never set. Each time the layer becomes active, it shows
 * the raid attack cost for the city's HQ level.
 */
using System;
using Unity.GameEngine;

namespace  BelriNex.Unity.Game.Ui.Pve
{
	public class PveChoiseBattleLayer : UiLayerBase
	{
        public WindowHeader Header;

        public ResourceAmount SearchVictimCost;

		Action _onChoisePve;
		Action _onChoisePvp;
        Action _onGoHome;

        public void Init(Action onChoisePvp, Action onChoisePve, Action onGoHome)
		{
			_onChoisePvp = onChoisePvp;
			_onChoisePve = onChoisePve;
            _onGoHome = onGoHome;

            Header.SetBack(OnClickButtonGoHome);
		}

        protected override void ActiveChanged(bool value)
        {
            if (value)
            {
                SearchVictimCost.SetAmount(Share.ConfigCity.Raid.AttackCost(BelriNex.Model.User.BuildingsUtils.HqLevel(Share.City.Buildings)).Value);
            }
        }

        void OnClickButtonGoHome()
        {
            if (_onGoHome != null)
            {
                _onGoHome();
            }
        }

        public void OnClickButtonChoisePvp()
		{
			if (_onChoisePvp != null)
			{
				_onChoisePvp();
			}
		}

		public void OnClickButtonChoisePve()
		{
			if (_onChoisePve != null)
			{
				_onChoisePve();
			}
		}
	}
}
