/*
 * Plays the finger's appear and disappear animations and passes the end of each to the callbacks
 * given to Init, if they were set.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveFingerAnimationController : MonoBehaviour
	{
		private const string TriggerAppear = "Appear";
		private const string TriggerDisappear = "Disappear";

		public Animator FingerAnimator;

		private Action _onEndShow;
		private Action _onEndHide;

		public void Init(Action onEndShow, Action onEndHide)
		{
			// Replaces any Animator assigned in the inspector with the one on this object.
			FingerAnimator = GetComponent<Animator>();
			_onEndShow = onEndShow;
			_onEndHide = onEndHide;
		}
		
		public void Show()
		{
            gameObject.SetActive(true);
			FingerAnimator.SetTrigger(TriggerAppear);	
		}

		public void Hide()
		{
            if (gameObject.activeSelf)
            {
			    FingerAnimator.SetTrigger(TriggerDisappear);
            }
            else
            {
                // When the finger is already inactive, the hide callback runs at once instead of
                // waiting for the disappear animation.
                OnAnimationHideEnd();
            }
		}

		public void OnAnimationShowEnd()
		{
			if (_onEndShow != null)
			{
				_onEndShow();
			}
		}

		public void OnAnimationHideEnd()
		{
			if (_onEndHide != null)
			{
				_onEndHide();
			}
		}
	}
}
