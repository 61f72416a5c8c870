/*
 * Shows an event banner popup. SetPopupData stores the data and the delay callback and starts
 * downloading a bundle; the asset named after the URL's file name becomes the popup image. Open
 * clears the image and toggle before the popup animates in. Cancelling stops the download and,
 * when the toggle is on, passes the data to the delay callback before closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElneFen.Logic;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.UI;

public class UIEventPopup : UIPopupBase
{
    Animator m_animator = default;
    Action<EventPopupData> m_setDelayFunc = default;

    EventPopupData m_data = default;

    [SerializeField]
    RawImage m_contentImage = default;
    [SerializeField]
    Toggle m_toggle = default;

    public override void Initialize()
    {
        m_animator = GetComponent<Animator>();
    }

    public override void Dispose()
    {

    }

    public override UIType GetUIType()
    {
        return UIType.kEventPopup;
    }

    public void SetPopupData(EventPopupData data, Action<EventPopupData> setDelayFunc)
    {
        m_data = data;

        m_setDelayFunc = setDelayFunc;
        // Started by method name so that OnClickCancel can stop it with the same name.
        StartCoroutine("downloadBanner", data.resource);
    }

	private IEnumerator downloadBanner(string bannerName)
	{
        // The asset name is the last path segment, so a/b/summer gives summer.
        var assetName = System.IO.Path.GetFileName(bannerName);
        WWW www = new WWW(bannerName);
        while (!www.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            var bundle = www.assetBundle;
            m_contentImage.texture = bundle.LoadAsset<Texture>(assetName);
            // Unload(false) frees the bundle while the texture already loaded from it stays in
            // use.
            bundle.Unload(false);
        }

        www.Dispose();
	}

    public override void Open()
    {
        m_contentImage.texture = null;
        m_toggle.isOn = false;
        base.Open();
        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);
    }

    public override void Close()
    {
        ClosePopUp(m_animator, false, false);
    }


    public void OnClickContentImage()
    {
        Close();
    }

    public void OnClickCancel()
    {
        // When the toggle is checked, the stored data goes to the delay callback before the popup
        // closes.
        StopCoroutine("downloadBanner");

        if (m_toggle.isOn && m_setDelayFunc != null)
        {
            m_setDelayFunc(m_data);
        }

        Close();
    }
}
