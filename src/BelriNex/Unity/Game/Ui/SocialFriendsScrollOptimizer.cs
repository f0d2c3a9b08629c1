/*
 * Feeds a recycled scroll list of friends, taking panels from a shared UI pool and returning them
 * to it. Init creates the pool, and each panel is reset before it is filled.
 */
using System.Collections.Generic;


using UnityEngine;

namespace BelriNex.Unity.Game.Ui {
    public class SocialFriendsScrollOptimizer : ScrollOptimizer<SocialFriendWithUserId> {
        public GameObject Prefab;
        public Sprite DefaultImage;

        public void Init() {
            Share.Pools.UiPool.CreatePool(Prefab, 8, null);
            InitContent(null, null);
        }

        public void SetItems(List<SocialFriendWithUserId> items) {
            base.SetItems(items);
        }

        protected override void RemovePanelForItem(GameObject obj) {
            Share.Pools.UiPool.ReturnToPool(obj, true, false);
        }

        protected override GameObject GetPanelForItem(int index, GameObject obj = null) {
            // Reuses the panel passed in, otherwise takes one from the pool.
            var panel = obj ?? Share.Pools.UiPool.GetFromPool(Prefab, 4);

            var script = panel.GetComponent<SocialFriendScript>();
            var friend = Items[index];
            // Numbers run in reverse: with 5 items, index 0 shows "5." and index 4 shows "1.".
            script.Number.text = string.Format("{0}.", Items.Count - index);
            // Reset first so a reused panel shows the default until SetFriend supplies a photo.
            script.Photo.sprite = DefaultImage;
            script.SetFriend(friend);

            return panel;
        }
    }
}
