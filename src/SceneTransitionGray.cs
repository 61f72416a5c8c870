/*
 * Transition that captures the current screen into a raw image, blends it toward black and white,
 * then fades in an overlay image, showing progress as percentage text. Ending hides the screenshot
 * and text, fades the overlay out and then runs the callback.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SceneTransitionGray : SceneTransition
{
    [SerializeField]
    private Text m_textProgress;

    [SerializeField]
    private RawImage m_rawImageScreenShot;

    [SerializeField]
    private Image m_imageFadeIn;

    [SerializeField]
    private float m_durationGray = 1f;

    [SerializeField]
    private float m_durationFadeIn = 1f;

    public override void SetProgressValue(float progress, string description)
    {
        m_textProgress.text = string.Format("{0:P1}", progress);
    }

    public override void PlayAnimation()
    {
        SetScreenShot();

        StartCoroutine("Gray");
    }

    private void SetScreenShot()
    {
        // Both texture references are cleared before a fresh capture is assigned.
        m_rawImageScreenShot.material.mainTexture = null;
        m_rawImageScreenShot.texture = null;
        m_rawImageScreenShot.texture = ScreenTextureGenerator.GetScreenTexture();
    }

    IEnumerator Gray()
    {
        isAnimating = true;

        var timeLeft = m_durationGray;
        var gray = 0f;

        while (timeLeft > 0)
        {
            m_rawImageScreenShot.material.SetFloat("_bwBlend", gray);
            // Rises by 1 over m_durationGray seconds. Because it is set before being raised, the
            // last value applied stays just under 1.
            gray += Time.deltaTime / m_durationGray;
            yield return null;
            timeLeft -= Time.deltaTime;
        }

        // isAnimating is cleared only after the overlay has fully faded in.
        yield return StartCoroutine("FadeIn");

        isAnimating = false;
    }

    IEnumerator FadeIn()
    {
        isAnimating = true;

        var targetColor = m_imageFadeIn.color;

        while (m_imageFadeIn.color.a < 1)
        {
            // Color is a struct, so alpha is raised on a copy and assigned back until it reaches
            // 1.
            targetColor.a += Time.deltaTime / m_durationFadeIn;
            m_imageFadeIn.color = targetColor;
            yield return null;
        }
    }

    public override void EndAnimation(Action AnimationDone)
    {
        m_rawImageScreenShot.enabled = false;
        m_textProgress.enabled = false;
        StartCoroutine("FadeOut", AnimationDone);
    }

    IEnumerator FadeOut(Action AnimationDone)
    {
        isAnimating = true;

        var targetColor = m_imageFadeIn.color;

        while (m_imageFadeIn.color.a > 0)
        {
            targetColor.a -= Time.deltaTime / m_durationFadeIn;
            m_imageFadeIn.color = targetColor;
            yield return null;
        }

        isAnimating = false;
        AnimationDone();
    }
}
