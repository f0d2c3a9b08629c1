/*
 * Animates stolen-resource icons flying to AnimDestPos. AnimateTheftResource takes a pooled object
 * for the resource, starts it one unit from the given position in a random direction, and switches
 * LocalEffect on. Update moves each icon linearly over AnimDuration, calls Destroy on finished
 * ones, and turns LocalEffect off once none remain. HideAnimation ends them all at once.
 */
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;
using static Unity.Utils.PoolManager;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.Components {
    public class ThiefAnimatorUnity : MonoBehaviour {
        public float AnimDuration = 1f;

        public GameObject LocalEffect;
        public Transform AnimDestPos;

        private List<OneAnim> _anims;
        private PoolOne[] _pool;

        public void AnimateTheftResource(ResourceId res, Vector3 worldPosTarget) {
            // Only Gold and Steam get pools in Awake, so other resources, or a scene without
            // battle pools, play nothing.
            if (_pool == null || _pool[(int)res] == null)
                return;
            var oneAnim = new OneAnim {
                Obj = _pool[(int)res].GetPooledObject(8),
                StartTime = Time.time,
                StartPos = worldPosTarget + Random.onUnitSphere
            };
            _anims.Add(oneAnim);
            if (!LocalEffect.activeSelf)
                LocalEffect.SetActive(true);
            // Positions the new icon in the same frame instead of waiting for the next Update.
            Update();
        }

        public void HideAnimation() {
            if (_anims == null || _anims.Count == 0)
                return;
            foreach (OneAnim anim in _anims) {
                anim.Obj.Destroy();
            }
            _anims.Clear();
            LocalEffect.SetActive(false);
        }

        public void Awake() {
            _anims = new List<OneAnim>(8);
            if (Share.Pools != null && Share.Pools.BattlePool != null) {
                // One slot per ResourceId value, indexed by casting the id.
                _pool = new PoolOne[EnumUtils.MapSize<ResourceId>()];
                _pool[(int)ResourceId.Gold] = Share.Pools.BattlePool.GetPool(BattlePoolManager.Effect.UnitTheftGold, 4);
                _pool[(int)ResourceId.Steam] = Share.Pools.BattlePool.GetPool(BattlePoolManager.Effect.UnitTheftSteam, 4);
            }
        }

        public void Update() {
            int count = _anims.Count;
            if (count > 0) {
                Vector3 to = AnimDestPos.position;
                // Walks backwards so RemoveAt does not skip entries.
                while (count-- > 0) {
                    OneAnim anim = _anims[count];
                    // Progress is linear in time, e.g. with AnimDuration 1 s, an icon 0.25 s after
                    // its start is a quarter of the way along.
                    float progress = (Time.time - anim.StartTime) / AnimDuration;
                    if (progress >= 1) {
                        _anims.RemoveAt(count);
                        anim.Obj.Destroy();
                    }
                    else {
                        anim.Obj.Model.transform.position = Vector3.Lerp(anim.StartPos, to, progress);
                    }
                }
            }
            else if (LocalEffect.activeSelf) {
                LocalEffect.SetActive(false);
            }
        }

        /// <summary>
        /// Held by value in the list; its fields are set once when added and only read afterwards.
        /// </summary>
        private struct OneAnim {
            public PooledObject Obj;
            public float StartTime;
            public Vector3 StartPos;
        }
    }
}
