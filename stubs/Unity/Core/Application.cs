// Stand-in for the Unity engine (UnityEngine): Application (platform Android, folders set by the
// host, OpenURL recorded) and PlayerPrefs (kept in a file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34,
        ChineseSimplified = 40, ChineseTraditional = 41
    }

    public static partial class Application
    {
        static string s_StreamingAssetsPath = "";
        static string s_PersistentDataPath = "";
        static string s_DataPath = "";

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string streamingAssetsPath { get { return s_StreamingAssetsPath; } }
        public static string persistentDataPath { get { return s_PersistentDataPath; } }
        /// <summary>
        /// Here always a cache folder inside persistentDataPath, while in Unity it is a separate
        /// folder of the platform.
        /// </summary>
        public static string temporaryCachePath { get { return Path.Combine(s_PersistentDataPath, "cache"); } }
        // The game's Assets folder: the folder beside the resources folder (src/Assets for src/Resources).
        public static string dataPath { get { return s_DataPath; } }
        public static string version { get; internal set; }
        /// <summary>
        /// Only stored: nothing reads it to pace frames, unlike Unity, where it sets the player's
        /// frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; }
        public static SystemLanguage systemLanguage { get; internal set; }

        internal static void Reset(string dataPath, string streamingAssetsPath, string persistentDataPath)
        {
            s_DataPath = dataPath;
            s_StreamingAssetsPath = streamingAssetsPath ?? "";
            s_PersistentDataPath = persistentDataPath ?? "";
            if (s_PersistentDataPath.Length > 0) Directory.CreateDirectory(s_PersistentDataPath);
            version = "1.0.0";
            targetFrameRate = -1;
            systemLanguage = SystemLanguage.English;
        }

        public static void OpenURL(string url)
        {
            Host.OpenedUrls.Add(url);
            Debug.Log("Application.OpenURL " + url);
        }

        // Quit: the host sees Host.QuitRequested; OnApplicationQuit goes to every script.
        public static void Quit()
        {
            if (Host.QuitRequested) return;
            Host.QuitRequested = true;
            foreach (MonoBehaviour b in Host.s_Behaviours.ToArray()) Host.CallLifecycle(b, "OnApplicationQuit");
        }

        public static AsyncOperation LoadLevelAsync(string levelName) { return SceneManagement.SceneManager.LoadSceneAsync(levelName); }
    }

    public static partial class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        // Reads the values kept under persistentDataPath (one "type key value" line each, escaped).
        internal static void Load()
        {
            s_Values.Clear();
            if (Application.persistentDataPath.Length == 0 || !File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                if (parts[0] == "i") s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                else if (parts[0] == "f") s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                else s_Values[key] = value;
            }
        }

        public static void Save()
        {
            // With no persistentDataPath set, values stay only in memory and are lost at the next
            // Load.
            if (Application.persistentDataPath.Length == 0) return;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in s_Values)
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString());
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every SetInt, SetString and DeleteKey rewrites the whole file at once, so values persist
        /// without Save, while Unity keeps changes in memory until Save or quit.
        /// </summary>
        static void Set(string key, object value)
        {
            s_Values[key] = value;
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }

        public static bool HasKey(string key) { return s_Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            s_Values.Remove(key);
            Save();
        }
    }
}
