/*
 * Transition that fades a canvas group in and out over m_duration seconds and shows a random
 * loading tip image with its matching text; progress is not displayed. PlayAnimation picks the tip
 * and starts the fade-in, and EndAnimation fades out before running the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelbeLor.Library;

public class SceneTransitionFadeInOut : SceneTransition
{
    private const string m_kLoadingTipFilePath = "Sprites/Loading/loading_tip_{0}";
    private const int m_kLoadingTipMaxSize = 15;

    [SerializeField]
    private CanvasGroup m_canvasCroup;

    [SerializeField]
    private Image m_descriptionImage;

    [SerializeField]
    private TextMeshProUGUI m_textTipDescription;

    [SerializeField]
    private AudioClip m_transitionSFX;

    [SerializeField]
    private float m_duration = 1f;

    public override void PlayAnimation()
    {
        // The upper bound is exclusive for integers, so tips run from 1 to 15.
        int tipNumber = UnityEngine.Random.Range(1, m_kLoadingTipMaxSize + 1);
        // The file path pads the number to two digits, so tip 7 loads loading_tip_07, while the
        // text key below uses 7 unpadded.
        m_descriptionImage.sprite = TMonoSingleton<PelbeLor.Library.ResourceManager>.Instance.Load<Sprite>(string.Format(m_kLoadingTipFilePath, tipNumber.ToString("00")));
        m_textTipDescription.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(string.Format("ui.loadingtip.description.{0}", tipNumber));
        m_descriptionImage.SetNativeSize();

        StartCoroutine("FadeIn");
    }

    public override void EndAnimation(Action AnimationDone)
    {
        StartCoroutine("FadeOut", AnimationDone);
    }

    IEnumerator FadeIn()
    {
        isAnimating = true;

        // Alpha is reset so each fade starts from fully transparent, wherever a previous fade
        // stopped.
        m_canvasCroup.alpha = 0f;

        while (m_canvasCroup.alpha < 1)
        {
            m_canvasCroup.alpha += Time.deltaTime / m_duration;
            yield return null;
        }

        isAnimating = false;
    }

    IEnumerator FadeOut(Action AnimationDone)
    {
        isAnimating = true;

        m_canvasCroup.alpha = 1f;

        while (m_canvasCroup.alpha > 0)
        {
            m_canvasCroup.alpha -= Time.deltaTime / m_duration;
            yield return null;
        }

        isAnimating = false;
        AnimationDone();
    }

    public override void SetProgressValue(float progress, string description)
    {
        // N/A
    }
}
