/*
 * Switches a storage building's visible submeshes to match how full it is. SetFill picks one of
 * the four public arrays by the index BuildingFill.FillToIndex returns. It then turns off every
 * object from the other arrays that is not also in the chosen one, and finally turns the chosen
 * objects on.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public class StorageBuildingSwitcher : MonoBehaviour, IBuildingChangeFill {
        [Header("Пустая хранилка")]
        public GameObject[] EmptyEnableSubmesh;
        [Header("Меньше 50%")]
        public GameObject[] FewEnableSubmesh;
        [Header("Больше 50%")]
        public GameObject[] ManyEnableSubmesh;
        [Header("Полное")]
        public GameObject[] FullEnableSubmesh;

        private GameObject[][] _enableSubmesh;
        private BuildingFill _lastfFill;

        public void SetFill(BuildingFill fill) {
            // The first call always applies, even when fill equals the default _lastfFill, so the
            // initial state gets set. Later calls skip an unchanged fill.
            if (_enableSubmesh == null)
                Init();
            else if (_lastfFill == fill)
                return;
            _lastfFill = fill;
            GameObject[] enable = GetEnableSubmesh(fill);
            GameObject[] disable = CollectDisableSubmesh(enable);
            if (disable != null) {
                for (int i = 0; i < disable.Length; i++) {
                    disable[i].SetActive(false);
                }
            }
            if (enable != null) {
                for (int i = 0; i < enable.Length; i++) {
                    enable[i].SetActive(true);
                }
            }
        }

        private void Init() {
            // GetEnableSubmesh indexes this array with FillToIndex's result, so the field order
            // decides which array each fill shows.
            _enableSubmesh = new[] { EmptyEnableSubmesh, FewEnableSubmesh, ManyEnableSubmesh, FullEnableSubmesh };
        }

        private GameObject[] GetEnableSubmesh(BuildingFill fill) {
            int index = fill.FillToIndex();
            return _enableSubmesh[index];
        }

        private GameObject[] CollectDisableSubmesh(GameObject[] toEnable) {
            var res = new System.Collections.Generic.List<GameObject>();
            for (int i = 0; i < _enableSubmesh.Length; i++) {
                GameObject[] array = _enableSubmesh[i];
                // Compared by reference, so the chosen array is skipped whole. Null or empty
                // arrays add nothing.
                if (array == toEnable || array == null || array.Length <= 0)
                    continue;
                foreach (GameObject o in array) {
                    // Objects that are also in the chosen array stay off the disable list, so they
                    // are not switched off and then on again.
                    if (System.Array.IndexOf(toEnable, o) < 0)
                        res.Add(o);
                }
            }
            return res.ToArray();
        }
    }
}
