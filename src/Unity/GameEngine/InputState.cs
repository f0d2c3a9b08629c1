/*
 * Adds WrapSingleFinger, which puts an ISingleFingerInput behind a SingleFingerFilter, and
 * InputStateOnUp, a touch state that runs its action once any touch ends.
 */
namespace Unity.GameEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public static class SingleFingerInputUtils
    {
        public static IInputState WrapSingleFinger(this ISingleFingerInput input) => new SingleFingerFilter(input);
    }
    
    public class InputStateOnUp : IInputState
    {
        private readonly Action _action;
        
        public InputStateOnUp(Action action) => _action = action;

        /// <summary>
        /// Returns false after an Ended touch, even when the action is null, and true otherwise.
        /// </summary>
        public bool OnTouch(IList<Touch> touches)
        {
            if (touches.Any(touch => touch.Phase == TouchPhase.Ended))
            {
                _action?.Invoke();
                return false;
            }
            return true;
        }

        public void Update() { }
    }
}
