using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine.UI;

namespace BelriNex.Host
{
    public static partial class StartScene
    {
        /// <summary>
        /// Settings, rename, link, achievements, the base layout editor and the shop's money goods.
        /// </summary>
        static partial void LinkSettings(PrefabLinks links)
        {
            var settings = Layer<SettingsLayer>(links.UiLayerPrefabs);
            foreach (var button in new[] { settings.Music, settings.Sound, settings.Facebook, settings.Googleplay, settings.FullScreen, settings.PveBaseButton })
                LabelledButton(button);
            var achievements = Layer<AchievementsLayer>(links.UiLayerPrefabs);
            achievements.AchievementPrefab = UiPrefab<AchievementPanel>();
            achievements.BaseQuestPrefab = UiPrefab<BaseQuestPanel>();
        }

        /// <summary>
        /// A button showing its state by its image's sprite and its label.
        /// </summary>
        private static void LabelledButton(Button button)
        {
            button.image = button.gameObject.AddComponent<Image>();
            AddPart(button.gameObject, "Text", typeof(TextMeshProUGUI));
        }
    }
}
