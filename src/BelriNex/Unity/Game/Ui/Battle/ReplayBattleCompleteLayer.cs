/*
 * Fills a replay's end-of-battle screen. After the base setup it shows the resources left with the
 * defender, the amounts gained, signed rating changes for both players, and both players' labels.
 * The replay button restarts the replay in the battle scene.
 */
using BelriNex.Model.Battle;
using TMPro;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class ReplayBattleCompleteLayer : BattleCompleteLayerBase
    {
        public ResourceAmount AvailableGold;
        public ResourceAmount AvailableSteam;
        public ResourceAmount GainGold;
        public ResourceAmount GainSteam;

        public TextMeshProUGUI DefenderRatingChange;
        public TextMeshProUGUI AttackerRatingChange;

        public UserLabelScript AttackerLabel;
        public UserLabelScript DefenderLabel;
        public override void Setup(Model.Battle.Battle battle)
        {
            base.Setup(battle);
            {
                // What remains is what was available minus the summary's gain. For example, 1000
                // available gold and 300 gained shows 700.
                var resources = battle.AvailableResources - battle.Summary.Resources;

                // The int casts drop any fractional part of the amounts.
                AvailableGold.SetAmount((int) resources.Gold);
                AvailableSteam.SetAmount((int) resources.Steam);
            }
            {
                var resources = battle.Summary.Resources;

                GainGold.SetAmount((int) resources.Gold);
                GainSteam.SetAmount((int) resources.Steam);
            }
            // The format shows a gain as "+12", a loss as "-5" and no change as "0".
            DefenderRatingChange.text = battle.Summary.DefenderRatingChange.ToString("+#;-#;0");
            AttackerRatingChange.text = battle.Summary.AttackerRatingChange.ToString("+#;-#;0");
            DefenderLabel.SetUser(battle.Defender.Id);
            AttackerLabel.SetUser(battle.Attacker.Id);
        }

        public void OnReplayClick()
        {
            Share.PrimaryScenes.BattleScene.RestartReplay();
        }
    }
}
