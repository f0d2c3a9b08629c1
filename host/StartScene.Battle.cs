using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Host
{
    public static partial class StartScene
    {
        /// <summary>
        /// The battle screens: the background plane behind battle popups, four weapon slots as the
        /// first children of the weapons panel of the battle and replay layers, whose toggles share
        /// a group, the attacker and time of a row of the defences while away, and the three stars of
        /// the results screens.
        /// </summary>
        static partial void LinkBattle(PrefabLinks links)
        {
            links.UiBackground3DPrefab = Prefab<MeshRenderer>(false);
            var defence = Layer<AttackedGreetingsLayer>(links.UiLayerPrefabs).ListElement;
            AddParts(defence, "Attacker", typeof(UserLabelScript), "Time", typeof(TimeAgoScript));
            WithNamedParts(defence);
            WeaponSlots(Layer<BattleLayer>(links.UiLayerPrefabs));
            WeaponSlots(Layer<ReplayLayer>(links.UiLayerPrefabs));
            foreach (var complete in new BattleCompleteLayerBase[] {Layer<BattleCompleteLayer>(links.UiLayerPrefabs), Layer<ReplayBattleCompleteLayer>(links.UiLayerPrefabs)})
                AddParts(complete.Stars, "Star1", typeof(Image), "Star2", typeof(Image), "Star3", typeof(Image));
        }

        private static void WeaponSlots(BattleLayerBase layer)
        {
            layer.WeaponsToggleGroup = layer.ContentPanel.gameObject.AddComponent<ToggleGroup>();
            layer.WeaponSlots = new Transform[4];
            for (int i = 0; i < layer.WeaponSlots.Length; i++)
                layer.WeaponSlots[i] = AddPart(layer.ContentPanel.gameObject, "Slot" + i, typeof(RectTransform)).transform;
        }
    }
}
