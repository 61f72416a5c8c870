/*
 * Runs a vertically scrolling stage map built from a pool of StageMap tiles, each kMapHeight tall,
 * under one pivot transform that moves down by negative y as the player scrolls up.
 * GetStageMapIndex turns a stage number into a map index and a 1-based slot by adding up stage
 * counts per map entry, and getStagePos turns that into a map position. SetMapStagePos jumps to a
 * stage and fills the pool around it, while SetTranslateStageMap swaps one tile at a time during
 * scrolling. Background sprites come from asset bundles into a cache keyed by lowercased file
 * name, and only one bundle loads at a time. Initialize must run first, and LoadStageMap sets
 * m_uimain, which later scroll calls use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using ElneFen.Logic;
using BPClient;
using BPClient.Logic;
using BPProtocol;
using PelbeLor.Library;

public class StageMapManager : PelbeLor.Library.TMonoSingleton<StageMapManager>
{
    public const int kStageMaxValue = 15;
    /// <summary>
    /// Height of one map tile. Dividing a scroll y by it gives the tile index, and getStagePos adds
    /// index * kMapHeight to a stage's in-tile y, so y 300 on tile 2 becomes 4396.
    /// </summary>
    public const float kMapHeight   = 2048.0f;
    
    private const string        m_kStageMapBGPath = @"StreamingAssets/BG/{0}";

    public float LandscapeMarginPosY = 486.0f;
    /// <summary>
    /// Compared with the camera's orthographic size in LoadStageMap. An orthographic size of 500
    /// gives a cloud end margin of (538.2713 - 500) * 2 = 76.5426.
    /// </summary>
    private float m_kBasicCameraSize = 538.2713f;
    /// <summary>
    /// Look-ahead and hysteresis for tile swaps. It is added or subtracted in the scroll direction
    /// before dividing by kMapHeight, and a new swap waits until the scroll has moved at least this
    /// far from the last swap.
    /// </summary>
    private const float m_kTransStep    = 350.0f;

    private Transform                   m_mapContollerTrans;
    /// <summary>
    /// A tile counts as free for reuse when its GameObject is inactive, which DisableMap is
    /// expected to cause.
    /// </summary>
    private ObjectPool<StageMap>        m_stageMapPool;
    /// <summary>
    /// Number of tiles kept alive. Initialize lowers it to 5 on low-memory devices. It also sets
    /// the width of the tile window and the sprite cache limit checked in CheckStageMapCache.
    /// </summary>
    public int m_stageMapPoolSize       = 7;
    private MainSceneInput              m_stageMapInput;

    #region Stage Map Sprites
    public Sprite[]                     RoadPoints;
    public Sprite[]                     RoadLines;
    #endregion

    /// <summary>
    /// Tile index under the view, including the m_kTransStep look-ahead in the direction of the
    /// last scroll.
    /// </summary>
    public int CurrentStageMapIndex     = -1;
    /// <summary>
    /// Last cleared stage seen by the previous LoadStageMap. A value of -1 means there is nothing
    /// to compare against, so no first-clear animation is shown.
    /// </summary>
    private int m_preLastStageNum       = -1;
    private Transform                   m_myIconTrans;
    private List<MapUserCharIcon>       m_friendMapUserIconList = new List<MapUserCharIcon>();
    
    private bool                        m_isFirstClearLoad;
    /// <summary>
    /// Tile index when the last swap happened. SetTranslateStageMap compares it with the new index
    /// to detect a tile change.
    /// </summary>
    private int                         m_preMapIndex;
    private int                         m_acvtiveMapIndex;
    /// <summary>
    /// Keyed by a friend's last cleared stage, so friends parked on the same stage share one icon,
    /// and the last one processed decides its content.
    /// </summary>
    private Dictionary<int, MapUserCharIcon> m_mapUserCharIconDict;

    /** Open Map Image */
    private bool m_isActiveMapOpenAni   = false;
    /// <summary>
    /// Tile whose clouds open after a clear. SetMapBgClearStageInfo sets it to the index after the
    /// map whose final stage was just cleared.
    /// </summary>
    private int m_openCloudMapIndex     = 0;
    
    /** OpenBonusStage */
    private bool    m_isOpenBonusStageNow   = false;
    private bool    m_isOpenEnterBonusStage = false;
    /// <summary>
    /// Bonus stage key found by getBonusStageNum. OpenBonusStageAlert uses it minus one as the map
    /// index.
    /// </summary>
    private int     m_openedBonusStageNum   = 0;

    /** loadSprite */
    private Dictionary<string, Sprite>           m_cachedStageMapDict = null;
    private List<string>                         m_preLoadStageMapList = null;
    /// <summary>
    /// True while a bundle load is in progress. loadSprite waits on it, so only one bundle is ever
    /// open at a time.
    /// </summary>
    private bool m_isLoadingMap;

    /** ScrollDetectextend */
    private float m_preStageMapPoxY   = 0.0f;
    /// <summary>
    /// Scroll y of the last tile swap. It starts far from any normal scroll value, so the first
    /// index change is not blocked by the distance check.
    /// </summary>
    private float m_changedStageMapPosY = -1000.0f;

    /** Main UI접근 */
    private UIMainState m_uimain;

    public override void Initialize()
    {
        // The pivot's children are the tiles, the player icon and the friend icons, so moving the
        // pivot scrolls all of them together.
        m_mapContollerTrans = GameObject.Find("StageMapPivot").transform;
        m_myIconTrans = m_mapContollerTrans.FindChild("MYIconPivot");
        // Shifts the player icon one unit toward negative z relative to the tiles and friend
        // icons, which sit at z 0.
        m_myIconTrans.localPosition += Vector3.back;

        m_stageMapInput = m_mapContollerTrans.GetComponent<MainSceneInput>();
        // Input stays off until LoadStageMap has placed the tiles and icons.
        m_stageMapInput.enabled = false;
        m_changedStageMapPosY = -1000.0f;

        m_stageMapPoolSize = (PelbeLor.Library.TMonoSingleton<SystemManager>.Instance.IsLowMemoryDevice) ? 5 : m_stageMapPoolSize;
        m_acvtiveMapIndex = m_preMapIndex;
        m_preStageMapPoxY = 0;
        m_preLoadStageMapList = new List<string>();
        m_cachedStageMapDict = new Dictionary<string, Sprite>();
        // The starting tile is the one holding the highest playable stage. Index [0] of
        // GetStageMapIndex is the map index.
        m_preMapIndex = GetStageMapIndex(ClientDataManager.Instance.MaxPlayAbleStage)[0];
        if (m_preMapIndex > 0)
            m_acvtiveMapIndex--;
        m_mapUserCharIconDict = new Dictionary<int, MapUserCharIcon>();
        // The pool's arguments are: a free-check (inactive GameObject), a factory that
        // instantiates the StageMap prefab under the pivot and initializes it, a no-op on pop, and
        // destruction of the GameObject on release.
        m_stageMapPool = new ObjectPool<StageMap>(m_stageMapPoolSize, x => !x.gameObject.activeSelf, () =>
        {
                GameObject stageMapObject = GameObject.Instantiate(PelbeLor.Library.TMonoSingleton<ResourceManager>.Instance.Load<GameObject>(@"Prefabs/StageMap/StageMap"));
                stageMapObject.transform.SetParent(m_mapContollerTrans);
                StageMap stageMap = stageMapObject.GetComponent<StageMap>();
                stageMap.Initialize();
                return stageMap;
        },
        x => { }, x => GameObject.Destroy(x.gameObject)
        );
    }

    public override void Destroy() {}

    public void ResetPreLastStageNum()
    {
        m_preLastStageNum = -1;
    }

    public IEnumerator LoadStageMap()
    {
        // A normal-stage session refocuses on the stage just played. Any other play type focuses
        // on the highest playable stage.
        int focusStageNum = (PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType == PlayType.StageTypeNormal) ? ClientDataManager.Instance.CurrentPlayingStage : ClientDataManager.Instance.MaxPlayAbleStage;
        // On first login a missing baseline becomes 0, so any cleared stage counts as a new clear.
        if (PelbeLor.Library.TMonoSingleton<LoginManager>.Instance.isFirstLogin && m_preLastStageNum == -1) m_preLastStageNum = 0;
        // For example, a baseline of 4 with LastClearedStage 5 sets the flag. A baseline of -1
        // never sets it.
        m_isFirstClearLoad = (m_preLastStageNum >= 0) && (ClientDataManager.Instance.LastClearedStage > m_preLastStageNum);
        m_preLastStageNum = ClientDataManager.Instance.LastClearedStage;

        float cloudEndMargin = (m_kBasicCameraSize - Camera.main.orthographicSize) * 2.0f;
        // Places the cloud end pivot at the input's MaxHeight, minus the margin computed from the
        // camera size.
        m_mapContollerTrans.FindChild("CloudEndPivot").localPosition = new Vector3(0.0f, m_stageMapInput.MaxHeight - cloudEndMargin, 0.0f);
        // isSceneChanged is true here because m_uimain is only assigned further down and
        // SetMapStagePos must not use it yet.
        yield return StartCoroutine(SetMapStagePos(focusStageNum, true, true));
        
        PelbeLor.Library.TMonoSingleton<NPCManager>.Instance.CheckStageMapIndex();
        // With false, setCurrentBgPos does nothing. The clear animation is run later through
        // ApplyUserStageBg.
        this.setCurrentBgPos(false);
        this.setMyIconStagePos(false);
        this.setIconsImages();
        m_uimain = (UIMainState)PelbeLor.Library.TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState);
        m_stageMapInput.enabled = true;
    }
    
    /// <summary>
    /// Runs after LoadStageMap. After a new clear, the icon is put back on the stage just played
    /// and touch is disabled. One second later ApplyUserStageBg starts the cloud opening and the
    /// walk, and myIconMoveToEnd decides the follow-up. With no new clear, it may offer the heart
    /// popup and then shows a tutorial or a pending bonus alert.
    /// </summary>
    public void StartStageMapAni()
    {
        if(m_isFirstClearLoad)
        {
            m_isFirstClearLoad = false;
            m_myIconTrans.localPosition = getStagePos(ClientDataManager.Instance.CurrentPlayingStage) + Vector3.back;
            PelbeLor.Library.TMonoSingleton<UIManager>.Instance.TouchDisable();
            StartCoroutine(BPUtillity.SleepEndEvent(() => ApplyUserStageBg(), 1.0f));
        }
        else
        {
            // The heart popup is considered only when SPASSNSManager reports a login and the
            // life-send list is null or empty. It then also needs isAbleShowHeartSendPopup and at
            // least one friend.
            if (PelbeLor.Library.TMonoSingleton<SPASSNSManager>.Instance.IsLogin && (ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos == null || ClientDataManager.Instance.LifeSendInfo.LifeSendFriendInfos.Count == 0))
            {
                if (ClientDataManager.Instance.isAbleShowHeartSendPopup())
                {
                    List<FriendInfo> tempFriendInfoList = ClientDataManager.Instance.GetFriendsInfoList();
                    if(tempFriendInfoList != null && tempFriendInfoList.Count != 0)
                    {
                        UIHeart heart = (UIHeart)PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kHeart);
                        if (heart != null)
                            heart.SetInfo(false);
                    }
                }
            }

            // A tutorial for the highest playable stage takes priority over the bonus alert. The
            // bonus flag stays set until a later call consumes it.
            if(PelbeLor.Library.TMonoSingleton<TutorialMananger>.Instance.CheckTutorial(ClientDataManager.Instance.MaxPlayAbleStage, Tutorial.CheckType.kBeforeStagePopup))
            {
                PelbeLor.Library.TMonoSingleton<TutorialMananger>.Instance.ShowTutorial();
            }
            else if (m_isOpenBonusStageNow)
            {
                m_isOpenBonusStageNow = false;
                StartCoroutine(OpenBonusStageAlert());
            }
        }
    }

    /// <summary>
    /// posY is the scroll value, the negated pivot y, growing as the map moves up. Scrolling up at
    /// 1800 gives (1800 + 350) / 2048 = 1. Scrolling down at 1800 gives (1800 - 350) / 2048 = 0.
    /// The index therefore changes before a tile boundary is reached.
    /// </summary>
    public void SetTranslateStageMap(float posY)
    {
        CurrentStageMapIndex = (posY >= m_preStageMapPoxY) ? (int)((posY + m_kTransStep) / kMapHeight) : (int)((posY - m_kTransStep) / kMapHeight);
        if (m_uimain != null)
        {
            // The find-me control shows once the player icon is more than 667 units from the
            // scroll position.
            m_uimain.SetActiveFindMe(Mathf.Abs(m_myIconTrans.localPosition.y - posY) > 667.0f);
        }

        if (m_preMapIndex != CurrentStageMapIndex)
        {
            // If the index changed but the scroll is within m_kTransStep of the last swap, nothing
            // is swapped, and m_preMapIndex and m_preStageMapPoxY stay as they were.
            if (Mathf.Abs(m_changedStageMapPosY - posY) < m_kTransStep) return;

            m_changedStageMapPosY = posY;
            int halfValue = m_stageMapPoolSize / 2;
            // With a pool of 7 the half window is 3. Moving up from tile 2 to 3 activates tile 6
            // and disables tile -1, which does not exist. Moving down from 3 to 2 activates tile
            // -1, clamped to 0, and disables tile 6.
            m_acvtiveMapIndex = (CurrentStageMapIndex < m_preMapIndex) ? CurrentStageMapIndex - halfValue : CurrentStageMapIndex + halfValue;
            if (m_acvtiveMapIndex < 0)
                m_acvtiveMapIndex = 0;
            int disableMapIndex = (CurrentStageMapIndex < m_preMapIndex) ? m_preMapIndex + halfValue : m_preMapIndex - halfValue;
            StageMap preStageMap = m_stageMapPool.m_objectPoolList.Find(x => x.StageMapIndex == disableMapIndex);
            StageMap nextStageMap = m_stageMapPool.m_objectPoolList.Find(x => x.StageMapIndex == m_acvtiveMapIndex);

            if (preStageMap != null)
                preStageMap.DisableMap();

            // A tile is popped and filled only when no pooled tile already shows the target index
            // and the index is below StageManager.MapMaxIndex.
            if (nextStageMap == null)
            {
                StageMap curStageMap = m_stageMapPool.PopObject();
                if (m_acvtiveMapIndex < PelbeLor.Library.TMonoSingleton<StageManager>.Instance.MapMaxIndex && null == m_stageMapPool.m_objectPoolList.Find(y => y.StageMapIndex == m_acvtiveMapIndex))
                {
                    // Not awaited, so scrolling continues while the tile loads.
                    StartCoroutine(curStageMap.SetStageMap(m_acvtiveMapIndex, true));
                    curStageMap.UpdateClouds(false);
                }
            }
            m_preMapIndex = CurrentStageMapIndex;
        }
        m_preStageMapPoxY = posY;
    }
    
    /// <summary>
    /// Jumps the map to a stage and rebuilds the tile window around it, loading the nearest tiles
    /// first. isWaitSetting is not read here. When isSceneChanged is false, m_uimain must already
    /// be set by LoadStageMap.
    /// </summary>
    public IEnumerator SetMapStagePos(int StageNum, bool isSceneChanged = false, bool isWaitSetting = false)
    {
        Vector3 pivotVec = GetMapStagePos(StageNum);
        // GetMapStagePos can return a pivot below -MaxHeight, so it is clamped here to the input's
        // range.
        if (pivotVec.y <= -m_stageMapInput.MaxHeight) { pivotVec.y = -m_stageMapInput.MaxHeight; }

        float deltaCameraY = (1024.0f - Camera.main.orthographicSize);
        // For a pivot y of -5000 and an orthographic size of 540, deltaCameraY is 484, so mapIndex
        // is (5000 + 484) / 2048 = 2.
        int mapIndex = (int)(((-pivotVec.y) + deltaCameraY) / kMapHeight);
        int maxStageIndex = GetStageMapIndex(PelbeLor.Library.TMonoSingleton<StageManager>.Instance.TotalStages)[0];
        List<int> nextMapList = new List<int>();
        int signValue = 1;

        for (int i = 0; i < m_stageMapPoolSize; i++)
        {
            signValue = (i % 2 == 0) ? 1 : -1;
            // Offsets come out as 0, -1, +1, -2, +2, -3, +3 for i = 0 to 6, so the list starts at
            // mapIndex and spreads outward. Entries outside [0, MapMaxIndex) are dropped.
            int index = (i + 1) / 2 * signValue;
            if (mapIndex + index >= 0 && mapIndex + index < PelbeLor.Library.TMonoSingleton<StageManager>.Instance.MapMaxIndex)
            {
                nextMapList.Add(mapIndex + index);
            }
        }
        
        m_mapContollerTrans.transform.localPosition = pivotVec;

        // Tiles outside the new window are disabled first, so they become free for PopObject and
        // their sprites can be dropped from the cache.
        List<StageMap> poolList = m_stageMapPool.m_objectPoolList.FindAll(x => !nextMapList.Contains(x.StageMapIndex));
        for (int i = 0; i < poolList.Count; i++) poolList[i].DisableMap();
        // Drops cached sprites outside the window and unloads unused assets before the new tiles
        // load.
        yield return StartCoroutine(preUnLoadStageMap(mapIndex));

        for (int i = 0; i < m_stageMapPoolSize; i++)
        {
            signValue = (i % 2 == 0) ? 1 : -1;
            int index = (i + 1) / 2 * signValue;
            if (mapIndex + index >= 0 && mapIndex + index < PelbeLor.Library.TMonoSingleton<StageManager>.Instance.MapMaxIndex)
            {
                m_acvtiveMapIndex = mapIndex + index;
                StageMap stageMap = m_stageMapPool.PopObject();
                if (m_acvtiveMapIndex < PelbeLor.Library.TMonoSingleton<StageManager>.Instance.MapMaxIndex && null == m_stageMapPool.m_objectPoolList.Find(y => y.StageMapIndex == m_acvtiveMapIndex))
                {
                    // Unlike scrolling, each tile load is awaited here, so the tiles fill in the
                    // nearest-first order of the offsets above.
                    yield return StartCoroutine(stageMap.SetStageMap(m_acvtiveMapIndex, true));
                    stageMap.UpdateClouds(false);
                }
            }
        }
        yield return Yielders.WaitForSeconds(0.5f);

        // Resets the scroll baseline to this position, so the next SetTranslateStageMap does not
        // see a false tile change.
        m_preMapIndex = GetStageMapIndex(StageNum)[0];
        CurrentStageMapIndex = (int)((-pivotVec.y + m_kTransStep) / kMapHeight);

        if (!isSceneChanged)
        {
            m_uimain.WorldMapLoadingEnd();
            // The icon's local y plus the pivot's y is the icon's offset from the view. This is
            // the same test as in SetTranslateStageMap, because posY there is the negated pivot y.
            m_uimain.SetActiveFindMe(Mathf.Abs(m_myIconTrans.localPosition.y + m_mapContollerTrans.localPosition.y) > 667.0f);
        }
    }

    /// <summary>
    /// Returns the negated map y of a stage as a pivot position, with x always 0. Stage numbers
    /// above TotalStages use the last stage. For example, a stage at y 300 on tile 1 gives (0,
    /// -2348, 0).
    /// </summary>
    private Vector3 GetMapStagePos(int StageNum)
    {
        if (StageNum > PelbeLor.Library.TMonoSingleton<StageManager>.Instance.TotalStages) StageNum = PelbeLor.Library.TMonoSingleton<StageManager>.Instance.TotalStages;

        int[] indexInfo = GetStageMapIndex(StageNum);
        int StageMapIndex = indexInfo[0];

        // The slot from GetStageMapIndex is 1-based, so one is subtracted to index the position
        // lists.
        float pivotPosY = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack[indexInfo[0]].StagePositionYList[indexInfo[1] - 1];
        Vector3 pivotPos = Vector3.zero;
        // Positions at or below -MinHeight snap to -MinHeight. Positions at or beyond the top of
        // the last map snap to Count * kMapHeight.
        if (kMapHeight * StageMapIndex + pivotPosY <= -m_stageMapInput.MinHeight)
        {
            pivotPos = new Vector3(0, -m_stageMapInput.MinHeight, 0);
        }
        else if (kMapHeight * StageMapIndex + pivotPosY >= PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack.Count * kMapHeight)
        {
            pivotPos.y = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack.Count * kMapHeight;
        }
        else
        {
            pivotPos.y = kMapHeight * StageMapIndex + pivotPosY;
        }

        return -pivotPos;
    }

    public void ApplyUserStageBg()
    {
        this.setCurrentBgPos(true);
    }


    /// <summary>
    /// With isClear, plays the walk animation and moves the icon to the highest playable stage over
    /// 0.5 s. The pivot shifts by the same distance over 0.2 s, clamped at -MaxHeight, and
    /// myIconMoveToEnd runs when the icon arrives. Otherwise the icon is snapped to that stage in
    /// one step.
    /// </summary>
    private void setMyIconStagePos(bool isClear = false)
    {
        if (isClear)
        {
            Vector3 endPos = getStagePos(ClientDataManager.Instance.MaxPlayAbleStage);
            Vector3 contollerEndPos = m_mapContollerTrans.position;
            // Shifts the pivot by the icon's travel distance, so the view follows the icon.
            contollerEndPos.y -= (endPos.y - m_myIconTrans.localPosition.y);
            if (contollerEndPos.y < -m_stageMapInput.MaxHeight) { contollerEndPos.y = -m_stageMapInput.MaxHeight; }

            m_myIconTrans.FindChild("MyIcon/Prefab").GetComponentInChildren<Animator>().Play(AnimatorHash.Walk);
            StartCoroutine(BPUtillity.LocalPositionMove(m_myIconTrans, m_myIconTrans.localPosition, endPos, 0.5f, () => myIconMoveToEnd()));
            StartCoroutine(BPUtillity.LocalPositionMove(m_mapContollerTrans, m_mapContollerTrans.localPosition, contollerEndPos, 0.2f));
        }
        else
        {
            m_myIconTrans.localPosition = getStagePos(ClientDataManager.Instance.MaxPlayAbleStage) + Vector3.back;
        }
    }

    /// <summary>
    /// Ends the walk with the idle animation and chooses the follow-up. The choice is a tutorial,
    /// the bonus alert, the rating or TempSorry popups, or the stage popup for the next stage. A
    /// notice replaces all of these once every stage has been passed.
    /// </summary>
    private void myIconMoveToEnd()
    {
        m_myIconTrans.FindChild("MyIcon/Prefab").GetComponentInChildren<Animator>().Play(AnimatorHash.Idle);
        if (PelbeLor.Library.TMonoSingleton<StageManager>.Instance.TotalStages >= ClientDataManager.Instance.MaxPlayAbleStage)
        {
            if (PelbeLor.Library.TMonoSingleton<TutorialMananger>.Instance.CheckTutorial(ClientDataManager.Instance.MaxPlayAbleStage, Tutorial.CheckType.kBeforeStagePopup))
            {
                // Returns before the TouchEnable call at the end, so touch is left disabled for
                // the tutorial to handle.
                StartCoroutine(BPUtillity.SleepEndEvent(() => PelbeLor.Library.TMonoSingleton<TutorialMananger>.Instance.ShowTutorial(), 0.2f));
                return;
            }
            else if (m_isOpenBonusStageNow)
            {
                m_isOpenBonusStageNow = false;
                StartCoroutine(OpenBonusStageAlert());
                // The alert keeps touch off until its popup opens, so the map takes no tap meanwhile.
                return;
            }
            else
            {
                // When the rating popup or TempSorry is up, touch is restored and the stage popup
                // is skipped.
                if(PelbeLor.Library.TMonoSingleton<UIManager>.Instance.CheckRatingPopup())
                {
                    PelbeLor.Library.TMonoSingleton<UIManager>.Instance.TouchEnable();
                    return;
                }

                UIMainState uiMain = (UIMainState)PelbeLor.Library.TMonoSingleton<UIManager>.Instance.GetUI(UIType.kMainState);
                if (uiMain.IsTempSorryOpened())
                {
                    PelbeLor.Library.TMonoSingleton<UIManager>.Instance.TouchEnable();
                    return;
                }

                OpenStagePopup(0, PlayType.StageTypeNormal);
            }
            PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        }
        else
        {
            // The highest playable stage is past TotalStages, so there is no next stage, and a
            // notice is shown instead.
            UIMessagePopUp messagePopup = (UIMessagePopUp)PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
            if (messagePopup != null)
            {
                string title = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
                string content = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("message.notice.level.max");
                string okText = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok");
                messagePopup.SetMassegePopUp(BPMessageType.kOk, title, content, okText, "Cancel", "No", false);
            }
        }
        PelbeLor.Library.TMonoSingleton<UIManager>.Instance.TouchEnable();
    }

    private void myMoveBgPosEnd()
    {
        this.setMyIconStagePos(true);
    }

    /// <summary>
    /// Only the isClear path does anything. When a cloud opening is pending and its tile is in the
    /// pool, the clouds play and the icon walks. When the tile is not pooled, a notice is shown
    /// instead. With nothing pending, the icon walks directly.
    /// </summary>
    private void setCurrentBgPos(bool isClear = false)
    {
        if (isClear)
        {
            if (m_isActiveMapOpenAni)
            {
                m_isActiveMapOpenAni = false;
                StageMap targetStageMap = m_stageMapPool.m_objectPoolList.Find(x => x.StageMapIndex == m_openCloudMapIndex);
                if (null != targetStageMap)
                {
                    Vector3 endPos = getStagePos(GetMapMaxStageNum(targetStageMap.StageMapIndex) - (targetStageMap.StageCount / 2));
                    Vector3 contollerEndPos = m_mapContollerTrans.position;
                    Vector3 pivotPos = m_mapContollerTrans.position;
                    contollerEndPos.y -= (endPos.y - m_myIconTrans.localPosition.y);
                    if (contollerEndPos.y < -m_stageMapInput.MaxHeight) { contollerEndPos.y = -m_stageMapInput.MaxHeight; }

                    targetStageMap.PlayCloudOpen();
                    myMoveBgPosEnd();
                }
                else
                {
                    UIMessagePopUp messagePopup = (UIMessagePopUp)PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp);
                    if (messagePopup != null)
                    {
                        string title = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice");
                        string content = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("message.notice.level.max");
                        string okText = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.ui.ok");
                        messagePopup.SetMassegePopUp(BPMessageType.kOk, title, content, okText, "Cancel", "No", false);
                    }
                }
            }
            else
            {
                myMoveBgPosEnd();
            }
        }
    }

    /// <summary>
    /// For example, slot 3 of tile 1 with list entries x 120 and y 300 gives (120, 2348, 0). Stage
    /// numbers above TotalStages use the last stage.
    /// </summary>
    private Vector3 getStagePos(int stageNum)
    {
        if (stageNum > PelbeLor.Library.TMonoSingleton<StageManager>.Instance.TotalStages)
        {
            stageNum = PelbeLor.Library.TMonoSingleton<StageManager>.Instance.TotalStages;
        }

        int[] indexInfo = GetStageMapIndex(stageNum);
        Vector3 endPos = new Vector3(PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack[indexInfo[0]].StagePositionXList[indexInfo[1] - 1], PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack[indexInfo[0]].StagePositionYList[indexInfo[1] - 1] + (indexInfo[0] * kMapHeight), 0);
        return endPos;
    }

    /// <summary>
    /// Returns [map index, 1-based slot]. With maps of 15, 15 and 20 stages, stage 20 passes map 0
    /// (running total 15) and stops in map 1 (total 30). The total is rolled back to 15, giving [1,
    /// 5]. MapIndex counts entries in enumeration order, so it matches the pack's keys only while
    /// entries enumerate in key order from 0.
    /// </summary>
    public int[] GetStageMapIndex(int stageNum)
    {
        int MapIndex          = 0;
        int totalStageCount = 0;
        foreach (var stageMapPair in PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack)
        {
            totalStageCount += stageMapPair.Value.StagePositionXList.Count;
            if (stageNum <= totalStageCount)
            {
                totalStageCount -= stageMapPair.Value.StagePositionXList.Count;
                break;
            }
            ++MapIndex;
        }

        // Handles a stage past every map, when the loop ends without a break and MapIndex equals
        // the pack count.
        if (MapIndex >= PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack.Count)
        {
            MapIndex = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack.Count - 1;
            totalStageCount -= PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack[MapIndex].StagePositionXList.Count - 1;
        }

        int[] returnValue = new int[] { MapIndex, (stageNum - totalStageCount) };
        return returnValue;
    }

    /// <summary>
    /// Cumulative stage count of maps 0 to mapIndex, inclusive. With 15, 15 and 20, mapIndex 1
    /// gives 30, the number of the last stage on that map.
    /// </summary>
    public int GetMapMaxStageNum(int mapIndex)
    {
        int totalStageCount = 0;
        for(int i = 0; i <= mapIndex; i++)
        {
            totalStageCount += PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack[i].StagePositionXList.Count;
        }
        return totalStageCount;
    }

    #region Update data of StageMap
    public void UpdateStageMaplist()
    {
        // Records the current clear as already seen, so the next LoadStageMap does not replay the
        // first-clear animation for it.
        m_preLastStageNum = ClientDataManager.Instance.LastClearedStage;
        // isSceneChanged is true, so this jump does not touch m_uimain.
        StartCoroutine(SetMapStagePos(ClientDataManager.Instance.MaxPlayAbleStage, true));
    }
    #endregion

    #region Orientation Change
    public void SetOrientationMapPos(bool isLandscape, bool isInit)
    {
        float newPosY = isLandscape ? LandscapeMarginPosY : 0.0f;
        // Changes the scroll limits for the orientation. When this is not the initial setup, the
        // player icon is then snapped back to its stage.
        m_stageMapInput.setOrientationHeight(isLandscape);
        if (!isInit) setMyIconStagePos(false);
    }
    #endregion

    #region invoked from StageManager event
    public void SetStageMapInput(bool enabled)
    {
        m_stageMapInput.enabled = enabled;
    }
    #endregion

    #region IconSetting
    /// <summary>
    /// Rebuilds the icon sort list from friends and then NPCs. Icons stay in m_mapUserCharIconDict
    /// between calls and are reused by stage. It also sets the player's profile picture and
    /// character prefab.
    /// </summary>
    private void setIconsImages()
    {
        m_friendMapUserIconList.Clear();
        if(SPASSNSManager.Instance.MyUserId != null && SPASSNSManager.Instance.MyPicture != null && SPASSNSManager.Instance.IsLogin)
        {
            // Uses a 77 by 77 pixel region at one pixel per unit, centered, so MyPicture must be
            // at least that size.
            m_myIconTrans.FindChild("MyIcon/IconSprite").GetComponent<SpriteRenderer>().sprite = Sprite.Create(
                                                                                    SPASSNSManager.Instance.MyPicture,
                                                                                    new Rect(0, 0, 77, 77),
                                                                                    new Vector2(0.5f, 0.5f),
                                                                                    1f);
        }
        List<FriendInfo> friendInfos = ClientDataManager.Instance.GetFriendsInfoList();
        if(friendInfos != null)
        {
            for(int i = 0; i < friendInfos.Count; i ++)
            {
                createMapUserIcon(friendInfos[i]);
            }
        }

        List<FriendInfo> NPCInfos = PelbeLor.Library.TMonoSingleton<NPCManager>.Instance.GetNPCList();
        for (int i = 0; i < NPCInfos.Count; i++)
        {
            createMapUserIcon(NPCInfos[i]);
        }

        // Sorts by world y ascending, so icons higher on the map get larger sorting indexes.
        m_friendMapUserIconList.Sort((x, y) => { return x.transform.position.y.CompareTo(y.transform.position.y); });

        for (int i = 0; i < m_friendMapUserIconList.Count; i ++)
        {
            m_friendMapUserIconList[i].SetSortingLayer(i);
        }

        Character userStageChracter = ClientDataManager.Instance.GetCurrentCharacter();
        if (userStageChracter == null) return;

        ElneFen.Logic.CharacterData charData = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(userStageChracter.m_id);
        GameObject g = PelbeLor.Library.TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(userStageChracter.m_id);
        // worldPositionStays is false, so the prefab keeps its local transform under the icon
        // pivot, and its position is then zeroed.
        g.transform.SetParent(m_myIconTrans.FindChild("MyIcon/Prefab"), false);
        g.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Places or updates a friend or NPC icon on the stage after their last cleared stage. Friends
    /// beyond TotalStages are skipped, and so are friends whose last cleared stage equals the
    /// player's. A second friend with the same last cleared stage reuses the first one's icon and
    /// overwrites its content.
    /// </summary>
    private void createMapUserIcon(FriendInfo info)
    {
        if (info.LastClearStage > PelbeLor.Library.TMonoSingleton<StageManager>.Instance.TotalStages) return;
        if (ClientDataManager.Instance.LastClearedStage == info.LastClearStage) return;

        MapUserCharIcon mapUserCharIcon = null;
        BPProtocol.CharacterInfo characterInfo = null;
        if (!m_mapUserCharIconDict.TryGetValue(info.LastClearStage, out mapUserCharIcon))
        {
            GameObject originIcon = GameObject.Instantiate(PelbeLor.Library.TMonoSingleton<ResourceManager>.Instance.Load<GameObject>(@"Prefabs/MapUserCharIcon"));
            originIcon.transform.SetParent(m_mapContollerTrans);
            // The icon goes one stage past the friend's last clear, which is the stage they would
            // play next.
            originIcon.transform.localPosition = getStagePos(info.LastClearStage + 1);
            mapUserCharIcon = originIcon.GetComponent<MapUserCharIcon>();
            characterInfo = info.CharacterInfos.Find(x => x.UID == info.CurrentCharacter);
            if (characterInfo == null)
                return;
            m_mapUserCharIconDict.Add(info.LastClearStage, mapUserCharIcon);
            m_friendMapUserIconList.Add(mapUserCharIcon);
        }
        else
        {
            characterInfo = info.CharacterInfos.Find(x => x.UID == info.CurrentCharacter);
            if (!m_friendMapUserIconList.Contains(mapUserCharIcon))
                m_friendMapUserIconList.Add(mapUserCharIcon);
        }

        Texture2D texture = null;

        if(info.PlatformUID != null)
        {
            FBUserInfos profileImages;
            // Friends with a PlatformUID get their picture from SPASSNSManager's friend
            // dictionary. Others are treated as NPCs and use a texture keyed by their current
            // character.
            PelbeLor.Library.TMonoSingleton<SPASSNSManager>.Instance.FriendsInfoDict.TryGetValue(info.PlatformUID, out profileImages);
            texture = profileImages.texture;
        }
        else
        {
            texture = PelbeLor.Library.TMonoSingleton<SpriteManager>.Instance.GetNPCProfileTexture(info.CurrentCharacter);
        }

        // When no matching character is found for a reused icon, the value falls back to 0.
        int characterLvel = (characterInfo != null) ? characterInfo.DataID : 0;
        mapUserCharIcon.SetUsercharIcon(characterLvel, info, texture);
    }

    /// <summary>
    /// Swaps the player's character prefab. Every existing child of the prefab pivot is queued for
    /// Destroy before the new one is attached, so the loop never reaches the new child.
    /// </summary>
    public void RefreshMyCharacterImage()
    {
        Character userStageChracter = ClientDataManager.Instance.GetCurrentCharacter();
        if (userStageChracter == null) return;
        ElneFen.Logic.CharacterData charData = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(userStageChracter.m_id);
        Transform iconParentTransform = m_myIconTrans.FindChild("MyIcon/Prefab");
        foreach (Transform tf in iconParentTransform)
        {
            GameObject.Destroy(tf.gameObject);
        }

        GameObject g = PelbeLor.Library.TMonoSingleton<SpriteManager>.Instance.GetCharacterPrefab(userStageChracter.m_id);
        g.transform.SetParent(m_myIconTrans.FindChild("MyIcon/Prefab"), false);
        g.transform.localPosition = Vector3.zero;
    }

    #endregion

    #region Map Open Event
    /// <summary>
    /// Checks whether stageNum is the last stage of a map and, if so, queues cloud opening for the
    /// next map. With 15, 15 and 20 stages, stage 30 ends map 1, giving flag true and index 2.
    /// Stage 31 gives false after passing maps 0 and 1, and the loop stops at map 2.
    /// </summary>
    public void SetMapBgClearStageInfo(int stageNum)
    {
        int[] indexInfo = GetStageMapIndex(stageNum);
        int totalStageNum = 0;
        m_openCloudMapIndex = 0;
        foreach(var stageMapPair in PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack)
        {
            totalStageNum += stageMapPair.Value.StagePositionXList.Count;
            if (totalStageNum <= stageNum)
            {
                m_isActiveMapOpenAni = (stageNum == totalStageNum);
                if (m_isActiveMapOpenAni)
                {
                    m_openCloudMapIndex = stageMapPair.Key + 1;
                }
            }
            else
            {
                break;
            }
        }
    }
    #endregion

    #region Bonus Stage Open
    /// <summary>
    /// Returns the key of the first bonus entry whose inclusive range contains stageNum, or 0 when
    /// none does. A range of 10 to 20 matches stage 15.
    /// </summary>
    private int getBonusStageNum(int stageNum)
    {
        foreach(var bonusStageData in PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.BonusStageDataStorage.BonusStageDataDict)
        {
            if (bonusStageData.Value.startStage <= stageNum && bonusStageData.Value.endStage >= stageNum) return bonusStageData.Key;
        }

        return 0;
    }
    
    /// <summary>
    /// Called on entering a stage and on leaving it. On entry it records whether the bonus star
    /// rate was already met. On leaving a normal stage, the alert is flagged only when the rate was
    /// not met on entry but is met now, so it fires once, when the threshold is crossed.
    /// </summary>
    public void UpdateCurrentBonusStageStarRate(int stageNum, bool isEnter = true)
    {
        bool isLastStagePlayable = true;
        m_openedBonusStageNum = getBonusStageNum(stageNum);
        if (isEnter)
        {
            m_isOpenEnterBonusStage = PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CheckBonusStageStarRate(getBonusStageNum(stageNum));
        }
        else
        {
            if(PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType == PlayType.StageTypeNormal)
            {
                m_isOpenBonusStageNow = (!m_isOpenEnterBonusStage && isLastStagePlayable) && PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CheckBonusStageStarRate(m_openedBonusStageNum);
            }
        }
    }
    #endregion

    #region Public popup
    public void GetRewardEvent(RewardInfo rInfo) 
    {
    }

    public void OpenStagePopup(int stageNum = 0, PlayType pType = PlayType.StageTypeNormal)
    {
        // Pending event rewards take priority. The list is cleared after the reward popup opens,
        // so the next call opens the stage popup.
        if(ClientDataManager.Instance.GetEventRewardInfoList != null)
        {
            UIGetRewardPopup rPopup = (UIGetRewardPopup)PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kGetRewardPopup);
            if (rPopup != null)
            {
                rPopup.SetGetRewardInfo(ClientDataManager.Instance.GetEventRewardInfoList);
            }
            ClientDataManager.Instance.GetEventRewardInfoList = null;
        }
        else
        {
            // A stage number of 0 means the highest playable stage.
            if (stageNum == 0)
            {
                stageNum = ClientDataManager.Instance.MaxPlayAbleStage;
            }
            // Other popups are cleared and the stage is set before the stage popup opens, so the
            // popup reads the new stage.
            PelbeLor.Library.TMonoSingleton<UIManager>.Instance.ClearPopUpList();
            ClientDataManager.Instance.CurrentPlayingStage = stageNum;
            PelbeLor.Library.TMonoSingleton<StageManager>.Instance.SetCurrentStageNum(pType, stageNum);
            PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kStagePopup);
        }
    }

    /// <summary>
    /// Scrolls to the bonus icon of map m_openedBonusStageNum - 1, plays its opening animation and
    /// then opens that bonus stage's popup. If that tile is not in the pool, nothing happens.
    /// </summary>
    public IEnumerator OpenBonusStageAlert()
    {
        BPClient.Logic.StageMapData stageData = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack[m_openedBonusStageNum - 1];
        Vector3 desPos = new Vector3(stageData.BonusPrefabXPosList[0], stageData.BonusPrefabYPosList[0] + ((m_openedBonusStageNum - 1) * kMapHeight), 0);
        Vector3 pivotDesPos = m_mapContollerTrans.position;
        StageMap stageMap = m_stageMapPool.m_objectPoolList.Find(x => x.StageMapIndex == m_openedBonusStageNum - 1);
        if (stageMap != null)
        {
            stageMap.BonusStageIcon.PrePlaySetting();
            pivotDesPos.y = -desPos.y;
            // The pivot target is clamped between -MaxHeight and MinHeight, the same range the
            // input allows.
            if (pivotDesPos.y < -m_stageMapInput.MaxHeight) { pivotDesPos.y = -m_stageMapInput.MaxHeight; }
            else if (pivotDesPos.y > m_stageMapInput.MinHeight) { pivotDesPos.y = m_stageMapInput.MinHeight; }
            PelbeLor.Library.TMonoSingleton<UIManager>.Instance.TouchDisable();

            yield return StartCoroutine(stagePositionMove(m_mapContollerTrans, m_mapContollerTrans.localPosition, pivotDesPos, 0.3f));

            stageMap.BonusStageIcon.PlayOpenBonusAnimation();
            // Touch stays disabled for the 0.3 s scroll plus 1.5 s of the animation, and is
            // restored before the popup opens.
            yield return Yielders.WaitForSeconds(1.5f);
            PelbeLor.Library.TMonoSingleton<UIManager>.Instance.TouchEnable();
            PelbeLor.Library.TMonoSingleton<StageManager>.Instance.SetCurrentStageNum(PlayType.StageTypeBonus, m_openedBonusStageNum);

            UIReward uiReward = (UIReward)PelbeLor.Library.TMonoSingleton<UIManager>.Instance.GetUI(UIType.kReward);
            if(uiReward != null)
            {
                uiReward.setRewardInfo(m_openedBonusStageNum);
            }

            PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kStagePopup);
        }
    }

    #endregion

    #region Sprite Load Management

    /// <summary>
    /// Frees a cache slot when adding one more sprite would exceed the pool size. With a pool of 7,
    /// the eighth load evicts the sprite named by a tile whose BgSprite is null, then unloads
    /// unused assets. If no such tile exists, nothing is evicted.
    /// </summary>
    public void CheckStageMapCache(int index)
    {
        if (m_cachedStageMapDict.Count + 1 > m_stageMapPoolSize)
        {
            StageMap map = m_stageMapPool.m_objectPoolList.Find(x => x.BgSprite == null);
            string fileName = (map != null) ? map.PreSpriteName.ToLower() : null;
            if (map != null && m_cachedStageMapDict.ContainsKey(fileName))
            {
                m_cachedStageMapDict.Remove(fileName);
                StartCoroutine(unloadMemory());
            }
        }
    }

    /// <summary>
    /// On a cache hit the sprite is assigned at once. On a miss during a scroll on a normal device,
    /// the load starts without waiting and the renderer is filled later. Otherwise translation is
    /// stopped and the caller waits for the load.
    /// </summary>
    public IEnumerator LoadBgSprite(int stageMapIndex, string fileName, SpriteRenderer renerer = null, bool isScrollLoad = true)
    {
        Sprite map;
        if (!m_cachedStageMapDict.TryGetValue(fileName, out map))
        {
            if (isScrollLoad && !PelbeLor.Library.TMonoSingleton<SystemManager>.Instance.IsLowMemoryDevice)
            {
                StartCoroutine(loadSprite(stageMapIndex, fileName, renerer, isScrollLoad));
            }
            else
            {
                m_stageMapInput.SetTranslating(false);
                yield return StartCoroutine(loadSprite(stageMapIndex, fileName, renerer, isScrollLoad));
            }
        }
        else
        {
            if (renerer != null)
                renerer.sprite = map;
        }
    }

    /// <summary>
    /// Loads one background from an asset bundle in streaming assets, caches it under the
    /// lowercased name and assigns it to the renderer when one is given.
    /// </summary>
    private IEnumerator loadSprite(int stageMapIndex, string fileName, SpriteRenderer renderer, bool isScrollLoad = true)
    {
        fileName = fileName.ToLower();
        // Coroutines run on the main thread, so nothing else can set the flag between this wait
        // ending and the flag being set below.
        while (m_isLoadingMap)
        {
            yield return null;
        }

        // Checked after the wait, because the load being waited on may have cached this same name.
        if (!m_cachedStageMapDict.ContainsKey(fileName))
        {
            if (isScrollLoad)
            {
                CheckStageMapCache(stageMapIndex);
            }

            m_isLoadingMap = true;
            string filePath;

            if(Application.platform == RuntimePlatform.Android)
            {
                // On Android, streaming assets sit inside the APK, so a jar:file URL is needed.
                // Other platforms read them through a plain file URL.
                filePath = "jar:file://" + Application.dataPath + "!/assets/BG/" + fileName;
            }
            else
            {
                filePath = @"file://" + Path.Combine(Application.streamingAssetsPath, "BG/" + fileName);
            }

            WWW localFile = new WWW(filePath);
            yield return localFile;

            Sprite sprite;
            if (isScrollLoad && !PelbeLor.Library.TMonoSingleton<SystemManager>.Instance.IsLowMemoryDevice)
            {
                // Background scroll loads use the async load so frames keep running. Blocking
                // loads, and all loads on low-memory devices, use the synchronous call.
                AssetBundleRequest request = localFile.assetBundle.LoadAssetAsync<Sprite>(fileName);
                yield return request;
                sprite = request.asset as Sprite;
            }
            else
            {
                sprite = localFile.assetBundle.LoadAsset<Sprite>(fileName);
            }
            m_cachedStageMapDict.Add(fileName, sprite);
            // Unload(false) frees the bundle while the loaded sprite stays usable from the cache.
            localFile.assetBundle.Unload(false);
            localFile.Dispose();
        }

        if (renderer != null)
        {
            renderer.sprite = m_cachedStageMapDict[fileName];
        }
        m_isLoadingMap = false;
    }

    /// <summary>
    /// Yields one frame first, then polls Resources.UnloadUnusedAssets until it finishes. Sprites
    /// dropped from the cache are freed here once nothing references them.
    /// </summary>
    private IEnumerator unloadMemory()
    {
        yield return null;
        AsyncOperation unloader = Resources.UnloadUnusedAssets();
        while (!unloader.isDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Only drops the cache references. Memory is released by a later unloadMemory.
    /// </summary>
    public void ClearCachedMap() 
    {
        m_cachedStageMapDict.Clear();
    }
    #endregion


    public void TutorialObjectClick()
    {
        m_stageMapInput.ExtraInput();
    }

    /// <summary>
    /// Keeps cached backgrounds only for the maps around mapIndex and removes the rest, then
    /// unloads unused assets. For a pool of 7 the offsets run from -3 to +3, since integer division
    /// truncates toward zero. Missing pack entries are skipped. Any exception during the trim is
    /// swallowed, so the unload still runs.
    /// </summary>
    private IEnumerator preUnLoadStageMap(int mapIndex)
    {
        try{
            List<string> bgNames = new List<string>();
            List<string> deleteBgNameList = new List<string>();
            for (int i = 0; i < m_stageMapPoolSize; i++)
            {
                int index = (-m_stageMapPoolSize / 2) + i;
                if (mapIndex + index >= 0 && mapIndex + index <= PelbeLor.Library.TMonoSingleton<StageManager>.Instance.MapMaxIndex)
                {
                    BPClient.Logic.StageMapData sData;
                    if(!PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StageMapDataStorage.StageMapDataPack.TryGetValue(mapIndex + index, out sData))
                        continue;
                    bgNames.Add(sData.BgResourceStr.ToLower());
                }
            }

            foreach(KeyValuePair<string, Sprite> keyPair in m_cachedStageMapDict)
            {
                if(!bgNames.Contains(keyPair.Key))
                {
                    deleteBgNameList.Add(keyPair.Key);
                }
            }

            for(int i = 0; i < deleteBgNameList.Count; i ++)
            {
                m_cachedStageMapDict.Remove(deleteBgNameList[i]);
            }
        }
        catch (Exception pe)
        {
            
        }
        yield return StartCoroutine(unloadMemory());
    }

    /// <summary>
    /// Scrolls the map, not the icon, so the highest playable stage is brought to the pivot origin.
    /// The target is clamped to the input range and reached over 0.3 s.
    /// </summary>
    public void MoveMyIcon()
    {
        Vector3 endPos = getStagePos(ClientDataManager.Instance.MaxPlayAbleStage);
        Vector3 contollerEndPos = m_mapContollerTrans.position;
        contollerEndPos.y = -endPos.y;
        if (contollerEndPos.y < -m_stageMapInput.MaxHeight) { contollerEndPos.y = -m_stageMapInput.MaxHeight;}
        else if(contollerEndPos.y > m_stageMapInput.MinHeight) { contollerEndPos.y = m_stageMapInput.MinHeight; }
        StartCoroutine(stagePositionMove(m_mapContollerTrans, m_mapContollerTrans.localPosition, contollerEndPos, 0.3f));
    }

    /// <summary>
    /// Lerps the transform once per frame, starting on the frame after the call. Each step reports
    /// the new scroll to SetTranslateStageMap, so tiles are recycled during the animation.
    /// Vector3.Lerp clamps its factor to 1, so the last frame lands exactly on endPos.
    /// </summary>
    IEnumerator stagePositionMove(Transform moveObjectTransform, Vector3 startPos, Vector3 endPos, float limitTime)
    {
        float elapsedTime = 0.0f;
        while (true)
        {
            yield return null;
            elapsedTime += Time.deltaTime;
            moveObjectTransform.localPosition = Vector3.Lerp(startPos, endPos, (elapsedTime / limitTime));
            PelbeLor.Library.TMonoSingleton<StageMapManager>.Instance.SetTranslateStageMap(-moveObjectTransform.localPosition.y);

            if (elapsedTime >= limitTime)
            {
                elapsedTime = 0.0f;
                break;
            }
        }
    }
}
