/*
 * Handles the rate-me prompt: every choice reports its own label through FlurryUtils and closes
 * the scene, and only Good triggers the rating while the other three postpone it.
 */
namespace BelriNex.Unity.Game.Ui
{
    using global::Unity.GameEngine;
    using global::Unity.Localization;
    using global::Unity.Utils;

    using BelriNex.Unity.Game.Ui.Home;

    public class RateMeLayer : UiLayerWithFrame
    {
        public LayeredScene<RateMeLayer> Init()
        {
            // The header's close button is routed to Close, so dismissing the prompt counts as a
            // postponement.
            Header.SetClose(Close);
            return (LayeredScene<RateMeLayer>)Scene;
        }

        public void Good()
        {
            RateMeUtils.DoRate();
            FlurryUtils.RateMe("good");
            Scene.Close();
        }

        public void Close()
        {
            RateMeUtils.Postpone();
            FlurryUtils.RateMe("close");
            Scene.Close();
        }

        public void Later()
        {
            RateMeUtils.Postpone();
            FlurryUtils.RateMe("later");
            Scene.Close();
        }

        public void Bad()
        {
            RateMeUtils.Postpone();
            FlurryUtils.RateMe("bad");
            Scene.Close();
        }
    }
}
