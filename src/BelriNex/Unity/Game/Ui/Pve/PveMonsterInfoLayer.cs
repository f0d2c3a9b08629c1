/*
 * Tooltip layer that fills its text fields and reward widget from one PveMonster when Set is
 * called.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveMonsterInfoLayer : TipLayer
  {
    public TextMeshProUGUI PowerText;
    public TextMeshProUGUI TimeText;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI VulnerabilityText;
    public ResourceAmount Reward;

    public void Set(PveMonster monster)
    {
      PowerText.text = monster.Power.ToString();
      TimeText.text = monster.FightTime.ToUiString();
      TitleText.text = Lang.Instance.TryGetText("Monster.Name", monster.Name);

      Resources res = monster.Reward;
      // Only the first resource kind with a non-zero amount is shown, together with that amount.
      Reward.Set(res.FirstNonZero(), res[res.FirstNonZero()], false);

      // Only the first vulnerability is named; when there is none, the previous text stays as it
      // was.
      if (monster.Vulnerability != null && monster.Vulnerability.Length > 0)
      {
        VulnerabilityText.text = ShareUtils.DisplayName(Share.ConfigCity.Unit[monster.Vulnerability[0]]);
      }
    }
  }
}
