/*
 * Plays a staged final explosion and then reports when the object may be removed. Each
 * ShowNextExplosionAtPos call shows the next entry of Explosions under the rocket and plays the
 * sound. Once every entry has been shown, StartDeathAnimation swaps the two object sets and sets
 * an end time, either fixed or from the particle durations. Update sets RemoveDone once that time
 * has passed, putting it off while looping particles are still alive. OnEnable calls Restart when
 * a run has already started, so a re-enabled instance plays again from the start.
 */
using BelriNex.Unity.Game.Audio;
using UnityEngine;
using Unity.GameEngine;
using Unity.Utils.Animations;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
    public class AnimFinalExplosion : MonoBehaviour, IRemovableModel
    {
        public GameObject[] OnDoneDisableObjects;
        public GameObject[] OnDoneEnableObjects;
        public GameObject[] Explosions;

        public AudioSounds ExplosionSound = AudioSounds.None;

        public float MinPauseBeforeDestroy;

        /// <summary>
        /// Position in Explosions of the next explosion to show; Restart sets it back to 0.
        /// </summary>
        private int _explosionIndex;

        private bool _removeDone;
        /// <summary>
        /// Time.time after which removal may complete; 0 means no death sequence is pending, which
        /// both Update and OnEnable test.
        /// </summary>
        private float _endTime;

        private ParticleSystemWaitDone _particlesWait;
        /// <summary>
        /// Undoes the toggles made by StartDeathAnimation and hides every explosion, so the
        /// sequence can replay from the first entry.
        /// </summary>
        public void Restart()
        {
            _explosionIndex = 0;
            _removeDone = false;
            _endTime = 0;

            if (_particlesWait != null)
            {
                _particlesWait.RestartParticles();
            }

            foreach (var obj in OnDoneDisableObjects)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }

            foreach (var obj in OnDoneEnableObjects)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }

            foreach (var obj in Explosions)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }

        }

        public void StartDeathAnimation()
        {
            foreach (var obj in OnDoneDisableObjects)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }

            foreach (var obj in OnDoneEnableObjects)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
            // Example: MinPauseBeforeDestroy 2 at Time.time 10 gives _endTime 12; otherwise the
            // end time comes from the particle helper's MaxDuration.
            if (MinPauseBeforeDestroy > 0)
            {
                _endTime = Time.time + MinPauseBeforeDestroy;
            }
            else
            {
                if (_particlesWait == null)
                {
                    // Created lazily and only on this branch, so the loop check in Update is
                    // skipped whenever a fixed pause is used.
                    _particlesWait = new ParticleSystemWaitDone(gameObject, false);
                }
                _endTime = Time.time + _particlesWait.MaxDuration + 0.1f; // +0.1 sec safety margin
            }
        }

        public void ShowNextExplosionAtPos(Transform rocket)
        {
            if (_explosionIndex < Explosions.Length)
            {
                var e = Explosions[_explosionIndex++];
                var pos = rocket.position;
                // Only x and z follow the rocket; each explosion keeps its own height.
                pos.y = e.transform.position.y;
                e.transform.position = pos;

                e.SetActive(true);
                ExplosionSound.PlayEffect(true);
            }

            // Kept outside the first branch, so an empty Explosions array starts the death
            // animation on the first call, and any later call restarts it and resets the end time.
            if (_explosionIndex >= Explosions.Length)
            {
                StartDeathAnimation();
            }
        }

        public void DoRemove()
        {
        }

        public bool RemoveDone
        {
            get { return _removeDone; }
        }

        public void Awake()
        {
            foreach (var obj in OnDoneEnableObjects)
            {
                var instantiate = InstantiateOnAwakeBase.PreInstantiate(obj);
                if (instantiate != null)
                {
                    PreRenderEffects.AddPrefab(instantiate.PrefabLink);
                }
            }

            foreach (var explosion in Explosions)
            {
                var instantiate = InstantiateOnAwakeBase.PreInstantiate(explosion);
                if (instantiate != null)
                {
                    PreRenderEffects.AddPrefab(instantiate.PrefabLink);
                }
            }
        }

        public void OnEnable()
        {
            // _endTime is nonzero only after a death sequence has started, so the first enable
            // skips Restart.
            if (_endTime > 0)
            {
                Restart();
            }
        }

        public void Update()
        {
            if (!_removeDone)
            {
                if (_endTime > 0 && _endTime <= Time.time)
                {
                    // When the helper reports looping particles still alive, completion is put off
                    // by 0.3 seconds and checked again rather than finished now.
                    if (_particlesWait != null && _particlesWait.HasLoopParticles && _particlesWait.CheckAlive())
                    {
                        _endTime = Time.time + 0.3f; // invoke after 0.3 sec
                        return;
                    }
                    // Update then does nothing more until Restart clears the flag.
                    _removeDone = true;
                }
            }
        }
    }
}
