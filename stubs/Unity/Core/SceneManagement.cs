// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager and Scene; loads go
// through the Host frame loop (end of this frame, or a frame later for the async forms).
using System;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public partial struct Scene
    {
        readonly string m_Name;
        readonly int m_BuildIndex;

        internal Scene(string name, int buildIndex)
        {
            m_Name = name;
            m_BuildIndex = buildIndex;
        }

        public string name { get { return m_Name; } }
        public int buildIndex { get { return m_BuildIndex; } }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Name == rhs.m_Name; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Name != rhs.m_Name; }
        public override bool Equals(object other) { return other is Scene && this == (Scene)other; }
        public override int GetHashCode() { return m_Name == null ? 0 : m_Name.GetHashCode(); }
    }

    public static partial class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return Host.ActiveScene; }

        public static void LoadScene(string sceneName) { Host.QueueSceneLoad(sceneName, Host.SceneIndex(sceneName), false); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { Host.QueueSceneLoad(Host.SceneName(sceneBuildIndex), sceneBuildIndex, false); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Host.QueueSceneLoad(sceneName, Host.SceneIndex(sceneName), true); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(sceneName); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Host.QueueSceneLoad(Host.SceneName(sceneBuildIndex), sceneBuildIndex, true); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(sceneBuildIndex); }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded != null) sceneLoaded(scene, mode);
        }

        internal static void ResetEvents()
        {
            sceneLoaded = null;
        }
    }
}
