/*
 * Switches a building between idle and working visuals. Setting Working turns extra speed on or
 * off for the rotators and swaps the two smoke effects. The new effect is activated and played at
 * once while the old one is only stopped; Update deactivates the old object after its MaxDuration,
 * so its particles can finish. Until Start has created both particle wrappers, the smoke swap does
 * nothing.
 */
using BelriNex.Model.User;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    /// <summary>
    /// each building has this component.
    /// Hide and show different animation for each building, which can produce resources
    /// </summary>
    public class BuildingWorkingAnimation : MonoBehaviour
    {
        public Transform[] Rotators;
        public GameObject IdleSmokes;
        public GameObject WorkingSmokes;

        public void Start()
        {
            // The null checks stop a repeated Start from wrapping the smokes again. The first
            // active state follows Working, which may already have been set before Start ran.
            if (IdleSmokes != null && _idleSmokesParticles == null)
            {
                _idleSmokesParticles = new ParticleSystemWaitDone(IdleSmokes);
                IdleSmokes.SetActive(!Working);
            }
            if (WorkingSmokes != null&& _workingSmokesParticles == null)
            {
                _workingSmokesParticles = new ParticleSystemWaitDone(WorkingSmokes);
                WorkingSmokes.SetActive(Working);
            }
        }


        private ParticleSystemWaitDone _idleSmokesParticles;
        private ParticleSystemWaitDone _workingSmokesParticles;
        private float _waitTime;

        private bool _working;

        public void Update()
        {
            if (IdleSmokes != null && WorkingSmokes != null)
            {
                // Despite its name, idle is true while working. Each branch deactivates the smoke
                // set that was turned off, once its wait time has passed.
                bool idle = Working;
                if (idle && IdleSmokes.activeSelf && Time.time >= _waitTime)
                    IdleSmokes.SetActive(false);
                else if (!idle && WorkingSmokes.activeSelf && Time.time >= _waitTime)
                    WorkingSmokes.SetActive(false);
            }
        }

        public bool Working
        {
            get { return _working; }
            set
            {
                // Only a real change triggers the rotator and smoke update.
                if (value != _working)
                {
                    _working = value;
                    UpdateWorking();
                }
            }
        }

        private void UpdateWorking()
        {
            bool working = Working;

            if (Rotators != null)
            {
                foreach (var rotator in Rotators)
                {
                    // Each rotator needs an IExtraSpeedRotateBehaviour; one without it is logged
                    // and skipped.
                    var rBeh = rotator.GetComponent<IExtraSpeedRotateBehaviour>();
                    if (rBeh != null)
                        rBeh.ExtraSpeed = working;
                    else
                        Debug.LogWarning("Object "+rotator.gameObject+" has not IRotateBehaviour", rotator.gameObject);
                }
            }

            SwitchSmokes();
        }

        private void SwitchSmokes()
        {
            bool working = Working;
            // Both wrappers must exist, so both smoke objects must be assigned and Start must have
            // run.
            if (_idleSmokesParticles!=null && _workingSmokesParticles!=null)
            {
                if (working)
                {
                    WorkingSmokes.SetActive(true);
                    _workingSmokesParticles.Play();
                    _idleSmokesParticles.Stop();
                    // The wait uses the duration of the system being stopped, giving its particles
                    // time to finish before Update hides it.
                    _waitTime = Time.time + _idleSmokesParticles.MaxDuration;
                }
                else
                {
                    IdleSmokes.SetActive(true);
                    _idleSmokesParticles.Play();
                    _workingSmokesParticles.Stop();
                    _waitTime = Time.time + _workingSmokesParticles.MaxDuration;
                }
            }
        }
    }
}
