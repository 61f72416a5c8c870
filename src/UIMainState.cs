/*
 * Drives the main screen's side panel and its buttons: five toggles slide one shared animated
 * panel in and out and choose which content panel is visible (mail, world map, daily missions,
 * achievements or medal ranking). Initialize finds the scene children by path and builds the world
 * map items, user icons, mission and achievement content and ranking list once; later calls only
 * refresh them. Mail enters through CreateMailItem into two lists split by post type, and
 * m_isActiveFriendMail picks which list UpdateMailState shows and OnClickReceiveAllMailItem
 * claims. RefreshButtons recomputes the alarm badges from those lists and from the mission and
 * achievement managers, and it runs after most state changes. World map jumps pass through
 * m_loadingStage, which is set before the loading animation starts and read by
 * WorldMapLoadingStart.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using PelbeLor.Library;
using BPProtocol;
using BPClient;
using BPClient.Logic;

/// <summary>
/// Main-state screen; m_currentToggleOnType is the one record of which side panel is open, and
/// kInvaild means the panel is closed.
/// </summary>
public class UIMainState : UIBase {

	/// <summary>
	/// Animator trigger that slides the side panel in. The two strings below are state names,
	/// played or checked directly.
	/// </summary>
	const string m_appearTrigger = "AppearSide";
    const string m_disappearAniStr = "SidePanel_DisAppear";
    const string m_sideIdleAniStr = "SidePanel_Appear_Idle";

    /// <summary>
    /// Hashed state names for the world map loading overlay, played by PlayWorldMapLoadingOpen and
    /// WorldMapLoadingEnd.
    /// </summary>
    readonly static int m_kWorldMapLoadingStart = Animator.StringToHash("WorldMapLoadingStart");
    readonly static int m_kWorldMapLoadingEnd = Animator.StringToHash("WorldMapLoadingEnd");
    const float m_kfixedDeletaX = 137f;

    enum ToggleType
    {
        /// <summary>
        /// kInvaild means no side panel is open; triggerOnAni, OnClickCancel and OnBackPressed all
        /// test for it.
        /// </summary>
        kInvaild,
        kMail,
        kWorldMap,
        kDailyMission,
        kAchievement,
        kMedalRank,
    }

    Animator m_animator;

    Toggle m_mailToggle;
    Toggle m_worldMapToggle;
    Toggle m_achievementToggle;
    Toggle m_dailyMissionToggle;
    Toggle m_rankToggle;
    GameObject m_mailNewObj;

    GameObject m_mailPanel;
    GameObject m_worldMapPanel;
    GameObject m_rankPanel;
    GameObject m_mailBottomPanelGo;


    ScrollRect m_universScrollRect;
    Button m_receiveAllPostButton;

    [SerializeField]
    Animator m_dailyRewardMenuButtonAnimator;
    GameObject m_findMeButtonGo;
    Animator m_worldMapLoadingAnimator;

    /// <summary>
    /// Toggle whose panel is open now; triggerOnAni sets it and resets it to kInvaild when the
    /// panel closes.
    /// </summary>
    ToggleType m_currentToggleOnType;

    List<UIWorldMapItem> m_UIWorldMapList;
    RectTransform m_UniversContentTrans;
    RectTransform m_IconsPivot;
    RectTransform m_worldMapBottomTrans;
    [SerializeField]
    UIDailyMissionPanel m_uiDailyMissionPanel;
    [SerializeField]
    UIAchievementPanel m_uiAchievementPanel;
    UIMedalRankList m_uiMedalRankList;
    UIMailList m_uiMailList;
    UIMailList m_uiSystemMailList;

    /// <summary>
    /// Mail split by post type: Friend posts go to the first list and every other type goes to the
    /// second.
    /// </summary>
    List<UIMailData> m_uiMailFriendDataList;
    List<UIMailData> m_uiMailPresentDataList;
    GameObject m_noMessagePanelGo;
    UIMainSprites m_uiMainSprites;

    /// <summary>
    /// True when the friend list is the one shown and claimed by receive-all. It starts true, so a
    /// first OnClickSideMailToggleButton(true) returns at once unless CreateMailItem has flipped
    /// this flag.
    /// </summary>
    bool m_isActiveFriendMail = true;


    /// <summary>
    /// Stage to jump to, stored by PlayWorldMapLoadingOpen and used by WorldMapLoadingStart when it
    /// gets no index.
    /// </summary>
    int m_loadingStage;
    /// <summary>
    /// Every user icon created under m_IconsPivot, kept so their draw order can be sorted.
    /// </summary>
    List<Transform> m_uiWorldMapUserIconList;

    GameObject m_mailFriendToggleGo;
    GameObject m_mailPresnetToggleGo;

    TextMeshProUGUI m_textNewFriend;
    TextMeshProUGUI m_textNewPresent;

    [SerializeField]
    GameObject m_mailAlarm;
    [SerializeField]
    GameObject m_missionAlarm;
    [SerializeField]
    GameObject m_achievementAlarm;
    [SerializeField]
    GameObject m_tempNotice;

    [SerializeField]
    GameObject m_tempSorry;

    [SerializeField]
    TextMeshProUGUI m_textRankFacebookButton;

    int prevLife;
    int prevMinute;
    int prevSecond;
    bool m_isMaxLife;
    int currentMinute;
    int currentSecond;
    int tempbuttonsIndex = 13;

    public UIMainSprites UIMainSprites
    {
        get
        {
            return m_uiMainSprites;
        }
    }

    #region Override
    /// <summary>
    /// The lookups by path must run before the create calls below, because those calls build into
    /// m_UniversContentTrans, m_IconsPivot and m_uiMedalRankList. If a child is renamed, FindChild
    /// returns null and the chained GetComponent throws.
    /// </summary>
    public override void Initialize()
    {
        m_animator = transform.FindChild("SidePanel").GetComponent<Animator>();
        m_uiMainSprites = GetComponent<UIMainSprites>();

        m_currentToggleOnType = ToggleType.kInvaild;

        m_mailToggle = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/ToggleBackgrounds/ToggleMail").GetComponent<Toggle>();
        m_worldMapToggle = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/ToggleBackgrounds/ToggleWorldMap").GetComponent<Toggle>();
        m_achievementToggle = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/ToggleBackgrounds/ToggleAchievement").GetComponent<Toggle>();
        m_dailyMissionToggle = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/ToggleBackgrounds/ToggleMissionDaily").GetComponent<Toggle>();
        m_rankToggle = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/ToggleBackgrounds/ToggleRank").GetComponent<Toggle>();

        m_mailPanel = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/BackPanel/MailPanel").gameObject;
        m_worldMapPanel = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/BackPanel/WorldMapPanel").gameObject;
        m_rankPanel = transform.FindChild("SidePanel/SidePanelObject/SidePanelPivot/BackPanel/MedalRankPanel").gameObject;

        m_universScrollRect = m_worldMapPanel.transform.FindChild("Scroll View").GetComponent<ScrollRect>();
        m_UniversContentTrans = m_worldMapPanel.transform.FindChild("Scroll View/Viewport/Content").GetComponent<RectTransform>();
        m_UIWorldMapList = new List<UIWorldMapItem>();
        m_IconsPivot = m_UniversContentTrans.FindChild("IconsPivot").GetComponent<RectTransform>();
        m_worldMapBottomTrans = m_UniversContentTrans.FindChild("BottomSpace").GetComponent<RectTransform>();

        m_uiMailList = m_mailPanel.transform.FindChild("Scroll View").GetComponent<UIMailList>();
        m_receiveAllPostButton = m_mailPanel.transform.FindChild("Bottom/Button").GetComponent<Button>();   

        m_findMeButtonGo = transform.FindChild("Bottom/MeButton").gameObject;

        m_noMessagePanelGo = m_mailPanel.transform.FindChild("NoMessagePanel").gameObject;

        m_uiMailFriendDataList = new List<UIMailData>();
        m_uiMailPresentDataList = new List<UIMailData>();

        m_uiMedalRankList = m_rankPanel.transform.FindChild("Scroll View").GetComponent<UIMedalRankList>();
        m_worldMapLoadingAnimator = transform.FindChild("WorldMapLoading").GetComponent<Animator>();
        // The loading overlay starts hidden; PlayWorldMapLoadingOpen and startMoveMe turn it on.
        m_worldMapLoadingAnimator.gameObject.SetActive(false);

        m_mailFriendToggleGo = m_mailPanel.transform.FindChild("Top/Scale-1/friendButtons/OnButton").gameObject;
        m_mailPresnetToggleGo = m_mailPanel.transform.FindChild("Top/Scale-1/presentButtons/OnButton").gameObject;

        m_textNewFriend = m_mailPanel.transform.FindChild("Top/Scale-1/friendButtons/NewImage/Value").GetComponent<TextMeshProUGUI>();
        m_textNewPresent = m_mailPanel.transform.FindChild("Top/Scale-1/presentButtons/NewImage/Value").GetComponent<TextMeshProUGUI>();

        // Serialized field, so it must be assigned in the inspector; the label depends on the
        // login state, read once here.
        m_textRankFacebookButton.text = SPASSNSManager.Instance.IsLogin ? PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("main.ui.sidepanel.ranking.addfriend") : PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.facebook.login");

        m_mailBottomPanelGo = m_mailPanel.transform.FindChild("Bottom").gameObject;


        // These are built once per Initialize; Open only refreshes badges.
        createStageMapInfo();
        createMissionItems();
        createAchievementItems();
        createMedalRanks();

        // These notice objects may be unassigned, so this use and every later use checks them for
        // null.
        if (m_tempNotice != null)
        {
            m_tempNotice.SetActive(false);
        }

        if (m_tempSorry!=null)
        {
            m_tempSorry.SetActive(false);
        }
    }

    public override void Dispose()
    {
        // DoNoThing
    }

    /// <summary>
    /// Opens the single-height currency bar before this screen becomes active, then refreshes the
    /// badges.
    /// </summary>
    public override void Open()
    {
        UICurrency uiCurrency = (UICurrency)UIManager.Instance.Open(UIType.kCurrency);

        if (uiCurrency != null)
        {
            uiCurrency.SetPanelInfo(isDouble: false);
            uiCurrency.UpdateCurrency(isInit: false);
        }

        gameObject.SetActive(true);
        RefreshButtons();

        // The notice and sorry popups appear only while the Japanese language flag is off. The
        // notice shows when either the device language or the selected language is Japanese.
        if (!StringBagStorage.IsJapanLanguageEnabled)
        {
            if (Application.systemLanguage == SystemLanguage.Japanese || TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.CurrentLanguage==SupportLanguage.kJapanese)
            {
                if (m_tempNotice)
                {
                    m_tempNotice.SetActive(true);
                }
            }

            // OpenTempSorry clears TempSorryEnable, so this popup shows once until something sets
            // the flag again.
            if (TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.TempSorryEnable)
            {
                OpenTempSorry();
            }
        }
    }
    
    

    public override void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Layer 0 must be in the idle state of the opened panel; while the appear or disappear
    /// animation plays this is false.
    /// </summary>
    bool isCloseAbleSidePanel()
    {
        return m_animator.GetCurrentAnimatorStateInfo(0).IsName(m_sideIdleAniStr);
    }

    /// <summary>
    /// Handles back in priority order: the sorry popup first, then an open side panel, then a quit
    /// confirmation. Every path returns true.
    /// </summary>
    public override bool OnBackPressed()
    {
        bool isNotEnableExitMainState = true;

        if(m_tempSorry!=null && m_tempSorry.activeSelf)
        {
            m_tempSorry.SetActive(false);

            return isNotEnableExitMainState;
        }

        // When a panel is open but still animating, the press is consumed and nothing closes.
        if (m_currentToggleOnType != ToggleType.kInvaild)
        {
            if (isCloseAbleSidePanel())
            {
                OnClickCancel();
            }
            return isNotEnableExitMainState;
        }

        // With nothing else to close, the user is asked before quitting: confirm calls
        // Application.Quit and cancel closes only this popup.
        UIMessagePopUp messagePopUp = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
        if (messagePopUp != null)
        {
            messagePopUp.SetMassegePopUp(
                 BPMessageType.kOk,
                 TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uipausepopup.quit"),
            TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uipausepopup.message"),
            TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("uipausepopup.quit"),
            null,
            null,
            false,

            () =>
            {
                Application.Quit();
            },
            () =>
            {
                TMonoSingleton<UIManager>.Instance.CloseLastPopUp();
            },
            null,
            MessageXButtonType.kCancel,
            false);
        }
        return isNotEnableExitMainState;
    }

    public override UIType GetUIType()
    {
        return UIType.kMainState;
    }
    #endregion Override


    /// <summary>
    /// Appends posts to the two lists without clearing them, so calling twice with the same posts
    /// adds them twice. A null list changes nothing.
    /// </summary>
    public void CreateMailItem(List<PostInfo> postList)
    {
        if (postList != null)
        {
            for (int i = 0; i < postList.Count; i++)
            {
                if (postList[i].PostType == PostType.Friend)
                {
                    m_uiMailFriendDataList.Add(new UIMailData(postList[i]));
                }
                else
                {
                    m_uiMailPresentDataList.Add(new UIMailData(postList[i]));
                }
            }

            // Friend mail is shown when it has entries or when both lists are empty. The present
            // list is shown only when friends are empty and presents are not. Example: 0 friend
            // and 3 present posts give false.
            bool isActiveFriendPanel = false;

            if (m_uiMailFriendDataList.Count > 0)
            {
                isActiveFriendPanel = true;
            }
            else
            {
                if (m_uiMailFriendDataList.Count == 0 && m_uiMailPresentDataList.Count > 0)
                {
                    isActiveFriendPanel = false;
                }
                else
                {
                    isActiveFriendPanel = true;
                }
                
            }

            // The flag is first set to the opposite value so the early return in
            // OnClickSideMailToggleButton does not skip the switch, and UpdateMailState runs.
            m_isActiveFriendMail = !isActiveFriendPanel;

            OnClickSideMailToggleButton(isActiveFriendPanel);
        }

    }

    /// <summary>
    /// Skips building while the mission manager has no data; UpdateMissionItems has the same guard.
    /// </summary>
    public void createMissionItems()
    {
        if(TMonoSingleton<MissionManager>.Instance.MissionItemDataList == null || TMonoSingleton<MissionManager>.Instance.MissionItemDataList.Count == 0)
        {
            return;
        }

        m_uiDailyMissionPanel.CreateMissionContent();
    }

    public void createAchievementItems()
    {
        if (TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList == null || TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Count == 0)
        {
            return;
        }

        m_uiAchievementPanel.CreateAchievementContent();
    }

    /// <summary>
    /// Refreshes the achievement rows and then the alarm badges; with no data, neither happens.
    /// </summary>
    public void UpdateAchievementItems()
    {
        if (TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList == null || TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Count == 0)
        {
            return;
        }

        m_uiAchievementPanel.UpdateAchievementItem();
        RefreshButtons();
    }

    public void UpdateMissionItems()
    {
        if (TMonoSingleton<MissionManager>.Instance.MissionItemDataList == null || TMonoSingleton<MissionManager>.Instance.MissionItemDataList.Count == 0)
        {
            return;
        }

        m_uiDailyMissionPanel.UpdateMissionItem();
        RefreshButtons();
    }

    /// <summary>
    /// Builds the ranking from the player's own entry plus one entry per friend, then sorts by
    /// StarScore, highest first. List.Sort is not stable, so equal scores can come out in any
    /// order. With no friend list, only the player's row is passed on.
    /// </summary>
    public void createMedalRanks()
    {
        List<UIMedalRankData> medalRanks = new List<UIMedalRankData>();

        var friendInfos = ClientDataManager.Instance.GetFriendsInfoList();

        // The player's row carries null friend info, which is what sets it apart from friend rows.
        medalRanks.Add(new UIMedalRankData(TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.me"), ClientDataManager.Instance.StarScore.Value, ClientDataManager.Instance.getMyTexture(), null));

        if (friendInfos != null)
        {
            for (int i = 0; i < friendInfos.Count; i++)
            {
                medalRanks.Add(new UIMedalRankData(ClientDataManager.Instance.GetFriendName(friendInfos[i]), friendInfos[i].StarScore, ClientDataManager.Instance.GetFriendTexture(friendInfos[i]), friendInfos[i]));
            }

            medalRanks.Sort((UIMedalRankData x, UIMedalRankData y) => { return y.StarScore.CompareTo(x.StarScore); });
        }
        
        m_uiMedalRankList.SetScrollListData(medalRanks);
    }

    /// <summary>
    /// Removes the item from the list that matches its post type. UpdateMailState runs only when
    /// the item was actually there, so a repeated delete does nothing.
    /// </summary>
    public void DeleteMailItem(UIMailData uData)
    {
        if (uData.PostInfo.PostType == PostType.Friend)
        {
            if (m_uiMailFriendDataList.Remove(uData))
            {
                UpdateMailState();
            }
        }
        else
        {
            if (m_uiMailPresentDataList.Remove(uData))
            {
                UpdateMailState();
            }
        }
    }

    /// <summary>
    /// Claims every mail in the visible list with one request and skips life rewards that would
    /// push life past MaxLife. The running total keeps each skipped amount, so once it passes the
    /// cap, every later life mail is skipped too. Example: life 3, MaxLife 5 and three +1 life
    /// mails give totals 4, 5 and 6, so the first two are sent and the third stays. Non-life mails
    /// are always sent.
    /// </summary>
    public void OnClickReceiveAllMailItem()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);

        var curList = m_isActiveFriendMail ? m_uiMailFriendDataList : m_uiMailPresentDataList;

        int currentLife = ClientDataManager.Instance.LifeInfo.Value;

        List<string> sendList = new List<string>();
        List<UIMailData> recevieMailDataList = new List<UIMailData>();

        for (int i = 0; i < curList.Count; i++)
        {
            if (curList[i].PostInfo.Reward.RewardType == RewardType.kLife)
            {
                currentLife += curList[i].PostInfo.Reward.Amount;

                if (currentLife > LogicDataManager.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife)
                {
                    continue;
                }
            }

            sendList.Add(curList[i].PostInfo.UID);
            recevieMailDataList.Add(curList[i]);
        }

        // Nothing claimable means only life mail was left and life is full, so the full-hearts
        // notice shows and the server is not called.
        if (sendList.Count == 0)
        {
            UIMessagePopUp messagePopUp = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
            messagePopUp.SetMassegePopUp(BPMessageType.kOk,
                 TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
            TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.noheartleft.full"),
            TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"),
            "Cancel",
            "No",
            false,
            null,
            null,
            null,
            MessageXButtonType.kOk,
            false);

            return;
        }

        // Mails leave the lists only after the server reports success; on failure they stay and an
        // error message opens.
        TMonoSingleton<BPNetworkManager>.Instance.SendPostReceive(sendList,
            (RewardResultInfo rewards) =>
            {
                for (int i = 0; i < recevieMailDataList.Count; i++)
                {
                    DeleteMailItem(recevieMailDataList[i]);
                }

                // Rewards are applied from the server's result, not from the local mail amounts.
                ClientDataManager.Instance.GiveReward(rewards);

                UIMessagePopUp messagePopUp = (UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                messagePopUp.SetMassegePopUp(BPMessageType.kOk,
                     TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"),
                TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("ui.mail.receive"),
                TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok"),
                "Cancel",
                "No",
                false,
                null,
                null,
                null,
                MessageXButtonType.kOk,
                false);
            },
            (string resultMessage, string errorType) =>
            {
                TMonoSingleton<UIManager>.Instance.OpenErrorMessage(resultMessage, errorType,string.Empty, null);
            });
    }

    /// <summary>
    /// Rebuilds the mail panel from the active list: the empty-state panel or the receive-all bar,
    /// both type badges with counts, then the scroll list. The list object stays hidden while its
    /// data is replaced and is shown again afterwards.
    /// </summary>
    public void UpdateMailState()
    {

        m_uiMailList.gameObject.SetActive(false);

        if (m_isActiveFriendMail)
        {
            m_noMessagePanelGo.gameObject.SetActive(m_uiMailFriendDataList.Count == 0);
            m_mailBottomPanelGo.gameObject.SetActive(m_uiMailFriendDataList.Count != 0);
        }
        else
        {
            m_noMessagePanelGo.gameObject.SetActive(m_uiMailPresentDataList.Count == 0);
            m_mailBottomPanelGo.gameObject.SetActive(m_uiMailPresentDataList.Count != 0);
        }


        m_textNewFriend.text = m_uiMailFriendDataList.Count.ToString();
        m_textNewPresent.text = m_uiMailPresentDataList.Count.ToString();
        // Each badge's parent is hidden when its count is zero, so a 0 badge never shows.
        m_textNewFriend.transform.parent.gameObject.SetActive(m_uiMailFriendDataList.Count != 0);
        m_textNewPresent.transform.parent.gameObject.SetActive(m_uiMailPresentDataList.Count != 0);



        m_uiMailList.SetScrollListData(m_isActiveFriendMail ? m_uiMailFriendDataList : m_uiMailPresentDataList);

        m_uiMailList.UpdateCurrentMoved();

        m_uiMailList.gameObject.SetActive(true);
        // Keeps the side button's mail alarm in step with the new counts.
        RefreshButtons();
    }

    /// <summary>
    /// Creates one UIWorldMapItem per map index up to MapMaxIndex, parented under the scroll
    /// content in creation order.
    /// </summary>
    void createStageMapInfo()
    {
        for (int i = 0; i < TMonoSingleton<StageManager>.Instance.MapMaxIndex; i++)
        {
            GameObject uiWorldMapItemGo = Instantiate(ResourceManager.Instance.Load<GameObject>("Prefabs/UI/UIWorldMapItem"));

            uiWorldMapItemGo.transform.SetParent(m_UniversContentTrans);
            uiWorldMapItemGo.transform.localScale = Vector3.one;

            var uiWorldMapItem = uiWorldMapItemGo.GetComponent<UIWorldMapItem>();

            m_UIWorldMapList.Add(uiWorldMapItem);
        }

        createSideUserIcons();
        // The bottom spacer, and then the icon pivot, move to the end of the children so the icons
        // draw above every map item.
        m_worldMapBottomTrans.SetAsLastSibling();
        m_IconsPivot.SetAsLastSibling();
    }



    /// <summary>
    /// Numbers the items from Count down to 1 in list order, so the first created item gets the
    /// highest index. Example: 10 items get 10, 9, ... 1.
    /// </summary>
    void updateUniversPanel()
    {
        int mapIndex = m_UIWorldMapList.Count;
        foreach (var uiWorldMapItem in m_UIWorldMapList)
        {
            uiWorldMapItem.UpdateItemInfo(mapIndex);
            --mapIndex;
        }
    }

    void createSideUserIcons()
    {
        FBUserInfos fbUserInfos;
        Texture2D tex = null;
        int maxPlayAbleStage;

        m_uiWorldMapUserIconList = new List<Transform>();


        var friendInfoDataList = ClientDataManager.Instance.GetFriendsInfoList();

        // Friend icons are placed only when the user is logged in and the friend list exists; the
        // player's own icon is always added, last.
        if(friendInfoDataList != null && SPASSNSManager.Instance.IsLogin)
        {
            for (int i = 0; i < friendInfoDataList.Count; i++)
            {
                SPASSNSManager.Instance.FriendsInfoDict.TryGetValue(friendInfoDataList[i].PlatformUID, out fbUserInfos);

                maxPlayAbleStage = getMaxPlayAbleStage(friendInfoDataList[i].LastClearStage);

                // Fifteen stages per map: stage 37 is map 2, slot 7.
                createUserIcon(getIconPosition(maxPlayAbleStage / 15, maxPlayAbleStage % 15), texture: fbUserInfos.texture);
            }
        }

        if (SPASSNSManager.Instance.MyPicture == null)
        {
            tex = TMonoSingleton<SpriteManager>.Instance.DefaultUserTexture;
        }
        else
        {
            tex = SPASSNSManager.Instance.MyPicture;
        }
        
        // Sorting by y ascending and then moving each icon to the end makes higher icons draw over
        // lower ones.
        m_uiWorldMapUserIconList.Sort((Transform a, Transform b) =>
        {
            return a.localPosition.y.CompareTo(b.localPosition.y);
        });

        for (int i = 0; i < m_uiWorldMapUserIconList.Count; i++)
        {
            m_uiWorldMapUserIconList[i].SetAsLastSibling();
        }

        maxPlayAbleStage = getMaxPlayAbleStage(ClientDataManager.Instance.LastClearedStage);



        // Created after the sort, so the player's icon is the last sibling and draws above every
        // friend icon.
        createUserIcon(getIconPosition(maxPlayAbleStage / 15, maxPlayAbleStage  % 15), true, tex);
    }

    /// <summary>
    /// Returns the next playable stage clamped to the range 0 to TotalStages minus 1. Example: -1
    /// gives 0; with 150 stages, 149 gives 149 rather than 150.
    /// </summary>
    int getMaxPlayAbleStage(int lastClearedStage)
    {
        int maxPlayAbleStage = lastClearedStage + 1;

        if (maxPlayAbleStage >= TMonoSingleton<StageManager>.Instance.TotalStages)
        {
            maxPlayAbleStage = TMonoSingleton<StageManager>.Instance.TotalStages - 1;
        }

        if (maxPlayAbleStage < 0)
        {
            maxPlayAbleStage = 0;
        }

        return maxPlayAbleStage;
    }

    /// <summary>
    /// x comes from the slot table, so stagenum must be 0 to 14 here. y is 290 per map plus a
    /// fraction of 290 per slot. Example: map 2, slot 7 gives 580 + 7/15 × 290 ≈ 715.3.
    /// </summary>
    Vector2 getIconPosition(int mapIndex, int stagenum)
    {
        return new Vector2(UIWorldMapItem.arrayPosX[stagenum], mapIndex * 290f + stagenum / 15f * 290f);
    }

    /// <summary>
    /// A null texture falls back to the default user picture. The bottom spacer's height is added
    /// to y so that positions start above it.
    /// </summary>
    void createUserIcon(Vector2 pos, bool isMyIcon = false, Texture2D texture = null)
    {
        if(texture == null)
        {
            texture = TMonoSingleton<SpriteManager>.Instance.DefaultUserTexture;
        }

        Vector2 posInfo = pos;
        posInfo.y += m_worldMapBottomTrans.sizeDelta.y;

        GameObject uiWorldMapUserIconGo = Instantiate(ResourceManager.Instance.Load<GameObject>("Prefabs/UI/UIWorldMapUserIcon"));

        uiWorldMapUserIconGo.transform.SetParent(m_IconsPivot);
        uiWorldMapUserIconGo.transform.localScale = Vector3.one;
        uiWorldMapUserIconGo.transform.GetComponent<RectTransform>().anchoredPosition = posInfo;


        uiWorldMapUserIconGo.GetComponent<UIWorldMapUserIcon>().Initialize(isMyIcon, texture);

        m_uiWorldMapUserIconList.Add(uiWorldMapUserIconGo.transform);
    }

    #region OnClickEvent

    //메일 토글 On
    public void OnChangeMail()
    {
        triggerOnAni(ToggleType.kMail);
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
    }
    //친구 토글 On
    public void OnChangeFriends()
    {
        updateUniversPanel();
        triggerOnAni(ToggleType.kWorldMap);
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
    }

    // 업적 토글 On
    public void OnChangeAchievement()
    {
        triggerOnAni(ToggleType.kAchievement);
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
    }
    //메달 순위 보기 토글 On
    public void OnChangeMedalRank()
    {
        triggerOnAni(ToggleType.kMedalRank);
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
    }
    // 일일 미션 보기 토글 On
    public void OnChangeDailyMission()
    {
        triggerOnAni(ToggleType.kDailyMission);
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
    }

    /// <summary>
    /// Pressing the open toggle again closes the panel; pressing a different one switches content
    /// without replaying the slide-in. Closing disables touch until the disappear animation ends
    /// and hides the panels only then. The state is cleared at once, and touch stays off so no
    /// toggle can interleave.
    /// </summary>
    void triggerOnAni(ToggleType tType)
    {

        if (m_currentToggleOnType == tType)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UISlideClosed, false);
            m_animator.Play(m_disappearAniStr);

            TMonoSingleton<UIManager>.Instance.TouchDisable();
            StartCoroutine(BPUtillity.ActionEndAnimation(m_animator, m_disappearAniStr, () =>
            {
                m_mailPanel.SetActive(false);
                m_worldMapPanel.SetActive(false);
                m_uiDailyMissionPanel.gameObject.SetActive(false);
                m_uiAchievementPanel.gameObject.SetActive(false);
                m_rankPanel.SetActive(false);
                TMonoSingleton<UIManager>.Instance.TouchEnable();
            }));

            m_currentToggleOnType = ToggleType.kInvaild;
        }
        else
        {
            // The appear trigger fires only from the closed state; switching between open panels
            // leaves the panel where it is.
            if (m_currentToggleOnType == ToggleType.kInvaild)
            {
                TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UISlideOpened, false);
                m_animator.SetTrigger(m_appearTrigger);
                m_currentToggleOnType = tType;
            }
            else
            {
                m_currentToggleOnType = tType;
            }

            // All content panels are hidden first so that exactly one is visible after the switch.
            m_mailPanel.SetActive(false);
            m_worldMapPanel.SetActive(false);
            m_uiDailyMissionPanel.gameObject.SetActive(false);
            m_rankPanel.SetActive(false);
            m_uiAchievementPanel.gameObject.SetActive(false);

            switch (tType)
            {
                case ToggleType.kMail:
                    m_mailPanel.SetActive(true);
                    UpdateMailState();
                    break;
                case ToggleType.kWorldMap:
                    m_worldMapPanel.SetActive(true);

                    // Scrolls so the player's stage is roughly in view. Below 30 it goes to the
                    // bottom (0), within 30 of the last stage it goes to the top (1), and
                    // otherwise it interpolates. Example: 150 stages and stage 75 give
                    // (75-30)/(150-60) = 0.5.
                    int treshHold = 30;
                    if(ClientDataManager.Instance.MaxPlayAbleStage < treshHold)
                    {
                        m_universScrollRect.verticalNormalizedPosition = 0;
                    }
                    else if(ClientDataManager.Instance.MaxPlayAbleStage > TMonoSingleton<StageManager>.Instance.TotalStages - treshHold)
                    {
                        m_universScrollRect.verticalNormalizedPosition = 1;
                    }
                    else
                    {
                        m_universScrollRect.verticalNormalizedPosition = (float)(ClientDataManager.Instance.MaxPlayAbleStage - treshHold) / (float)(TMonoSingleton<StageManager>.Instance.TotalStages - treshHold * 2);
                    }
                    break;
                case ToggleType.kDailyMission:
                    openDailyMissionPanel();
                    break;
                case ToggleType.kMedalRank:
                    openRankPanel();
                    break;
                case ToggleType.kAchievement:
                    openAchievementPanel();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Closes the open panel through the same toggle path, then turns every toggle off; does
    /// nothing when no panel is open.
    /// </summary>
    public void OnClickCancel()
    {
        if (m_currentToggleOnType != ToggleType.kInvaild)
        {
            triggerOnAni(m_currentToggleOnType);

            m_worldMapToggle.isOn = false;
            m_mailToggle.isOn = false;
            m_achievementToggle.isOn = false;
            m_rankToggle.isOn = false;
            m_dailyMissionToggle.isOn = false;
        }
    }

    /// <summary>
    /// Passes the inverted toggle value to the sound manager.
    /// </summary>
    public void OnChangeBgm(bool isOn)
    {
        TMonoSingleton<SoundManager>.Instance.SetBGM(!isOn);
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
    }

    public void OnChangeFx(bool isOn)
    {
        TMonoSingleton<SoundManager>.Instance.SetFX(!isOn);
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
    }

    /// <summary>
    /// Clears the user data, then loads the logo scene asynchronously.
    /// </summary>
    public void OnClickReset()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        TMonoSingleton<UserManager>.Instance.ResetUserData();
        UnityEngine.Application.LoadLevelAsync("LogoScene");
    }

    /// <summary>
    /// Expired missions are requested anew, and the panel shows only once the request's callback
    /// runs. Otherwise the manager's shared mission list is sorted by ID in place and the existing
    /// rows are updated.
    /// </summary>
    void openDailyMissionPanel()
    {
        if (DateTime.UtcNow > ClientDataManager.Instance.MissionExpireTime)
        {
            TMonoSingleton<BPNetworkManager>.Instance.TryGetNewDailyMission(() =>
            {
                m_uiDailyMissionPanel.RemoveAll();
                m_uiDailyMissionPanel.CreateMissionContent();
                m_uiDailyMissionPanel.gameObject.SetActive(true);
            });
        }
        else
        {
            TMonoSingleton<MissionManager>.Instance.MissionItemDataList.Sort((UIMissionItemData a, UIMissionItemData b) =>
            {
                return a.MissionData.ID.CompareTo(b.MissionData.ID);
            });

            m_uiDailyMissionPanel.UpdateMissionItem();
            m_uiDailyMissionPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The panel is activated even with no achievement data; UpdateAchievementItems then returns
    /// early.
    /// </summary>
    void openAchievementPanel()
    {
        m_uiAchievementPanel.gameObject.SetActive(true);
        UpdateAchievementItems();
    }

    void openRankPanel()
    {
        m_rankPanel.SetActive(true);
    }

    /// <summary>
    /// Sets every alarm from current data instead of toggling it, so this can run after any change.
    /// </summary>
    public void RefreshButtons()
    {
        //남은 우편
        if (m_uiMailFriendDataList.Count == 0 && m_uiMailPresentDataList.Count == 0)
        {
            m_mailAlarm.SetActive(false);
        }
        else
        {
            m_mailAlarm.SetActive(true);
        }

        //일일 보상 안내
        if (ClientDataManager.Instance.IsDailyRewardFree())
        {
            m_dailyRewardMenuButtonAnimator.Play(AnimatorHash.Action);
        }
        else
        {
            m_dailyRewardMenuButtonAnimator.Play(AnimatorHash.Idle);
        }

        //일일 미션 진행중
        if (HasCompletedMission())
        {
            m_missionAlarm.SetActive(true);
        }
        else
        {
            m_missionAlarm.SetActive(false);
        }

        //업적 달성
        if(HasCompletedAchievement())
        {
            m_achievementAlarm.SetActive(true);
        }
        else
        {
            m_achievementAlarm.SetActive(false);
        }
    }

    /// <summary>
    /// True if any uncleared mission has reached its maximum progress, or if the all-clear mission
    /// has. With a null or empty list it returns false and does not check the all-clear mission.
    /// </summary>
    public bool HasCompletedMission()
    {
        if(TMonoSingleton<MissionManager>.Instance.MissionItemDataList == null || TMonoSingleton<MissionManager>.Instance.MissionItemDataList.Count == 0)
        {
            return false;
        }

        foreach(var data in TMonoSingleton<MissionManager>.Instance.MissionItemDataList)
        {
            if(data.IsAlreadyCleared)
            {
                continue;
            }
            else if(data.CurrentMissionProgress >= data.MaxMissionProgress)
            {
                return true;
            }
        }

        if(!TMonoSingleton<MissionManager>.Instance.AllClearMission.IsAlreadyCleared)
        {
            if(TMonoSingleton<MissionManager>.Instance.AllClearMission.CurrentMissionProgress >= TMonoSingleton<MissionManager>.Instance.AllClearMission.MaxMissionProgress)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same rule as HasCompletedMission, applied to achievements, with no all-clear entry.
    /// </summary>
    public bool HasCompletedAchievement()
    {
        if (TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList == null || TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Count == 0)
        {
            return false;
        }

        foreach (var data in TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList)
        {
            if (data.IsAlreadyCleared)
            {
                continue;
            }
            else if (data.CurrentProgress >= data.MaxProgress)
            {
                return true;
            }
        }

        return false;
    }

    #endregion OnClickEvent

    #region UI Event
    public void OnClickGacha()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        TMonoSingleton<UIManager>.Instance.Open(UIType.kGachaPopup);
    }

    public void OnClickMyHomeScene()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        ClientDataManager.Instance.SetSelectedFriend(null);
        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kUserHome);
    }

    public void OnClickDailyReward()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        // Fetched with GetUI rather than Open, and used with no null check, unlike the heart
        // popups below.
        UIDailyReward dailyReward = (UIDailyReward)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kDailyReward);
        dailyReward.InitRoulette();
    }

    public void OnClickRequestHeart()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        // Requesting hearts needs a login; SetInfo(true) sets the popup up for requesting.
        if (TMonoSingleton<SPASSNSManager>.Instance.IsLogin)
        {
            UIHeart heart = (UIHeart)TMonoSingleton<UIManager>.Instance.Open(UIType.kHeart);
            if (heart != null)
                heart.SetInfo(true);
        }
    }

    public void OnClickSendHeart()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);

        // Sending is skipped when IsNoneServer is set; otherwise the same popup opens with
        // SetInfo(false).
        if(!TMonoSingleton<BPNetworkManager>.Instance.IsNoneServer)
        {
            UIHeart heart = (UIHeart)TMonoSingleton<UIManager>.Instance.Open(UIType.kHeart);
            if (heart != null)
                heart.SetInfo(false);
        }
    }

    public void OnClickFacebookButton()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);

         // When logged in, this invites friends and turns the loading indicator off when the
         // invite returns. Otherwise it starts joining through BPNetworkManager.
         if (SPASSNSManager.Instance.IsLogin)
         {
            SPASSNSManager.Instance.InviteFriend((result) =>
            {
                TMonoSingleton<UIManager>.Instance.OnLoadingActive(false, false);
            });
        }
        else
         {
            TMonoSingleton<BPNetworkManager>.Instance.FacebookJoin();
        }  
    }

    public void OnClickNativeShare()
    {
        // Finds the share component by object name on every click.
        GameObject.Find("NativeShare").GetComponent<NativeShare>().Share("http://share.example/app", string.Empty, "http://share.example/app", "HelloKittyFriends");
    }


    public void OnClickShop()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        TMonoSingleton<UIManager>.Instance.Open(UIType.kShopPopup);
    }

    /// <summary>
    /// Within one map of the current map, the icon just moves; longer jumps go through the loading
    /// overlay. Example: last cleared stage 47 is map 3, so from map 1 the distance is 2 and
    /// loading plays. The map comes from LastClearedStage, while the loading target is
    /// MaxPlayAbleStage.
    /// </summary>
    public void OnClickMe()
    {
        int currenMapIndex = ClientDataManager.Instance.LastClearedStage / 15; // 진행가능한 맵Index
        int moveMapCount = Mathf.Abs(
             TMonoSingleton<StageMapManager>.Instance.CurrentStageMapIndex - currenMapIndex
            );

        if (moveMapCount <= 1)
        {
            TMonoSingleton<StageMapManager>.Instance.MoveMyIcon();
        }
        else
        {
            PlayWorldMapLoadingOpen(ClientDataManager.Instance.MaxPlayAbleStage);
        }
    }

    /// <summary>
    /// SetActive is called only when the state actually changes.
    /// </summary>
    public void SetActiveFindMe(bool isActive)
    {
        if (m_findMeButtonGo.activeSelf != isActive)
        {
            m_findMeButtonGo.SetActive(isActive);
        }
    }
    /// <summary>
    /// Shows the loading overlay for as long as SetMapStagePos runs, then hides it.
    /// </summary>
    IEnumerator startMoveMe()
    {
        m_worldMapLoadingAnimator.gameObject.SetActive(true);

        yield return TMonoSingleton<StageMapManager>.Instance.SetMapStagePos(ClientDataManager.Instance.MaxPlayAbleStage, true, false);

        m_worldMapLoadingAnimator.gameObject.SetActive(false);
    }

    public void OnClickSetting()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        TMonoSingleton<UIManager>.Instance.Open(UIType.kSetting);
    }

    public void OnClickCharacterScene()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kCharacter);
    }

    /// <summary>
    /// Stores the target stage for WorldMapLoadingStart, then shows the overlay and plays its start
    /// state.
    /// </summary>
    public void PlayWorldMapLoadingOpen(int stage)
    {
        m_loadingStage = stage;
        m_worldMapLoadingAnimator.gameObject.SetActive(true);
        m_worldMapLoadingAnimator.Play(m_kWorldMapLoadingStart);
    }

    /// <summary>
    /// Plays the click sound even when the selection is unchanged, then returns. The two tabs'
    /// on-state objects are always shown opposite to each other.
    /// </summary>
    public void OnClickSideMailToggleButton(bool isFriend)
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched, false);
        if (m_isActiveFriendMail == isFriend)
        {
            return;
        }

        m_isActiveFriendMail = isFriend;

        m_mailFriendToggleGo.gameObject.SetActive(isFriend);
        m_mailPresnetToggleGo.gameObject.SetActive(!isFriend);
        m_uiMailList.SetScrollListData(m_isActiveFriendMail ? m_uiMailFriendDataList : m_uiMailPresentDataList);
        UpdateMailState();
    }

    /// <summary>
    /// With the default -1 it jumps to m_loadingStage and passes true as isLastClearUser; an
    /// explicit index replaces m_loadingStage and passes false. Any open side panel closes before
    /// the map moves.
    /// </summary>
    public void WorldMapLoadingStart(int loadingIndex = -1)
    {
        bool isLastClearUser = true;
        if (loadingIndex != -1)
        {
            m_loadingStage = loadingIndex;
            isLastClearUser = false;
        }

        OnClickCancel();
        StartCoroutine(TMonoSingleton<StageMapManager>.Instance.SetMapStagePos(m_loadingStage, false, isLastClearUser));
    }

    /// <summary>
    /// The end state plays only if the overlay is still active.
    /// </summary>
    public void WorldMapLoadingEnd()
    {
        if (m_worldMapLoadingAnimator.gameObject.activeSelf)
        {
            m_worldMapLoadingAnimator.Play(m_kWorldMapLoadingEnd);
        }

    }

    /// <summary>
    /// Clears TempSorryEnable even when the popup object is unassigned.
    /// </summary>
    public void OpenTempSorry()
    {
        TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.TempSorryEnable = false;

        if (m_tempSorry!=null)
        {
            m_tempSorry.SetActive(true);
        }
    }

    public void CloseTempSorry()
    {
        if (m_tempSorry != null)
        {
            m_tempSorry.SetActive(false);
        }
    }

    /// <summary>
    /// Returns false when the popup object is unassigned.
    /// </summary>
    public bool IsTempSorryOpened()
    {
        if(m_tempSorry == null)
        {
            return false;
        }

        return m_tempSorry.activeSelf;
    }
    #endregion
}
