// Stand-in for the Unity engine (UnityEngine): Input, fed by Host.Tap (one touch and the mouse) and
// Host.PressKey.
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

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static partial class Input
    {
        static readonly Queue<Vector2> s_Taps = new Queue<Vector2>();
        static readonly Queue<KeyCode> s_QueuedKeys = new Queue<KeyCode>();
        static bool s_Touching;
        static int s_TouchAge;
        static Touch s_Touch;
        static Vector3 s_MousePosition;
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; }
        public static bool anyKeyDown { get { return (s_Touching && s_TouchAge == 1) || s_KeysDown.Count > 0; } }

        internal static void Reset()
        {
            s_Taps.Clear();
            s_QueuedKeys.Clear();
            s_KeysDown.Clear();
            s_Touching = false;
            s_TouchAge = 0;
            s_MousePosition = Vector3.zero;
            multiTouchEnabled = true;
        }

        internal static void QueueTap(Vector2 position) { s_Taps.Enqueue(position); }

        internal static void QueueKey(KeyCode key) { s_QueuedKeys.Enqueue(key); }

        // Called at the start of each frame: a tap is down for one frame and up the next.
        internal static void NextFrame()
        {
            s_KeysDown.Clear();
            if (s_QueuedKeys.Count > 0) s_KeysDown.Add(s_QueuedKeys.Dequeue());
            if (s_Touching)
            {
                s_TouchAge++;
                if (s_TouchAge == 2)
                {
                    s_Touch.phase = TouchPhase.Ended;
                    s_Touch.deltaTime = Time.unscaledDeltaTime;
                    return;
                }
                s_Touching = false;
            }
            if (s_Taps.Count == 0) return;
            Vector2 p = s_Taps.Dequeue();
            s_Touching = true;
            s_TouchAge = 1;
            s_Touch = new Touch { fingerId = 0, position = p, deltaPosition = Vector2.zero, phase = TouchPhase.Began, tapCount = 1 };
            s_MousePosition = new Vector3(p.x, p.y, 0f);
        }

        public static int touchCount { get { return s_Touching ? 1 : 0; } }

        public static Touch[] touches { get { return s_Touching ? new[] { s_Touch } : new Touch[0]; } }

        public static Touch GetTouch(int index)
        {
            if (!s_Touching || index != 0) throw new ArgumentException("Index out of bounds.");
            return s_Touch;
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Touching && s_Touch.phase == TouchPhase.Began; }
        public static bool GetMouseButton(int button) { return button == 0 && s_Touching && s_Touch.phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Touching && s_Touch.phase == TouchPhase.Ended; }

        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
        public static bool GetKey(KeyCode key) { return s_KeysDown.Contains(key); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127, Keypad0 = 256, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        F11 = 292, F12 = 293, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }
}
