/*
 * Popup listing what happened while the player was away. Show creates the layer inactive,
 * initialises it with the offline events and then activates it. Close reports each offline payment
 * to statistics, clears the city's recent defences and destroys the layer, so the same events are
 * not reported again.
 */
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public partial class AttackedGreetingsLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI RatingChange;
        public GameObject ListElement;
        public GameObject List;

        public static void Show(BelriNex.Model.User.OfflineEvents def)
        {
            var layer = Share.UiLayerManager.InstantiateLayer<AttackedGreetingsLayer>(global::Unity.GameEngine.LayerUiMode.Popup);
            // Kept inactive until Init has filled it. Setting Active to true then shows it.
            layer.gameObject.SetActive(false);
            layer.Init(def);
            layer.Active = true;
        }

        public static void ClearOfflineActions()
        {
            foreach (var pay in Share.User.OfflineEvents.Payments)
            {
                FlurryUtils.Payment(pay);
            }
            Share.Client.City.ClearRecentDefences();
        }

        public void Close()
        {
            ClearOfflineActions();
            Destroy(gameObject);
        }
    }
}
