/*
 * Shared base for battle result layers. Setup resets the pending-close flag, shows one star per
 * earned star and the damage percent, and adds a pooled unit panel for each used unit and each
 * clan unit with a positive count. OnCloseClick pops back from the battle when CanClose allows;
 * otherwise it sets ClosePressed so a subclass can finish the close later. Leaving the scene stack
 * returns all unit panels to the UI pool.
 */
using System.Linq;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public abstract class BattleCompleteLayerBase : UiLayerBase
    {
        public GameObject Stars;
        public RectTransform UnitsContent;
        public TextMeshProUGUI Damage;
        protected bool Pve;

        /// <summary>
        /// Set when a close was requested but refused by CanClose. Cleared again by each Setup.
        /// </summary>
        public bool ClosePressed { get; private set; }

        public virtual void Setup(BelriNex.Model.Battle.Battle battle)
        {
            ClosePressed = false;
            Pve = battle.Pve;
            var starsAmount = battle.Summary.Stars;
            // Stars are enabled in child order through the post-decrement. With 2 stars and 3
            // children, the first two are active and the third is hidden.
            foreach (Transform star in Stars.transform)
            {
                star.gameObject.SetActive(starsAmount-- > 0);
            }
            Damage.text = battle.Summary.Damage + "%";
            foreach (var weapon in battle.Summary.UsedUnits)
            {
                // Units with a count of zero or less get no panel.
                if (weapon.Count <= 0)
                {
                    continue;
                }
                // Setup only appends panels. They are removed by OnExitSceneStack; without that,
                // panels from earlier results would pile up.
                var unit = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, 3);
                var unitPanel = unit.GetComponent<WeaponPanelScript>();
                unitPanel.SetFromWeapon(weapon);
                unit.transform.SetParent(UnitsContent.transform, false);
            }
            foreach (var weapon in battle.Summary.ClanUnits)
            {
                if (weapon.Count <= 0)
                {
                    continue;
                }
                var unit = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, 3);
                var unitPanel = unit.GetComponent<WeaponPanelScript>();
                unitPanel.SetFromWeapon(weapon);
                // Same as the used-unit panel, but marked as a clan unit.
                unitPanel.SetClan(true);
                unit.transform.SetParent(UnitsContent.transform, false);
            }
        }

        public virtual bool CanClose()
        {
            return true;
        }

        public void OnCloseClick()
        {
            if (QuestsUtils.InTutorial())
            {
                // The tutorial statistic is sent on every tap, even when the close itself is
                // deferred.
                Share.Statistic.SendEvent("wnd_victory_home_tap_" + Share.PrimaryScenes.BattleScene.BattleTutorialLevel, true);
            }

			if (CanClose())
			{
				Share.PrimaryScenes.PopAfterBattle(Pve);
			}
			else
			{
				ClosePressed = true;
			}
        }

        protected override void BackButtonPressed()
        {
            OnCloseClick();
        }

        protected override void OnExitSceneStack()
        {
            // Returns every panel under UnitsContent to the UI pool, so the next Setup starts from
            // an empty list.
            Share.Pools.UiPool.AllChildrenToPool(UnitsContent.transform, true, false);
        }

        public override bool NoWarnings(bool red)
        {
            return true;
        }
    }
}
