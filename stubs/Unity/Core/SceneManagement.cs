// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager; loads go
// through the Host frame loop (end of this frame, or a frame later for the async forms).

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        public static void LoadScene(string sceneName) { Host.QueueSceneLoad(sceneName, false); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return Host.QueueSceneLoad(sceneName, true); }
    }
}
