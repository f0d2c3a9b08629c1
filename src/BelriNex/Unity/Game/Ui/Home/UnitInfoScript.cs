using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// The unit or spell card of the army and laboratory screens: picture, description, level and
    /// housing space, with the training price in the army or the research offer in the laboratory.
    /// </summary>
    public class UnitInfoScript : MonoBehaviour
    {
        public Image Picture;
        public TextMeshProUGUI Description;
        public TextMeshProUGUI Level;
        public TextMeshProUGUI Weight;

        public GameObject TrainingBlock;
        public TextMeshProUGUI TrainingCost;
        public TextMeshProUGUI TrainingTime;

        public GameObject ResearchBlock;
        public CostButton ResearchButton;
        public TextMeshProUGUI ResearchTime;
        public TextMeshProUGUI ResearchNeedLab;

        public IWeaponDescription WeaponDescription { get; private set; }

        /// <summary>
        /// The card at the learned level; withTraining shows what one more costs and takes.
        /// </summary>
        public void SetInfo(WeaponType type, int id, bool withTraining)
        {
            var desc = Share.ConfigCity.GetWeaponDescription(type, id);
            var level = desc.LearnedLevel();
            SetBasicInfo(desc, level);

            SetActive(ResearchBlock, false);
            SetActive(TrainingBlock, withTraining);
            if (withTraining)
            {
                var cost = desc.WeaponLevel(level).Cost;
                SetText(TrainingCost, cost.Value.ToStringWithSpaces());
                SetText(TrainingTime, desc.ProduceTime.ToUiString());
            }
        }

        /// <summary>
        /// The offer to research the level after learnedLevel. The button stays disabled at the
        /// last level, while the laboratory is busy or below the level the research needs.
        /// </summary>
        public void SetResearch(IWeaponDescription desc, int learnedLevel, UnityAction research, bool labBusy)
        {
            SetBasicInfo(desc, learnedLevel);
            SetActive(TrainingBlock, false);
            SetActive(ResearchBlock, true);

            var info = Share.ConfigCity.Research.Get(desc.Type, desc.Id, learnedLevel + 1);
            if (!info.Valid)
            {
                SetText(ResearchTime, string.Empty);
                SetText(ResearchNeedLab, LangUtils.Lang("Lab.MaxLevel"));
                ResearchButton.Set(0, research);
                ResearchButton.SetDisabled(true);
                return;
            }

            var labTooLow = Share.City.Buildings.ConstructedBuilding<LaboratoryBuilding>(info.RequiredLaboratoryLevel) == null;
            var needLab = labTooLow ? LangUtils.Lang("Lab.NeedLevelMessage", info.RequiredLaboratoryLevel) : string.Empty;
            SetText(ResearchTime, info.ResearchTime.ToUiString());
            SetText(ResearchNeedLab, needLab);
            ResearchButton.Set(info.ResearchCost, research);
            ResearchButton.SetDisabled(labBusy || labTooLow, labTooLow ? needLab : null);
        }

        private void SetBasicInfo(IWeaponDescription desc, int level)
        {
            WeaponDescription = desc;
            if (Picture != null)
            {
                Picture.sprite = Share.PrefabLinks.UnitLinks.GetWeaponPicture(desc.Type, desc.Id, level);
            }
            SetText(Description, desc.DescriptionTxt());
            SetText(Level, LangUtils.Lang("Level") + " " + level);
            SetText(Weight, desc.Weight.ToString());
        }

        private static void SetText(TextMeshProUGUI label, string text)
        {
            if (label != null)
            {
                label.text = text;
            }
        }

        private static void SetActive(GameObject obj, bool value)
        {
            if (obj != null)
            {
                obj.SetActive(value);
            }
        }
    }
}
