/*
 * Interprets one single-finger gesture on the PVE scene as a click, a drawing stroke, or a
 * hand-off to the move state. Nothing is tracked until a touch begins. Releasing without leaving
 * the click area fires the click handler. Moving beyond the click area starts drawing if the
 * start-draw check accepts the initial touch; otherwise control passes to the move state. A second
 * finger also switches to the move state. Once finished, the instance ignores every further touch
 * and never resets.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using System.Collections.Generic;
    using global::Unity.GameEngine;
    using UnityEngine;
    using Touch = global::Unity.GameEngine.Touch;

    public class PveInputState: IInputState
    {
        public delegate bool CheckInputStartDraw(Touch touch);

        public delegate void InputDraw(Touch touch);

        private readonly SceneBase _scene;
        private readonly CheckInputStartDraw _checkInputStartDraw;
        private readonly InputDraw _inputDraw;
        private readonly IInputState _inputStateMove;
        private readonly InputDraw _onCLick;

        private Touch _initial;
        private bool _inited;
        private bool _moved;
        private bool _finished;

        public PveInputState(SceneBase scene, CheckInputStartDraw checkInputStartDraw, InputDraw inputDraw,
                                IInputState inputStateMove, InputDraw onCLick)
        {
            _scene = scene;
            _checkInputStartDraw = checkInputStartDraw;
            _inputDraw = inputDraw;
            _inputStateMove = inputStateMove;
            _onCLick = onCLick;
        }

        public bool OnTouch(IList<Touch> touches)
        {
            if (_finished)
            {
                return false;
            }

            // Multi-touch always goes to the move state, with the recorded first touch replayed if
            // there is one.
            if (touches.Count > 1)
            {
                return SwitchTo(_inputStateMove, touches);
            }
            var current = touches[0];
            if (!_inited)
            {
                if (current.Phase == TouchPhase.Began)
                {
                    _inited = true;
                    _initial = current;
                }
            }
            else
            {
                // Ending the gesture marks it finished and returns false; the click fires only if
                // the finger never left the click area.
                if (current.Phase == TouchPhase.Ended || current.Phase == TouchPhase.Canceled)
                {
                    if (!_moved && _onCLick != null)
                    {
                        _onCLick(current);
                    }
                    _finished = true;
                    return false;
                }
                if (current.Phase == TouchPhase.Moved)
                {
                    if (!_moved)
                    {
                        var range = global::Unity.GameEngine.UiEngine.ClickArea();
                        // Compared squared to avoid a square root. With a click area of 20, a
                        // drift of (12,12) gives 288 < 400 and is still treated as jitter.
                        if ((_initial.Position - current.Position).sqrMagnitude < range * range)
                        {
                            // ждём допустимое дрожание
                            return true;
                        }
                        _moved = true;

                        // The check gets the initial touch, so whether drawing may start depends
                        // on where the finger went down.
                        if (!_checkInputStartDraw(_initial))
                        {
                            // не можем рисовать
                            return SwitchTo(_inputStateMove, touches);
                        }
                    }
                    // After the first move past the click area, every later move goes straight to
                    // the draw handler.
                    _inputDraw(current);
                }
            }
            return true;
        }

        public void Update()
        {
        }

        private bool SwitchTo(IInputState inputState, IList<Touch> current)
        {
            // Marked finished first, so this state ignores later touches even if they still reach
            // it.
            _finished = true;
            _scene.SetInputState(inputState);
            if (inputState != null)
            {
                if (_inited)
                {
                    // Replays the recorded Began touch first so the new state sees the whole
                    // gesture; both calls must return true.
                    return inputState.OnTouch(new List<Touch>{_initial}) && inputState.OnTouch(current);
                }
                return inputState.OnTouch(current);
            }
            return false;
        }
    }
}
