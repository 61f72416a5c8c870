/*
 * Transition that raises a blur value on a screenshot image, then fades in an overlay image, and
 * shows progress as percentage text. Ending hides the screenshot and text, fades the overlay back
 * out and then runs the callback. isAnimating stays true from the start of Blur until FadeIn
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SceneTransitionBlur : SceneTransition
{
    [SerializeField]
    private Text m_textProgress;

    [SerializeField]
    private RawImage m_rawImageScreenShot;

    [SerializeField]
    private Image m_imageFadeIn;

    [SerializeField]
    private float m_durationBlur = 1f;

    [SerializeField]
    private float m_durationFadeIn = 1f;

    public override void SetProgressValue(float progress, string description)
    {
        // The P1 format shows 0.75 as 75.0 with a percent sign, in the current culture's style.
        m_textProgress.text = string.Format("{0:P1}", progress);
    }

    public override void PlayAnimation()
    {
        SetScreenShot();

        StartCoroutine("Blur");
    }

    private void SetScreenShot()
    {
    }

    IEnumerator Blur()
    {
        isAnimating = true;

        var timeLeft = m_durationBlur;
        var blur = 0f;

        while (timeLeft > 0)
        {
            m_rawImageScreenShot.material.SetFloat("_Size", blur);
            // Climbs to about 3 over m_durationBlur seconds.
            blur += 3 * Time.deltaTime / m_durationBlur;
            yield return null;
            timeLeft -= Time.deltaTime;
        }

        yield return StartCoroutine("FadeIn");

        isAnimating = false;
    }

    IEnumerator FadeIn()
    {
        isAnimating = true;

        var targetColor = m_imageFadeIn.color;

        while (m_imageFadeIn.color.a < 1)
        {
            // Color is a struct, so alpha is changed on a copy and assigned back; the loop ends
            // once alpha reaches 1.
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
