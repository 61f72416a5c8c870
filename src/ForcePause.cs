/*
 * Pauses or resumes the game by setting Time.timeScale to 0 or 1 and showing or hiding this
 * object, but only in the game scene once it has fully loaded.
 */
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.UI;

public class ForcePause : MonoBehaviour
{
    public void Pause(bool pause)
    {
        if(TMonoSingleton<SceneManager>.Instance.CurrentScene != SceneType.kGame)
            return;

        if (!TMonoSingleton<SceneManager>.Instance.IsSceneLoadedCompletly)
            return;

        if (pause)
        {
            Time.timeScale = 0;
            gameObject.SetActive(true);
        }

        else
        {
            Time.timeScale = 1;
            gameObject.SetActive(false);
        }
    }
}
