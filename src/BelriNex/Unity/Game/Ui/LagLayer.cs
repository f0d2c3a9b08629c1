/*
 * Provides a single topmost overlay layer, created hidden on the first Instance() call.
 * UpdateState shows it while lag is reported and hides it otherwise.
 */
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class LagLayer : UiLayerBase
    {
        private static LagLayer _instance;

        public static LagLayer Instance()
        {
            if (_instance != null)
                return _instance;

            _instance = Share.UiLayerManager.InstantiateLayer<LagLayer>(LayerUiMode.Topmost);
            _instance.gameObject.SetActive(false);
            return _instance;
        }

        protected override bool HaveCloseAnimation { get { return false; } }

        /// <summary>
        /// Acts on the shared instance, which Instance() must already have created.
        /// </summary>
        public void UpdateState(bool lag)
        {
            _instance.Active = lag;
        }
    }
}
