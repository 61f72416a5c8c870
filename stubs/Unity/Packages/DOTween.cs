// Stand-in for DOTween (namespace DG.Tweening): tweens of transforms that run on the engine's game
// clock. Every frame (Host.Frame) each live tween waits out its delay, takes its start value, moves
// by its ease, and at the end sets the end value, calls OnComplete and then OnKill. Kill by target,
// optionally completing. Safe mode (the default) drops a tween whose target was destroyed and logs
// errors thrown by its callbacks instead of passing them on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear = 1,
        OutSine = 3,
        InOutSine = 4,
        InQuad = 5,
        OutQuad = 6,
        InOutCubic = 10,
        OutQuart = 12,
        InOutQuart = 13,
        OutBack = 27
    }

    public enum PathType
    {
        Linear = 0,
        CatmullRom = 1
    }

    public enum PathMode
    {
        Full3D = 1
    }

    public enum LogBehaviour
    {
        Default = 0
    }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public partial class DOTween
    {
        public static bool useSafeMode = true;
        public static Ease defaultEaseType = Ease.OutQuad;

        sealed class Settings : IDOTweenInit
        {
            // The pools' sizes: tweens aren't pooled here, so there is nothing to set aside.
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { return this; }
        }

        static readonly Settings s_Settings = new Settings();

        /// <summary>
        /// Only useSafeMode is applied here; recycleAllByDefault and logBehaviour are ignored,
        /// while DOTween's Init sets its recycling and logging defaults from them.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (useSafeMode != null) DOTween.useSafeMode = useSafeMode.Value;
            return s_Settings;
        }

        /// <summary>
        /// Kills the tweens with that target or id; with complete, they first jump to their end and
        /// call OnComplete. Returns how many were killed.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            // Tweens carry no id in this stub, so targetOrId only ever matches a tween's target.
            return TweenManager.KillByTarget(targetOrId, complete);
        }
    }

    public abstract partial class Tween
    {
        internal object m_Target;
        internal float m_Duration;
        internal float m_Delay;
        internal float m_Elapsed;
        internal Ease m_Ease = DOTween.defaultEaseType;
        internal float m_Overshoot = 1.70158f;
        internal TweenCallback m_OnComplete;
        internal TweenCallback m_OnKill;
        internal bool m_StartupDone;
        internal bool m_Completed;
        internal bool m_Killed;

        // Takes the start value from the target, when the tween starts (after its delay).
        internal abstract void Startup();

        // Sets the target to the value at that eased position (0 start, 1 end).
        internal abstract void Apply(float easedPosition);
    }

    public abstract partial class Tweener : Tween
    {
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_Ease = ease;
            return t;
        }

        // amplitude is the overshoot for the Back eases.
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            // period is ignored here; DOTween uses it for its Elastic eases, which this stub does
            // not have.
            t.m_Ease = ease;
            t.m_Overshoot = amplitude;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.m_Delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_OnComplete = action;
            return t;
        }
    }

    public static partial class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Add(new ValueTweener<Vector3>(target, duration, () => target.position, v => target.position = v, endValue, Interpolation.Vector(snapping)));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenManager.Add(new ValueTweener<Vector3>(target, duration, () => target.localPosition, v => target.localPosition = v, endValue, Interpolation.Vector(snapping)));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenManager.Add(new ValueTweener<float>(target, duration, () => target.localPosition.x,
                x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, Interpolation.Float(snapping)));
        }

        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // pathMode and gizmoColor are unused in this stub; DOTween uses pathMode to orient the
            // target along the path and gizmoColor to draw the path in the editor.
            return TweenManager.Add(new PathTweener(target, duration, path, pathType, resolution, false));
        }

        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            return TweenManager.Add(new PathTweener(target, duration, path, pathType, resolution, true));
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }
    }

    #region Tweeners
    // A tween of one value from its start to its end, by the value type's interpolation.
    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> m_Getter;
        readonly Action<T> m_Setter;
        readonly T m_EndValue;
        readonly Func<T, T, float, T> m_Interpolate;
        T m_StartValue;

        public ValueTweener(object target, float duration, Func<T> getter, Action<T> setter, T endValue, Func<T, T, float, T> interpolate)
        {
            m_Target = target;
            m_Duration = duration;
            m_Getter = getter;
            m_Setter = setter;
            m_EndValue = endValue;
            m_Interpolate = interpolate;
        }

        internal override void Startup() { m_StartValue = m_Getter(); }

        internal override void Apply(float easedPosition) { m_Setter(m_Interpolate(m_StartValue, m_EndValue, easedPosition)); }
    }

    static class Interpolation
    {
        public static Func<Vector3, Vector3, float, Vector3> Vector(bool snapping)
        {
            return (from, to, t) =>
            {
                Vector3 v = from + (to - from) * t;
                return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
            };
        }

        public static Func<float, float, float, float> Float(bool snapping)
        {
            return (from, to, t) =>
            {
                float v = from + (to - from) * t;
                return snapping ? Mathf.Round(v) : v;
            };
        }
    }

    /// <summary>
    /// Moves a transform's position along a path that starts where the transform is and runs
    /// through the waypoints, at an even speed: straight lines (Linear) or a Catmull-Rom curve.
    /// </summary>
    sealed class PathTweener : Tweener
    {
        readonly Transform m_Transform;
        readonly Vector3[] m_Waypoints;
        readonly PathType m_PathType;
        readonly int m_Resolution;
        readonly bool m_Local;
        Vector3[] m_Points;
        float[] m_SegmentLengths;
        float m_Length;

        public PathTweener(Transform target, float duration, Vector3[] waypoints, PathType pathType, int resolution, bool local)
        {
            m_Local = local;
            m_Target = target;
            m_Transform = target;
            m_Duration = duration;
            m_Waypoints = waypoints;
            m_PathType = pathType;
            m_Resolution = Math.Max(1, resolution);
        }

        internal override void Startup()
        {
            m_Points = new Vector3[m_Waypoints.Length + 1];
            m_Points[0] = m_Local ? m_Transform.localPosition : m_Transform.position;
            Array.Copy(m_Waypoints, 0, m_Points, 1, m_Waypoints.Length);
            m_SegmentLengths = new float[m_Points.Length - 1];
            m_Length = 0f;
            for (int i = 0; i < m_SegmentLengths.Length; i++)
            {
                float length = 0f;
                Vector3 previous = m_Points[i];
                for (int s = 1; s <= m_Resolution; s++)
                {
                    Vector3 p = PointOnSegment(i, (float)s / m_Resolution);
                    length += Vector3.Distance(previous, p);
                    previous = p;
                }
                m_SegmentLengths[i] = length;
                m_Length += length;
            }
        }

        Vector3 PointOnSegment(int i, float t)
        {
            Vector3 p1 = m_Points[i], p2 = m_Points[i + 1];
            if (m_PathType == PathType.Linear) return p1 + (p2 - p1) * t;
            Vector3 p0 = i > 0 ? m_Points[i - 1] : p1;
            Vector3 p3 = i + 2 < m_Points.Length ? m_Points[i + 2] : p2;
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
        }

        internal override void Apply(float easedPosition)
        {
            if (m_SegmentLengths.Length == 0) return;
            float distance = easedPosition * m_Length;
            for (int i = 0; i < m_SegmentLengths.Length; i++)
            {
                bool last = i == m_SegmentLengths.Length - 1;
                if (distance <= m_SegmentLengths[i] || last)
                {
                    float t = m_SegmentLengths[i] > 0f ? distance / m_SegmentLengths[i] : 1f;
                    if (m_Local) m_Transform.localPosition = PointOnSegment(i, t);
                    else m_Transform.position = PointOnSegment(i, t);
                    return;
                }
                distance -= m_SegmentLengths[i];
            }
        }
    }
    #endregion

    /// <summary>
    /// The live tweens, moved on by the engine's frame loop with the frame's scaled delta time.
    /// </summary>
    static class TweenManager
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static int s_LastFrame = -1;
        static bool s_Hooked;

        internal static T Add<T>(T t) where T : Tween
        {
            Observe();
            if (!s_Hooked)
            {
                Host.Frame += Update;
                s_Hooked = true;
            }
            s_Tweens.Add(t);
            return t;
        }

        // Host.Reset starts the frame count over: tweens of the engine before it are dropped unseen.
        static void Observe()
        {
            int frame = Time.frameCount;
            if (frame < s_LastFrame) s_Tweens.Clear();
            s_LastFrame = frame;
        }

        static void Update()
        {
            Observe();
            float deltaTime = Time.deltaTime;
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (t.m_Killed) continue;
                if (TargetGone(t))
                {
                    Kill(t);
                    continue;
                }
                t.m_Elapsed += deltaTime;
                if (t.m_Elapsed < t.m_Delay) continue;
                if (!t.m_StartupDone)
                {
                    t.m_StartupDone = true;
                    t.Startup();
                }
                float position = t.m_Duration > 0f ? Mathf.Clamp01((t.m_Elapsed - t.m_Delay) / t.m_Duration) : 1f;
                if (position < 1f)
                {
                    t.Apply(Evaluate(t.m_Ease, position, t.m_Overshoot));
                    continue;
                }
                Complete(t);
                Kill(t);
            }
            s_Tweens.RemoveAll(t => t.m_Killed);
        }

        static bool TargetGone(Tween t)
        {
            UnityEngine.Object o = t.m_Target as UnityEngine.Object;
            return DOTween.useSafeMode && (object)o != null && o == null;
        }

        internal static int KillByTarget(object target, bool complete)
        {
            Observe();
            int count = 0;
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (t.m_Killed || !Equals(t.m_Target, target)) continue;
                if (complete && !TargetGone(t))
                {
                    if (!t.m_StartupDone)
                    {
                        t.m_StartupDone = true;
                        t.Startup();
                    }
                    Complete(t);
                }
                Kill(t);
                count++;
            }
            s_Tweens.RemoveAll(t => t.m_Killed);
            return count;
        }

        static void Complete(Tween t)
        {
            if (t.m_Completed) return;
            t.m_Completed = true;
            t.Apply(1f);
            Callback(t.m_OnComplete);
        }

        static void Kill(Tween t)
        {
            if (t.m_Killed) return;
            t.m_Killed = true;
            Callback(t.m_OnKill);
        }

        static void Callback(TweenCallback callback)
        {
            if (callback == null) return;
            if (!DOTween.useSafeMode)
            {
                callback();
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("An error inside a tween callback was silently taken care of > " + e.Message + "\n\n" + e.StackTrace + "\n\n");
            }
        }

        static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) * 0.5f;
                case Ease.OutQuart: return 1f - Mathf.Pow(1f - t, 4f);
                case Ease.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) * 0.5f;
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                default: return -t * (t - 2f); // OutQuad, DOTween's default
            }
        }
    }
}
