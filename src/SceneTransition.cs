/*
 * Base for loading-screen transitions that persist across scene loads and run a chain of named
 * initialization steps. StartTransition stores the names, then Initialize sends each one in turn
 * by SendMessage to the object named SceneMaster, passing itself as the callback. A step reports
 * partial progress with done false and calls back with done true to advance. Progress runs from
 * 0.5 to 1 over the steps, and after the last one EndInitialization shows 1, waits a second and
 * invokes the completion action. Subclasses supply the visuals.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public abstract class SceneTransition : MonoBehaviour
{
    protected List<string> m_initializeMethodNames;
    protected int m_totalCallCount;
    protected Action InitializeCompleted;
    protected bool isAnimating = false;

    [SerializeField]
    private Canvas m_canvas;

    private GameObject masterObject;

    public abstract void SetProgressValue(float p, string d);
    public abstract void PlayAnimation();
    public abstract void EndAnimation(Action AnimationDone);

    public bool IsAnimating { get { return isAnimating; } }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }

    private GameObject MasterObject { get { if (null == masterObject) { masterObject = GameObject.Find("SceneMaster"); } return masterObject; } }

    public virtual void StartTransition(List<string> initializeMethodNames, Action InitializeCompleted)
    {
        this.InitializeCompleted = InitializeCompleted;
        m_initializeMethodNames = initializeMethodNames;
        setCanvasCamera();

        // With no steps or no SceneMaster the chain is skipped and completion follows directly.
        if (m_initializeMethodNames.Count == 0 || null == MasterObject)
        {
            StartCoroutine("EndInitialization");
        }
        else
        {
            Initialize(true);
        }
    }

    protected void Initialize(bool done, float progress = 1)
    {
        if (done)
        {
            if (m_initializeMethodNames.Count - m_totalCallCount > 0)
            {
                // With 4 steps and 2 started this shows 0.5 + 2/4 * 0.5 = 0.75.
                var progress_value = m_totalCallCount > 0 ? 0.5f + m_totalCallCount / (float)m_initializeMethodNames.Count * 0.5f : 0.5f;
                SetProgressValue(progress_value, string.Empty);
                MasterObject.SendMessage(m_initializeMethodNames[m_totalCallCount++], (Action<bool, float>)Initialize);
            }
            else
            {
                StartCoroutine("EndInitialization");
            }
        }
        else
        {
            // Interpolates inside the running step: with 4 steps and 2 started, progress 0.5 gives
            // 0.625 + 0.125 * 0.5 = 0.6875.
            var progress_before = 0.5f + (m_totalCallCount - 1) / (float)m_initializeMethodNames.Count * 0.5f;
            var progress_after = 0.5f + m_totalCallCount / (float)m_initializeMethodNames.Count * 0.5f;
            SetProgressValue(progress_before + (progress_after - progress_before) * progress, string.Empty);
        }
    }

    private void setCanvasCamera()
    {
        if (null != m_canvas)
        {
        }
    }

    IEnumerator EndInitialization()
    {
        SetProgressValue(1, string.Empty);
        yield return Yielders.WaitForSeconds(1);
        InitializeCompleted();
    }
}
