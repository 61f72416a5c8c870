// Stand-in for the Unity engine (UnityEngine): the host API that the player and the tests call to run
// the headless engine (frames at a fixed 1/60 s, taps, scene loads, lookups).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Host
    {
        public const float FrameTime = 1f / 60f;

        // Raised after a scene load replaced the scene's objects, with the scene's name.
        public static event Action<string> SceneLoaded;

        // Messages of Debug.LogError/LogException and of exceptions caught in scripts.
        public static readonly List<string> Errors = new List<string>();

        // The URLs the code passed to Application.OpenURL, in order (nothing is opened).
        public static readonly List<string> OpenedUrls = new List<string>();

        // Set when the code called Application.Quit.
        public static bool QuitRequested { get; internal set; }

        public static string ResourcesPath { get; private set; }

        // A fresh engine: no objects, time 0, the given folders.
        public static void Reset(string resourcesPath, string streamingAssetsPath, string persistentDataPath)
        {
            // The old engine's objects are gone (no messages), so references kept in statics read as null.
            foreach (GameObject go in AllSceneObjects()) MarkDestroyed(go);
            Resources.Reset();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Rigidbodies.Clear();
            s_PendingDestroy.Clear();
            s_PendingScene = null;
            s_InEndOfFrame = false;
            s_InStep = false;
            SceneLoaded = null;
            Errors.Clear();
            OpenedUrls.Clear();
            QuitRequested = false;
            s_FixedTime = 0f;
            s_MouseTarget = null;
            Time.Reset();
            Input.Reset();
            Animator.ResetClips();
            Camera.s_Main = null;
            ResourcesPath = resourcesPath;
            string dataPath = Path.Combine(Path.GetDirectoryName((resourcesPath ?? streamingAssetsPath ?? "").TrimEnd('/', '\\')) ?? "", "Assets");
            Application.Reset(dataPath, streamingAssetsPath, persistentDataPath);
            PlayerPrefs.Load();
        }

        // One frame of 1/60 s game time (times Time.timeScale).
        public static void Step()
        {
            s_InStep = true;
            try
            {
                RunFrame();
            }
            finally
            {
                s_InStep = false;
            }
        }

        static void RunFrame()
        {
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = FrameTime;
            Time.s_UnscaledTime += FrameTime;
            Time.s_DeltaTime = FrameTime * Time.s_TimeScale;
            Time.s_Time += Time.s_DeltaTime;
            Input.NextFrame();

            RunStarts();
            SendMouseEvents();
            RunFixedUpdates();
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Started && b.isActiveAndEnabled) CallLifecycle(b, "Update");
            }
            Animator.AdvanceClips();
            Frame?.Invoke();
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.Ready()) c.Advance();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Started && b.isActiveAndEnabled) CallLifecycle(b, "LateUpdate");
            }

            s_InEndOfFrame = true;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (!c.m_Done && c.m_EndOfFrame && c.m_EndOfFrameAfter < Time.frameCount) c.Advance();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_InEndOfFrame = false;

            RunDestroys();
            RunSceneLoad();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Step();
        }

        // Frames for that much unscaled game time.
        public static void RunSeconds(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameTime - 0.0001);
            RunFrames(n);
        }

        // A touch at screen coordinates (750x1334): down in the next frame, up in the one after.
        public static void Tap(float x, float y)
        {
            Input.QueueTouch(new[] { new Vector2(x, y) });
        }

        // A key down in the next frame (with Shift held), up in the one after.
        public static void Key(KeyCode key, bool shift)
        {
            Input.QueueKey(key, shift);
        }

        // A touch that moves from the first point to the second over that much time, a point a frame (at
        // least two), and ends there; returns the frames it takes, its end included.
        public static int Drag(float x1, float y1, float x2, float y2, float seconds)
        {
            int frames = Math.Max(2, (int)Math.Round(seconds / FrameTime));
            Vector2 start = new Vector2(x1, y1);
            Vector2 move = new Vector2(x2, y2) - start;
            Vector2[] path = new Vector2[frames];
            for (int i = 0; i < frames; i++) path[i] = start + move * (i / (frames - 1f));
            Input.QueueTouch(path);
            return frames + 1;
        }

        // An object by path from the roots ("UI Root/Login"), inactive ones too; null when none. A name "name#n"
        // is the n-th (from 1) of the objects named "name" at its level, where none has the whole name
        // ("Canvas/ClearConditionPanel/MainPanel/TileButton(Clone)#2").
        public static GameObject Find(string path)
        {
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (Transform root in Numbered(s_Roots.FindAll(r => !r.m_Destroyed), parts[0]))
            {
                Transform t = root;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    t = Numbered(t.m_Children, parts[i]).FirstOrDefault();
                }
                if (t != null) return t.gameObject;
            }
            return null;
        }

        // The objects of that name among these, or the n-th of them for "name#n".
        static List<Transform> Numbered(List<Transform> level, string part)
        {
            List<Transform> named = level.FindAll(t => t.gameObject.name == part);
            int hash = part.LastIndexOf('#');
            int n;
            if (named.Count > 0 || hash < 0 || !int.TryParse(part.Substring(hash + 1), out n)) return named;
            named = level.FindAll(t => t.gameObject.name == part.Substring(0, hash));
            return n >= 1 && n <= named.Count ? named.GetRange(n - 1, 1) : new List<Transform>();
        }
    }
}
