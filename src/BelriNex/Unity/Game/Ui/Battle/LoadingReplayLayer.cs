/*
 * Holds a label and a cancel button for a UI layer and adds no behavior.
 */
using TMPro;
using Unity.GameEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class LoadingReplayLayer : UiLayerBase
    {
        public TextMeshProUGUI Label;
        public Button CancelButton;
    }
}
