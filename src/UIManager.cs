/*
 * Builds the current scene's UI set from the scene data's list of type/path pairs under "UI Root",
 * then routes opening, closing, back presses and popups through it. Registered UIs sit in a
 * dictionary for lookup by type and in a list whose order follows the latest Open, so back presses
 * reach the most recently opened UI first. Each Open adds a history entry; when a UI raises
 * UIBase.ClosedEvent, its entries are removed and the UI below is redisplayed. A separate popup
 * list drives back-press priority, reopening the previous popup, and the dimming background that
 * LateUpdate fades in and out. Initialize must run before InitUI, because InitUI clears
 * collections that Initialize creates.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BPClient;
using BPClient.Logic;
using ElneFen.Logic;

using BPProtocol;
using PelbeLor.Library;

/// <summary>
/// 封装UI接口
/// </summary>
public interface IUI{
    void Initialize();
    void Dispose();
    bool IsActive();
    UIType GetUIType();
    void Open();
    void Close();
    /// <summary>
    /// The int is a screen variant; UIManager saves one per history entry and passes it back here
    /// when a UI below a closed one is shown again.
    /// </summary>
    void Display(int uiScreenType = 0);
    /// <summary>
    /// Returns true when the press was handled; UIManager stops asking further UIs at the first
    /// true.
    /// </summary>
    bool OnBackPressed();
}

/// <summary>
/// UI管理器
/// </summary>
public class UIManager : TMonoSingleton<UIManager>{

    /// <summary>
    /// UI历史信息
    /// </summary>
    [System.Serializable]
    private class UIHistoryData{
        /// <summary>
        /// The UI this history entry redisplays when the entry above it closes.
        /// </summary>
        public IUI ui;
        /// <summary>
        /// Open stores the UIType cast to int here; ChangeCurrentUIScreenType overwrites it, and
        /// closedEvent passes it to Display.
        /// </summary>
        public int uiTypeIndex;

        public UIHistoryData(IUI ui, int uiTypeIndex){
            this.ui = ui;
            this.uiTypeIndex = uiTypeIndex;
        }

        public void SetUITypeIndex(int index){
            uiTypeIndex = index;
        }
    }

    #region 固定分辨率常量
    // 分辨率高
    public const int kHeightScreen    = 1334;
    // 分辨率宽
    public const int kWidthScreen    = 750;
    #endregion

    // 画面的CanvasScaler
    private CanvasScaler m_mainCanvasScaler;

    // UI root
    private Transform m_uiRoot;
    // UI词典
    private Dictionary<UIType, IUI> m_uiDict;
    // UI列表
    private List<IUI> m_uiList;
    // 弹链UI
    private List<IUI> m_popupList;

    /// <summary>
    /// Dimming image behind popups; LateUpdate fades its alpha between 0 and 0.4 depending on
    /// whether any popup is listed.
    /// </summary>
    private Image m_popUpTouchDisableBackground;

    /// <summary>
    /// Full-screen blocker under CanvasOverUI, toggled by TouchDisable and TouchEnable.
    /// </summary>
    private GameObject m_touchDisabledBack;
    /// <summary>
    /// Network wait overlay; while it is active, back presses are ignored.
    /// </summary>
    private GameObject m_networkLoadingBack;

    private RawImage   m_blurRawImage;

    // UI历史对象
    [SerializeField] private List<UIHistoryData> m_uiHistoris;

    // 是否初始化了
    private bool m_initialized    = false;

    public string StoreURL;

    /// <summary>
    /// Creates the collections and subscribes to back presses, app pause and UI close events;
    /// Destroy removes the back-press and close-event subscriptions.
    /// </summary>
    public override void Initialize(){

        m_uiList = new List<IUI>();
        m_uiDict = new Dictionary<UIType, IUI>();
        m_popupList = new List<IUI>();
        m_uiHistoris = new List<UIHistoryData>();

        TMonoSingleton<SystemManager>.Instance.OnBackPressedCallback += OnBackPressed;
        TMonoSingleton<SystemManager>.Instance.SetOnApplicationPauseCallback(OnApplicationPauseCallback);

        UIBase.ClosedEvent += closedEvent;
    }

    public override void Destroy(){
        TMonoSingleton<SystemManager>.Instance.OnBackPressedCallback -= OnBackPressed;
        UIBase.ClosedEvent -= closedEvent;
    }

    /// <summary>
    /// Only UIs still in m_uiList are disposed; ClosePopUp removes popups from that list, so they
    /// are no longer reached here.
    /// </summary>
    public void DisposeUIs(){
        foreach(IUI ui in m_uiList){
            ui.Dispose();
        }

        m_uiList.Clear();
        m_uiDict.Clear();
        m_popupList.Clear();
        m_uiHistoris.Clear();
    }

    /// <summary>
    /// 是否被初始化
    /// </summary>
    public bool Initialized{
        get{
            return m_initialized;
        }
    }

    // 초기화
    public void InitUI(){

        /// 获取当前场景的UI列表
        SceneType scene    = TMonoSingleton<SceneManager>.Instance.CurrentScene;
        SceneData sceneData    = TMonoSingleton<LogicDataManager>.Instance.SceneDataStorage.SceneDataDict[scene];
        List<KeyValuePair<UIType, string>> uiDict = sceneData.uiList;

        //uiDictが0個の時はランディングシーンの判断出来ないは恐れがあるので
        if(uiDict.Count == 0){
            return;
        }

        m_uiRoot    = GameObject.Find("UI Root").transform;

        m_uiList.Clear();
        m_uiDict.Clear();

        foreach(KeyValuePair<UIType, string> kv in uiDict){

            string uiPath = kv.Value;
            string[] uiNames    = uiPath.Split('/');
            // The last path segment doubles as the component name, e.g.
            // "CanvasPopUp/UIMessagePopUp" gives "UIMessagePopUp".
            string uiName    = uiNames[uiNames.Length - 1];

            Transform ui    = m_uiRoot.FindChild(kv.Value);

            // パスが間違っている時
            if(ui == null){
                continue;
            }

            // ui名コンポウェントがない時
            IUI iui    = ui.GetComponent(uiName) as IUI;
            // Entries whose path or component is not found are skipped rather than failing the
            // whole scene.
            if(iui == null){
                continue;
            }

            m_uiList.Add(iui);
            // Dictionary.Add throws on a duplicate UIType, so each type may appear only once in
            // the scene's list.
            m_uiDict.Add(kv.Key, iui);
        }

        // UI初期化
        foreach(IUI ui in m_uiList){
            // Initialization runs only after every UI is registered, so one UI's Initialize can
            // find others through GetUI.
            ui.Initialize();
        }

        if(null != m_uiRoot){
            m_popUpTouchDisableBackground = m_uiRoot.FindChild("CanvasPopUp/PopUpTouchDisableBackground").GetComponent<Image>();

            m_uiRoot.FindChild("CanvasOverUI").gameObject.SetActive(true);
            // CanvasOverUI is forced active so the touch blocker under it can be shown later.
            m_touchDisabledBack    = m_uiRoot.FindChild("CanvasOverUI/AlphaTouchDisabled").gameObject;

            m_networkLoadingBack = m_uiRoot.FindChild("TopmostCanvas/UINetworkWait").gameObject;
            // The network overlay always starts hidden; OnLoadingActive toggles it.
            m_networkLoadingBack.SetActive(false);
        }

        initMainCanvasScaler();

        // Set only after a scene with a non-empty UI list has been fully set up.
        m_initialized    = true;
    }

    /// <summary>
    /// UIを追加する。
    /// </summary>
    /// <param name="newUI">New U.</param>
    public void AddUI(IUI newUI, UIType type){
        m_uiList.Add(newUI);
        // Same rule as InitUI: adding a type that is already registered throws.
        m_uiDict.Add(type, newUI);
    }

    /// <summary>
    /// IUIのOpen
    /// </summary>
    public IUI Open(UIType type, int uiScreenType = 0){

        // Unregistered types return null without touching the list or the history.
        IUI ui    = GetUI(type);
        if(ui == null){
            return null;
        }

        ui.Open();
        // Moving the UI to the end of the list makes OnBackPressed, which walks the list from the
        // end, ask it first.
        m_uiList.Remove(ui);
        m_uiList.Add(ui);

        // UI履歴を保存する。
        m_uiHistoris.Add(new UIHistoryData(ui, (int)type));

        // Display runs after the history entry exists, so the UI can already change its screen
        // type through ChangeCurrentUIScreenType.
        ui.Display(uiScreenType);
        return ui;
    }

    public void ClearHistories(Action clearDone){
        // The loop stops at index 1, so the oldest entry stays open; e.g. with entries [A,B,C], C
        // and B are closed and A remains.
        for(int i = m_uiHistoris.Count - 1; i > 0; i--){
            m_uiHistoris[i].ui.Close();
        }

        // If closing does not shrink the history, the coroutine keeps waiting; with zero or one
        // entry, clearDone runs right away inside StartCoroutine.
        StartCoroutine("waitForHistoriesCleared", clearDone);
    }

    private IEnumerator waitForHistoriesCleared(Action clearDone){
        while(m_uiHistoris.Count > 1){
            yield return null;
        }

        if(clearDone != null){
            clearDone();
        }
    }

    public void ChangeCurrentUIScreenType(int type){
        // Only the newest history entry changes, so the new screen type is used when that UI is
        // redisplayed after the one above it closes.
        m_uiHistoris[m_uiHistoris.GetLastIndex()].SetUITypeIndex(type);
    }

    public IUI GetCurrentUI(){
        return m_uiHistoris[m_uiHistoris.GetLastIndex()].ui;
    }

    /// <summary>
    /// IUIのClose
    /// </summary>
    public IUI Close(UIType type){
        // The type must be registered: unlike Open, a null from GetUI is called on directly.
        IUI ui = GetUI(type);
        ui.Close();
        return ui;
    }

    /// <summary>
    /// UIのClose callback
    /// </summary>
    private void closedEvent(IUI ui){
        // Runs whenever a UI closes: drops its entries; when it was the newest, redisplays the one
        // below it with its saved screen type. A UI opened without Open, or closed again, has no
        // entry; one closed under a newer one (popups opened together) leaves the newer one shown.
        bool newest = m_uiHistoris.Count > 0 && m_uiHistoris[m_uiHistoris.GetLastIndex()].ui == ui;
        m_uiHistoris.RemoveAll(x => x.ui == ui);

        if(!newest || m_uiHistoris.Count == 0){
            return;
        }

        m_uiHistoris[m_uiHistoris.GetLastIndex()].ui.Display(m_uiHistoris[m_uiHistoris.GetLastIndex()].uiTypeIndex);
    }

    /// <summary>
    /// Openping PopUp
    /// </summary>
    public void OpenPopUp(IUI ui){
        // Adds a popup only once; AddPopupList appends without this check.
        if(m_popupList.Find(x=> x == ui) == null)
        {
            m_popupList.Add(ui);
        }
    }

    /// <summary>
    /// Also drops the popup from m_uiList, so it no longer receives back presses from that list or
    /// gets closed by CloseAll; e.g. with popups [A,B], closing B calls A.Open() unless forceLast
    /// is true.
    /// </summary>
    public void ClosePopUp(IUI ui, bool forceLast = false){
        if(m_popupList.Contains(ui)){
            m_popupList.Remove(ui);
        }

        if(m_uiList.Contains(ui)){
            m_uiList.Remove(ui);
        }

        // ポップアップがない場合
        if(m_popupList.Count == 0){
            return;
        }

        // 前回開かれたポップアップを開く。
        if(!forceLast){
            m_popupList[m_popupList.Count - 1].Open();
        }
    }

    public void ClearPopUpList(){
        m_popupList.Clear();
    }

    public void CloseLastPopUp(){
        if(m_popupList.Count > 0){
            m_popupList[m_popupList.Count - 1].Close();
        }
    }

    public void TouchDisable(){
        // Moved to the last sibling so it draws over everything else under the same parent.
        m_touchDisabledBack.transform.SetAsLastSibling();
        m_touchDisabledBack.SetActive(true);
    }

    public void TouchEnable(){
        m_touchDisabledBack.SetActive(false);
    }

    public bool IsTouchDisabled(){
        return m_touchDisabledBack.activeSelf;
    }

    /// <summary>
    /// UIを取得する。
    /// </summary>
    /// <returns>指定ちのUI。ない時はnull</returns>
    /// <param name="type">UIの種類。</param>
    public IUI GetUI(UIType type)
    {
        IUI ui    = null;
        m_uiDict.TryGetValue(type, out ui);
        return ui;
    }

    /// <summary>
    /// アクティブなUIをすべて閉じる
    /// </summary>
    /// <returns>非表示したUI一覧</returns>
    public List<IUI> CloseAll()
    {
        // The active UIs are gathered before any Close runs, so close handlers that change
        // m_uiList do not disturb this loop; the returned list lets the caller reopen them.
        List<IUI> closeTargetUIList = m_uiList.FindAll(x => true == x.IsActive());
        foreach(IUI ui in closeTargetUIList)
        {
            ui.Close();
        }
        return closeTargetUIList;
    }

    public void OnBackPressed()
    {

        if(m_networkLoadingBack == null){
            return;
        }

        // A visible network overlay or a running tutorial swallows the back press.
        if(m_networkLoadingBack.activeSelf || (TutorialMananger.Instance != null && TutorialMananger.Instance.IsShowingTutorial)){
            return;
        }

        // Popups are asked newest first, then UIs from the most recently opened; the first one
        // that returns true ends the search.
        int count    = m_popupList.Count;
        for(int i = count - 1; i >= 0; i--){
            if(m_popupList[i].OnBackPressed()){
                return;
            }
        }

        for(int i = m_uiList.Count - 1; i >= 0; i--){
            if(m_uiList[i].OnBackPressed()){
                return;
            }
        }
    }

    public void OnApplicationPauseCallback(bool pauseStatus)
    {

        // The pause popup opens only in the game scene, after loading, outside the tutorial, while
        // playing with input allowed and with no popup listed; pauseStatus itself is never read.
        if(SceneManager.Instance.CurrentScene != SceneType.kGame){
            return;
        }

        if(!SceneManager.Instance.IsSceneLoadedCompletly){
            return;
        }

        if(TutorialMananger.Instance.IsShowingTutorial){
            return;
        }

        if(GameManager.Instance.GameState != GameState.Playing){
            return;
        }

        if(!GameManager.Instance.Inputable){
            return;
        }

        if(m_popupList != null && m_popupList.Count > 0){
            return;
        }

        Open(UIType.kPausePopUp, 0);
    }

    public void OnLoadingActive(bool isActive, bool isLogin = false)
    {
        if(m_networkLoadingBack != null){
            m_networkLoadingBack.transform.SetAsLastSibling();
            // The overlay becomes the last sibling before it is shown, so it covers other UI under
            // the same parent.
            m_networkLoadingBack.SetActive(isActive);
        }
    }

    private void initMainCanvasScaler(){
        m_mainCanvasScaler = m_uiRoot.FindChild("Canvas").GetComponent<CanvasScaler>();
    }

    public void SetCanvasScaleOrientation(bool isLandscape){
        if(isLandscape){
            // Landscape swaps the reference resolution to 1334x750; portrait uses 750x1334. Needs
            // InitUI to have found the canvas scaler.
            m_mainCanvasScaler.referenceResolution = new Vector2(kHeightScreen, kWidthScreen);
        }
        else{
            m_mainCanvasScaler.referenceResolution = new Vector2(kWidthScreen, kHeightScreen);
        }
    }

    public void OpenErrorMessage(string requestTypeStr, string message, string ok = "", Action retryFunc = null)
    {
        // メッセージポップアップを開く
        UIMessagePopUp messagePopup = (UIMessagePopUp)Open(UIType.kMessagePopUp);
        if(messagePopup != null){

            // An empty ok label is replaced by the localized "common.ui.ok" string.
            if(ok == string.Empty){
                ok = LogicDataManager.Instance.StringBagStorage.GetString("common.ui.ok");
            }

            // The message popup's OK handler closes it before calling this; with a retry function,
            // the popup's input-blocking back is hidden and the retry runs, and without one OK
            // only closes.
            Action _retry = ()=>
            {

                if(retryFunc != null){
                    messagePopup.OffdisabledBack();
                    retryFunc();
                }
            };

            messagePopup.SetMassegePopUp(title:requestTypeStr, message:message, buttonYesText:ok, actionOk:_retry);
        }
    }

    /// <summary>
    /// With no popups the dimming alpha drops by deltaTime each frame and the image is hidden at 0;
    /// with popups it rises to a 0.4 cap, about 0.4 seconds either way.
    /// </summary>
    private void LateUpdate()
    {
        if(m_popupList == null){
            return;
        }

        // 開かれているポップアップがない場合
        if(m_popupList.Count == 0){

            if(m_popUpTouchDisableBackground == null){
                return;
            }

            if(m_popUpTouchDisableBackground.gameObject.activeSelf){
                Color popUpTouchDisableBackgroundColor    = m_popUpTouchDisableBackground.color;
                // e.g. alpha 0.4 with deltaTime 0.016 becomes 0.384; Max keeps it from going below
                // 0.
                popUpTouchDisableBackgroundColor.a = Mathf.Max(0.0f, popUpTouchDisableBackgroundColor.a - Time.deltaTime);
                m_popUpTouchDisableBackground.color = popUpTouchDisableBackgroundColor;

                if(m_popUpTouchDisableBackground.color.a <= 0.0f){
                    m_popUpTouchDisableBackground.gameObject.SetActive(false);
                }
            }
        }else{

            if(m_popUpTouchDisableBackground == null){
                return;
            }

            if(!m_popUpTouchDisableBackground.gameObject.activeSelf){
                m_popUpTouchDisableBackground.gameObject.SetActive(true);
            }

            if(m_popUpTouchDisableBackground.color.a < 0.4f){
                Color popUpTouchDisableBackgroundColor    = m_popUpTouchDisableBackground.color;
                popUpTouchDisableBackgroundColor.a = Mathf.Min(0.4f, popUpTouchDisableBackgroundColor.a + Time.deltaTime);
                m_popUpTouchDisableBackground.color = popUpTouchDisableBackgroundColor;
            }
        }

    }

    /// <summary>
    /// PopUpを列に入れる
    /// </summary>
    public void AddPopupList(IUI ui){
        m_popupList.Add(ui);
    }

    public bool IsPopupOpened(){

        // A running tutorial counts as an open popup for callers.
        if(TutorialMananger.Instance != null && TutorialMananger.Instance.IsShowingTutorial){
            return true;
        }
    
        if(m_popupList == null){
            return false;
        }

        return m_popupList.Count > 0;


    }

    /// <summary>
    /// Percent chance (0 to 100) that CheckRatingPopup shows the rating popup; it rises through
    /// RaiseRatingPopupChance and is reset once the popup opens.
    /// </summary>
    private int m_ratingPopupChance;

    public void RaiseRatingPopupChance(int increaseValue){
        m_ratingPopupChance += increaseValue;
        m_ratingPopupChance = Mathf.Clamp(m_ratingPopupChance, 0, 100);
    }

    public bool CheckRatingPopup(){

        if(ClientDataManager.Instance.IsAlreadyRateToday()){
            return false;
        }

        // Range(0,100) gives 0..99, so the popup passes when chance > rand: chance 30 passes for
        // rand 0..29 (30%), 100 always, 0 never.
        int rand = UnityEngine.Random.Range(0, 100);
        if(m_ratingPopupChance <= rand){
            return false;
        }

        if(m_popupList.Count > 0){
            return false;
        }

        if(TutorialMananger.Instance.IsShowingTutorial){
            return false;
        }

        var ratingPopup = GetUI(UIType.kRatingPopup);
        if(ratingPopup == null){
            return false;
        }

        // The chance resets and the day is saved only when the popup is actually opened.
        m_ratingPopupChance = 0;
        ratingPopup.Open();

        ClientDataManager.Instance.SaveRateToday();


        return true;
    }
}
