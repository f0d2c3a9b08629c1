// Stand-in for the Unity engine's Input (no device: reports nothing unless a test or the host injects touches, mouse or keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public static class Input
    {
        static Touch[] s_Touches = new Touch[0];
        static readonly HashSet<KeyCode> s_KeysInjected = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysNow = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysBefore = new HashSet<KeyCode>();
        static readonly bool[] s_MouseInjected = new bool[3];
        static readonly bool[] s_MouseNow = new bool[3];
        static readonly bool[] s_MouseBefore = new bool[3];
        static bool s_ClearTouchesAfterFrame;

        // ---- injection (the stand-in's own members, for the host and tests) ----

        /// <summary>The touches reported from the next frame on. With oneFrame they are reported for one frame only.</summary>
        public static void InjectTouches(bool oneFrame, params Touch[] touches)
        {
            s_Touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
            s_ClearTouchesAfterFrame = oneFrame;
        }

        /// <summary>Moves the mouse pointer (screen pixels, origin bottom-left).</summary>
        public static void InjectMousePosition(Vector3 position) { mousePosition = position; }

        /// <summary>Holds a mouse button (0 left, 1 right, 2 middle) down or releases it from the next frame on.</summary>
        public static void InjectMouseButton(int button, bool down) { s_MouseInjected[button] = down; }

        /// <summary>Turns the mouse wheel by delta ("Mouse ScrollWheel" axis) for the next frame.</summary>
        public static void InjectMouseScroll(float delta) { mouseScrollDelta = new Vector2(0, delta); }

        /// <summary>Holds a key down or releases it from the next frame on.</summary>
        public static void InjectKey(KeyCode key, bool down)
        {
            if (down) s_KeysInjected.Add(key);
            else s_KeysInjected.Remove(key);
        }

        /// <summary>Releases everything injected.</summary>
        public static void ResetInjected()
        {
            s_Touches = new Touch[0];
            s_KeysInjected.Clear();
            s_KeysNow.Clear();
            s_KeysBefore.Clear();
            for (int i = 0; i < 3; i++) s_MouseInjected[i] = s_MouseNow[i] = s_MouseBefore[i] = false;
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }

        internal static void BeginFrame()
        {
            s_KeysBefore.Clear();
            s_KeysBefore.UnionWith(s_KeysNow);
            s_KeysNow.Clear();
            s_KeysNow.UnionWith(s_KeysInjected);
            for (int i = 0; i < 3; i++)
            {
                s_MouseBefore[i] = s_MouseNow[i];
                s_MouseNow[i] = s_MouseInjected[i];
            }
        }

        internal static void EndFrame()
        {
            mouseScrollDelta = Vector2.zero;
            if (s_ClearTouchesAfterFrame)
            {
                s_Touches = new Touch[0];
                s_ClearTouchesAfterFrame = false;
            }
        }

        // ---- the engine's members ----

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        /// <summary>
        /// Fixed true; Unity reports whether the device actually supports touch.
        /// </summary>
        public static bool touchSupported { get { return true; } }
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// Fixed true; Unity reports whether a mouse is detected.
        /// </summary>
        public static bool mousePresent { get { return true; } }
        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        /// <summary>
        /// This stub never reads the value, and it starts false; in Unity it starts true and makes
        /// touches act as mouse input.
        /// </summary>
        public static bool simulateMouseWithTouches { get; set; }
        /// <summary>
        /// Always empty; Unity returns the characters typed during the frame.
        /// </summary>
        public static string inputString { get { return string.Empty; } }
        /// <summary>
        /// Always zero; Unity returns the device's accelerometer reading.
        /// </summary>
        public static Vector3 acceleration { get { return Vector3.zero; } }

        public static bool GetMouseButton(int button) { return s_MouseNow[button]; }
        public static bool GetMouseButtonDown(int button) { return s_MouseNow[button] && !s_MouseBefore[button]; }
        public static bool GetMouseButtonUp(int button) { return !s_MouseNow[button] && s_MouseBefore[button]; }

        public static bool GetKey(KeyCode key) { return s_KeysNow.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_KeysNow.Contains(key) && !s_KeysBefore.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_KeysNow.Contains(key) && s_KeysBefore.Contains(key); }

        public static bool GetKey(string name) { KeyCode k; return TryKey(name, out k) && GetKey(k); }
        public static bool GetKeyDown(string name) { KeyCode k; return TryKey(name, out k) && GetKeyDown(k); }
        public static bool GetKeyUp(string name) { KeyCode k; return TryKey(name, out k) && GetKeyUp(k); }

        /// <summary>
        /// Names are matched against KeyCode member names, ignoring case and spaces, so "left
        /// shift" works but Unity key names such as "up" or "[1]" do not; an unknown name makes the
        /// string GetKey calls return false, whereas Unity throws.
        /// </summary>
        static bool TryKey(string name, out KeyCode key)
        {
            return Enum.TryParse(name.Replace(" ", ""), true, out key);
        }

        public static bool anyKey { get { return s_KeysNow.Count > 0 || s_MouseNow[0] || s_MouseNow[1] || s_MouseNow[2]; } }

        public static bool anyKeyDown
        {
            get
            {
                foreach (var k in s_KeysNow) if (!s_KeysBefore.Contains(k)) return true;
                for (int i = 0; i < 3; i++) if (s_MouseNow[i] && !s_MouseBefore[i]) return true;
                return false;
            }
        }

        /// <summary>Only the injected mouse wheel is wired up; other axes give 0.</summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y : 0f; }
        /// <summary>
        /// The name is ignored and 0 returned; Unity reads the axis from the Input Manager and
        /// throws for a name not set up there, which GetAxis above also does not do.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return 0f; }
        /// <summary>
        /// Buttons always read false whatever the name; Unity reads Input Manager buttons and
        /// throws for unknown names.
        /// </summary>
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
    }

    /// <summary>
    /// Holds fewer codes than Unity's KeyCode, which also has Mouse3 to Mouse6 and the joystick
    /// buttons.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        LeftCommand = 310,
        LeftApple = 310,
        LeftWindows = 311,
        RightCommand = 309,
        RightApple = 309,
        RightWindows = 312,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
