// Stand-in for the Unity engine (UnityEngine): Debug (logs to stdout with a prefix), Time and
// UnityException.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert = 1, which this stub leaves out.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static partial class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine("[Unity " + type + "] " + text);
            if (type == LogType.Error || type == LogType.Exception) Host.Errors.Add(text);
        }
    }

    public static partial class Time
    {
        internal static float s_TimeScale = 1f;
        internal static float s_Time;
        internal static float s_DeltaTime;
        internal static float s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static int s_FrameCount;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_UnscaledTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
        }
    }

    public partial class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
