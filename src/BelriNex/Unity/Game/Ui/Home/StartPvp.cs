/*
 * Static entry point for starting a PvP attack. Checks run in this order: units, editor mode, gold
 * for the attack cost at the current HQ level, then an active shield. A failed check shows a
 * message box instead of opening the battle. When all checks pass, a PVE scene on top is closed
 * and the battle scene looks for an enemy.
 */
using System.Collections.Generic;
using Common.Nexus.MiniJSON;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Pve;
using Unity.Localization;
using UnityEngine.Events;

namespace BelriNex.Unity.Game.Ui.Home
{
	public static class StartPvp
	{
		public static bool EnoughGoldForBattle
		{
			get
			{
				var hqLevel = Share.City.Buildings.HqLevel();
				return Share.City.Resources.CanPay(Share.ConfigCity.Raid.AttackCost(hqLevel));
			}
		}

		public static void StartPvpBattle()
		{
			if (!Share.City.Weapons.HasUnitsWithClan)
			{
				MessageNoUnits();
				return;
			}

			if (Share.IsEditor)
			{
				ClosePve();
				Share.PrimaryScenes.ShowBattleScene().PrepareForPve(null);
				// In the editor, the city is round-tripped through JSON into a fresh dictionary
				// and sent as a test battle, skipping the gold and shield checks.
				Share.Client.Editor.Test((Dictionary<string, object>)Json.Deserialize(Json.Serialize(Share.User.City.ToJson(), false)), Share.IsPveEditor);
				return;
			}

			if (!EnoughGoldForBattle)
			{
				// Passes itself as the buy callback, so after buying, the whole check sequence
				// runs again.
				MessageBuyGold(StartPvpBattle);
				return;
			}

			if (Share.User.Shield > Share.City.Now)
			{
				// An active shield needs confirmation before searching for an enemy.
				MessageBoxLayer.ShowConfirmationDialog(
					 "MessageBox.Shield".Lang(),
					 "MessageBox.HaveShield".Lang(),
					 "MessageBox.Fight".Lang(),

					 () => Share.PrimaryScenes.ShowBattleScene().FindEnemy());
			}
			else
			{
				ClosePve();
				Share.PrimaryScenes.ShowBattleScene().FindEnemy();
			}
		}

		public static void MessageNoUnits()
		{
			var barrack = Share.City.Buildings.FindBarracks();

			if (barrack != null)
			{
				if (!barrack.UnderConstruction)
				{
					MessageBoxLayer.ShowZeroUnits(EnterBarracks);
				}
				else
				{
					// A barracks still under construction is finished immediately, then opened.
					UnityAction action = () =>
					{
						Share.CityService.ImmediateBuild(barrack.Worker().Owner.FindIndex(barrack), true);
						EnterBarracks();
					};

					MessageBoxLayer.ShowZeroUnits(barrack, action);
				}
			}
			else
			{
				MessageBoxLayer.ShowZeroUnits(StartBuildBarrack);
			}
		}
		
		private static void MessageBuyGold(UnityAction onBuy)
		{
			// Offers resources for ten attacks, cut down to what storage holds. For example, cost
			// 100 and capacity 500 give 500/100 = 5 attacks and a price of 500.
			int capacityLess = 10;

			// попробуем 10 юнитов, если не влезут, то меньше
			var hqLevel = Share.City.Buildings.HqLevel();
			var price1 = Share.ConfigCity.Raid.AttackCost(hqLevel);
			var price10 = price1 * capacityLess;
			var capacity = Share.City.Buildings.ResourceCapacity(price10.Resource);
			if (price10.Value > capacity)
			{
				capacityLess = capacity / price1.Value;
				price10 = price1 * capacityLess;
			}

			// The amount shown is the offered price minus the stock the city already has.
			string message = "MessageBox.FindEnemy.BuyResources".Lang(price10.Value - Share.City.Resources.Value[price10.Resource], capacityLess);
			MessageBoxLayer.ShowNotEnough(price10, onBuy, message);
		}

		private static void StartBuildBarrack()
		{
			Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene);
			Share.PrimaryScenes.ShopScene.ShowArmyCategory();
		}

		public static void EnterBarracks()
		{
			Share.PrimaryScenes.HomeScene.EnterBarracks();
		}

		private static void ClosePve()
		{
			if (Share.Scenes.TopScene is PveScene)
				Share.Scenes.TopScene.Close();
		}
	}
}
