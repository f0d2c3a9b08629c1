/*
 * Shows one of several background sets and builds each set only when first needed.
 * EnableBackground creates a shared Background container on its first call, then walks every
 * BackgroundType. The requested type is activated, or instantiated from its prefab array on first
 * use. Every other existing set is deactivated. Requesting None creates nothing, so it just hides
 * all sets.
 */
using System;
using Common.Nexus;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class BackgroundEnvironment : MonoBehaviour
    {
        public enum BackgroundType
        {
            None,
            Base,
            PveBattle,
            PveMap,
        }

        [Header("Фон для базы")]
        public GameObject[] LinkPrefabs;

        [Header("Фон для PVE боя")]
        public GameObject[] PvePrefabs;

        [Header("Фон для PVE карты")]
        public GameObject[] PveMapPrefabs;

        private GameObject _container;
        private GameObject[] _backgrounds;

        public void EnableBackground(BackgroundType bg)
        {
            if (_container == null)
            {
                _container = new GameObject("Background");
                // One slot per enum value, indexed by casting the BackgroundType to int.
                _backgrounds = new GameObject[EnumUtils.MapSize<BackgroundType>()];
            }
            foreach (BackgroundType type in EnumUtils.Values<BackgroundType>())
            {
                GameObject backgroundObj = _backgrounds[(int) type];
                if (type == bg)
                {
                    if (backgroundObj == null)
                    {
                        CreateBackground(type);
                    }
                    else
                    {
                        backgroundObj.SetActive(true);
                    }
                }
                else if (backgroundObj != null)
                {
                    backgroundObj.SetActive(false);
                }
            }
        }

        private void CreateBackground(BackgroundType bg)
        {
            // None has no prefabs and leaves its slot empty.
            if (bg == BackgroundType.None) return;
            GameObject backgroundObj = new GameObject(bg.ToString());
            // Passing false for worldPositionStays keeps the object's local transform relative to
            // the container.
            backgroundObj.transform.SetParent(_container.transform, false);
            GameObject[] prefabs;
            switch (bg)
            {
                case BackgroundType.Base:
                    prefabs = LinkPrefabs;
                    break;
                case BackgroundType.PveBattle:
                    prefabs = PvePrefabs;
                    break;
                case BackgroundType.PveMap:
                    prefabs = PveMapPrefabs;
                    break;
                default:
                    // Any value without a prefab array in this switch throws.
                    throw new ArgumentOutOfRangeException("bg", bg, null);
            }
            Transform parent = backgroundObj.transform;
            foreach (GameObject prefab in prefabs)
            {
                // Empty prefab entries are logged and skipped, so the rest of the set still loads.
                if (prefab == null)
                {
                    Debug.LogError("Instantiate null at background type="+bg);
                    continue;
                }
                GameObject b = Instantiate(prefab);
                b.transform.SetParent(parent, false);
            }
            // Stored only after instantiation, so later calls toggle this object instead of
            // building it again.
            _backgrounds[(int) bg] = backgroundObj;
        }
    }
}
