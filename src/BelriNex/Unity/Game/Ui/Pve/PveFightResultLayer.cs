/*
 * Shows the outcome of a PvE fight: a win or loss image, the reward on a win, and one pooled panel
 * per lost unit, with a note when nothing was lost. Panels go back to the pool both before the
 * list is refilled and when the layer leaves the stack.
 */
using BelriNex.Model.Pve;
using BelriNex.Unity.Game.Ui.Home;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveFightResultLayer : UiLayerBase
	{
		public ResourceAmount Reward;

		public GameObject RewardObject;
		public GameObject WinImage;
		public GameObject LostImage;
		public Transform LostUnits;
		public GameObject NothingLost;

        public override void OnSceneActivated()
        {
            Active = false;
        }

		public void Set(PveFightResult result)
		{
			WinImage.SetActive(result.Win);
			LostImage.SetActive(!result.Win);
			RewardObject.SetActive(result.Win);
			NothingLost.SetActive(result.LostUnits == null || result.LostUnits.Length == 0);

			if (result.Win)
			{
				// Only the first non-zero resource of the reward is shown.
				Reward.Set(result.Reward.FirstNonZero(), result.Reward[result.Reward.FirstNonZero()], false);
			}

			Share.Pools.UiPool.AllChildrenToPool(LostUnits, true, false);
			if (result.LostUnits != null)
			{
				for (int i = 0; i < result.LostUnits.Length; ++i)
				{
					GameObject prefab = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, result.LostUnits.Length - i);

					WeaponPanelScript panel = prefab.GetComponent<WeaponPanelScript>();
					panel.SetFromWeapon(result.LostUnits[i]);
					prefab.transform.SetParent(LostUnits, false);
				}
			}
		}

		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();
			Share.Pools.UiPool.AllChildrenToPool(LostUnits, true, false);
		}

		public void OnClose()
		{
			Active = false;
		}
	}
}
