using System;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// The tutorial's camera flight, an animator state on the game camera. StartAnimation plays it;
    /// OnEndAnimation is raised when Duration has passed or EndAnimation cuts it short.
    /// </summary>
    public class TutorialCameraAnimation : MonoBehaviour
    {
        public Animator Animator;
        public string StateName = "Tutorial";
        public float Duration = 5f;

        private float _endTime;
        private bool _playing;

        public event Action OnEndAnimation;

        public void StartAnimation()
        {
            _endTime = Time.time + Duration;
            _playing = true;
            if (Animator != null)
            {
                Animator.enabled = true;
                Animator.Play(StateName, 0, 0f);
            }
        }

        public void EndAnimation()
        {
            if (!_playing)
                return;
            _playing = false;
            // The animator stops here so it no longer drives the camera the player moves.
            if (Animator != null)
                Animator.enabled = false;
            if (OnEndAnimation != null)
                OnEndAnimation();
        }

        public void Update()
        {
            if (_playing && Time.time >= _endTime)
                EndAnimation();
        }
    }
}
