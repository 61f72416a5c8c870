/*
 * Drives the settings popup. Initialize caches the Animator, sets the platform icon, syncs the
 * BGM, effect and push on/off visuals, and hides the language, customer-service and coupon
 * sub-panels. Open plays the open animation and fills in the version, user ID, social login label
 * and coupon button visibility; Close plays the close animation and saves settings through
 * ClientDataManager. Toggle handlers change values held by SoundManager or ClientDataManager and
 * then redraw the visuals from those managers, so the popup keeps no toggle state of its own.
 * Applying a language or confirming a social logout deletes client data and changes to the login
 * scene.
 */
using System;
using BPClient;
using BPClient.Logic;
using BPProtocol;
using PelbeLor.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISettingPopup : UIPopupBase
{
    /// <summary>
    /// Set in Initialize and handed to the base open/close animation helpers, so Initialize must
    /// run before Open or Close.
    /// </summary>
    private Animator m_animator;
    private readonly int m_kCloseTriggerHash = Animator.StringToHash("CloseTrigger");
    [SerializeField]
    private TextMeshProUGUI m_textFaceBookLogin;
    [SerializeField]
    private Button m_developButton;
    [SerializeField]
    private TextMeshProUGUI m_textVersion;
    [SerializeField]
    private TextMeshProUGUI m_textID;
    [SerializeField]
    private GameObject m_bgmOn;
    [SerializeField]
    private GameObject m_bgmOff;
    [SerializeField]
    private GameObject m_soundOn;
    [SerializeField]
    private GameObject m_soundOff;
    [SerializeField]
    private GameObject m_pushOn;
    [SerializeField]
    private GameObject m_pushOff;
    [SerializeField]
    private Image m_gameCenterImage;
    [SerializeField]
    private LanguagePanel m_languagePanel;
    [SerializeField]
    private GameObject m_couponButton;
    [SerializeField]
    private GameObject m_couponButtonText;
    [SerializeField]
    private GameObject m_customerServicePanel;
    [SerializeField]
    private GameObject m_couponPanel;
    [SerializeField]
    private InputField m_couponInputField;

    /// <summary>
    /// Each sub-panel is hidden here because OnBackPressed decides what to close from their
    /// activeSelf flags.
    /// </summary>
    public override void Initialize()
    {
        this.m_animator = GetComponent<Animator>();
        // The icon is chosen from the runtime platform, not from a serialized sprite.
        this.m_gameCenterImage.sprite = SpriteManager.Instance.GetGameCenterIcon(Application.platform);
        // Visuals are read from the managers' current values, so the popup opens showing whatever
        // state they already hold.
        this.SetBGMButton();
        this.SetSoundButton();
        this.SetPushButton();
        this.m_languagePanel.gameObject.SetActive(false);
        this.m_languagePanel.Initialize();
        this.m_customerServicePanel.SetActive(false);
        this.m_couponPanel.SetActive(false);
    }

    public override void Open()
    {
        base.Open();
        base.OpenAnimationPopup(this.m_animator, m_kPlayPopupHashID);
        bool isKorean = LogicDataManager.Instance.StringBagStorage.CurrentLanguage == SupportLanguage.kKorean;
        this.m_textVersion.text = string.Format("VERSION : {0}", ApplicationMain.ClientVersion);
        this.m_textID.text = string.Format("ID : {0}", ClientDataManager.Instance.UserUID);
        // The label is picked from the login state at the moment of opening.
        if (SPASSNSManager.Instance.IsLogin)
        {
            this.m_textFaceBookLogin.text = LogicDataManager.Instance.StringBagStorage.GetString("common.facebook.logout");
        }
        else
        {
            this.m_textFaceBookLogin.text = LogicDataManager.Instance.StringBagStorage.GetString("common.facebook.login");
        }

        // The coupon entry is hidden on the iOS player and shown on every other platform; this is
        // re-evaluated on each Open.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            this.m_couponButton.SetActive(false);
            this.m_couponButtonText.SetActive(false);
        }
        else
        {
            this.m_couponButton.SetActive(true);
            this.m_couponButtonText.SetActive(true);
        }

    }

    /// <summary>
    /// Saving happens on every close, so toggle changes made while the popup was open are persisted
    /// by this call.
    /// </summary>
    public override void Close()
    {
        base.Close();
        base.ClosePopUp(this.m_animator, false, false);
        ClientDataManager.Instance.SaveSettingValue();
    }

    public override void Dispose()
    {
    }

    public override UIType GetUIType()
    {
        return UIType.kSetting;
    }

    /// <summary>
    /// Closes only the topmost sub-panel per press, in the order coupon, language, customer
    /// service, and returns true after doing so; with none open it defers to the base behaviour.
    /// Backing out of the language panel reverts the pending choice, as CancelLanguageSetting does.
    /// </summary>
    public override bool OnBackPressed()
    {
        if (this.m_couponPanel.gameObject.activeSelf)
        {
            SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
            this.m_couponPanel.gameObject.SetActive(false);
            return true;
        }
        if (this.m_languagePanel.gameObject.activeSelf)
        {
            SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
            this.m_languagePanel.RevertLanguage();
            this.m_languagePanel.gameObject.SetActive(false);
            return true;
        }
        if (this.m_customerServicePanel.activeSelf)
        {
            SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
            this.m_customerServicePanel.SetActive(false);
            return true;
        }
        return base.OnBackPressed();
    }

    public void OnClickDevelopmentButton()
    {
    }

    /// <summary>
    /// Flips the value read from SoundManager and redraws from it again, so the icon cannot drift
    /// from the real state.
    /// </summary>
    public void OnClickBGM()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        SoundManager.Instance.SetBGM(!SoundManager.Instance.IsBGMOn());
        this.SetBGMButton();
    }

    public void OnClickFX()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        SoundManager.Instance.SetFX(!SoundManager.Instance.IsFXOn());
        this.SetSoundButton();
    }

    /// <summary>
    /// Push state lives in ClientDataManager; it is flipped there and the pair of objects is
    /// redrawn from it.
    /// </summary>
    public void OnClickPush()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        ClientDataManager.Instance.SetPush(!ClientDataManager.Instance.PushOn);
        this.SetPushButton();
    }

    /// <summary>
    /// Keeps exactly one of the on/off objects active. The other two Set methods follow the same
    /// pattern.
    /// </summary>
    private void SetSoundButton()
    {
        if (SoundManager.Instance.IsFXOn())
        {
            this.m_soundOn.SetActive(true);
            this.m_soundOff.SetActive(false);
        }
        else
        {
            this.m_soundOn.SetActive(false);
            this.m_soundOff.SetActive(true);
        }
    }

    private void SetBGMButton()
    {
        if (SoundManager.Instance.IsBGMOn())
        {
            this.m_bgmOn.SetActive(true);
            this.m_bgmOff.SetActive(false);
        }
        else
        {
            this.m_bgmOn.SetActive(false);
            this.m_bgmOff.SetActive(true);
        }
    }

    private void SetPushButton()
    {
        if (ClientDataManager.Instance.PushOn)
        {
            this.m_pushOn.SetActive(true);
            this.m_pushOff.SetActive(false);
        }
        else
        {
            this.m_pushOn.SetActive(false);
            this.m_pushOff.SetActive(true);
        }
    }

    /// <summary>
    /// SetCurrentLanguage runs before the panel is shown, so the panel starts from the language in
    /// use; Cancel and back undo changes with RevertLanguage.
    /// </summary>
    public void OnClickLanguage()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        this.m_languagePanel.SetCurrentLanguage();
        this.m_languagePanel.gameObject.SetActive(true);
    }

    public void OnClickCustomerService()
    {
        this.m_customerServicePanel.SetActive(true);
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
    }

    /// <summary>
    /// Opens a fixed external web page. OnClickPersonalInformation does the same with a different
    /// page.
    /// </summary>
    public void OnClickTerms()
    {
        Application.OpenURL("http://studio.example/terms-of-service.html");
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
    }

    public void OnClickPersonalInformation()
    {
        Application.OpenURL("http://studio.example/privacy-policy.html");
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
    }

    public void OnClickGameCenter()
    {
        GameCenterManager.Instance.ShowAchievementsUI();
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
    }

    /// <summary>
    /// When logged in, asks for confirmation with an OK/Cancel popup: OK logs out, deletes client
    /// data and changes to the login scene, while Cancel and the X button do nothing. When not
    /// logged in, starts the join flow through BPNetworkManager.
    /// </summary>
    public void OnClickFacebookButton()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        if (SPASSNSManager.Instance.IsLogin)
        {
            string logoutText = LogicDataManager.Instance.StringBagStorage.GetString("common.facebook.logout");
            string bodeyText = LogicDataManager.Instance.StringBagStorage.GetString("common.facebook.logoutmessage");
            // The cancel caption reuses an existing string key rather than a settings-specific
            // one.
            string cancelText = LogicDataManager.Instance.StringBagStorage.GetString("character.ui.combine.cancel");
            UIMessagePopUp popup = (UIMessagePopUp)UIManager.Instance.Open(UIType.kMessagePopUp);
            popup.SetMassegePopUp(BPMessageType.kOkAndCancel, logoutText, bodeyText, logoutText, cancelText, string.Empty, true, () =>
                {
                    SPASSNSManager.Instance.LogOut(true);
                    ClientDataManager.Instance.DeleteClientData();
                    SceneManager.Instance.ChangeScene(SceneType.kLogin);
                }, 
                () =>
                {
                },
                null, MessageXButtonType.kCancel
            );
        }
        else
        {
            BPNetworkManager.Instance.FacebookJoin();
        }
    }
    
    
    public void OnClickCoupon()
    {
        this.m_couponPanel.SetActive(true);
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
    }

    /// <summary>
    /// The panel is hidden first. Client data is deleted and the login scene loaded only when
    /// ApplyLanguage returns true.
    /// </summary>
    public void ApplyLanguageSetting()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        this.m_languagePanel.gameObject.SetActive(false);
        if (this.m_languagePanel.ApplyLanguage())
        {
            ClientDataManager.Instance.DeleteClientData();
            SceneManager.Instance.ChangeScene(SceneType.kLogin);
        }
    }

    public void CancelLanguageSetting()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        this.m_languagePanel.RevertLanguage();
        this.m_languagePanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Copies the user UID to the clipboard and then shows a confirmation; the message is skipped
    /// if the popup could not be opened.
    /// </summary>
    public void CopyID()
    {
        UniClipboard.SetText(ClientDataManager.Instance.UserUID);
        UIMessagePopUp popUp = (UIMessagePopUp)UIManager.Instance.Open(UIType.kMessagePopUp);
        if (popUp != null)
        {
            popUp.SetMassegePopUp(BPMessageType.kOk, LogicDataManager.Instance.StringBagStorage.GetString("common.stage.bonus.notice"), LogicDataManager.Instance.StringBagStorage.GetString("message_clipboardcopied"), "Ok", "Cancel", "No", true, null, null, null);
        }
    }

    public void CloseCSPanel()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        this.m_customerServicePanel.SetActive(false);
    }

    public void OnClickCSError()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        OpenURL("main.ui.option.cs.mailtitle.error");
    }

    /// <summary>
    /// Unlike the other customer-service buttons, this one opens a web form instead of composing a
    /// mail.
    /// </summary>
    public void OnClickCSPurchase()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        Application.OpenURL("https://forms.example/purchase-inquiry");
    }

    public void OnClickCSEtc()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        OpenURL("main.ui.option.cs.mailtitle.etc");
    }

    public void OnClickCSSuggestion()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        OpenURL("main.ui.option.cs.mailtitle.suggestion");
    }

    /// <summary>
    /// Builds a mailto link whose subject is the localized title in square brackets. The body
    /// format string receives, in order, the channel, the user UID, the client version, the OS and
    /// the device model as placeholders {0} to {4}. The channel is "Facebook" only for the
    /// kFacebook platform type and "Guest" otherwise.
    /// </summary>
    private void OpenURL(string subjectStringBagKey)
    {
        string channel = string.Empty;
        if( ClientDataManager.Instance.PlatformInfo.PlatformType == PlatformType.kFacebook )
        {
            channel = "Facebook";
        }
        else
        {
            channel = "Guest";
        }

        string target = "support@studio.example";
        string subject = "[" + LogicDataManager.Instance.StringBagStorage.GetString( subjectStringBagKey ) + "]";
        string bodyFormat = LogicDataManager.Instance.StringBagStorage.GetString( "main.ui.option.cs.mailmessage" );
        string body = string.Format( bodyFormat, channel, ClientDataManager.Instance.UserUID, ApplicationMain.ClientVersion, SystemInfo.operatingSystem, SystemInfo.deviceModel );
        Application.OpenURL( string.Format( "mailto:{0}?subject={1}&body={2}", target, escapeURL( subject ), escapeURL( body ) ) );
    }

    string escapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    /// <summary>
    /// An empty input is ignored after the click sound. Otherwise the loading indicator is turned
    /// on before the request, and the success path turns it off.
    /// </summary>
    public void OnClickCouponSend()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        if (string.IsNullOrEmpty(this.m_couponInputField.text))
        {
            return;
        }
        CouponUseRequest couponUserRequest = new CouponUseRequest();
        couponUserRequest.CouponKey = m_couponInputField.text;
        UIManager.Instance.OnLoadingActive(true);
        NetworkManager.Instance.RequestMessage<CouponUseRequest, CouponUseResult>(couponUserRequest,
            (couponUseResult) =>
        {
            // On success the reward is applied first, then the panel is closed (which also clears
            // the input), then a notice is shown.
            ClientDataManager.Instance.GiveReward(couponUseResult.RewardResult);
            UIManager.Instance.OnLoadingActive(false);
            OnClickCouponClose();
                UIManager.Instance.OpenErrorMessage(
                    LogicDataManager.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                    LogicDataManager.Instance.StringBagStorage.GetString("main.ui.reward.item"), string.Empty);
        },
        (RequestErrorType errorType) =>
        {
            // Shared network error handling runs before the coupon-specific message is built.
            BPNetworkManager.Instance.RequestErrorProcess(errorType);
            string title = LogicDataManager.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
            string body = string.Empty;
            Action OnclickEvent = null;
            UIMessagePopUp popup = (UIMessagePopUp)UIManager.Instance.Open(UIType.kMessagePopUp);
            // If no message popup can be opened, the error ends with no coupon message.
            if (popup == null)
            {
                return;
            }

            // Maps each coupon failure to a localized message. The invalid-key, missing-key and
            // expired cases share one message, and any other error shows the enum name as the
            // body.
            if (errorType == RequestErrorType.COUPON_USE_NON_EXISTING_USE_CASE_FAIL)
            {
                body = LogicDataManager.Instance.StringBagStorage.GetString("message_coupon_is_used_group");
            }
            else if (errorType == RequestErrorType.COUPON_USE_EXCEED_USE_LIMIT_COUNT_FAIL)
            {
                body = LogicDataManager.Instance.StringBagStorage.GetString("message_coupon_is_used_number");
            }
            else if (errorType == RequestErrorType.COUPON_USE_NON_EXISTING_COUPON_CHANNEL_FAIL)
            {
                body = LogicDataManager.Instance.StringBagStorage.GetString("message_coupondescription2");
            }
            else if (errorType == RequestErrorType.COUPON_USE_INVALID_COUPON_KEY_FAIL)
            {
                body = LogicDataManager.Instance.StringBagStorage.GetString("message_coupon_is_wrong");
            }
            else if (errorType == RequestErrorType.COUPON_USE_NON_EXISTING_COUPON_KEY_FAIL)
            {
                body = LogicDataManager.Instance.StringBagStorage.GetString("message_coupon_is_wrong");
            }
            else if (errorType == RequestErrorType.COUPON_USE_EXPIRED_COUPON_FAIL)
            {
                body = LogicDataManager.Instance.StringBagStorage.GetString("message_coupon_is_wrong");
                // The expired case is the only one whose OK action changes to the login scene.
                OnclickEvent = () =>
                {
                    SceneManager.Instance.ChangeScene(SceneType.kLogin);
                };
            }
            else
            {
                body = errorType.ToString();
            }

            popup.SetMassegePopUp(BPMessageType.kOk, title, body, "Ok", "Cancel", "No", true, OnclickEvent);

        });
    }

    /// <summary>
    /// Clearing the text means the next OnClickCoupon opens an empty field.
    /// </summary>
    public void OnClickCouponClose()
    {
        SoundManager.Instance.PlayFX(SoundType.UIButtonTouched);
        this.m_couponInputField.text = string.Empty;
        this.m_couponPanel.SetActive(false);
    }
}
