// Stand-in for the Unity engine (UnityEngine): AudioSource and AudioListener (values kept, no sound)
// and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// These do nothing here, so nothing ever plays, unlike Unity.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public static partial class SystemInfo
    {
        // Kept in persistentDataPath, so one install keeps its id across restarts.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "deviceid.txt");
                if (Application.persistentDataPath.Length > 0 && File.Exists(file)) return File.ReadAllText(file).Trim();
                string id = Guid.NewGuid().ToString("N");
                if (Application.persistentDataPath.Length > 0) File.WriteAllText(file, id);
                return id;
            }
        }

        /// <summary>
        /// Fixed strings here; Unity reports the real device.
        /// </summary>
        public static string deviceModel { get { return "Headless Android Device"; } }
        public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
        public static int systemMemorySize { get { return 4096; } }
    }
}
