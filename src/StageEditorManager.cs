/*
 * Drives a Unity stage editor scene. Initialize finds its panels, buttons and fields under the
 * Canvas and PopUpCanvas objects by path and initializes each sub panel. It then starts a
 * coroutine that waits for the stage data manager, builds one list toggle per normal, bonus and
 * event stage, and opens the stage and type saved in PlayerPrefs. ChangeStage is the hub: it
 * stores the current stage, fills the moves, character, skill and star score fields, and hands the
 * stage spec to every panel; CheckStageDatas copies the UI back into that spec, and
 * SaveCurrentStage saves the data and captures a screenshot. The current tile (kind, colour,
 * count) is shared state changed by the colour, kind and count controls and by keys polled in
 * Update, while the two portal lists mirror ids kept by their own manager singletons.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using BPProtocol;
using ProtoBufClientData;
using PelbeLor.Library;
using ElneFen.Logic;
using TMPro;

/// <summary>
/// Singleton component whose setup runs in Initialize; each scene lookup there is chained straight
/// into GetComponent, so an object or child path that is not found throws at that call.
/// </summary>
public class StageEditorManager : TMonoSingleton<StageEditorManager>
{
    #region Field & Property

    /// <summary>
    /// Saved to PlayerPrefs as its int value under m_kCurrentEditorStageType; decides which of the
    /// three stage lists, scroll views and spec sets ChangeStage and CheckStageDatas work on.
    /// </summary>
    private PlayType m_currentStageType = PlayType.StageTypeNormal;

    public PlayType CurrentStageType { get { return m_currentStageType; } }

    /// <summary>
    /// Number of count buttons, found as CountToggle (0) to CountToggle (26); also the bound below
    /// which a count gets its button highlighted.
    /// </summary>
    private const int m_kCountToggleMax = 27;
    public const int kMaxRowCol = 9;
    /// <summary>
    /// Number of colour toggles, found as Toggle0 to Toggle7 under the colour panel;
    /// SetCurrentTileEvent indexes this list directly by the tile's colour value.
    /// </summary>
    private const int m_kToggleColorNum = 8;

    /// <summary>
    /// Character id used when nothing is stored under m_kCurrentCharacterKey.
    /// </summary>
    private const int m_kDefaultCharacterID = 1006;

    private int m_currentCharacterId;
    public int CurrnetCharacterId { get { return m_currentCharacterId; } }

    private TextMeshProUGUI m_textSkill;

    private Transform m_canvasTrnas;

    // summary block panel

    private DefaultTileView m_currentTileView;
    public DefaultTileView CurrentTileView { get { return m_currentTileView; } }

    public const float kButtonScaleValue = 0.385f;

    // 현재 선택한 타일의 정보 (Color, Kind, Count)
    private ProtoBufClientData.TileInfo m_currentTileInfo;
    public ProtoBufClientData.TileInfo CurrrentTileInfo { get { return m_currentTileInfo; } }

    private TextMeshProUGUI m_countTitle;
    private TMP_InputField m_characterInputFiled;
    private TMP_InputField m_movesInputField;	                // 게임 시작 시 주어지는 이동 횟수와 연관되는 게임 제한 정보
    private TMP_InputField m_countInputField;
    private RectTransform m_countToggleContent;                     // 좌우 카운트 버튼
    private List<Button> m_countToggleList;                         // 27개의 카운트 버튼 리스트 (0~26)
    private List<TextMeshProUGUI> m_countToggleTextList;            // 카운트 버튼 내부 텍스트
    private const int m_kScoreMaxIndex = 4;
    #endregion

    /// <summary>
    /// PlayerPrefs keys: the stage number and type are written on every ChangeStage so the editor
    /// reopens on the same stage; the character is written only after CheckStageDatas accepts it.
    /// </summary>
    private const string m_kCurrentEditorStageKey = "CurrentEditorStage";
    private const string m_kCurrentEditorStageType = "CurrentEditorStageType";
    private const string m_kCurrentCharacterKey = "CurrentCharacter";

    public const int kBowlingPinSize = 2;
    public const int kTestBossSIze = 4;
    public const int kBowlingPinCount = 10;

    private EditorStageMainPanel m_stageMain;
    public EditorStageMainPanel StageMain { get { return m_stageMain; } }
    private EditorKindPanel m_kindPanel;
    private GridLayoutGroup m_kindPanelGrid;
    private EditorClearCondition m_clearCondition;
    public EditorClearCondition ClearCondition { get { return m_clearCondition; } }
    private EditorNextBlockPanel m_nextBlockPanel;
    public EditorNextBlockPanel NextBlockPanel { get { return m_nextBlockPanel; } }

    private EditorNextLimitPanel m_nextLimitPanel;
    public EditorNextLimitPanel NextLimitPanel { get { return m_nextLimitPanel; } }

    private EditorMagicBoxPanel m_MagicHatPanel;
    public EditorMagicBoxPanel MagicHatPanel { get { return m_MagicHatPanel; } }

    private EditorLineBlockPopUp m_lineBlockPanel;
    public EditorLineBlockPopUp LineBlockPanel { get { return m_lineBlockPanel; } }

    /// <summary>
    /// Four star score fields in the order star 1, star 2, star 3, max; CheckStageDatas requires
    /// every one non-zero and the four strictly increasing.
    /// </summary>
    private TMP_InputField[] m_scoreInputfields;

    #region Stage Data
    private int m_currentStageNum;
    public int CurrentStageNum { get { return m_currentStageNum; } }

    private StageSpec m_currentStageSpec;
    public StageSpec CurrentStageSpec { get { return m_currentStageSpec; } }

    #endregion

    private ToggleGroup m_listToggleGroup;
    private ToggleGroup m_bonusListToggleGroup;
    private ToggleGroup m_eventListToggleGroup;
    private ScrollRect m_stageScrollRect;
    private ScrollRect m_bonusStageScrollRect;
    private ScrollRect m_eventStageScrollRect;
    /// <summary>
    /// Alias of one of the three scroll views, set together with m_currentToggleList by
    /// SetCurrentStageType; ChangeStage and toggleListUpdate go only through these aliases.
    /// </summary>
    private ScrollRect m_currentScrollRect;
    private Transform m_stageListGridTrans;
    private Transform m_bonusListGridTrans;
    private Transform m_eventListGridTrans;

    private InputFieldNavigation m_inputFieldNavi;
    public InputFieldNavigation InputFieldNavi { get { return m_inputFieldNavi; } }

    private EditorPopUp m_popUp;
    public EditorPopUp PopUp { get { return m_popUp; } }

    private TextMeshProUGUI m_currentStageLabel;

    /// <summary>
    /// Each toggle is numbered by its position when created (1-based), so the toggle for stage N
    /// sits at index N-1.
    /// </summary>
    private List<StageEditorStageToggle> m_stageToggleList;
    private List<StageEditorStageToggle> m_bonusStageToggleList;
    private List<StageEditorStageToggle> m_eventStageToggleList;
    private List<StageEditorStageToggle> m_currentToggleList;

    private Button m_pasteButton;

    private AudioSource m_errorSound;

    /// <summary>
    /// Last colour chosen through SetCurrentTileColor; SetCurrentTileKind reapplies it, so
    /// switching kind keeps the chosen colour.
    /// </summary>
    private TileColorInfo m_tempColor;

    /// <summary>
    /// While true, Update moves m_stageDragCursor to the mouse each frame; CurrentDragStageNum is
    /// not read here.
    /// </summary>
    public bool IsStageDrag;
    public int CurrentDragStageNum;
    private GameObject m_stageDragCursor;
    public GameObject StageDragCursor { get { return m_stageDragCursor; } }
    public List<Toggle> m_colorToggleList;

    private List<EditorPortalListItem> m_portalToggleList;
    private ToggleGroup m_portalToggleGroup;

    private TextMeshProUGUI m_textportal;

    private Button m_portalAddButton;
    private Button m_portalDeleteButton;


    private List<EditorConveyorPortalListItem> m_conveyorPortalToggleList;
    private ToggleGroup m_conveyorPortalToggleGroup;

    private Button m_conveyorPortalAddButton;
    private Button m_conveyorPortalDeleteButton;

    /// <summary>
    /// Polls input each frame: moves the drag cursor during a stage drag, and on a key press steps
    /// the selected kind or colour toggle, or runs the fill command.
    /// </summary>
    void Update()
    {
        if (IsStageDrag)
        {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Sets world z to 0, leaving the cursor on that plane whatever depth the camera
            // conversion returns.
            pos.z = 0;

            m_stageDragCursor.transform.position = pos;
        }

        if (Input.anyKeyDown)
        {
            int addValue = 0;
            bool isColor = false;

            int rowCount = m_kindPanelGrid.constraintCount;
            // Example: a constraint count of 9 with 27 kind toggles gives colCount 3; W/S then
            // step by 9 in the kind list, or by 3 in the colour list when Shift is held.
            int colCount = m_kindPanel.TypeToggleList.Count / rowCount;

            // W and S step by a whole line of the grid, A and D by one toggle; holding either
            // Shift key moves in the colour toggles instead of the kind toggles.
            if (Input.GetKeyDown(KeyCode.W))
            {
                isColor = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

                addValue = isColor ? -colCount : -rowCount;

                OnKeyColorDown(addValue, isColor);
            }
            else if (Input.GetKeyDown(KeyCode.S))
            {
                isColor = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

                addValue = isColor ? colCount : rowCount;

                OnKeyColorDown(addValue, isColor);
            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                isColor = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

                addValue = 1;

                OnKeyColorDown(addValue, isColor);
            }
            else if (Input.GetKeyDown(KeyCode.A))
            {
                isColor = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

                addValue = -1;

                OnKeyColorDown(addValue, isColor);
            }
            else if (Input.GetKeyDown(KeyCode.F))
            {
                // F runs the fill button handler of the CanvasEvents component on the canvas, as
                // if the button were clicked.
                m_canvasTrnas.GetComponent<CanvasEvents>().OnClickFillButton();
            }

        }
    }

    /// <summary>
    /// Creates the two portal manager singletons first, resolves every UI reference, initializes
    /// the sub panels only after all references exist, and ends with LoadInitScene, whose coroutine
    /// selects the first stage.
    /// </summary>
    public override void Initialize()
    {
        TMonoSingleton<StageEditorPortalManager>.Create();
        TMonoSingleton<StageEditorConveyorPortalManager>.Create();

        m_colorToggleList = new List<Toggle>();
        m_stageToggleList = new List<StageEditorStageToggle>();
        m_bonusStageToggleList = new List<StageEditorStageToggle>();
        m_eventStageToggleList = new List<StageEditorStageToggle>();

        m_portalToggleList = new List<EditorPortalListItem>();
        m_conveyorPortalToggleList = new List<EditorConveyorPortalListItem>();

        m_errorSound = GameObject.Find("ErrorSound").GetComponent<AudioSource>();

        // With empty PlayerPrefs this starts on stage 1 of the normal type; loadfirst reads both
        // keys again once data is loaded.
        m_currentStageNum = PlayerPrefs.GetInt(m_kCurrentEditorStageKey, 1);
        m_currentStageType = (PlayType)PlayerPrefs.GetInt(m_kCurrentEditorStageType, (int)PlayType.StageTypeNormal);
        m_inputFieldNavi = GameObject.Find("StageEditorMain").GetComponent<InputFieldNavigation>();

        m_canvasTrnas = GameObject.Find("Canvas").transform;

        for (int i = 0; i < m_kToggleColorNum; i++)
        {
            m_colorToggleList.Add(m_canvasTrnas.FindChild("ColorPanel/MainPanel/Toggle" + i).GetComponent<Toggle>());
        }

        m_pasteButton = m_canvasTrnas.FindChild("ButtonsBack/PasteButton").GetComponent<Button>();

        m_stageDragCursor = m_canvasTrnas.FindChild("DragImage").gameObject;
        // Hidden until a stage drag sets IsStageDrag and shows it.
        m_stageDragCursor.SetActive(false);

        // summary panel

        m_currentTileView = m_canvasTrnas.FindChild("CurrentBlockPanel/Back/Tile").GetComponent<DefaultTileView>();

        m_stageMain = m_canvasTrnas.FindChild("StagePanel").GetComponent<EditorStageMainPanel>();

        m_kindPanel = m_canvasTrnas.FindChild("TypePanel").GetComponent<EditorKindPanel>();

        m_kindPanelGrid = m_kindPanel.transform.GetChild(0).GetComponent<GridLayoutGroup>();

        m_clearCondition = m_canvasTrnas.FindChild("ClearConditionPanel").GetComponent<EditorClearCondition>();

        m_nextBlockPanel = m_canvasTrnas.FindChild("NextBlockPanel").GetComponent<EditorNextBlockPanel>();

        m_nextLimitPanel = m_canvasTrnas.FindChild("NextLimitPanel").GetComponent<EditorNextLimitPanel>();

        m_countTitle = m_canvasTrnas.FindChild("StaticPanel/CountText").GetComponent<TextMeshProUGUI>();

        m_countInputField = m_canvasTrnas.FindChild("CountPanel/MainPanel/InputField").GetComponent<TMP_InputField>();

        m_countToggleList = new List<Button>();
        m_countToggleTextList = new List<TextMeshProUGUI>();

        m_countToggleContent = m_canvasTrnas.FindChild(string.Format("CountPanel/MainPanel/Scroll View/Viewport/Content")).GetComponent<RectTransform>();

        for (int i = 0; i < m_kCountToggleMax; i++)
        {
            m_countToggleList.Add(m_canvasTrnas.FindChild(string.Format("CountPanel/MainPanel/Scroll View/Viewport/Content/Layout/CountToggle ({0})", i)).GetComponent<Button>());
            m_countToggleTextList.Add(m_countToggleList[i].transform.FindChild("Label").GetComponent<TextMeshProUGUI>());
            // Every count button starts white; grey marks the currently selected count.
            m_countToggleList[i].image.color = Color.white;
        }

        m_movesInputField = m_canvasTrnas.FindChild("MovePanel/MainPanel/InputField").GetComponent<TMP_InputField>();

        m_characterInputFiled = m_canvasTrnas.FindChild("CharacterPanel/MainPanel/InputField").GetComponent<TMP_InputField>();

        m_stageScrollRect = m_canvasTrnas.FindChild("StageScrollView").GetComponent<ScrollRect>();

        m_bonusStageScrollRect = m_canvasTrnas.FindChild("BonusStagePanel").GetComponent<ScrollRect>();

        m_eventStageScrollRect = m_canvasTrnas.FindChild("EventStagePanel").GetComponent<ScrollRect>();

        m_listToggleGroup = m_stageScrollRect.GetComponent<ToggleGroup>();

        m_bonusListToggleGroup = m_bonusStageScrollRect.GetComponent<ToggleGroup>();

        m_eventListToggleGroup = m_eventStageScrollRect.GetComponent<ToggleGroup>();

        m_stageListGridTrans = m_stageScrollRect.transform.FindChild("Viewport/Content");

        m_bonusListGridTrans = m_bonusStageScrollRect.transform.FindChild("Viewport/Content");

        m_eventListGridTrans = m_eventStageScrollRect.transform.FindChild("Viewport/Content");

        Transform popUpTrans = GameObject.Find("PopUpCanvas").transform;

        m_popUp = popUpTrans.FindChild("EditorPopUp").GetComponent<EditorPopUp>();

        m_lineBlockPanel = popUpTrans.FindChild("LineBlockPopUp").GetComponent<EditorLineBlockPopUp>();

        m_MagicHatPanel = popUpTrans.FindChild("MagicBoxPopUp").GetComponent<EditorMagicBoxPanel>();

        m_textSkill = m_canvasTrnas.FindChild("CharacterPanel/TestSkill").GetComponent<TextMeshProUGUI>();

        // Sub panels are initialized only here, after every reference above is resolved.
        m_popUp.Initialzie();
        m_stageMain.Initialize();
        m_kindPanel.Initialize();
        m_clearCondition.Initialize();
        m_lineBlockPanel.Initialize();
        m_nextLimitPanel.Initialze();
        m_nextBlockPanel.Initialze();
        m_MagicHatPanel.Initialize();

        m_scoreInputfields = new TMP_InputField[4];

        for (int i = 0; i < 4; i++)
        {
            m_scoreInputfields[i] = m_canvasTrnas.FindChild("ScorePanel/TextPanel/InputField" + i).GetComponent<TMP_InputField>();
            // Placeholders 1500, 3000, 4500 and 6000; ChangeStage overwrites them with the spec's
            // scores or its own defaults.
            m_scoreInputfields[i].text = ((i + 1) * 1500).ToString();
        }

        m_currentStageLabel = m_canvasTrnas.FindChild("StageLabelPanel/Label").GetComponent<TextMeshProUGUI>();

        m_portalToggleGroup = m_canvasTrnas.FindChild("PortalListPanel/Viewport/Content").GetComponent<ToggleGroup>();

        m_textportal = m_canvasTrnas.FindChild("PortalWarnning").GetComponent<TextMeshProUGUI>();
        // The portal warning stays hidden until SetPortalWarnning shows it.
        m_textportal.gameObject.SetActive(false);

        m_portalAddButton = m_canvasTrnas.FindChild("PortalListPanel/Add").GetComponent<Button>();
        m_portalDeleteButton = m_canvasTrnas.FindChild("PortalListPanel/Delete").GetComponent<Button>();


        m_conveyorPortalToggleGroup = m_canvasTrnas.FindChild("ConveyorPortalListPanel/Viewport/Content").GetComponent<ToggleGroup>();

        m_conveyorPortalAddButton = m_canvasTrnas.FindChild("ConveyorPortalListPanel/Add").GetComponent<Button>();
        m_conveyorPortalDeleteButton = m_canvasTrnas.FindChild("ConveyorPortalListPanel/Delete").GetComponent<Button>();


        // Only the bonus and event panels swap: the bonus list is shown unless the saved type is
        // event; the normal stage list is left as is.
        bool stageValue = m_currentStageType != PlayType.Event;

        m_bonusStageScrollRect.gameObject.SetActive(stageValue);

        m_eventStageScrollRect.gameObject.SetActive(!stageValue);

        LoadInitScene();
    }


    public override void Destroy()
    {
        // 에디터에서는 Instance가 사라지지 않으니 destroy에서는 비워두기
    }

    /// <summary>
    /// Stores the colour both in the current tile and in m_tempColor, then redraws; setCurrentTile
    /// may still drop the colour for kinds that take none.
    /// </summary>
    public void SetCurrentTileColor(TileColorInfo tInfo)
    {
        m_currentTileInfo.color = (int)tInfo;
        m_tempColor = tInfo;

        setCurrentTile(m_currentTileInfo);
    }

    /// <summary>
    /// Applies the new kind with the last chosen colour, redraws, then relabels and shows the count
    /// buttons that fit this kind.
    /// </summary>
    public void SetCurrentTileKind(TileKind tKind)
    {
        m_currentTileInfo.kind = (int)tKind;
        m_currentTileInfo.color = (int)m_tempColor;

        setCurrentTile(m_currentTileInfo);

        setCountValues(tKind);
    }

    /// <summary>
    /// Stores the count and redraws; setCurrentTile settles the final count from its argument and
    /// may reset it to 0 for kinds without a count overlay.
    /// </summary>
    public void SetCurrentTileCount(byte count)
    {
        m_currentTileInfo.count = count;

        setCurrentTile(m_currentTileInfo);
    }

    public void UpdateCurrentTile()
    {
        setCurrentTile(m_currentTileInfo);
    }

    /// <summary>
    /// Selects a tile picked from the stage; a kind with no matching kind toggle is ignored and
    /// leaves the current tile unchanged. Otherwise the tile is copied, its count is written to the
    /// field and greyed, and the colour and kind toggles are turned on, with the colour value used
    /// directly as an index into the eight colour toggles.
    /// </summary>
    public void SetCurrentTileEvent(ProtoBufClientData.TileInfo tInfo)
    {
        Toggle targetToggle = m_kindPanel.TypeToggleList.Find(x => (int)x.GetComponent<StageEditorTypeBlock>().TileKind == tInfo.kind);

        if (targetToggle == null)
            return;

        m_currentTileInfo = tInfo;

        m_countInputField.text = tInfo.count.ToString();
        m_countToggleList[tInfo.count].image.color = Color.gray;

        m_colorToggleList[tInfo.color].isOn = true;
        targetToggle.isOn = true;
    }

    public TileKind GetCurrentSelectedTile()
    {
        return (TileKind)m_currentTileInfo.kind;
    }

    /// <summary>
    /// Central redraw of the current tile preview: filters the colour by kind, picks an overlay
    /// from the count, draws the base sprite, then syncs the count buttons and count field with the
    /// result.
    /// </summary>
    public void setCurrentTile(ProtoBufClientData.TileInfo tInfo)
    {
        // Scrolls the count button list back to its start.
        m_countToggleContent.localPosition = Vector3.zero;

        m_currentTileInfo = tInfo;

        // byte.Parse throws if the field text is not an integer from 0 to 255.
        m_currentTileInfo.count = byte.Parse(m_countInputField.text);

        // Clears any earlier grey highlight before marking the new count.
        for (int i = 0; i < m_kCountToggleMax; i++)
        {
            m_countToggleList[i].image.color = Color.white;
        }

        int currentKind = m_currentTileInfo.kind;

        // Only these kinds keep their colour; any other kind is forced to none. Example: choosing
        // a colour, then a kind outside this list, draws the tile with colour none.
        if (currentKind == (int)TileKind.normal || currentKind == (int)TileKind.normal_colorchanger || currentKind == (int)TileKind.normal_timebomb || currentKind == (int)TileKind.MultilayeredHeavyObject || currentKind == (int)TileKind.SinglelayeredHeavyObject ||
            currentKind == (int)TileKind.special_colorcube || currentKind == (int)TileKind.ColorLightObject || currentKind == (int)TileKind.normal_locationChanger || Tile.IsMultiTile((TileKind)currentKind) ||
            currentKind == (int)TileKind.UnderlayerObject || currentKind == 43 || currentKind == 45 || currentKind == 46)
        {
            m_currentTileInfo.color = tInfo.color;
        }
        else
        {
            m_currentTileInfo.color = (int)TileColorInfo.none;
        }

        // A count of 0 never gets an overlay; a non-zero count gets one only for kinds with
        // layered or countdown art, and underlayer objects use their own sprite lookup.
        if (tInfo.count != 0)
        {
            if (tInfo.kind == (int)TileKind.normal_timebomb || tInfo.kind == (int)TileKind.MultilayeredHeavyObject || tInfo.kind == (int)TileKind.MultilayeredLightObject || tInfo.kind == (int)TileKind.DurableLightObject || tInfo.kind == (int)TileKind.MergeObject || tInfo.kind == (int)TileKind.UpperlayerWrap ||
                tInfo.kind == (int)TileKind.ConveyorBelt || tInfo.kind == (int)TileKind.ConveyorBeltPortal || tInfo.kind == (int)TileKind.BigMultilayeredObject || tInfo.kind == (int)TileKind.ItemMaker || tInfo.kind == 46)
            {
                m_currentTileView.SetOverlay(TileSpriteManager.Instance.GetOverlaySprite((TileKind)tInfo.kind, (TileColorInfo)tInfo.color, tInfo.count));
            }
            else if (tInfo.kind == (int)TileKind.UnderlayerObject)
            {
                m_currentTileView.SetOverlay(TileSpriteManager.Instance.GetUnderlayObjectSprite(tInfo.color, tInfo.count));
            }
            else
            {
                tInfo.count = 0;
                m_currentTileView.SetOverlay(null);
            }
        }
        else
        {
            m_currentTileView.SetOverlay(null);
        }

        // A conveyor belt gets no base sprite, so the previous sprite stays in the view.
        if (tInfo.kind != (int)TileKind.ConveyorBelt)
        {
            // Uses the colour after the kind filter above, so a dropped colour is drawn as none.
            m_currentTileView.SetSprite(TileSpriteManager.Instance.GetBaseSprite((TileKind)tInfo.kind, (TileColorInfo)m_currentTileInfo.color, tInfo.count));

            if (tInfo.kind == (int)TileKind.normal_timebomb)
            {
                // The countdown text for a time bomb is always drawn with the none colour, whatever
                // colour the tile has.
                m_currentTileView.SetCountdownText((int)tInfo.count, TileColorInfo.none);
            }
        }

        // Writes back the count settled by the overlay step, which is 0 for kinds that draw no
        // count overlay.
        m_currentTileInfo.count = tInfo.count;

        // Counts 27 to 255 can come from the field but have no button, so nothing is highlighted
        // for them.
        if (m_currentTileInfo.count < m_kCountToggleMax)
        {
            m_countToggleList[m_currentTileInfo.count].image.color = Color.gray;
        }

        // Field text is rewritten so it shows the settled count, for example 0 after a reset.
        m_countInputField.text = m_currentTileInfo.count.ToString();
    }

    /// <summary>
    /// Resets the kind and clear condition panels, then loads the stage list in a coroutine,
    /// because the stage data may not be loaded yet.
    /// </summary>
    public void LoadInitScene()
    {
        m_kindPanel.initPanel();
        m_clearCondition.InitPanel();

        StartCoroutine(loadfirst());
    }

    IEnumerator loadfirst()
    {
        // Polls each frame until the stage data manager reports its data loaded.
        while (!EditorStageDataManager.Instance.IsDataLoaded)
        {
            yield return null;
        }

        // 노말 스테이지
        for (int i = 1; i <= EditorStageDataManager.Instance.TotalStages; i++)
        {
            // One toggle per normal stage, numbered 1 to TotalStages by list position.
            addStageList(PlayType.StageTypeNormal);
        }

        // 보너스 스테이지
        for (int i = 0; i < EditorStageDataManager.Instance.BonusStageSpecList.Count; i++)
        {
            addStageList(PlayType.StageTypeBonus);
        }

        // 이벤트 스테이지
        for (int i = 0; i < EditorStageDataManager.Instance.EventStageSpecList.Count; i++)
        {
            addStageList(PlayType.Event);
        }

        // Short pause after building the lists, before the saved stage is selected.
        yield return Yielders.WaitForSeconds(.3f);

        m_currentStageNum = PlayerPrefs.GetInt(m_kCurrentEditorStageKey, 1);

        // 현재 선택된 스테이지 타입 할당
        SetCurrentStageType((PlayType)PlayerPrefs.GetInt(m_kCurrentEditorStageType, (int)(PlayType.StageTypeNormal)));

        // The spec is fetched here only to check that the saved stage exists; a missing one falls
        // back to stage 1, and ChangeStage fetches the spec again.
        m_currentStageSpec = EditorStageDataManager.Instance.GetStageSpec(m_currentStageNum, m_currentStageType);

        if (m_currentStageSpec == null)
        {
            m_currentStageNum = 1;
        }

        ChangeStage(m_currentStageNum);
    }

    /// <summary>
    /// Appends one numbered toggle to the list, content parent and toggle group of the given type;
    /// any type other than normal, bonus or event leaves all three null.
    /// </summary>
    void addStageList(PlayType sType = PlayType.StageTypeNormal)
    {

        List<StageEditorStageToggle> toggleList = null;
        Transform listContentTrans = null;
        ToggleGroup group = null;

        if (sType == PlayType.StageTypeNormal)
        {
            toggleList = m_stageToggleList;
            listContentTrans = m_stageListGridTrans;
            group = m_listToggleGroup;
        }
        else if (sType == PlayType.StageTypeBonus)
        {
            toggleList = m_bonusStageToggleList;
            listContentTrans = m_bonusListGridTrans;
            group = m_bonusListToggleGroup;
        }
        else if (sType == PlayType.Event)
        {
            toggleList = m_eventStageToggleList;
            listContentTrans = m_eventListGridTrans;
            group = m_eventListToggleGroup;
        }


        // The prefab comes from the EditorPrefabBox found in the scene by a search on every call.
        GameObject toggleObject = Instantiate(FindObjectOfType<EditorPrefabBox>().StageToggle);

        // worldPositionStays is false so the prefab keeps its local layout; scale is then reset to
        // 1.
        toggleObject.transform.SetParent(listContentTrans, false);

        toggleObject.transform.localScale = Vector3.one;

        StageEditorStageToggle toggle = toggleObject.GetComponent<StageEditorStageToggle>();

        toggleList.Add(toggle);

        // The toggle is numbered with the new list length, so the third toggle added gets 3.
        toggle.Initialize(toggleList.Count, group, sType);
    }

    /// <summary>
    /// Makes stage value (1-based) of the current type current: saves number and type to
    /// PlayerPrefs, refreshes the label and fields, passes the spec to every panel, and selects and
    /// scrolls to its toggle. m_currentToggleList is set only by SetCurrentStageType, which must
    /// have run first.
    /// </summary>
    public void ChangeStage(int value)
    {
        m_currentStageNum = value;

        PlayerPrefs.SetInt(m_kCurrentEditorStageKey, m_currentStageNum);
        PlayerPrefs.SetInt(m_kCurrentEditorStageType, (int)m_currentStageType);

        string stageType;

        if (m_currentStageType == PlayType.StageTypeNormal)
        {
            stageType = "STAGE";
        }
        else if (m_currentStageType == PlayType.StageTypeBonus)
        {
            stageType = "BONUS";
        }
        else
        {
            stageType = "EVENT";
        }

        // Example: bonus stage 3 is labelled BONUS3.
        m_currentStageLabel.text = stageType + m_currentStageNum.ToString();

        m_currentStageSpec = EditorStageDataManager.Instance.GetStageSpec(m_currentStageNum, m_currentStageType);

        // A stage with no spec shows 20 moves.
        m_movesInputField.text = (m_currentStageSpec == null) ? "20" : m_currentStageSpec.MoveLimit.ToString();

        // The character comes from PlayerPrefs, not from the stage spec, so it stays the same
        // across stages.
        m_currentCharacterId = PlayerPrefs.GetInt(m_kCurrentCharacterKey, m_kDefaultCharacterID);

        CharacterData chData = LogicDataManager.Instance.CharacterDataStorage.GetCharacterData(m_currentCharacterId);

        if (chData != null)
        {
            SkillData skillData = LogicDataManager.Instance.SkillDataStorage.GetSkillData(chData);

            if (skillData != null)
            {
                m_textSkill.text = CharacterData.GetCharacterDescription(skillData);
            }
            else
            {
                m_textSkill.text = "NoSkill";
            }

        }
        else
        {
            m_textSkill.text = "NoCharacter";
        }

        m_characterInputFiled.text = m_currentCharacterId.ToString();


        // Without a spec the star fields fall back to 1000, 2000, 4000 and 6000, which pass the
        // ordering check in CheckStageDatas.
        m_scoreInputfields[0].text = (m_currentStageSpec == null) ? "1000" : m_currentStageSpec.Star1Score.ToString();
        m_scoreInputfields[1].text = (m_currentStageSpec == null) ? "2000" : m_currentStageSpec.Star2Score.ToString();
        m_scoreInputfields[2].text = (m_currentStageSpec == null) ? "4000" : m_currentStageSpec.Star3Score.ToString();
        m_scoreInputfields[3].text = (m_currentStageSpec == null) ? "6000" : m_currentStageSpec.StarMaxScore.ToString();

        // The main grid is cleared and refilled only when a spec exists; with none, the previous
        // tiles stay while the other panels receive null.
        if (m_currentStageSpec != null)
        {
            m_stageMain.ReSetStageMain();
            m_stageMain.InitTiles(m_currentStageSpec);
        }

        m_clearCondition.SetClearCondition(m_currentStageSpec);
        m_nextBlockPanel.InitPanel(m_currentStageSpec);
        NextLimitPanel.InitPanel(m_currentStageSpec);
        m_MagicHatPanel.InitPanel(m_currentStageSpec);
        m_lineBlockPanel.InitPanel(m_currentStageSpec);
        // Rebuilt here because the panels above may have changed their input fields.
        ResetInputFieldNavi();

        // Scroll position from the top; example: stage 10 in a list of 100 toggles gives 1 -
        // 11/100 = 0.89.
        float scrollValue = 1 - ((value + 1f) / m_currentToggleList.Count);

        // Index value - 1 maps the 1-based stage to its toggle, so value must be between 1 and the
        // list length.
        StartCoroutine(toggleListUpdate(m_currentToggleList[value - 1].StageToggle, scrollValue));

        m_nextBlockPanel.DisableMagicPanel();
        StageMain.DisableToggles();

        // In all-level capture mode each stage change starts a capture, which in turn moves to the
        // next stage.
        if (TMonoSingleton<EditorCaptureScreenMananger>.Instance.IsAllLevelCaptureScreen)
        {
            StartCoroutine(SaveCaptureScreen(m_currentStageNum));
        }
    }

    /// <summary>
    /// Waits one frame, then scrolls only if the bar is further away than 15 toggles' worth, and
    /// turns the stage toggle on.
    /// </summary>
    IEnumerator toggleListUpdate(Toggle onToggle, float scrollValue)
    {
        yield return null;

        // Example: with 100 toggles limitValue is 0.85, so the bar jumps only when it is more than
        // 0.15 from the target.
        float limitValue = 1 - (15f / m_currentToggleList.Count);

        if (Mathf.Abs(m_currentScrollRect.verticalScrollbar.value - scrollValue) > 1 - limitValue)
        {
            m_currentScrollRect.verticalScrollbar.value = scrollValue;
        }

        onToggle.isOn = true;
    }

    /// <summary>
    /// Waits a frame and until the capture manager is ready, saves the current stage's image, shows
    /// the save message when isSaveData is set, and in all-level mode advances a stage.
    /// </summary>
    public IEnumerator SaveCaptureScreen(int Stage, bool isSaveData = false)
    {
        yield return null;

        while (!PelbeLor.Library.TMonoSingleton<EditorCaptureScreenMananger>.Instance.IsReadyForCapture)
        {
            yield return null;
        }

        // Runs the capture to completion before any message or stage change.
        yield return StartCoroutine(EditorCaptureScreenMananger.Instance.SaveScreenLevelImage(m_currentStageNum, m_currentStageType));

        if (isSaveData) m_popUp.SetMassegePopUp("Save Success");


        // 전체 레벨 캡쳐중일 때
        if (TMonoSingleton<EditorCaptureScreenMananger>.Instance.IsAllLevelCaptureScreen)
        {
            int maxStageNum = EditorStageDataManager.Instance.CurrentStageSpecList.Count;


            // ChangeStage on the next stage starts another capture, so stages are captured one
            // after another; with 50 specs, finishing stage 50 gives 51 and ends the mode.
            int stageNum = m_currentStageNum + 1;

            if (stageNum <= maxStageNum)
            {
                ChangeStage(stageNum);
            }
            // 최대 레벨까지 캡쳐가 완료 되면, 전체 레벨 캡쳐 기능 종료
            else
            {
                TMonoSingleton<EditorCaptureScreenMananger>.Instance.IsAllLevelCaptureScreen = false;
            }
        }
    }

    /// <summary>
    /// Validates first; on success the magic panel and main panel toggles are disabled before the
    /// capture coroutine starts.
    /// </summary>
    public void SaveCurrentStage()
    {
        if (CheckStageDatas())
        {
            m_nextBlockPanel.DisableMagicPanel();
            StageMain.DisableToggles();

            StartCoroutine(SaveCaptureScreen(m_currentStageNum, true));

            // Runs before the screenshot is taken, because the capture coroutine stops at its
            // first yield and returns control here.
            EditorStageDataManager.Instance.SaveData();
        }
    }

    /// <summary>
    /// 현재 선택된 스테이지의 UI 정보로 StageSpec Data를 갱신
    /// </summary>
    /// <returns>OK or ERROR</returns>
    public bool CheckStageDatas()
    {
        // Assumes a spec exists for the current stage. Each field is written as soon as its check
        // passes, so when a later check fails the fields already written (moves, clear condition,
        // scores) stay changed. int.Parse throws on text that is not a number.
        m_currentStageSpec = EditorStageDataManager.Instance.GetStageSpec(m_currentStageNum, m_currentStageType);

        if (int.Parse(m_movesInputField.text) == 0)
        {
            m_popUp.SetMassegePopUp("Check Moves!!");

            return false;
        }
        else
        {
            m_currentStageSpec.MoveLimit = int.Parse(m_movesInputField.text);
        }

        if (!m_clearCondition.SaveClearCondition(m_currentStageSpec))
        {
            m_popUp.SetMassegePopUp("Check clearCondition!!");

            return false;
        }

        // All four are checked for zero before any is stored.
        for (int i = 0; i < 4; i++)
        {
            if (int.Parse(m_scoreInputfields[i].text) == 0)
            {
                m_popUp.SetMassegePopUp("Check score!!");

                return false;
            }
        }

        m_currentStageSpec.Star1Score = int.Parse(m_scoreInputfields[0].text);
        m_currentStageSpec.Star2Score = int.Parse(m_scoreInputfields[1].text);
        m_currentStageSpec.Star3Score = int.Parse(m_scoreInputfields[2].text);
        m_currentStageSpec.StarMaxScore = int.Parse(m_scoreInputfields[3].text);

        // Scores must rise strictly: 1000, 2000, 4000, 6000 passes; 2000, 2000, 4000, 6000 fails
        // on the first test.
        if (
            m_currentStageSpec.Star1Score >= m_currentStageSpec.Star2Score ||
            m_currentStageSpec.Star2Score >= m_currentStageSpec.Star3Score ||
            m_currentStageSpec.Star3Score >= m_currentStageSpec.StarMaxScore
            )
        {
            m_popUp.SetMassegePopUp("Check Star Score!!");

            return false;
        }

        if (!m_nextBlockPanel.SaveNextTiles(m_currentStageSpec))
        {
            m_popUp.SetMassegePopUp("Check next tiles!!");

            return false;
        }

        if (!m_stageMain.SaveMainStage(m_currentStageSpec))
        {
            m_popUp.SetMassegePopUp("Check Main");

            return false;
        }

        // These three panels are saved without a result check, so they can't fail the save.
        m_nextLimitPanel.SaveSpawnTileLimit(m_currentStageSpec);

        m_MagicHatPanel.SaveMagicHatTiles(m_currentStageSpec);

        m_lineBlockPanel.SaveLineSpawn(m_currentStageSpec);

        m_currentCharacterId = int.Parse(m_characterInputFiled.text);

        CharacterData data;

        // The id must exist in the character data table; an unknown id fails the save after
        // everything above is already stored.
        if (!LogicDataManager.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(m_currentCharacterId, out data))
        {
            m_popUp.SetMassegePopUp("Check Character");

            return false;
        }

        // Only a character id that passed the lookup is remembered for the next session.
        PlayerPrefs.SetInt(m_kCurrentCharacterKey, m_currentCharacterId);

        // 보유캐릭터세팅
        ClientDataManager.Instance.SetCurrentCharacter(ClientDataManager.Instance.AddNewCharacter(m_currentCharacterId, DateTime.UtcNow.Ticks.ToString()));

        // 개발중 아이템 갯수 모자라서 때르는거에요
        foreach (IngameItemType itemType in Enum.GetValues(typeof(IngameItemType)))
        {
            ClientDataManager.Instance.AddUserItem(itemType, 99);
        }

        return true;
    }

    /// <summary>
    /// The order of these calls sets the tab order: clear condition, moves, next blocks, next
    /// limits, the four scores, then the main stage.
    /// </summary>
    public void ResetInputFieldNavi()
    {
        m_inputFieldNavi.ClearSelectTabList();

        m_clearCondition.SetInputfieldNavi();

        m_inputFieldNavi.AddSelectTablList(m_movesInputField.gameObject);

        m_nextBlockPanel.SetInputfieldNavi();

        m_nextLimitPanel.SetInputfieldNavi();

        for (int i = 0; i < 4; i++)
        {
            m_inputFieldNavi.AddSelectTablList(m_scoreInputfields[i].gameObject);
        }

        m_stageMain.SetInputfieldNavi();
    }

    public void PlayErrorSound()
    {
        m_errorSound.Play();
    }

    /// <summary>
    /// The data manager inserts at the current stage; the new toggle goes at the end of the list
    /// because toggles are numbered by position, and the view moves to the stage after the current
    /// one.
    /// </summary>
    public void InsertStage()
    {
        EditorStageDataManager.Instance.InsertStage(m_currentStageNum);
        addStageList(m_currentStageType);

        ChangeStage(m_currentStageNum + 1);
    }

    /// <summary>
    /// Deletes the current stage's data but destroys the last toggle, so the list shrinks by one
    /// while the numbers 1 to N-1 stay in sequence; the view goes to the previous stage, or stays
    /// on 1 when stage 1 was removed.
    /// </summary>
    public void RemoveStage()
    {
        EditorStageDataManager.Instance.RemoveStage(m_currentStageNum);

        StageEditorStageToggle targetToggle = m_currentToggleList[m_currentToggleList.Count - 1];

        m_currentToggleList.Remove(targetToggle);

        Destroy(targetToggle.gameObject);

        int nextStageNum = (m_currentStageNum - 1);

        if (nextStageNum < 1)
        {
            nextStageNum = 1;
        }

        ChangeStage(nextStageNum);
    }

    /// <summary>
    /// Copies the current stage into the data manager's buffer and enables Paste.
    /// </summary>
    public void CopyStage()
    {
        EditorStageDataManager.Instance.CopyStageData(m_currentStageNum);

        m_pasteButton.interactable = true;
    }

    /// <summary>
    /// Pastes the buffer into the current stage and reloads it through ChangeStage so every panel
    /// shows the pasted data.
    /// </summary>
    public void PasteStage()
    {
        EditorStageDataManager.Instance.PasteStage(m_currentStageNum);

        ChangeStage(m_currentStageNum);
    }

    /// <summary>
    /// Adds a list item for a portal id unless one already exists, so repeated ids are ignored; the
    /// new item is turned on in its toggle group.
    /// </summary>
    public void AddPortalList(int id)
    {
        bool exist = m_portalToggleList.Exists(x => x.PortalId == id);

        if (!exist)
        {
            GameObject itemObject = Instantiate(FindObjectOfType<EditorPrefabBox>().EditorPortalListItem);

            itemObject.transform.SetParent(m_portalToggleGroup.transform, false);

            itemObject.transform.localScale = Vector3.one;

            EditorPortalListItem toggle = itemObject.GetComponent<EditorPortalListItem>();

            toggle.Initialize(id, m_portalToggleGroup);

            m_portalToggleList.Add(toggle);

            toggle.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Selects the first portal item and makes its id the portal manager's current id; with an
    /// empty list nothing changes.
    /// </summary>
    public void OnPortalItem()
    {
        if (m_portalToggleList.Count > 0)
        {
            m_portalToggleList[0].GetComponent<Toggle>().isOn = true;
            StageEditorPortalManager.Instance.CurrentPortalId = m_portalToggleList[0].PortalId;
        }
    }

    /// <summary>
    /// Removes the item for the portal manager's current id, deletes that portal and disables it on
    /// the stage, then turns on the first remaining item if any.
    /// </summary>
    public void OnClickDeletePortalItem()
    {
        EditorPortalListItem targetItem = m_portalToggleList.Find(x => x.PortalId == StageEditorPortalManager.Instance.CurrentPortalId);

        if (targetItem != null)
        {
            m_portalToggleList.Remove(targetItem);
            Destroy(targetItem.gameObject);

            StageEditorPortalManager.Instance.DeletePortal(StageEditorPortalManager.Instance.CurrentPortalId);

            StageMain.DisablePortalItem(StageEditorPortalManager.Instance.CurrentPortalId);
        }

        if (m_portalToggleList.Count > 0)
        {

            m_portalToggleList[0].GetComponent<Toggle>().isOn = true;

        }
    }

    /// <summary>
    /// Moves the selection in the colour toggles (3 per line) or kind toggles (9 per line) by
    /// addValue, wrapping at the edges. Examples with 27 kinds: index 3 and W gives -6, then -6 +
    /// 27 = 21; index 22 and S gives 31, then 31 % 9 = 4; index 0 and A gives -1, which jumps to
    /// the last toggle, 26.
    /// </summary>
    public void OnKeyColorDown(int addValue, bool isColor)
    {
        int index = 0;

        int maxCol = 0;

        List<Toggle> list = null;

        if (isColor)
        {
            list = m_colorToggleList;
            maxCol = 3;
        }
        else
        {
            list = m_kindPanel.TypeToggleList;
            maxCol = 9;
        }

        // FindIndex gives -1 when no toggle is on.
        index = list.FindIndex(x => x.isOn == true);

        index += addValue;

        int curIndex = 0;


        if (index > list.Count)
        {
            curIndex = index % maxCol;
        }
        else if (index < 0)
        {
            if (index == -1)
            {
                curIndex = list.Count - 1;
            }
            else
            {
                // For a negative index other than -1, three lines are added to wrap to the same
                // column; if that lands past the end, it steps back one line. Example with 8
                // colours: index 1 minus 3 gives -2, then -2 + 9 = 7.
                curIndex = index + maxCol * 3;
            }


            if (curIndex >= list.Count)
                curIndex = curIndex - maxCol;
        }
        else
        {
            // An index equal to the list length wraps to 0.
            curIndex = index % list.Count;
        }

        list[curIndex].isOn = true;
    }

    /// <summary>
    /// Destroys every portal list item and empties the list; the portal manager's data is left as
    /// is.
    /// </summary>
    public void ClearPortalList()
    {
        foreach (EditorPortalListItem item in m_portalToggleList)
        {
            Destroy(item.gameObject);
        }

        m_portalToggleList.Clear();
    }

    /// <summary>
    /// Shows or hides the portal warning text; the add and delete buttons are disabled while it is
    /// shown.
    /// </summary>
    public void SetPortalWarnning(string text, bool isActive = true)
    {
        m_textportal.text = text;
        m_textportal.gameObject.SetActive(isActive);

        m_portalAddButton.interactable = !isActive;
        m_portalDeleteButton.interactable = !isActive;
    }

    /// <summary>
    /// Points the current list and scroll view at the given type and turns off the toggles in the
    /// other two groups; any other type changes only m_currentStageType.
    /// </summary>
    public void SetCurrentStageType(PlayType sType)
    {
        m_currentStageType = sType;
        if (sType == PlayType.StageTypeNormal)
        {
            m_currentToggleList = m_stageToggleList;
            m_currentScrollRect = m_stageScrollRect;
            m_bonusListToggleGroup.SetAllTogglesOff();
            m_eventListToggleGroup.SetAllTogglesOff();
        }
        else if (sType == PlayType.StageTypeBonus)
        {
            m_currentToggleList = m_bonusStageToggleList;
            m_currentScrollRect = m_bonusStageScrollRect;
            m_listToggleGroup.SetAllTogglesOff();
            m_eventListToggleGroup.SetAllTogglesOff();
        }
        else if (sType == PlayType.Event)
        {
            m_currentToggleList = m_eventStageToggleList;
            m_currentScrollRect = m_eventStageScrollRect;
            m_listToggleGroup.SetAllTogglesOff();
            m_bonusListToggleGroup.SetAllTogglesOff();
        }
    }

    /// <summary>
    /// Reads the id from the field, not from characterNum. Ids of 1 or less show a popup; an id
    /// missing from the character data leaves the skill text as it was.
    /// </summary>
    public void SetCurrnetCharacter(int characterNum)
    {
        m_currentCharacterId = int.Parse(m_characterInputFiled.text);

        if (m_currentCharacterId <= 1)
        {
            m_popUp.SetMassegePopUp("Check Character");

            return;
        }
        else
        {
            CharacterData chData;

            if (LogicDataManager.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(m_currentCharacterId, out chData))
            {
                SkillData skillData = LogicDataManager.Instance.SkillDataStorage.GetSkillData(chData);

                if (skillData != null)
                {
                    m_textSkill.text = CharacterData.GetCharacterDescription(skillData);
                }
                else
                {
                    m_textSkill.text = "NoSkill";
                }
            }
        }
    }

    /// <summary>
    /// Resets all 27 count buttons to white, hidden and numbered by index, then shows and relabels
    /// the ones that fit the kind and sets the panel title.
    /// </summary>
    private void setCountValues(TileKind tKind)
    {
        for (int i = 0; i < m_kCountToggleMax; i++)
        {
            m_countToggleList[i].image.color = Color.white;

            m_countToggleList[i].gameObject.SetActive(false);

            m_countToggleTextList[i].text = i.ToString();
        }

        // Conveyor belts and item makers use the first 12 buttons as directions instead of counts.
        if (tKind == TileKind.ConveyorBelt || tKind == TileKind.ItemMaker)
        {
            for (int i = 0; i < 12; i++)
            {
                m_countToggleList[i].gameObject.SetActive(true);
            }

            m_countToggleTextList[0].text = "Right";
            m_countToggleTextList[1].text = "Left";
            m_countToggleTextList[2].text = "Up";
            m_countToggleTextList[3].text = "Down";
            m_countToggleTextList[4].text = "UR";
            m_countToggleTextList[5].text = "UL";
            m_countToggleTextList[6].text = "DR";
            m_countToggleTextList[7].text = "DL";
            m_countToggleTextList[8].text = "RU";
            m_countToggleTextList[9].text = "LU";
            m_countToggleTextList[10].text = "RD";
            m_countToggleTextList[11].text = "LD";


            m_countTitle.text = "Direction";
        }
        else if (tKind == TileKind.ConveyorBeltPortal)
        {
            m_countTitle.text = "Connection";

            for (int i = 0; i < 4; i++)
            {
                m_countToggleList[i].gameObject.SetActive(true);

            }

            m_countToggleTextList[0].text = "Right";
            m_countToggleTextList[1].text = "Left";
            m_countToggleTextList[2].text = "Up";
            m_countToggleTextList[3].text = "Down";

        }
        else if (tKind == TileKind.UnderlayerObject)
        {
            // Underlayer objects show no count buttons.
            m_countTitle.text = "안씀";

        }
        // 타일 종류별 단계
        else if (tKind == TileKind.MultilayeredHeavyObject || tKind == TileKind.UpperlayerWrap ||
                 tKind == TileKind.BigMultilayeredObject || tKind == TileKind.MultilayeredLightObject || tKind == TileKind.DurableLightObject ||
                 tKind == TileKind.MergeObject)
        {
            // Shows buttons 0 to toggleCount inclusive: 3 buttons (0..2) by default, 6 for
            // MultilayeredHeavyObject, and 1 to 8 for BigMultilayeredObject, whose button 0 stays
            // hidden.
            int toggleCount = 2;

            if (tKind == TileKind.MultilayeredHeavyObject)
            {
                toggleCount = 5;
            }
            else if (tKind == TileKind.BigMultilayeredObject)
            {
                toggleCount = 8;
            }

            for (int i = 0; i <= toggleCount; i++)
            {
                if (tKind == TileKind.BigMultilayeredObject && i == 0)
                {
                    m_countToggleList[i].gameObject.SetActive(false);
                }
                else
                {
                    m_countToggleList[i].gameObject.SetActive(true);
                }
            }

            m_countTitle.text = "Life";
        }
        else
        {
            // Time bombs show all 27 buttons; every other kind keeps all buttons hidden.
            if (tKind == TileKind.normal_timebomb)
            {
                for (int i = 0; i < m_kCountToggleMax; i++)
                {
                    m_countToggleList[i].gameObject.SetActive(true);
                }
            }

            m_countTitle.text = "Count";
        }
    }

    /// <summary>
    /// Shows the bonus list when isEventClick is true and the event list otherwise; when the
    /// current type is not normal, it flips between event and bonus and opens stage 1 of the new
    /// type.
    /// </summary>
    public void OnClickExtendStageNameButton(bool isEventClick)
    {
        m_bonusStageScrollRect.gameObject.SetActive(isEventClick);

        m_eventStageScrollRect.gameObject.SetActive(!isEventClick);

        if (m_currentStageType != PlayType.StageTypeNormal)
        {
            if (m_currentStageType == PlayType.Event)
            {
                SetCurrentStageType(PlayType.StageTypeBonus);
            }
            else
            {
                SetCurrentStageType(PlayType.Event);
            }

            ChangeStage(1);
        }
    }

    /// <summary>
    /// Removes the list item for the conveyor portal manager's current id and deletes that portal,
    /// then turns on the first remaining item if any.
    /// </summary>
    public void OnClickDeleteConveyorPortalItem()
    {
        EditorConveyorPortalListItem targetItem = m_conveyorPortalToggleList.Find(x => x.PortalId == StageEditorConveyorPortalManager.Instance.CurrentPortalId);

        if (targetItem != null)
        {
            m_conveyorPortalToggleList.Remove(targetItem);
            Destroy(targetItem.gameObject);

            StageEditorConveyorPortalManager.Instance.DeletePortal(StageEditorConveyorPortalManager.Instance.CurrentPortalId);
        }

        if (m_conveyorPortalToggleList.Count > 0)
        {
            m_conveyorPortalToggleList[0].GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Adds a list item for a conveyor portal id unless one already exists, and turns it on in its
    /// toggle group.
    /// </summary>
    public void AddConveyorPortalListItem(int id)
    {
        bool exist = m_conveyorPortalToggleList.Exists(x => x.PortalId == id);

        if (!exist)
        {
            GameObject itemObject = Instantiate(FindObjectOfType<EditorPrefabBox>().EditorConveyorPortalListItem);

            itemObject.transform.SetParent(m_conveyorPortalToggleGroup.transform, false);

            itemObject.transform.localScale = Vector3.one;

            EditorConveyorPortalListItem toggle = itemObject.GetComponent<EditorConveyorPortalListItem>();

            toggle.Initialize(id, m_conveyorPortalToggleGroup);

            m_conveyorPortalToggleList.Add(toggle);

            toggle.GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Resets the underlay colours on the stage, then destroys every child of the conveyor portal
    /// group, not only listed items; Unity defers Destroy to the end of the frame, so the loop over
    /// the children is not disturbed.
    /// </summary>
    public void ClearConveyorPortalItem()
    {
        StageMain.ResetUnderlayViewColor();

        foreach (Transform item in m_conveyorPortalToggleGroup.transform)
        {
            Destroy(item.gameObject);
        }

        m_conveyorPortalToggleList.Clear();
    }
}
