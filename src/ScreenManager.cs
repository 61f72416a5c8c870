/*
 * Singleton that watches screen orientation and switches canvas scaling, camera size and, in the
 * main scene, the stage map position between landscape and portrait setups. Initialize turns
 * watching on, which applies the current orientation once with isInit true. It then starts a
 * coroutine that reapplies settings only when the orientation changes. Settings depend on the
 * current scene; scenes other than main and game are left untouched.
 */
using UnityEngine;
using System.Collections;
using PelbeLor.Library;

public class ScreenManager : PelbeLor.Library.TMonoSingleton<ScreenManager>
{
    private ScreenOrientation m_currentOrientation;

    private bool m_isUpdate = false;

    IEnumerator checkOrientation()
    {
        // Ends on the frame after setCheckOrientation(false), and each call with true starts
        // another coroutine.
        while (m_isUpdate)
        {
            if (m_currentOrientation != Screen.orientation)
            {
                m_currentOrientation = Screen.orientation;
                setOrientation();
            }

            yield return null;
        }
    }

    void setOrientation(bool isInit = false)
    {
        // Only the three landscape values count as landscape; every other orientation gets the
        // portrait setup.
        if (m_currentOrientation == ScreenOrientation.LandscapeLeft ||
                m_currentOrientation == ScreenOrientation.Landscape ||
                m_currentOrientation == ScreenOrientation.LandscapeRight)
        {
            UseLandscapeCameraSettings(isInit);
        }
        else
        {
            UsePortraitCameraSettings(isInit);
        }
    }

    public override void Initialize()
    {
        setCheckOrientation(true);
    }

    public void setCheckOrientation(bool isUpdate)
    {
        m_isUpdate = isUpdate;
        if (m_isUpdate)
        {
            m_currentOrientation = Screen.orientation;
            setOrientation(true);
            StartCoroutine(checkOrientation());
        }
    }

    private void UseLandscapeCameraSettings(bool isInit = false)
    {
        switch (TMonoSingleton<SceneManager>.Instance.CurrentScene)
        {
            case SceneType.kMain:
                TMonoSingleton<UIManager>.Instance.SetCanvasScaleOrientation(true);
                TMonoSingleton<StageMapManager>.Instance.SetOrientationMapPos(true, isInit);
                Camera.main.orthographicSize = 320f;
                break;

            case SceneType.kGame:
                TMonoSingleton<UIManager>.Instance.SetCanvasScaleOrientation(true);
                Camera.main.orthographicSize = 500f;
                break;
        }
    }

    private void UsePortraitCameraSettings(bool isInit = false)
    {
        switch (TMonoSingleton<SceneManager>.Instance.CurrentScene)
        {
            case SceneType.kMain:
                TMonoSingleton<UIManager>.Instance.SetCanvasScaleOrientation(false);
                // Portrait size grows with the aspect ratio: a 1080 by 1920 screen gives 1.778 and
                // a size of about 538.
                float portScale = (float)Screen.height / (float)Screen.width;
                GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize = 302.6263f * portScale;
                // Both cameras are found by name and get the same size.
                GameObject.Find("TutorialCamera").GetComponent<Camera>().orthographicSize = 302.6263f * portScale;

                TMonoSingleton<StageMapManager>.Instance.SetOrientationMapPos(false, isInit);
                break;

            case SceneType.kGame:
                TMonoSingleton<UIManager>.Instance.SetCanvasScaleOrientation(false);
                Camera.main.orthographicSize = 677f;
                break;
        }
    }

    public override void Destroy()
    {
    }
}
