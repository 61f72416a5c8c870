/*
 * Pause popup that stops the game while it is open and offers resume, retry, quit and sound
 * toggles. Initialize finds the on/off indicator objects under BGM and SOUND, syncs them with
 * SoundManager and fetches the animator, so it must run before Open. Open sets Time.timeScale to 0
 * and clears the single-press guard. Each action button then sets that guard, so only the first
 * click between two opens is acted on. Close and the retry path set the time scale back to 1
 * before any delayed scene change is scheduled.
 */
using System;
using UnityEngine;
using PelbeLor.Library;

public class UIPausePopUp : UIPopupBase
{
    /// <summary>
    /// Animator
    /// </summary>
    Animator m_animator;

    /// <summary>
    /// BGM On Object
    /// </summary>
    GameObject m_bgmOn;

    /// <summary>
    /// BGM Off Object
    /// </summary>
    GameObject m_bgmOff;

    /// <summary>
    /// Sound On Object
    /// </summary>
    GameObject m_soundOn;

    /// <summary>
    /// Sound Off Object
    /// </summary>
    GameObject m_soundOff;

    /// <summary>
    /// 다른 버튼을 눌렀다면
    /// </summary>
    bool m_alreadyButtonPressed;

    /// <summary>
    /// UI를 초기화 한다.
    /// </summary>
    public override void Initialize()
    {
        // Paths are relative to this popup's transform. A missing child gives null from FindChild,
        // and reading .gameObject from it throws.
        m_bgmOn = transform.FindChild("BGM/On").gameObject;
        m_bgmOff = transform.FindChild("BGM/Off").gameObject;

        m_soundOn = transform.FindChild("SOUND/On").gameObject;
        m_soundOff = transform.FindChild("SOUND/Off").gameObject;

        SetBGMButton();
        SetSoundButton();

        m_animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Set Sound button
    /// </summary>
    void SetSoundButton()
    {
        // Exactly one of the two indicator objects is active, matching the current FX flag.
        // OnClickFX calls this again after each toggle.
        if (TMonoSingleton<SoundManager>.Instance.IsFXOn())
        {
            m_soundOn.SetActive(true);
            m_soundOff.SetActive(false);
        }
        else
        {
            m_soundOn.SetActive(false);
            m_soundOff.SetActive(true);
        }
    }

    /// <summary>
    /// Set BGM button
    /// </summary>
    void SetBGMButton()
    {
        // Same on/off pairing as SetSoundButton, driven by the BGM flag instead.
        if (TMonoSingleton<SoundManager>.Instance.IsBGMOn())
        {
            m_bgmOn.SetActive(true);
            m_bgmOff.SetActive(false);
        }
        else
        {
            m_bgmOn.SetActive(false);
            m_bgmOff.SetActive(true);
        }
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {

    }

    /// <summary>
    /// UIType
    /// </summary>
    /// <returns></returns>
    public override UIType GetUIType()
    {
        return UIType.kPausePopUp;
    }

    /// <summary>
    /// Open
    /// </summary>
    public override void Open()
    {
        base.Open();
        OpenAnimationPopup(m_animator, m_kPlayPopupHashID);
        // Freezes scaled time while paused. Close and OnClickRetry set it back to 1.
        Time.timeScale = 0.0f;
        // Reset on every open so the buttons respond again after the popup has been closed and
        // reopened.
        m_alreadyButtonPressed = false;
    }

    /// <summary>
    /// Close
    /// </summary>
    public override void Close()
    {
        ClosePopUp(m_animator);
        Time.timeScale = 1.0f;
    }

    /// <summary>
    /// 뒤로가기
    /// </summary>
    public void OnClickPlayOn()
    {
        if (m_alreadyButtonPressed)
            return;
        
        // Set before Close so further taps during the close animation are ignored.
        m_alreadyButtonPressed = true;
        Close();
    }

    /// <summary>
    /// 다시하기
    /// </summary>
    public void OnClickRetry()
    {
        if (m_alreadyButtonPressed)
            return;
        
        m_alreadyButtonPressed = true;


        // Closes and restores time directly, which matches what Close does, before the game is
        // ended with a retry flag of true.
        ClosePopUp(m_animator);
        Time.timeScale = 1.0f;
        GameManager.Instance.GameQuit(true, () => {
            float delay = 0.0f;
            // UnlimitedLife holds an expiry time. Once it is earlier than now, the apple decrease
            // effect plays and the stage popup opens after 2 seconds; otherwise it opens with no
            // delay.
            if (ClientDataManager.Instance.UnlimitedLife < DateTime.UtcNow)
            {
                EffectManager.Instance.ShowEffect(EffectType.AppleDecreaseEffect, new Vector3(0.0f, 160.0f, 0.0f));
                delay = 2.0f;
            }

            TMonoSingleton<GameManager>.Instance.StartCoroutine(BPUtillity.SleepEndEvent(() => 
            { 
                // 스테이지 선택창 연다.
				TMonoSingleton<UIManager>.Instance.Open(UIType.kStagePopup, 0);
            }, delay));
        });
    }

    /// <summary>
    /// Quit Game
    /// </summary>
    public void OnClickQuit()
    {
        if (m_alreadyButtonPressed)
            return;
        
        m_alreadyButtonPressed = true;

        Close();

        // With no level editor data manager instance, the game is quit and the main scene is
        // loaded. Otherwise the StageEditor scene is loaded instead.
        if (TMonoSingleton<EditorStageDataManager>.Instance == null)
        {
			TMonoSingleton<UIManager>.Instance.ClearPopUpList();
            GameManager.Instance.GameQuit(false, () => {
                
                float delay = 0.0f;
                if (ClientDataManager.Instance.UnlimitedLife < DateTime.UtcNow)
                {
                    delay = 2.0f;
                    EffectManager.Instance.ShowEffect(EffectType.AppleDecreaseEffect, new Vector3(0.0f, 160.0f, 0.0f));
                }

                TMonoSingleton<GameManager>.Instance.StartCoroutine(BPUtillity.SleepEndEvent(() => { 
                    SceneManager.Instance.ChangeScene(SceneType.kMain); 
                }, delay));

            });
        }
        else
        {
			TMonoSingleton<UIManager>.Instance.ClearPopUpList();
			// The loading overlay stays on through the delay and the asynchronous StageEditor load
			// that follows.
			TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

            // 레벨 에디터
            float delay = 0.0f;
            // Same expiry check as the other paths: a 2 second delay for the effect when unlimited
            // life has run out, else 0.
            if (ClientDataManager.Instance.UnlimitedLife < DateTime.UtcNow)
            {
                EffectManager.Instance.ShowEffect(EffectType.AppleDecreaseEffect, new Vector3(0.0f, 160.0f, 0.0f));
                delay = 2.0f;
            }

            TMonoSingleton<GameManager>.Instance.StartCoroutine(BPUtillity.SleepEndEvent(() => { 
                Application.LoadLevelAsync("StageEditor");
            }, delay));
        }
    }

    /// <summary>
    /// BGM On Off 
    /// </summary>
    public void OnClickBGM()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        // Toggles by reading the current flag and writing its inverse, then re-syncs the indicator
        // objects.
        SoundManager.Instance.SetBGM(!SoundManager.Instance.IsBGMOn());
        SetBGMButton();
        // Saved at once, as the setting popup saves on close: retry leaves this popup without Close.
        ClientDataManager.Instance.SaveSettingValue();
    }

    /// <summary>
    /// FX On Off
    /// </summary>
    public void OnClickFX()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        SoundManager.Instance.SetFX(!SoundManager.Instance.IsFXOn());
        SetSoundButton();
        ClientDataManager.Instance.SaveSettingValue();
    }


}
