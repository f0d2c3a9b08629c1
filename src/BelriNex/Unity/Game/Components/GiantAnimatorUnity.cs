/*
 * Drives a giant unit's Animator from the overridden ShowFlash and GotoNextTarget. ShowFlash turns
 * the Attack bool on and stops the smoke emission, and GotoNextTarget turns Attack off and Flying
 * on. The Attack and Flying setters write to the Animator only when the value changes, so callers
 * can set them repeatedly without resending parameters.
 */
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class GiantAnimatorUnity : ShoterUnityBase
    {
        public Animator MyAnimator;
        public ParticleSystem Smoke;


        /// <summary>
        /// The parameter hashes are static and shared by every instance. Awake fills them once,
        /// using a zero _animFlying as the marker that they have not been hashed yet.
        /// </summary>
        private static int _animBornFlying;
        private static int _animFlying;
        private static int _animAttack;

        private bool _attack;
        private bool _flying;

        private const string AnimNameBornFlying = "BornFlying";
        private const string AnimNameFlying = "Flying";
        private const string AnimNameAttack = "Attack";

        public bool Attack
        {
            get { return _attack; }
            set
            {
                if (_attack != value)
                {
                    _attack = value;
                    MyAnimator.SetBool(_animAttack, value);
                    // The emission module is a struct handle, but setting enabled on it changes
                    // the particle system itself, so smoke shows only while not attacking.
                    ParticleSystem.EmissionModule em = Smoke.emission;
                    em.enabled = !value;
                }
            }
        }

        public bool Flying
        {
            get { return _flying; }
            set
            {
                if (_flying != value)
                {
                    _flying = value;
                    MyAnimator.SetBool(_animFlying, value);
                }
            }
        }

        public void SetFlyFast()
        {
            MyAnimator.SetTrigger(_animBornFlying);
            MyAnimator.SetBool(_animFlying, true);
            // The field is written directly because the Flying parameter is already set, so a
            // later Flying = true is a no-op.
            _flying = true;
        }

        public override float ShowFlash(LiveBattleObject target = null)
        {
            Attack = true;
            return 0f;
        }

        public override void GotoNextTarget()
        {
            Attack = false;
            Flying = true;
        }

        public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate)
        {
            pos = new Vector3();
            rotate = new Quaternion();
        }

        public void Awake()
        {
            if (_animFlying == 0)
            {
                _animFlying = Animator.StringToHash(AnimNameFlying);
                _animBornFlying = Animator.StringToHash(AnimNameBornFlying);
                _animAttack = Animator.StringToHash(AnimNameAttack);
            }
        }
    }
}
