/*
 * Dialog that asks whether to attack a campaign level with the army at the base or the army on the
 * ship. While the layer is active it lists both armies as pooled weapon panels, own units at their
 * researched level followed by clan units, and it rebuilds the base list whenever the city's
 * weapons change. On the ship side, the result of PveAttack for the level decides whether a
 * too-far or busy tip replaces the ship button. Show must supply the level and both callbacks
 * before any button is used.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveWhatArmyLayer : UiLayerWithFrame
	{
		public TextMeshProUGUI BaseLabel;
		public TextMeshProUGUI ShipLabel;
		public Transform BaseContent;
		public Transform ShipContent;
		public GameObject BaseTip;
		public GameObject ShipTip;
		public GameObject ShipTipFar;
		public GameObject ShipTipBusy;
		public GameObject ShipButton;
		public GameObject BaseButton;
		public GameObject TutorialArrow;
		private Action _baseSelected;
		private Action _shipSelected;
		private CampaignLevel _level;

		public void Show(CampaignLevel level, Action baseSelected, Action shipSelected )
		{
			_level = level;
			_baseSelected = baseSelected;
			_shipSelected = shipSelected;
			// Closing from the header goes through OnClose, which is ignored during the tutorial.
			Header.SetClose(OnClose);
		}

		protected override void ActiveChanged( bool value )
		{
			base.ActiveChanged( value );
			if ( value )
			{
				UpdateBaseArmy();
				UpdateShipArmy();
				// Subscribed only while active and removed on deactivation, so a hidden layer does
				// not rebuild its list.
				Share.City.Weapons.Changed += UpdateBaseArmy;
				TutorialArrow.SetActive( QuestsUtils.InTutorial() );
			}
			else
			{
				Share.City.Weapons.Changed -= UpdateBaseArmy;
				// All panels go back to the pool on deactivation; the next activation builds both
				// lists again.
				Share.Pools.UiPool.AllChildrenToPool( BaseContent.transform, true, false );
				Share.Pools.UiPool.AllChildrenToPool( ShipContent.transform, true, false );
			}
		}

		private void UpdateShipArmy()
		{
			var index = 0;
			foreach ( var weapon in Share.User.Pve.Map.Ship.Units )
			{
				var researchedWeapon = new Weapon(
					WeaponType.Unit, 
					weapon.DescriptionId,					
					Share.User.City.Research.LearnedLevel(WeaponType.Unit, weapon.DescriptionId), 
					weapon.Count );
				WeaponPanelScript.Panel( ShipContent, index++ ).SetFromWeapon( researchedWeapon ).SetClan( false );
			}
            foreach (var weapon in Share.User.Pve.Map.Ship.ClanUnits)
			{
				WeaponPanelScript.Panel( ShipContent, index++ ).SetFromWeapon( weapon ).SetClan( true );
			}
			// Panels past index come from a longer earlier list and are returned to the pool.
			Share.Pools.UiPool.TailChildrenToPool( ShipContent.transform, index, true, false );
			AttackResult result = Share.Client.Battle.PveAttack( _level, true, false );

			// TooFar and Sailing hide the ship button and show the matching tip; any other result
			// hides the tip and shows the button.
			if (result == AttackResult.TooFar)
			{
				ShipTip.SetActive(true);
				ShipTipFar.SetActive(true);
				ShipTipBusy.SetActive(false);
				ShipButton.SetActive(false);
			}
			else if(result == AttackResult.Sailing)
			{
				ShipTip.SetActive(true);
				ShipTipFar.SetActive(false);
				ShipTipBusy.SetActive(true);
				ShipButton.SetActive(false);
			}
			else
			{
				ShipTip.SetActive(false);
				ShipButton.SetActive(true);
			}

			ShipLabel.text = LangUtils.Lang("PveWhatArmy.ShipArmy");
		}

		private void UpdateBaseArmy()
		{
			var index = 0;
            foreach (var weapon in Share.User.City.Weapons[WeaponType.Unit])
			{				
				var researchedWeapon = new Weapon(
					WeaponType.Unit, 
					weapon.DescriptionId,
					Share.User.City.Research.LearnedLevel(WeaponType.Unit, weapon.DescriptionId), 
					weapon.Count );
				WeaponPanelScript.Panel( BaseContent, index++ ).SetFromWeapon( researchedWeapon ).SetClan( false );
			}
            foreach (var weapon in Share.User.City.Weapons.ClanUnits)
			{
				WeaponPanelScript.Panel( BaseContent, index++ ).SetFromWeapon( weapon ).SetClan( true );
			}
			Share.Pools.UiPool.TailChildrenToPool( BaseContent.transform, index, true, false );
			// The tip and the button both depend on how many children remain under BaseContent
			// after pooling.
			BaseTip.SetActive( BaseContent.childCount == 0 );
			BaseLabel.text = LangUtils.Lang("PveWhatArmy.BaseArmy");
			BaseButton.SetActive(BaseContent.childCount > 0);
		}

		public void OnBaseButton()
		{			
			Scene.Close();
			// The scene closes first, then the chosen callback runs.
			_baseSelected();
		}

		public void OnShipButton()
		{
			// During the tutorial the ship button does nothing; the tutorial arrow is shown in
			// that case too.
			if (!QuestsUtils.InTutorial())
			{
				Scene.Close();
				_shipSelected();
			}
		}

		private void OnClose()
		{
			if (!QuestsUtils.InTutorial())
			{
				Scene.Close();
			}
		}

		public void OnProduceButton()
		{
			StartPvp.EnterBarracks();
		}
	}
}
