// Stand-in for UnityEngine.Input, KeyCode and Touch (Unity engine): idle (no touches, no buttons) unless the stand-in-only
// Input.PressKey(key) makes GetKeyDown/GetKey true during the next frame, or Input.Touch(position)...Release() holds one finger.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, Comma = 44,
        Minus = 45, Period = 46, Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Menu = 319
    }

    public static class Input
    {
        static HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        /// Stand-in only: the key goes down during the next frame (GetKeyDown and GetKey are true in it).
        public static void PressKey(KeyCode key) { lock (pending) pending.Add(key); }
        internal static void BeginFrame()
        {
            lock (pending) { down = pending; pending = new HashSet<KeyCode>(); }
            fingerDown = touching && !finger;
            fingerUp = !touching && finger;
            finger = touching;
        }

        static bool touching, finger, fingerDown, fingerUp;
        /// Stand-in only: one finger (mouse button 0) touches the screen at position from the next frame on (moves there if it
        /// already does) until Release; the frame after Release is its last (button up).
        public static void Touch(Vector2 position) { mousePosition = position; touching = true; }
        public static void Release() => touching = false;

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool anyKey => down.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static bool GetMouseButton(int button) => button == 0 && finger;
        public static bool GetMouseButtonDown(int button) => button == 0 && fingerDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && fingerUp;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        public static float GetAxis(string axisName) => 0;
        public static float GetAxisRaw(string axisName) => 0;
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static int touchCount => finger || fingerUp ? 1 : 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => default;
        public static bool touchSupported => true;
        public static bool multiTouchEnabled { get; set; } = true;
    }
}
