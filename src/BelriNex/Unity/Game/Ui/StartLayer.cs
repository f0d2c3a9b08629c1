/*
 * Destroys this startup layer once the UI engine, scenes and a top scene all exist.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Ui {
    public class StartLayer : MonoBehaviour {
        public void Update() {
            if (Share.UiEngine != null && Share.Scenes != null && Share.Scenes.TopScene != null) {
                Destroy(gameObject);
            }
        }
    }
}
