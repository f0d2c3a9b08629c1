/*
 * Receives a completion callback and a callback for starting a background colour lerp from a
 * float.
 */
using System;

namespace BelriNex.Unity.Game.Ui.Intro
{
    public interface IMainIntroController
    {
        void SetAction(Action onComplete, Action<float> startBackgroundColorLerp);
    }
}
