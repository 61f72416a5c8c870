// Stand-in for the Unity engine (UnityEngine): Input, fed by Host.Tap (one touch and the mouse); no
// key is ever down.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Ended = 3,
        Canceled = 4
    }

    public partial struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static partial class Input
    {
        static readonly Queue<Vector2> s_Taps = new Queue<Vector2>();
        static bool s_Touching;
        static int s_TouchAge;
        static Touch s_Touch;
        static Vector3 s_MousePosition;

        public static bool multiTouchEnabled { get; set; }
        public static bool anyKeyDown { get { return s_Touching && s_TouchAge == 1; } }

        internal static void Reset()
        {
            s_Taps.Clear();
            s_Touching = false;
            s_TouchAge = 0;
            s_MousePosition = Vector3.zero;
            multiTouchEnabled = true;
        }

        internal static void QueueTap(Vector2 position) { s_Taps.Enqueue(position); }

        // Called at the start of each frame: a tap is down for one frame and up the next.
        internal static void NextFrame()
        {
            if (s_Touching)
            {
                s_TouchAge++;
                if (s_TouchAge == 2)
                {
                    s_Touch.phase = TouchPhase.Ended;
                    return;
                }
                s_Touching = false;
            }
            if (s_Taps.Count == 0) return;
            Vector2 p = s_Taps.Dequeue();
            s_Touching = true;
            s_TouchAge = 1;
            s_Touch = new Touch { position = p, phase = TouchPhase.Began };
            s_MousePosition = new Vector3(p.x, p.y, 0f);
        }

        public static int touchCount { get { return s_Touching ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (!s_Touching || index != 0) throw new ArgumentException("Index out of bounds.");
            return s_Touch;
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Touching && s_Touch.phase == TouchPhase.Began; }
        public static bool GetMouseButton(int button) { return button == 0 && s_Touching && s_Touch.phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Touching && s_Touch.phase == TouchPhase.Ended; }

        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKey(KeyCode key) { return false; }
    }

    public enum KeyCode
    {
        Tab = 9, Escape = 27, A = 97, D = 100, F = 102, S = 115, W = 119, RightShift = 303, LeftShift = 304
    }
}
