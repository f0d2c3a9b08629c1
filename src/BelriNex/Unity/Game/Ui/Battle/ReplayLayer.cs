/*
 * Adds the attacker's label and gold and steam counters to the battle layer for replays. These are
 * hidden during a tutorial robot attack, and the fast button is hidden during any tutorial.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class ReplayLayer : BattleLayerBase
    {
        public UserLabelScript Attacker;
        public ResourceAmount AttackerGold;
        public ResourceAmount AttackerSteam;

        public override void Init(Model.Battle.Battle battle, CampaignLevel pveLevel=null)
        {
            base.Init(battle, pveLevel);
            Attacker.SetUser(battle.Attacker.Id);
            AttackerGold.gameObject.SetActive(!QuestsUtils.IsTutorialRobotsAttackUs());
            AttackerSteam.gameObject.SetActive(!QuestsUtils.IsTutorialRobotsAttackUs());
            Attacker.gameObject.SetActive(!QuestsUtils.IsTutorialRobotsAttackUs());
            FastButton.gameObject.SetActive(!QuestsUtils.InTutorial());
        }

        protected override void DrawResources()
        {
            base.DrawResources();
            // The attacker counters show the summary's resources and are refreshed each time the
            // base layer redraws resources.
            AttackerGold.SetAmount((int) Battle.Summary.Resources.Gold);
            AttackerSteam.SetAmount((int) Battle.Summary.Resources.Steam);
        }
    }
}
