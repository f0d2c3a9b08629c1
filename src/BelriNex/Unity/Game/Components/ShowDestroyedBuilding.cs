/*
 * Shows a building's damage in stages during battle and its destruction at death.
 * SetDestroyedPercent fires configured DestroyPhases as the percent falls. It also swaps the
 * renderers in ChangeShakeMaterials to generated damage materials: one of three stages, each in a
 * shaking and a still variant. Update switches to the still variant ShakeDuration seconds after
 * the last change. PrepareForBattle pre-instantiates effects and builds the materials ahead of
 * time. Setting Death plays an explosion and, after ChangeToRuinedDelay, turns the building's
 * renderers off and shows the rotated ruin. SetRuined does this at once, without the explosion.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.GameEngine;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    [Serializable]
    public class DestroyPhase {
        /// <summary>
        /// Threshold: the phase fires once the reported percent drops to this value or below.
        /// </summary>
        [Range(0, 100)]
        public int Percent;
        public GameObject[] EnabledEffects;
        public GameObject[] DisableEffects;
    }

    public class ShowDestroyedBuilding : MonoBehaviour, IHomeRestore, IShowDeath, IShowDestroyed, IComponent {
        private const int ReplaceMaterialsStadies = 3;
        private const float ShakeDuration = 3f;

        public DestroyPhase[] DestroyPhases;
        public GameObject[] ChangeShakeMaterials;
        public bool DisableShaking;

        public GameObject FinalExplosionSubmesh;
        public GameObject RuinedSubmesh;
        public float ChangeToRuinedDelay = 0.5f;

        private bool _death;
        /// <summary>
        /// Starts at -1 so a first call with any percent from 0 to 100 never matches and always
        /// runs.
        /// </summary>
        private int _lastPercent = -1;
        /// <summary>
        /// Damage stage currently applied to the renderers. It stays -1 until a stage is chosen,
        /// which also keeps Update idle.
        /// </summary>
        private int _lastMatIndex = -1;
        private float _lastHitTime;
        /// <summary>
        /// Whether the shaking variant is applied, so Update reassigns materials only when this
        /// flips.
        /// </summary>
        private bool _lastShaked;
        /// <summary>
        /// Phases still to fire. Fired phases are removed, so each fires once.
        /// </summary>
        private List<DestroyPhase> _phases;
        private BuildingRandomTrees _destroyTree;
        private Material[,,] _newMaterials; //ChangeShakeMaterials, (float)phase/3, shakeVariant(от нуля)
        /// <summary>
        /// Shared by all instances and keyed by the original material. Buildings with the same
        /// material therefore reuse one set of generated materials, including the same random shake
        /// phase.
        /// </summary>
        private static readonly Dictionary<Material, Material[,]> ReplaceMaterials = new Dictionary<Material, Material[,]>();

        public bool Death {
            get { return _death; }
            set {
                // Only a false-to-true change starts the death sequence; setting false, or setting
                // true again, does nothing.
                if (!value || _death)
                    return;
                _death = true;
                StartCoroutine(ShowDeath());
            }
        }

        public bool NeedDestroyContainer
        {
            get { return false; }
        }

        public void PrepareForBattle() {
            if (DestroyPhases != null) {
                foreach (DestroyPhase phase in DestroyPhases) {
                    if (phase.EnabledEffects != null) {
                        foreach (GameObject o in phase.EnabledEffects) {
                            // Each enabled-effect object is passed to PreInstantiate, and any
                            // returned instantiation's PrefabLink is registered with
                            // PreRenderEffects.
                            InstantiateOnAwakeBase instantiation = InstantiateOnAwakeBase.PreInstantiate(o);
                            if (instantiation != null) {
                                PreRenderEffects.AddPrefab(instantiation.PrefabLink);
                            }
                        }
                    }
                }
            }

            if (FinalExplosionSubmesh != null) {
                InstantiateOnAwakeBase instantiation = InstantiateOnAwakeBase.PreInstantiate(FinalExplosionSubmesh);
                if (instantiation != null) {
                    PreRenderEffects.AddPrefab(instantiation.PrefabLink);
                }
            }
            else {
                Debug.LogWarning("Building " + gameObject + " has not FinalExplosionSubmesh", gameObject);
            }

            InstantiateOnAwakeBase instantiation2 = InstantiateOnAwakeBase.PreInstantiate(RuinedSubmesh);
            if (instantiation2 != null) {
                PreRenderEffects.AddPrefab(instantiation2.PrefabLink);
            }

            // SetDestroyedPercent rebuilds this table on its first call because _phases is still
            // null then, but the static cache makes that reuse the same materials.
            CreateDestroyedMaterials();

            if (_destroyTree == null)
                _destroyTree = GetComponent<BuildingRandomTrees>();
            // The tree helper receives the ruin's transform so it can prepare against the ruined
            // mesh.
            if (_destroyTree != null && RuinedSubmesh != null)
                _destroyTree.PrepareForBattle(RuinedSubmesh.transform);
        }

        public void SetDestroyedPercent(int percent) {
            // A repeated percent is ignored, so it neither re-fires phases nor restarts the shake
            // timer.
            if (_lastPercent == percent)
                return;
            _lastPercent = percent;
            _lastHitTime = Time.time;
            if (_phases == null) {
                _phases = new List<DestroyPhase>(DestroyPhases);
                CreateDestroyedMaterials();
                _destroyTree = GetComponent<BuildingRandomTrees>();
            }
            int count = _phases.Count;
            // Walks backwards so RemoveAt does not skip the next phase. Each remaining phase at or
            // above the new percent fires, e.g. phases at 75 and 50 with percent 60 fire only the
            // 75 one.
            while (count-- > 0) {
                DestroyPhase phase = _phases[count];
                if (phase.Percent >= percent) {
                    _phases.RemoveAt(count);
                    foreach (GameObject o in phase.DisableEffects) {
                        o.SetActive(false);
                    }
                    foreach (GameObject o in phase.EnabledEffects) {
                        o.SetActive(true);
                    }
                }
            }
            if (_newMaterials != null) {
                // Maps percent to a stage: 10 or below gives 2, 40 gives 1, 80 gives 0, and 100
                // gives -1 (no stage). Worked example for 40: 1 - 30/90 = 0.667, × 3 = 2, minus 1
                // = 1.
                int shakeVariantIndex = Mathf.RoundToInt(Mathf.Clamp01(1 - ((percent - 10) / (100f - 10f))) * (float)ReplaceMaterialsStadies) - 1;
                if (shakeVariantIndex >= 0 && _lastMatIndex != shakeVariantIndex) {
                    _lastMatIndex = shakeVariantIndex;
                    // A new stage starts in the shaking variant unless shaking is disabled. Update
                    // later turns it still.
                    _lastShaked = !DisableShaking;
                    UpdateShakeMaterials();
                }
            }
        }

        public void NeighborDropDown(NeighbourSide side) {}

        public void SetRuined(bool ruined) {
            if (ruined)
                ShowFastDeath();
        }

        public void Update() {
            // Without shaking, or before any stage is applied, materials never switch here.
            if (DisableShaking || _lastMatIndex < 0)
                return;
            // Shaking lasts ShakeDuration (3 s) after the last percent change.
            bool shake = Time.time < _lastHitTime + ShakeDuration;
            if (shake != _lastShaked) {
                _lastShaked = shake;
                UpdateShakeMaterials();
            }
        }

        private void UpdateShakeMaterials() {
            for (int i = 0; i < ChangeShakeMaterials.Length; i++) {
                MeshRenderer meshRenderer = ChangeShakeMaterials[i].GetComponent<MeshRenderer>();
                // Third index 0 is the shaking variant and 1 the still one.
                meshRenderer.sharedMaterial = _newMaterials[i, _lastMatIndex, _lastShaked ? 0 : 1];
            }
        }

        private void CreateDestroyedMaterials() {
            if (ChangeShakeMaterials == null || ChangeShakeMaterials.Length <= 0)
                return;
            int count = ChangeShakeMaterials.Length;
            // Dimensions are renderer, stage and variant.
            _newMaterials = new Material[count, ReplaceMaterialsStadies, 2];
            for (int i = 0; i < count; i++) {
                GameObject go = ChangeShakeMaterials[i];
                Material origMat = go.GetComponent<MeshRenderer>().sharedMaterial;
                Material[,] mats;
                if (!ReplaceMaterials.TryGetValue(origMat, out mats)) {
                    mats = new Material[ReplaceMaterialsStadies, 2];
                    for (int j = 0; j < ReplaceMaterialsStadies; j++) {
                        // Stage j gets strength (j+1)/3, so stages 0, 1 and 2 get 1/3, 2/3 and 1.
                        float percent = (float)(j + 1) / ReplaceMaterialsStadies;
                        mats[j, 0] = CreateNewMaterial(origMat, true, percent);
                        mats[j, 1] = CreateNewMaterial(origMat, false, percent);
                    }
                    ReplaceMaterials.Add(origMat, mats);
                }
                for (int j = 0; j < ReplaceMaterialsStadies; j++) {
                    for (int k = 0; k < 2; k++) {
                        _newMaterials[i, j, k] = mats[j, k];
                    }
                }
            }
        }

        private Material CreateNewMaterial(Material origMat, bool shaked, float percent) {
            Material material = Instantiate(origMat);
            material.CopyPropertiesFromMaterial(origMat);
            material.EnableKeyword("WELVALIO_KW_5");
            float paramFrom;
            if (shaked) {
                paramFrom = material.GetFloat(ShaderConstants.MaterialShakeAmplitudeId);
                // Shake amplitude scales from 0 up to the material's own amplitude by stage
                // strength, and each shaking material gets its own random phase.
                material.SetFloat(ShaderConstants.MaterialShakeAmplitudeId, Mathf.Lerp(0, paramFrom, percent));
                material.SetFloat(ShaderConstants.MaterialShakeRandomPhaseId, UnityEngine.Random.value);
            }
            else {
                material.SetFloat(ShaderConstants.MaterialShakeAmplitudeId, 0);
            }
            paramFrom = material.GetFloat(ShaderConstants.MaterialDmg1Id);
            // Damage values move from 1 toward the material's own values and match them at full
            // strength, e.g. a value of 0.4 becomes 0.8 at strength 1/3.
            material.SetFloat(ShaderConstants.MaterialDmg1Id, Mathf.Lerp(1, paramFrom, percent));
            paramFrom = material.GetFloat(ShaderConstants.MaterialDmg2Id);
            material.SetFloat(ShaderConstants.MaterialDmg2Id, Mathf.Lerp(1, paramFrom, percent));
            return material;
        }

        private System.Collections.IEnumerator ShowDeath() {
            DisableTurret();
            if (FinalExplosionSubmesh != null) {
                FinalExplosionSubmesh.SetActive(true);
            }
            // The explosion plays for ChangeToRuinedDelay seconds before the building is hidden.
            yield return new WaitForSeconds(ChangeToRuinedDelay);
            DisableAll(gameObject);
            RuinedEnable();
            if (_destroyTree != null) {
                _destroyTree.HideAllTrees();
            }
        }

        /// <summary>
        /// Immediate variant used by SetRuined: no explosion and no delay.
        /// </summary>
        private void ShowFastDeath() {
            DisableTurret();
            if (FinalExplosionSubmesh != null) {
                FinalExplosionSubmesh.SetActive(false);
            }
            DisableAll(gameObject);
            RuinedEnable();
        }

        private void RuinedEnable() {
            if (RuinedSubmesh != null) {
                // Random.Range with ints excludes 4, so the ruin turns by 0, 90, 180 or 270
                // degrees.
                RuinedSubmesh.transform.localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 4) * 90, 0);
                RuinedSubmesh.SetActive(true);
            }
        }

        private void DisableTurret() {
            ITurretController turret = GetComponent<ITurretController>();
            // The is check is false for null, so a building without a turret is skipped.
            if (turret is MonoBehaviour)
                (turret as MonoBehaviour).enabled = false;
        }

        private void DisableAll(GameObject o) {
            // Returning here also skips their children, so those two subtrees keep rendering.
            if (o == RuinedSubmesh || o == FinalExplosionSubmesh)
                return;
            // Only one component kind is switched off per object, in the order particle emission,
            // mesh renderer, animator; the GameObject itself stays active. Turning emission off
            // stops new particles while live ones finish.
            ParticleSystem particleSystem = o.GetComponent<ParticleSystem>();
            if (particleSystem != null) {
                ParticleSystem.EmissionModule emission = particleSystem.emission;
                emission.enabled = false;
            }
            else {
                MeshRenderer meshRenderer = o.GetComponent<MeshRenderer>();
                if (meshRenderer != null) {
                    meshRenderer.enabled = false;
                }
                else {
                    Animator animator = o.GetComponent<Animator>();
                    if (animator != null) {
                        animator.enabled = false;
                    }
                }
            }
            Transform t = o.transform;
            for (int i = 0; i < t.childCount; i++) {
                GameObject child = t.GetChild(i).gameObject;
                DisableAll(child);
            }
        }
    }
}
