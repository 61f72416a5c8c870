/*
 * Runs the login screen. Open hides the loading overlay and shows the login buttons, and shows the
 * Facebook button only when SPASSNSManager is not logged in. OnClickLogin first settles any stored
 * IAP validation request, then calls moveMainScene. That method either sends a brand-new player
 * into tutorial stage 1 or loads the main scene. OnClickFaceBookLogin joins the network through
 * Facebook, then reinitializes the network and reruns the login check in a coroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using PelbeLor.Library;
using BPProtocol;
using UnityEngine.UI;
using System.Collections.Generic;

public class UILogin : UIBase
{
    /// <summary>
    /// PlayerPrefs key set to 1 once the first tutorial stage entry is accepted by the server;
    /// while it is 0 and no stage has been cleared, login leads to the tutorial.
    /// </summary>
    private const string m_kFirstLoginFlag = "FirstLoginFlag";
    private const int m_kStartTutorialFirstStageNum = 1;

    [SerializeField]
    private GameObject m_buttonLogin;
    [SerializeField]
    private GameObject m_buttonFBLogin;

    [SerializeField]
    private GameObject m_loadingTextImageGo;

    public override void Close()
    {

    }

    public override void Dispose()
    {

    }

    public override UIType GetUIType()
    {
        return UIType.kLoginBase;
    }

    public override void Initialize()
    {

    }

    public override void Open()
    {
        TMonoSingleton<UIManager>.Instance.OnLoadingActive(false, false);
        m_loadingTextImageGo.SetActive(false);
        m_buttonLogin.SetActive(true);
        m_buttonFBLogin.SetActive(!TMonoSingleton<SPASSNSManager>.Instance.IsLogin);
        
    }

    public void OnClickLogin()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);

        TMonoSingleton<UIManager>.Instance.OnLoadingActive(true, false);
        // moveMainScene is passed as the continuation, so it runs after validation finishes, or at
        // once when nothing is pending.
        checkIAPValidationRequestData(moveMainScene);
    }

    private void checkIAPValidationRequestData(Action taskDone)
    {
        string userUid = ClientDataManager.Instance.UserUID;
        IAPValidationRequest validationRequest = TMonoSingleton<IAPManager>.Instance.GetValidationRequestMessage(userUid);
        // With no stored validation request for this user, login continues at once.
        if (validationRequest == null)
        {
            if (taskDone != null)
                taskDone();
            return;
        }

        TMonoSingleton<IAPManager>.Instance.RequestIAPValidation(validationRequest, (string error, RewardResultInfo result) =>
        {
            // On success the stored request is removed and the rewards from the result are
            // granted.
            if (string.IsNullOrEmpty(error))
            {
                TMonoSingleton<IAPManager>.Instance.ClearValidationRequestMessage(userUid);
                ClientDataManager.Instance.GiveReward(result);
            }
            else
            {
                // Only the listed error types remove the stored request; any other error keeps it
                // stored.
                if (error == RequestErrorType.IAP_ERROR_INVALIDATE_INVALID_SIGNATURE.ToString() ||
                    error == RequestErrorType.IAP_ERROR_INVALIDATE_ALREADY_REGIST.ToString() ||
                    error == RequestErrorType.IAP_ERROR_INVALIDATE_ALREADY_PURCHASED.ToString() ||
                    error == RequestErrorType.IAP_ERROR_INVALIDATE_NO_SUCH_PURCHASEINFO.ToString() ||
                    error == RequestErrorType.IAP_ERROR_INVALIDATE_ALREADY_VALIDATED.ToString() ||
                    error == RequestErrorType.IAP_VALIDATION_STARTUP.ToString() ||
                    error == RequestErrorType.IAP_ERROR_INVALIDATE_FORGED.ToString())
                {
                    TMonoSingleton<IAPManager>.Instance.ClearValidationRequestMessage(userUid);
                }
            }

            // The continuation runs whether validation succeeded or failed, so an IAP error never
            // blocks login.
            if (taskDone != null)
                taskDone();
        });

    }

    private void moveMainScene()
    {
        // Example: a player with LastClearedStage 0 and no flag goes into stage 1. Clearing any
        // stage, or having the flag set to 1, sends the player to the main scene instead.
        if (ClientDataManager.Instance.LastClearedStage == 0 &&
           PlayerPrefs.GetInt(m_kFirstLoginFlag, 0) == 0)
            changeStageEnterGameScene(m_kStartTutorialFirstStageNum);
        else
        {
            TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kMain, null, false, SceneTransitionAnimationType.kFadeInOut);
        }

    }

    public void OnClickFaceBookLogin()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        TMonoSingleton<UIManager>.Instance.OnLoadingActive(true, false);

        // On success both login buttons are hidden and the login is reloaded; on failure an error
        // message is shown.
        TMonoSingleton<BPNetworkManager>.Instance.FacebookJoinNework(()=>{
            m_buttonLogin.SetActive ( false );
            m_buttonFBLogin.SetActive ( false );
            
            StartCoroutine ( fbReloadLogin () );
        } , (resultType , resultMessage) =>
        {
            TMonoSingleton< UIManager >.Instance.OpenErrorMessage ( resultType , resultMessage , string.Empty);
        } );
    }

    private IEnumerator fbReloadLogin ()
    {
        // The logged-in flag is reset and the network reinitialized before LoginManager.LoginCheck
        // runs; the loading overlay is hidden only after that coroutine finishes.
        TMonoSingleton<BPNetworkManager>.Instance.IsLoggedIn = false;
        TMonoSingleton<BPNetworkManager>.Instance.initNetwork();
        yield return StartCoroutine(TMonoSingleton<LoginManager>.Instance.LoginCheck());

        TMonoSingleton<UIManager>.Instance.OnLoadingActive(false, false);
    }

    private void changeStageEnterGameScene(int stageNum)
    {
        // The tutorial stage is entered with an empty item list.
        List<ItemInfo> currentItemList = new List<ItemInfo>();

        TMonoSingleton<StageManager>.Instance.SetCurrentStageNum(PlayType.StageTypeNormal,
                                                                stageNum);

        TMonoSingleton<BPNetworkManager>.Instance.SendStageEnter(TMonoSingleton<StageManager>.Instance.CurrentStageNum,
                                                TMonoSingleton<StageManager>.Instance.CurrentStageType,
                                                currentItemList,
                                                () =>
        {
            TMonoSingleton<LoginManager>.Instance.isFirstLogin = true;
            // The first-login flag is written only after the server accepts the stage entry, so a
            // failed entry leaves the tutorial pending.
            PlayerPrefs.SetInt(m_kFirstLoginFlag, 1);
            TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kGame, null, false, SceneTransitionAnimationType.kFadeInOut);
        },
                                                (resultMessage, errorType) =>
        {
            // Any error other than FIRST_ENTER_STAGE_ITEM_INFO_VALIDATION shows a message whose
            // action retries the entry with the same stage number; that one error type shows
            // nothing.
            if (!errorType.Equals(RequestErrorType.FIRST_ENTER_STAGE_ITEM_INFO_VALIDATION.ToString()))
            {
                Action doneAction = () =>
                {
                    changeStageEnterGameScene(stageNum);
                };
                TMonoSingleton<UIManager>.Instance.OpenErrorMessage(resultMessage, errorType, string.Empty, doneAction);
            }
        });

    }

    /// <summary>
    /// Opens the platform achievements UI through Unity's Social API; Leaderboards below does the
    /// same for leaderboards.
    /// </summary>
    public void Achievements()
    {
        Social.ShowAchievementsUI();
    }

    public void Leaderboards()
    {
        Social.ShowLeaderboardUI();
    }
}
