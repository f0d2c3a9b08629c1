/*
 * Runs the shop screen: the constructor builds one shop layer and gives it callbacks for closing
 * and for treasure, gem, shield and building purchases, and each Show method opens a category and
 * pushes the scene onto the scene stack. Shield and resource purchases call the city service with
 * false and call it again with true only when that first reply is Success. Any other reply goes to
 * ShowBuyForGemsReply, and the shop closes in both cases. Gem purchases look up a real good by id
 * and send it to the social network if one is set, otherwise to a direct grant in debug, otherwise
 * to Billing.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using UnityEngine;
using Unity.GameEngine;
using Unity.Social;
using Unity.Utils;
using Object = System.Object;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class ShopScene : SceneBase
	{
		private readonly ShopLayer _shopLayer;

		public ShopScene()
			: base("Shop", BackingSceneMode.Default)
		{
			// The layer is created once here and reused on every later push; the scene only tells
			// it which category to show.
			_shopLayer = InstantiateLayer<ShopLayer>(Share.UiLayerManager, LayerUiMode.Base);
			_shopLayer.Init(Close, OnTreasureOpened, TreasureBuy, GemsBuy, 
				ShieldBuy, BuildingBuy, Share.ConfigCity.Shop.RealGoods);

			// The social billing helper is set up only when a social network exists, the same
			// condition GemsBuy uses to choose the social purchase path.
			if (Share.Socnet != null)
			{
				BillingSocialHelper.Init();
			}
		}

		/// <summary>
		/// Raised by BuildingBuy after the shop has closed, with the description the player picked;
		/// with no subscriber the purchase just closes the shop.
		/// </summary>
		public event Action<ICityObjectDescription> Build;

		private void Push()
		{
			Share.Graphics.DisableBackgrounds();
			Share.Scenes.Push(this);
		}

		public void ShowCategories()
		{
			_shopLayer.ShowCategories();
			Push();
		}

		public void ShowTreasureCategory()
		{
			// The treasure variants push first and then pick the resource tab and hide the back
			// button, while the other Show methods fill the layer before pushing.
			Push();
			_shopLayer.TreasureCategory(ResourceId.Gems);
			_shopLayer.HideBack();
		}

		public void ShowTreasureGold()
		{
			Push();
			_shopLayer.TreasureCategory(ResourceId.Gold);
			_shopLayer.HideBack();
		}
		
		public void ShowTreasureSteam()
		{
			Push();
			_shopLayer.TreasureCategory(ResourceId.Steam);
			_shopLayer.HideBack();
		}


		public void ShowShieldCategory()
		{
			_shopLayer.ShowShieldCategory();
			Push();
		}

		public void ShowResourcesCategory()
		{
			_shopLayer.ShowResourcesCategory();
			Push();
		}

		public void ShowArmyCategory()
		{
			_shopLayer.ShowArmyCategory();
			Push();
		}

		public void ShowTutorial(int descId)
		{
			_shopLayer.ShowTutorial(descId);
			Push();
		}

		private void OnTreasureOpened()
		{

		}

		private void ShieldBuy(TimeSpan shield)
		{
			// The reply from the call with false decides whether the call with true is made at
			// all.
			var reply = Share.CityService.BuyShield(shield, false);

			if (reply == ChangeCityReply.Success)
			{
				Share.CityService.BuyShield(shield, true);
			}
			else
			{
				ShowBuyForGemsReply(reply);
			}

			Close();
		}

		private void TreasureBuy(Int32 count, ResourceId resource)
		{
			var buySilver = Share.CityService.BuyResource(count, resource, false);

			if (buySilver == ChangeCityReply.Success)
			{
				Share.CityService.BuyResource(count, resource, true);
			}
			else
			{
				ShowBuyForGemsReply(buySilver);
			}
			Close();
		}

		private void GemsBuy(string id)
		{
			var good = Share.ConfigCity.Shop.FindGood(id);
			if (good != null)
			{
				var gems = good.Value.Amount;
				UnityEngine.Debug.LogFormat("GemsBuy({0}:{1})", id, gems);

				if (Share.Socnet != null)
				{
					FullscreenManager.Fullscreen = false;

					Share.Socnet.BuyLot(
						RealGoodToSocial(good.Value),
						OnGemsBuySuccess,
						OnGemsBuyError);

				}
				else
				{
					// Gems are added directly only when both the Unity debug build flag and
					// Share.IsDebug are set; otherwise real billing is used.
					if (UnityEngine.Debug.isDebugBuild && Share.IsDebug)
					{
						Share.CityService.BuyGems(gems);
					}
					else
					{
						if (Billing.Ready)
						{
							Billing.BuyLot(
								good,
								OnGemsBuySuccess,
								OnGemsBuyError);
						}
						else
						{
							// An unready Billing goes to the same error callback as a failed
							// purchase, which only logs a warning.
							OnGemsBuyError();
						}
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogError("Wrong GemsBuy id=" + id);
			}
		}

		private void OnGemsBuyError()
		{
			UnityEngine.Debug.LogWarning("OnGemsBuy: Error");
		}

		private void OnGemsBuySuccess()
		{
			UnityEngine.Debug.Log("OnGemsBuy: Success");
		}

		private static SocialBuyLot RealGoodToSocial(RealGood item)
		{
			return new SocialBuyLot
			{
				Name = item.Id,
				Cost = item.VkPrice(),
				Id = item.Amount,
			};
		}

		private void ShowBuyForGemsReply(ChangeCityReply reply)
		{
			// Only NoResources shows the buy-more-gems box; every other failed reply is just
			// logged as an error.
			switch (reply)
			{
				case ChangeCityReply.NoResources:
					MessageBoxLayer.ShowMoreGems();
					break;
				default:
					UnityEngine.Debug.LogError("Can't buy for gems. ChangeCityReply = " + reply);
					break;
			}
		}

		private void BuildingBuy(ICityObjectDescription description)
		{
			// The shop is closed before Build fires, so the subscriber runs with the shop already
			// off the stack.
			Close();
			if (Build != null)
				Build(description);
		}

		protected override void Init()
		{
		}

		protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
		{
			return null;
		}

		protected override void OnActivated()
		{
			base.OnActivated();

			// Billing is set up on every activation except during the tutorial.
			if (!QuestsUtils.InTutorial())
				Billing.Init();
		}

		protected override void OnExitSceneStack()
		{
			// Category images are cleared before the base handler runs when the scene leaves the
			// stack.
			_shopLayer.ClearCategoryImages();
			base.OnExitSceneStack();
		}

		public void PreFill()
		{
			_shopLayer.BuildingCategory("defence", 0);
		}
	}
}
