// Stand-in for the Unity engine (UnityEngine): Input, fed by Host.Tap and Host.Drag (one touch and
// the mouse) and Host.Key (a key down for one frame, Shift held with it or not).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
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
        // The touches to come: each the finger's position in the frames it is down.
        static readonly Queue<Vector2[]> s_Touches = new Queue<Vector2[]>();
        static Vector2[] s_Path;
        static bool s_Touching;
        static int s_TouchAge;
        static Touch s_Touch;
        static Vector3 s_MousePosition;
        // The keys to come (with Shift held or not), and the one down in this frame.
        static readonly Queue<KeyValuePair<KeyCode, bool>> s_Keys = new Queue<KeyValuePair<KeyCode, bool>>();
        static KeyCode? s_Key;
        static bool s_Shift;

        public static bool multiTouchEnabled { get; set; }
        public static bool anyKeyDown { get { return (s_Touching && s_TouchAge == 1) || s_Key != null; } }

        internal static void Reset()
        {
            s_Touches.Clear();
            s_Touching = false;
            s_TouchAge = 0;
            s_MousePosition = Vector3.zero;
            s_Keys.Clear();
            s_Key = null;
            multiTouchEnabled = true;
        }

        internal static void QueueTouch(Vector2[] path) { s_Touches.Enqueue(path); }

        internal static void QueueKey(KeyCode key, bool shift) { s_Keys.Enqueue(new KeyValuePair<KeyCode, bool>(key, shift)); }

        // Called at the start of each frame: a touch is down at its path's points, one a frame (Began,
        // then Moved), and up at the last one in the frame after. A key is down for one frame.
        internal static void NextFrame()
        {
            s_Key = null;
            if (s_Keys.Count > 0)
            {
                KeyValuePair<KeyCode, bool> key = s_Keys.Dequeue();
                s_Key = key.Key;
                s_Shift = key.Value;
            }
            if (s_Touching)
            {
                s_TouchAge++;
                if (s_TouchAge <= s_Path.Length)
                {
                    Move(s_Path[s_TouchAge - 1], TouchPhase.Moved);
                    return;
                }
                if (s_TouchAge == s_Path.Length + 1)
                {
                    s_Touch.phase = TouchPhase.Ended;
                    return;
                }
                s_Touching = false;
            }
            if (s_Touches.Count == 0) return;
            s_Path = s_Touches.Dequeue();
            s_Touching = true;
            s_TouchAge = 1;
            Move(s_Path[0], TouchPhase.Began);
        }

        static void Move(Vector2 p, TouchPhase phase)
        {
            s_Touch = new Touch { position = p, phase = phase };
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
        public static bool GetMouseButton(int button) { return button == 0 && s_Touching && s_Touch.phase != TouchPhase.Ended; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Touching && s_Touch.phase == TouchPhase.Ended; }

        public static bool GetKeyDown(KeyCode key) { return key == s_Key; }
        public static bool GetKey(KeyCode key) { return key == s_Key || (s_Key != null && s_Shift && key == KeyCode.LeftShift); }
    }

    public enum KeyCode
    {
        Tab = 9, Escape = 27, A = 97, D = 100, F = 102, S = 115, W = 119, RightShift = 303, LeftShift = 304
    }
}
