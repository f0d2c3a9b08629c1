/*
 * Routes each frame's input to the top scene. Update takes touches from the nested Touches helper,
 * which reads real touches, mouse buttons or mouse gestures that emulate several fingers. It
 * withholds fingers whose touch began over UI, passes the rest to OnTouch, and forwards the scroll
 * wheel or +/- keys to Scroll when the pointer is on screen. It also sends Escape as a back
 * button, records the last action time and counts begun touches for GetTouchesAndReset. Reset and
 * ApplicationFocus clear the blocked fingers and the emulated gesture state.
 */
namespace Unity.GameEngine
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.EventSystems;

    public class InputController
    {
        /// <summary>
        /// Tag on UI objects beneath which scrolling must not reach the scene; checked by
        /// MouseInScreen.
        /// </summary>
        private const string BlockUiTag = "BlockMouseWheel";

        private readonly Scenes _scenes;
        private readonly EventSystem _eventSystem;
        private readonly Touches _touches;

        /// <summary>
        /// Static buffers reused by MouseInScreen on every call; pointer id -1 is the left mouse
        /// button in Unity's event system.
        /// </summary>
        private static readonly List<RaycastResult> PointerUiResults = new List<RaycastResult>();
        private static readonly PointerEventData PointerUiData = new PointerEventData(EventSystem.current) {pointerId = -1};
        /// <summary>
        /// Bit set of fingers whose touch began over UI. Finger id f uses bit f + 10, so the
        /// negative ids -1 to -8 used by emulated touches also fit.
        /// </summary>
        private long _blockedFingers = 0;
        private int _touchesBegun;

        /// <summary>
        /// Last touch (including mouse) or scroll
        /// </summary>
        public DateTime LastAction { get; private set; }

        public InputController(Scenes scenes, bool fakeTouches)
        {
            _scenes = scenes;
            _eventSystem = UnityEngine.Object.FindObjectOfType<EventSystem>();
            _touches = new Touches(fakeTouches);
            LastAction = DateTime.UtcNow;
        }

        public void FakeMouseScroll(float delta)
        {
            _touches.FakeMouseScroll = delta;
        }

        /// <summary>
        /// Reused each frame: _tmpTouch receives every touch and _movedTouches only those not
        /// blocked by UI.
        /// </summary>
        private readonly List<Touch> _tmpTouch = new List<Touch>();
        private readonly List<Touch> _movedTouches = new List<Touch>();

        internal void Update()
        {
            // With no scene on top nothing is read, so touches of those frames are dropped, while
            // a pending FakeMouseScroll stays stored.
            var scene = _scenes.TopScene;
            if (scene == null)
            {
                return;
            }
            _movedTouches.Clear();
            var hasAction = false;
            _touches.GetAllTouch(_tmpTouch);
            for (var i = 0; i < _tmpTouch.Count; i++)
            {
                var touch = _tmpTouch[i];
                hasAction = true;
                // Counted before the UI check, so presses on UI count too.
                if (touch.Phase == TouchPhase.Began)
                    _touchesBegun++;
                // For example, mouse finger 0 maps to bit 10 and emulated finger -7 maps to bit 3.
                var mask = 1L << (touch.Finger + 10);
                // A finger is blocked only when it begins over UI. It stays blocked through its
                // later phases, so a drag that starts on UI never reaches the scene.
                if (touch.Phase == TouchPhase.Began && (_blockedFingers & mask) == 0 && TouchOverUi(touch))
                {
                    _blockedFingers |= mask;
                }
                if ((_blockedFingers & mask) == 0)
                {
                    _movedTouches.Add(touch);
                }
                // The bit is cleared after the filter above, so a blocked finger's Ended is
                // withheld too.
                if (touch.Phase == TouchPhase.Ended)
                {
                    _blockedFingers &= ~mask;
                }
            }
            if (_movedTouches.Count > 0)
            {
                scene.OnTouch(_movedTouches);
            }

            var scrollWheel = _touches.ScrollWheel;
            // Scroll counts as activity even when MouseInScreen then rejects it.
            if (Math.Abs(scrollWheel) > 1e-5f)
            {
                hasAction = true;
                if (MouseInScreen(Input.mousePosition))
                {
                    scene.Scroll(scrollWheel);
                }
            }

            if (hasAction || Input.anyKeyDown)
            {
                LastAction = DateTime.UtcNow;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                scene.OnBackButton();
            }
        }

        /// <summary>
        /// Touches begun (mouse presses included) since the previous call.
        /// </summary>
        internal int GetTouchesAndReset()
        {
            var touches = _touchesBegun;
            _touchesBegun = 0;
            return touches;
        }

        /// <summary>
        /// Touches marked as mouse use the parameterless check for the mouse pointer; real and
        /// emulated touches query by their own finger id.
        /// </summary>
        private bool TouchOverUi(Touch touch) => touch.ItsMouse ? _eventSystem.IsPointerOverGameObject() : _eventSystem.IsPointerOverGameObject(touch.Finger);

        /// <summary>
        /// Clears UI blocking and emulated gesture flags; _touchesBegun and LastAction are kept.
        /// </summary>
        internal void Reset()
        {
            _blockedFingers = 0;
            _touches.Reset();
        }

        /// <summary>
        /// Gaining focus counts as an action, and both gaining and losing focus reset input so no
        /// finger stays blocked and no emulated gesture stays open.
        /// </summary>
        internal void ApplicationFocus(bool status)
        {
            if (status)
            {
                LastAction = DateTime.UtcNow;
            }
            Reset();
        }

        /// <summary>
        /// The outer check looks at the current mouse pointer, not p. Only when it is over UI are
        /// the objects under p raycast, and any with BlockUiTag rejects the scroll. Otherwise p
        /// only has to lie inside the screen rectangle.
        /// </summary>
        private static bool MouseInScreen(Vector3 p)
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                PointerUiData.position = p;
                PointerUiResults.Clear();
                EventSystem.current.RaycastAll(PointerUiData, PointerUiResults);
                for (int i = 0; i < PointerUiResults.Count; i++)
                {
                    if (PointerUiResults[i].gameObject.CompareTag(BlockUiTag))
                    {
                        return false;
                    }
                }
            }
            return p.x >= 0 && p.y >= 0 && p.x < Screen.width && p.y < Screen.height;
        }

        /// <summary>
        /// Converts mouse and real touches into Touch lists. With fakeTouches, mouse buttons plus
        /// Ctrl or Shift produce emulated fingers with negative ids; otherwise the left and right
        /// buttons become fingers 0 and 1.
        /// </summary>
        internal class Touches
        {
            /// <summary>
            /// One-shot scroll value set from outside and consumed by the next ScrollWheel read.
            /// </summary>
            public float FakeMouseScroll;
            private Vector3 _oldPosition;
            private bool _controlTouch;
            private bool _shiftTouch;
            private bool _emulationRightMouseButton;
            private readonly bool _fakeTouches;

            public Touches(bool fakeTouches)
            {
                _fakeTouches = fakeTouches;
            }

            private bool MousePresent => Input.mousePresent;

            /// <summary>
            /// A pending fake scroll takes precedence. Otherwise, releasing =, + or keypad plus
            /// gives 0.1 and releasing a minus key gives -0.1, both overriding the wheel. The
            /// result is clamped, so a wheel reading of 0.5 becomes 0.2.
            /// </summary>
            public float ScrollWheel
            {
                get
                {
                    var wheel = 0f;
                    if (FakeMouseScroll != 0)
                    {
                        wheel = FakeMouseScroll;
                        FakeMouseScroll = 0f;
                    }
                    else
                    {
                        if (MousePresent)
                        {
                            wheel = Input.GetAxis("Mouse ScrollWheel");
                        }
                        if (Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp(KeyCode.Plus) || Input.GetKeyUp(KeyCode.KeypadPlus))
                        {
                            wheel = 0.1f;
                        }
                        else if (Input.GetKeyUp(KeyCode.Minus) || Input.GetKeyUp(KeyCode.KeypadMinus))
                        {
                            wheel = -0.1f;
                        }
                    }
                    return Mathf.Clamp(wheel, -0.2f, 0.2f);
                }
            }

            /// <summary>
            /// Mouse touches come first and real touches follow. _oldPosition is updated after the
            /// mouse touches are built, so Moved compares against the previous frame's cursor.
            /// </summary>
            public void GetAllTouch(IList<Touch> result)
            {
                result.Clear();
                if (MousePresent)
                {
                    if (_fakeTouches)
                    {
                        AddFakeMouseTouches(result);
                    }
                    else
                    {
                        AddMouseTouches(result);
                    }
                    _oldPosition = Input.mousePosition;
                }
                if (Input.touchSupported)
                {
                    foreach (var t in Input.touches)
                    {
                        result.Add(new Touch() {Finger = t.fingerId, Position = t.position, Phase = t.phase});
                    }
                }
            }

            /// <summary>
            /// The left button is finger -1. Ctrl with the left button adds finger -2 at screen
            /// centre, and Shift with the left button adds fingers -3 and -4 on either side of the
            /// cursor. The right button drives fingers -5 and -6, and the wheel emits fingers -7
            /// and -8 through Began, Moved and Ended in one frame.
            /// </summary>
            private void AddFakeMouseTouches(ICollection<Touch> result)
            {
                var control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                var shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                var mouse0 = false;
                var position = Input.mousePosition;
                var moved = _oldPosition != position;
                if (Input.GetMouseButtonDown(0))
                {
                    mouse0 = true;
                    result.Add(CreateTouch(TouchPhase.Began));
                }
                else if (Input.GetMouseButton(0))
                {
                    mouse0 = true;
                    if (moved)
                    {
                        result.Add(CreateTouch(TouchPhase.Moved));
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    result.Add(CreateTouch(TouchPhase.Ended));
                }
                // Example: on a 1920x1080 screen, with the cursor at (1000,560), the distance to
                // centre is about 44.7 px, under 50, so no Ctrl finger starts and any active one
                // ends.
                var touch = ExtraTouches(control, mouse0 && (ScreenCenter - position).sqrMagnitude > 50 * 50, moved, ref _controlTouch, -2);
                // A Finger of 0 means ExtraTouches produced no event; emulated fingers are all
                // negative.
                if (touch.Finger != 0)
                {
                    result.Add(touch);
                }
                touch = ExtraTouches(shift, mouse0, moved, ref _shiftTouch, -3);
                if (touch.Finger != 0)
                {
                    result.Add(touch);
                    // Finger -4 takes -3's phase, so the pair moves together 10% of screen width
                    // left and right of the cursor.
                    result.Add(CreateTouch(touch.Phase, -4));
                }
                if (Input.GetMouseButtonDown(1))
                {
                    result.Add(CreateTouch(TouchPhase.Began, -5));
                    result.Add(CreateTouch(TouchPhase.Began, -6));
                }
                else if (Input.GetMouseButton(1))
                {
                    if (moved)
                    {
                        result.Add(CreateTouch(TouchPhase.Moved, -5));
                        result.Add(CreateTouch(TouchPhase.Moved, -6));
                    }
                }
                else if (Input.GetMouseButtonUp(1))
                {
                    result.Add(CreateTouch(TouchPhase.Ended, -5));
                    result.Add(CreateTouch(TouchPhase.Ended, -6));
                }
                // On a 1080 px high screen, the fingers start 270 px below and above centre, and a
                // wheel of 0.1 moves each 32.4 px further out. ScrollWheel reads the same wheel,
                // so the scene also gets a Scroll call.
                var wheel = Input.GetAxis("Mouse ScrollWheel");
                if (Math.Abs(wheel) > 1e-5f && MouseInScreen(position))
                {
                    const float delta = 0.3f;
                    var centerDelta = Vector3.up * Screen.height / 4;
                    var deltaPosition = Vector3.up * wheel * Screen.height * delta;
                    result.Add(CreateTouch(ScreenCenter - centerDelta, TouchPhase.Began, -7));
                    result.Add(CreateTouch(ScreenCenter + centerDelta, TouchPhase.Began, -8));
                    result.Add(CreateTouch(ScreenCenter - centerDelta - deltaPosition, TouchPhase.Moved, -7));
                    result.Add(CreateTouch(ScreenCenter + centerDelta + deltaPosition, TouchPhase.Moved, -8));
                    result.Add(CreateTouch(ScreenCenter - centerDelta - deltaPosition, TouchPhase.Ended, -7));
                    result.Add(CreateTouch(ScreenCenter + centerDelta + deltaPosition, TouchPhase.Ended, -8));
                }
            }

            /// <summary>
            /// Maps the left and right buttons to fingers 0 and 1. Shift held when the left button
            /// goes down makes the left button report as finger 1 until Shift is released, and
            /// finger 1 then receives an Ended.
            /// </summary>
            private void AddMouseTouches(ICollection<Touch> result)
            {
                var position = Input.mousePosition;
                var moved = _oldPosition != position;
                var realRightMouseButton = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                if (realRightMouseButton && !_emulationRightMouseButton && Input.GetMouseButtonDown(0))
                {
                    _emulationRightMouseButton = true;
                }
                else if (!realRightMouseButton && _emulationRightMouseButton)
                {
                    _emulationRightMouseButton = false;
                    result.Add(CreateTouch(TouchPhase.Ended, 1));
                }
                for (var i = 0; i != 2; i++)
                {
                    var finger = i;
                    if (i == 0 && _emulationRightMouseButton)
                    {
                        finger = 1;
                    }
                    if (Input.GetMouseButtonDown(i))
                    {
                        result.Add(CreateTouch(TouchPhase.Began, finger));
                    }
                    else if (Input.GetMouseButton(i))
                    {
                        if (moved)
                        {
                            result.Add(CreateTouch(TouchPhase.Moved, finger));
                        }
                    }
                    else if (Input.GetMouseButtonUp(i))
                    {
                        result.Add(CreateTouch(TouchPhase.Ended, finger));
                    }
                }
            }

            /// <summary>
            /// Clears emulated gesture flags without emitting Ended touches.
            /// </summary>
            public void Reset()
            {
                _controlTouch = false;
                _shiftTouch = false;
                _emulationRightMouseButton = false;
            }

            private static Vector3 ScreenCenter => new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);

            /// <summary>
            /// Gives Began on the first frame both conditions hold, Moved while they hold and the
            /// cursor moves, and Ended on the first frame either stops. Otherwise it returns
            /// default(Touch).
            /// </summary>
            private Touch ExtraTouches(bool keyDown, bool pressed, bool moved, ref bool state, int finger)
            {
                if (keyDown && pressed)
                {
                    if (!state)
                    {
                        state = true;
                        return CreateTouch(TouchPhase.Began, finger);
                    }
                    if (moved)
                    {
                        return CreateTouch(TouchPhase.Moved, finger);
                    }
                }
                else if (state)
                {
                    state = false;
                    return CreateTouch(TouchPhase.Ended, finger);
                }
                return default(Touch);
            }

            /// <summary>
            /// Places an emulated touch by finger id: -2 at screen centre, -3 and -4 shifted 10% of
            /// width left and right, -5 and -6 through the main camera; other ids use the cursor.
            /// </summary>
            private Touch CreateTouch(TouchPhase phase, int finger = -1)
            {
                var position = Input.mousePosition;
                if (finger == -2)
                {
                    position = ScreenCenter;
                }
                else if (finger == -3)
                {
                    position.x -= Screen.width*0.1f;
                }
                else if (finger == -4)
                {
                    position.x += Screen.width*0.1f;
                }
                else if (finger == -5 || finger == -6)
                {
                    // -6 sits on screen at the plane point under the view centre, and -5 one world
                    // unit from it toward the cursor's plane point, so moving the cursor swings -5
                    // around -6. Without a main camera both stay at the cursor.
                    var cam = Camera.main;
                    if (cam != null)
                    {
                        var center = CameraUtils.ProjectCenterToPlane(cam);
                        var p = CameraUtils.ProjectScreenToPlane(cam, position);
                        var nor = (p - center).normalized;
                        nor = center + (finger == -5 ? nor : Vector3.zero);
                        position = cam.WorldToScreenPoint(nor);
                    }
                }
                return CreateTouch(position, phase, finger);
            }

            private Touch CreateTouch(Vector3 pos, TouchPhase phase, int finger)
            {
                // Only non-negative ids are flagged as mouse, so emulated fingers are checked
                // against UI by their negative ids.
                return new Touch() {Finger = finger, Position = pos, Phase = phase, ItsMouse = finger >= 0};
            }
        }
    }
}
