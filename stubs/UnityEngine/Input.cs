// Stand-in for Unity's Input, Touch, TouchPhase and KeyCode (headless engine): the host sets mouse, touches and keys; presses and releases show for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Escape = 27
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
    }

    public static class Input
    {
        static Vector3 s_Mouse;
        static bool s_SetHeld, s_PendDown, s_PendUp, s_Held, s_Down, s_Up;
        static Touch[] s_PendTouches = new Touch[0], s_Touches = new Touch[0];
        static List<KeyCode> s_PendKeys = new List<KeyCode>(), s_DownKeys = new List<KeyCode>(), s_UpKeys = new List<KeyCode>();

        public static Vector3 mousePosition { get { return s_Mouse; } }
        public static bool touchPressureSupported { get { return false; } }
        public static int touchCount { get { return s_Touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2 always report false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && s_Held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Up; }
        public static bool GetKeyDown(KeyCode key) { return s_DownKeys.Contains(key); }
        /// <summary>
        /// A key reports up on the frame after its down frame, whether or not it was released,
        /// while Unity reports the actual release.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return s_UpKeys.Contains(key); }

        public static void SetMouse(Vector3 position, bool buttonDown)
        {
            s_Mouse = position;
            s_PendDown |= buttonDown && !s_SetHeld;
            s_PendUp |= !buttonDown && s_SetHeld;
            s_SetHeld = buttonDown;
        }

        public static void SetTouches(params Touch[] touches)
        {
            s_PendTouches = touches;
        }

        public static void SetKeyDown(KeyCode key)
        {
            s_PendKeys.Add(key);
        }

        internal static void BeginFrame()
        {
            s_Down = s_PendDown;
            s_Up = s_PendUp;
            s_Held = s_SetHeld;
            s_PendDown = s_PendUp = false;
            s_Touches = s_PendTouches;
            s_PendTouches = new Touch[0];
            s_UpKeys = s_DownKeys;
            s_DownKeys = s_PendKeys;
            s_PendKeys = new List<KeyCode>();
        }

        internal static void Reset()
        {
            s_Mouse = Vector3.zero;
            s_SetHeld = s_PendDown = s_PendUp = s_Held = s_Down = s_Up = false;
            s_PendTouches = s_Touches = new Touch[0];
            s_PendKeys = new List<KeyCode>();
            s_DownKeys = new List<KeyCode>();
            s_UpKeys = new List<KeyCode>();
        }
    }
}
