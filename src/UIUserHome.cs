/*
 * Runs the room screen for either the player's own home or a friend's home; SetUserHome picks
 * which one by checking whether a FriendInfo was given. In the player's own home, it builds
 * decoration lists per type, sorted by a saved sort choice, and shows them as pooled list items.
 * The player picks an item, drags it over a 20-column cell grid, sees its footprint checked
 * against occupied cells, and then places or cancels it, while DecorationManager draws the room.
 * Placements change entries of ClientDataManager's DecoInfoList in place, and Close sends only
 * entries that differ from a snapshot taken when the home opened. In a friend's home, it shows the
 * friend's profile, room and a sortable character list laid out three per row.
 */
using ElneFen.Logic;
using BPProtocol;
using DG.Tweening;
using PelbeLor.Library;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIUserHome : UIBase
{
    // Member Field

    public Sprite[] DecortaionBack;
    public Color[] DecorationNameColor;

    private const string m_kFriendHomeCharacterItemPath = "Prefabs/UI/UIFriendHomeCharacterItem";
    private const string m_kDecoItemTogglePath = "Prefabs/UI/UIDecoItemToggle";
    private const string m_kDecoSelectCellItemPath = "Prefabs/UI/UIDecoSelectCellItem";
    private const string m_kDecorationItemPath = "Prefabs/UI/UIDecorationItem";
    
    private GameObject m_collectionPanel;
    private GameObject m_friendPanel;

    private ToggleGroup m_decoToggleGroup;
    private Transform m_decoItemsContentTransform;

    /// <summary>
    /// Decorations grouped by their DecorationType. It is built once per own-home open and
    /// re-sorted in place whenever the sort type or ownership changes.
    /// </summary>
    private Dictionary<DecorationType, List<DecorationData>> m_decorationDict;
    /// <summary>
    /// Size of one grid cell in screen pixels, used by OnDrag to turn a drag distance into whole
    /// cells.
    /// </summary>
    private float m_sellSizeX;
    private float m_sellSizeY;

    /// <summary>
    /// Whether the current footprint overlaps no occupied cell. OnClickPlaceDecoItem does nothing
    /// while this is false.
    /// </summary>
    private bool m_isPlaceAbleCell;

    private List<Image> m_furnitureGridCellList;
    private List<Image> m_rugGridCellList;
    private List<Image> m_wallDecorationGridCellList;
    /// <summary>
    /// Points at one of the three grid lists above, chosen by the type of the item being placed, so
    /// that CheckPlaceAble and OnDrag work on one grid at a time.
    /// </summary>
    private List<Image> m_currentTypeGridCellList;

    private List<UIDecorationItem> m_uiDecorationItemList;
    /// <summary>
    /// Number of pooled list items currently active for the shown category. Items at this index and
    /// beyond are hidden spares.
    /// </summary>
    private int m_currenItemCount;

    private DecorationManager m_decorationManager;
    /// <summary>
    /// Occupied cell indexes for the grid types, with keys made from the ints 3 to 5. A cell index
    /// is 20 * row + column, and an item covers every cell from its anchor index across Width
    /// columns and Height rows.
    /// </summary>
    private Dictionary<DecorationType, List<int>> m_placedDecoIndexDict;

    private DecorationData m_currentPlaceDecorationData;

    private RectTransform m_currentPlaceItemPackRect;
    private RectTransform m_buttonLayoutRect;
    private HorizontalLayoutGroup m_buttonLayoutGroup;
    private Image m_currentPlaceItemImage;

    private UIDecorationItem m_currentUIDecorationItem;
    /// <summary>
    /// Anchor cell index of the item being placed. For wallpaper and flooring it is 0.
    /// </summary>
    private int m_currentPlaceitemIndex;
    /// <summary>
    /// Anchor index at drag start. Each drag offset is applied to this value rather than to the
    /// latest index, so the moves do not add up.
    /// </summary>
    private int m_movingPlaceItemIndex;
    /// <summary>
    /// Last accepted column and row offsets. When a new offset would push the footprint off the
    /// grid, OnDrag falls back to these values.
    /// </summary>
    private int m_preDeltaX;
    private int m_preDeltaY;

    private ScrollRect m_decoItemScrollRect;

    private UIDecoItemToggle m_ToggleWallpaper;
    private GameObject m_placeButtonGo;

    /// <summary>
    /// True when the item is only shown for preview. The place button is hidden and the button
    /// padding is not adjusted.
    /// </summary>
    private bool m_isPreview;

    private Transform m_wallPaperTranform;
    private Transform m_flooringTransform;

    private DecorationType m_currentToggleType;
    /// <summary>
    /// Snapshot of each DecoID and Index pair taken in initMyHome, compared against the live list
    /// on Close.
    /// </summary>
    private List<DecoInfo> m_initDecoList;

    /// <summary>
    /// Treats two DecoInfo entries as equal when both DecoID and Index match, so a decoration that
    /// was moved counts as changed.
    /// </summary>
    public class DecoInfoComparer : IEqualityComparer<DecoInfo>
    {
        public DecoInfoComparer()
        {
        }

        public bool Equals(DecoInfo x, DecoInfo y)
        {
            // Also covers the case where both are null.
            if (object.ReferenceEquals(x, y))
                return true;

            return x != null && y != null &&
                   x.DecoID.Equals(y.DecoID) &&
                   x.Index.Equals(y.Index);
        }
        
        public int GetHashCode(DecoInfo obj)
        {
            int hashDecoId = obj.DecoID.GetHashCode();
            int hashIndex = obj.Index.GetHashCode();

            // XOR of the two field hashes. Entries that are equal under Equals have equal IDs and
            // indexes, so their hashes match.
            return hashDecoId ^ hashIndex;
        }
    }

    //soting
    private SortDecoType m_currentSortDecoType;

    [SerializeField]
    private TextMeshProUGUI m_textCurrentSortType;

    [SerializeField]
    private TextMeshProUGUI m_textSortColleted;

    [SerializeField]
    private TextMeshProUGUI m_textCharacterType;

    [SerializeField]
    private GameObject[] m_sortCheckGos;

    [SerializeField]
    private GameObject m_sortArrowGo;

    [SerializeField]
    private GameObject m_sortGroupGo;

    [SerializeField]
    private Toggle m_toggleSortType;

    /// <summary>
    /// Set after a purchase so that the next category switch re-sorts the lists, because
    /// owned-first ordering depends on what is owned.
    /// </summary>
    private bool m_isBuyItemNow = false;


    [SerializeField]
    private TextMeshProUGUI m_textCurrentFriendSortToggle;

    [SerializeField]
    private TextMeshProUGUI m_textFriendSortGrade;

    [SerializeField]
    private TextMeshProUGUI m_textFriendSortType;

    [SerializeField]
    private GameObject[] m_sortFriendCheckGos;

    [SerializeField]
    private GameObject m_sortFriendArrowGo;

    [SerializeField]
    private GameObject m_sortFriendGroupGo;

    [SerializeField]
    private Toggle m_toggleFriendCharacterType;

    /// <summary>
    /// Values start at 1. They are stored as ints in PlayerPrefs, and value minus 1 selects the
    /// matching check mark in OnChangeSortToggle.
    /// </summary>
    public enum SortDecoType
    {
        kCollected = 1,
        kCharacter
    }

    //friend chracter
    [SerializeField]
    private UICharacterList m_uiCharacterList;

    [SerializeField]
    private Text m_textFriendName;

    [SerializeField]
    private RawImage m_userTexture;

    [SerializeField]
    private TextMeshProUGUI m_textStageLevel;
    [SerializeField]
    private TextMeshProUGUI m_textStarScore;

    [SerializeField]
    private GameObject m_buttonOffCharacter;

    [SerializeField]
    private GameObject m_buttonOnCharacter;

    private bool m_isMyhome;
    private List<CharacterData> m_chracterList;
    private List<UICharacterData> m_uiCharacterDataList;
    private CharacterSortType m_currentCharacterSortType = CharacterSortType.kGrade;

    private GameObject m_characterGo;
    private int m_nameHash;
    private float m_anitime = -1f;

    // Method
    public override void Initialize()
    {
        // Looks up child objects by fixed hierarchy paths. A missing path makes the chained
        // GetComponent or gameObject access throw.
        m_collectionPanel = transform.FindChild("CollectionPanel").gameObject;
        m_friendPanel = transform.FindChild("FriendPanel").gameObject;

        m_decoItemScrollRect = transform.Find("CollectionPanel/Scroll View").GetComponent<ScrollRect>();

        m_decoItemsContentTransform = transform.FindChild("CollectionPanel/Scroll View/Viewport/Content");
        m_decoToggleGroup = transform.FindChild("CollectionPanel/TogglesLayout").GetComponent<ToggleGroup>();
        m_ToggleWallpaper = m_decoToggleGroup.transform.FindChild("UIDecoItemToggle").GetComponent<UIDecoItemToggle>();

        m_currentPlaceItemPackRect = transform.FindChild("SelectPanel/CurrentItemPack").GetComponent<RectTransform>();
        m_buttonLayoutRect = m_currentPlaceItemPackRect.transform.FindChild("ButtonLayout").GetComponent<RectTransform>();
        m_buttonLayoutGroup = m_buttonLayoutRect.GetComponent<HorizontalLayoutGroup>();
        m_currentPlaceItemImage = m_currentPlaceItemPackRect.transform.FindChild("CurrentItem").GetComponent<Image>();
        m_placeButtonGo = m_currentPlaceItemPackRect.transform.FindChild("ButtonLayout/SelectButton").gameObject;

        m_wallPaperTranform = transform.FindChild("SelectPanel/WallPaperGrid");
        m_flooringTransform = transform.FindChild("SelectPanel/FlooringGrid");

        // The room renderer is found by scene object name and set up once here, before any home is
        // opened.
        m_decorationManager = GameObject.Find("DecorationPrefab").GetComponent<DecorationManager>();
        m_decorationManager.Initialize();

    }

    public override void Dispose()
    {
    }

    public override UIType GetUIType()
    {
        return UIType.kUserHome;
    }

    private void initDecorationItem()
    {
        // Creates one empty list for each of the ints 1 to 5 cast to DecorationType. Every
        // DecorationData Type must fall in that range, or the indexer below finds no bucket.
        m_decorationDict = new Dictionary<DecorationType, List<DecorationData>>();

        for (int i = 1; i < 6; i++)
        {
            m_decorationDict.Add((DecorationType)i, new List<DecorationData>());
        }

        foreach (KeyValuePair<int, DecorationData> kv in LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict)
        {
            m_decorationDict[(DecorationType)kv.Value.Type].Add(kv.Value);
        }

        // Restores the last chosen sort type, saved by OnClickSortDecorationItem, and defaults to
        // collected-first.
        m_currentSortDecoType = (SortDecoType)PlayerPrefs.GetInt("m_currentDecoSortType", (int)SortDecoType.kCollected);
        foreach (KeyValuePair<DecorationType, List<DecorationData>> kv in m_decorationDict)
        {
            kv.Value.Sort(isCompareSortDecoType);
        }
        
    }

    public override void Open()
    {
        gameObject.SetActive(true);
    }

    public override void Close()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);

        // Only the player's own home has a change snapshot and edits to send; a friend's home is
        // view only.
        if (m_isMyhome)
        {
            SendChangedDecoList();
        }

        TMonoSingleton<SceneManager>.Instance.ChangeScene(SceneType.kMain);
    }


    #region My Decoration Home
    private void SendChangedDecoList()
    {
        // Except keeps the entries of the current list that have no matching DecoID and Index pair
        // in the snapshot, and it also drops duplicates. For example, an item that moved from
        // index 8 to 28 appears once, with Index 28.
        List<DecoInfo> userDecoList = ClientDataManager.Instance.DecoInfoList.Except(m_initDecoList, new DecoInfoComparer()).ToList();

        if (userDecoList != null && userDecoList.Count != 0)
        {
            TMonoSingleton<BPNetworkManager>.Instance.EquipDecorationItem(userDecoList);
        }
    }

    //Common
    public void SetUserHome(FriendInfo fInfo)
    {
        // A null FriendInfo means the player's own home; any other value shows that friend's home.
        m_isMyhome = fInfo == null;
        m_collectionPanel.SetActive(m_isMyhome);
        m_friendPanel.SetActive(!m_isMyhome);

        if (m_isMyhome)
        {
            initMyHome();
        }
        else
        {
            initFriendsHome(fInfo);
        }
        // The character on and off buttons share a parent, which is shown only in the player's own
        // home.
        m_buttonOnCharacter.transform.parent.gameObject.SetActive(m_isMyhome);

    }

    public void OnSortingEnableByBuyItem()
    {
        m_isBuyItemNow = true;
    }

    /// <summary>
    /// A sortType of 0 keeps the current sort and only re-sorts, for example after ownership
    /// changes. A non-zero value is also saved for later sessions.
    /// </summary>
    public void OnClickSortDecorationItem(int sortType = 0)
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);

        if (sortType != 0)
        {
            m_currentSortDecoType = (SortDecoType)sortType;
            PlayerPrefs.SetInt("m_currentDecoSortType", sortType);
        }

        foreach (KeyValuePair<DecorationType, List<DecorationData>> kv in m_decorationDict)
        {
            kv.Value.Sort(isCompareSortDecoType);
        }

        // Rebuilds the visible list for the current category so that it follows the new order.
        ChangeDecoTypeByToggle(m_currentToggleType);

        m_toggleSortType.isOn = false;
        OnChangeSortToggle(false);
    }


    public void OnClickSortFriendCharacter(int sortType)
    {
        m_currentCharacterSortType = (CharacterSortType)sortType;
        updateCharacterDataList();

        m_toggleFriendCharacterType.isOn = false;
        OnChangeCharacterSort(false);
    }

    //for MyHome init
    private void initMyHome()
    {
        // All per-home collections are rebuilt here, so opening the home again starts from fresh
        // state.
        m_placedDecoIndexDict = new Dictionary<DecorationType, List<int>>();
        m_furnitureGridCellList = new List<Image>();
        m_rugGridCellList = new List<Image>();
        m_wallDecorationGridCellList = new List<Image>();

        // Furniture and rug grids have 60 cells (3 rows of 20) and the wall grid has 80 (4 rows).
        // This matches the row limits checked in OnDrag.
        for (int i = 0; i < 80; i++)
        {
            if (i < 60)
            {
                m_furnitureGridCellList.Add(transform.FindChild(string.Format("SelectPanel/FurnitureGrid/CellRound ({0})/CellImage", i))
                    .GetComponent<Image>());
                m_rugGridCellList.Add(transform.FindChild(string.Format("SelectPanel/RugGrid/CellRound ({0})/CellImage", i))
                    .GetComponent<Image>());
            }

            m_wallDecorationGridCellList.Add(transform.FindChild(string.Format("SelectPanel/WallDecorationGrid/CellRound ({0})/CellImage", i))
                .GetComponent<Image>());
        }
        m_uiDecorationItemList = new List<UIDecorationItem>();

        initDecorationItem();

        m_decorationManager.InitDecorationRoom(ClientDataManager.Instance.DecoInfoList);

        ((UICurrency)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCurrency)).SetPanelInfo(true);

        m_initDecoList = new List<DecoInfo>();

        // Occupancy is tracked only for the three grid types cast from 3 to 5. Wallpaper and
        // flooring fill the whole wall or floor and have no cells.
        for (int i = 3; i < 6; i++)
        {
            m_placedDecoIndexDict.Add((DecorationType)i, new List<int>());
        }

        foreach (DecoInfo decoInfo in ClientDataManager.Instance.DecoInfoList)
        {
            // A negative Index means owned but not placed, so such an entry marks no cells. It is
            // still copied into the snapshot below.
            if (decoInfo.Index >= 0)
            {
                DecorationData data = LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict[decoInfo.DecoID];

                if (data.Type != (int)DecorationType.kWallpaper && data.Type != (int)DecorationType.kFlooring)
                {
                    List<int> placedDecoIndexList = m_placedDecoIndexDict[(DecorationType)data.Type];
                    for (int y = 0; y < data.Height; y++)
                    {
                        for (int x = 0; x < data.Width; x++)
                        {
                            // Marks the footprint row by row. A 2-wide, 2-high item at index 8
                            // marks cells 8, 9, 28 and 29.
                            placedDecoIndexList.Add(20 * y + decoInfo.Index + x);
                        }
                    }
                }
            }
            // The snapshot uses new objects because placing and releasing later change the Index
            // of the live DecoInfo entries in place.
            DecoInfo initDeco = new DecoInfo();
            initDeco.Index = decoInfo.Index;
            initDeco.DecoID = decoInfo.DecoID;
            m_initDecoList.Add(initDeco);
        }

        // The home opens with the player's character hidden.
        OnChangeCharacterToggle(false);

        // Opens the wallpaper category first, which fills the list through ChangeDecoTypeByToggle.
        m_ToggleWallpaper.OnChangedToggle(true);
    }

    //friendsHome
    private void initFriendsHome(FriendInfo fInfo)
    {
        m_chracterList = new List<CharacterData>();
        m_uiCharacterDataList = new List<UICharacterData>();

        var currentCharacter = fInfo.CharacterInfos.Find(x => x.UID == fInfo.CurrentCharacter);

        // An NPC home lists every character whose type matches the NPC's current character,
        // instead of the NPC's own character infos.
        if (fInfo.UID.Equals("NPC"))
        {
            CharacterData npc = LogicDataManager.Instance.CharacterDataStorage.GetCharacterData(currentCharacter.DataID);

            foreach (var cData in LogicDataManager.Instance.CharacterDataStorage.CharacterDataDict)
            {
                if (cData.Value.type == npc.type)
                {
                    m_chracterList.Add(cData.Value);
                }
            }

            m_userTexture.texture = SpriteManager.Instance.GetNPCProfileTexture(fInfo.CurrentCharacter);
        }
        else
        {
            for (int i = 0; i < fInfo.CharacterInfos.Count; i++)
            {
                var data = LogicDataManager.Instance.CharacterDataStorage.GetCharacterData(fInfo.CharacterInfos[i].DataID);

                // Several character infos can share one DataID, and this check keeps each
                // CharacterData only once.
                if (!m_chracterList.Contains(data))
                {
                    m_chracterList.Add(data);
                }
            }
            m_userTexture.texture = SPASSNSManager.Instance.GetFriendTexture(fInfo.PlatformUID);
        }

        m_textStageLevel.text = string.Format("Lv.{0}", fInfo.LastClearStage);
        m_textStarScore.text = string.Format("{0}", fInfo.StarScore);


        m_textFriendName.text = ClientDataManager.Instance.GetFriendName(fInfo);

        // The friend's currently selected character is spawned under the room's character anchor.
        BPProtocol.CharacterInfo ci = fInfo.CharacterInfos.Find(x => x.UID == fInfo.CurrentCharacter);

        GameObject go = SpriteManager.Instance.GetCharacterPrefab(ci.DataID);

        if (ci != null && m_decorationManager != null)
        {
            go.transform.SetParent(m_decorationManager.CharacterTransform, false);
        }

        // A friend with no decoration infos keeps the room as the manager currently shows it.
        if (fInfo.DecoInfos != null)
        {
            m_decorationManager.InitDecorationRoom(fInfo.DecoInfos);
        }

        updateCharacterDataList();
    }
    
    
    //for DecorationList
    public void ChangeDecoTypeByToggle(DecorationType dType)
    {
        // Re-sorts before filling the list so that an item bought since the last switch moves into
        // its owned position.
        if (m_isBuyItemNow)
        {
            m_isBuyItemNow = false;

            foreach (KeyValuePair<DecorationType, List<DecorationData>> kv in m_decorationDict)
            {
                kv.Value.Sort(isCompareSortDecoType);
            }
        }

        // Closes any item still being placed before the list changes under it.
        CancelOpenCurrentItemMove();

        m_currentToggleType = dType;
        // A normalized position of 1 is the top of a vertical ScrollRect, so each category opens
        // scrolled to its first item.
        m_decoItemScrollRect.verticalNormalizedPosition = 1.0f;
        setDecorationItem(dType);
    }

    public void CancelOpenCurrentItemMove()
    {
        if (m_currentPlaceItemPackRect.gameObject.activeSelf)
        {
            OnClickCancel();
        }
    }

    private void setDecorationItem(DecorationType dType)
    {
        // List items are pooled. All are hidden first, then the first ones are reused for this
        // category and new ones are made only when the pool runs short.
        for (int i = 0; i < m_uiDecorationItemList.Count; i++)
        {
            m_uiDecorationItemList[i].gameObject.SetActive(false);
        }

        m_currenItemCount = 0;

        foreach (DecorationData decoData in m_decorationDict[dType])
        {
            if (m_uiDecorationItemList.Count <= m_currenItemCount)
            {
                createUiDecoItem();
            }

            DecorationCurrentStatType stateType;

            // Finds the player's entry for this decoration by comparing the data objects fetched
            // from the shared dictionary. Null means the player does not own it.
            DecoInfo currentDecoInfo = ClientDataManager.Instance.DecoInfoList.Find(x => LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict[x.DecoID] == decoData);

            if (currentDecoInfo == null)
            {
                // An unowned item can be bought once the star score reaches UnlockStar; for
                // example, a score of 30 against an UnlockStar of 30 allows the purchase.
                if (ClientDataManager.Instance.StarScore.Value >= decoData.UnlockStar)
                {
                    stateType = DecorationCurrentStatType.kBuyAble;
                }
                else
                {
                    stateType = DecorationCurrentStatType.kLock;
                }
            }
            else if (currentDecoInfo.Index >= 0)
            {
                stateType = DecorationCurrentStatType.kPlaced;
            }
            else
            {
                stateType = DecorationCurrentStatType.kCollected;
            }

            m_uiDecorationItemList[m_currenItemCount].Initialize(decoData, m_decorationManager.DecorationBox.GetDecorationSprite(decoData.SpriteID, (DecorationType)decoData.Type), stateType);

            m_uiDecorationItemList[m_currenItemCount].gameObject.SetActive(true);

            m_currenItemCount++;
        }
    }

    private void createUiDecoItem()
    {
        GameObject tempGo = Object.Instantiate(ResourceManager.Instance.Load<GameObject>(m_kDecorationItemPath));
        tempGo.transform.SetParent(m_decoItemsContentTransform, false);
        tempGo.transform.localScale = Vector3.one;

        UIDecorationItem uiDecorationItem = tempGo.GetComponent<UIDecorationItem>();
        m_uiDecorationItemList.Add(uiDecorationItem);
    }

    public void PlacedDecorationItem(DecorationData dData, UIDecorationItem clickedItem, bool isPreview = false)
    {
        m_isPreview = isPreview;
        m_currentUIDecorationItem = clickedItem;
        m_currentPlaceDecorationData = dData;
        m_placeButtonGo.SetActive(!isPreview);
        activePlaceDecorationItem();
    }

    public void PlacedDefalutDecoration(DecorationType dType)
    {
        // A null sprite at index 0 asks the manager for the default look of that wall or floor
        // type.
        m_decorationManager.PlaceDecorationItems(dType, null, 0);
    }

    /// <summary>
    /// Marks the cells of a placed item as occupied. Wallpaper and flooring are skipped because
    /// they have no grid.
    /// </summary>
    public void addPlaceItemList(DecoInfo dInfo)
    {
        DecorationData dData = LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict[dInfo.DecoID];

        if (dData.Type != (int)DecorationType.kWallpaper && dData.Type != (int)DecorationType.kFlooring)
        {
            List<int> placedDecoIndexList = m_placedDecoIndexDict[(DecorationType)dData.Type];
            for (int y = 0; y < dData.Height; ++y)
            {
                for (int x = 0; x < dData.Width; ++x)
                {
                    placedDecoIndexList.Add(20 * y + dInfo.Index + x);
                }
            }
        }
    }

    /// <summary>
    /// Reverses addPlaceItemList. List.Remove drops one occurrence of each footprint cell.
    /// </summary>
    private void removePlaceItemList(DecoInfo dInfo)
    {
        DecorationData dData = LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict[dInfo.DecoID];

        if (dData.Type != (int)DecorationType.kWallpaper && dData.Type != (int)DecorationType.kFlooring)
        {
            List<int> placedDecoIndexList = m_placedDecoIndexDict[(DecorationType)dData.Type];
            for (int y = 0; y < dData.Height; ++y)
            {
                for (int x = 0; x < dData.Width; ++x)
                {
                    placedDecoIndexList.Remove(20 * y + dInfo.Index + x);
                }
            }
        }
    }

    //for PlaceButton
    private void activePlaceDecorationItem()
    {
        // Centres the item on the 20-column row using integer division: a width of 4 starts at
        // index 8 and covers columns 8 to 11, and a width of 3 starts at 9.
        m_currentPlaceitemIndex = 10 - m_currentPlaceDecorationData.Width / 2;

        // A starting cell size scaled from a 1334-pixel reference height. It is replaced below for
        // grid types, which return later than wallpaper and flooring.
        m_sellSizeX = 35 * (float)Screen.height / 1334;

        switch ((DecorationType)m_currentPlaceDecorationData.Type)
        {
            case DecorationType.kWallpaper:
                m_wallPaperTranform.gameObject.SetActive(true);
                m_currentPlaceitemIndex = 0;
                m_isPlaceAbleCell = true;
                break;
            case DecorationType.kFlooring:
                m_flooringTransform.gameObject.SetActive(true);
                m_currentPlaceitemIndex = 0;
                m_isPlaceAbleCell = true;
                break;
            case DecorationType.kWallDecoration:
                m_currentTypeGridCellList = m_wallDecorationGridCellList;
                break;
            case DecorationType.kRug:
                m_currentTypeGridCellList = m_rugGridCellList;
                break;
            case DecorationType.kFurniture:
                m_currentTypeGridCellList = m_furnitureGridCellList;
                break;
        }
        // Types at or below kFlooring show no sprite on the moving image. They are previewed
        // directly in the room instead.
        m_currentPlaceItemImage.sprite = m_currentPlaceDecorationData.Type <= (int)DecorationType.kFlooring ? null : m_decorationManager.DecorationBox.GetDecorationSprite(m_currentPlaceDecorationData.SpriteID, (DecorationType)m_currentPlaceDecorationData.Type);

        m_currentPlaceItemImage.SetNativeSize();
        m_currentPlaceItemPackRect.sizeDelta = m_currentPlaceItemImage.rectTransform.sizeDelta;

        m_currentPlaceItemPackRect.gameObject.SetActive(true);

        // Wallpaper and flooring are previewed straight away at index -1. Only the buttons are
        // shown, placed just below the wallpaper grid or over the flooring grid, and no drag or
        // cell check follows.
        if (m_currentPlaceDecorationData.Type <= (int)DecorationType.kFlooring)
        {
            m_currentPlaceItemPackRect.sizeDelta = Vector2.zero;
            m_buttonLayoutGroup.padding.left = 0;
            m_buttonLayoutGroup.padding.right = 0;

            m_currentPlaceItemPackRect.transform.position = m_currentPlaceDecorationData.Type == (int)DecorationType.kWallpaper ? m_wallPaperTranform.position - new Vector3(0, 100.0f, 0) : m_flooringTransform.position;
            m_decorationManager.PlaceDecorationItems((DecorationType)m_currentPlaceDecorationData.Type, m_currentPlaceDecorationData.SpriteID, -1);
            return;
        }

        RectTransform gridCellTransform = m_currentTypeGridCellList[0].transform.parent.GetComponent<RectTransform>();
        // Converts the cell size from reference units to screen pixels. A 70-unit cell on a
        // 667-pixel-high screen is 35 pixels.
        m_sellSizeX = gridCellTransform.sizeDelta.x * (float)Screen.height / 1334;
        m_sellSizeY = gridCellTransform.sizeDelta.y * (float)Screen.height / 1334;
        // Each cell image sits under a CellRound object inside its grid root, so parent.parent is
        // the grid root being shown.
        m_currentTypeGridCellList[m_currentPlaceitemIndex].transform.parent.parent.gameObject.SetActive(true);
        movePlaceDecorationItem();
    }
    private void movePlaceDecorationItem()
    {
        m_currentPlaceItemPackRect.transform.position = m_currentTypeGridCellList[m_currentPlaceitemIndex].transform.parent.position;
        m_currentPlaceItemImage.transform.position = m_currentTypeGridCellList[m_currentPlaceitemIndex].transform.parent.position;
        // Every move re-checks the footprint colours and then keeps the buttons on screen.
        CheckPlaceAble();
        checkButtonLayout();
    }

    private void checkButtonLayout()
    {
        if (m_isPreview)
            return;

        // Width of the margin outside a 700-unit-wide centre area, in 1334-high reference units;
        // the integer division runs before the subtraction. A 750 by 1334 screen gives (750 - 700)
        // / 2 = 25.
        float ToScreenPosX = (Screen.width * 1334 / Screen.height - 700) / 2.0f;

        // Amount by which the buttons, given 100 units of room to each side, would overflow the
        // left or right edge of that area. For example, with x = 60 and a margin of 25, the left
        // overflow is 100 - 35 = 65.
        float leftNonePartSize = 100 - (m_currentPlaceItemPackRect.anchoredPosition.x + m_buttonLayoutRect.anchoredPosition.x - ToScreenPosX);
        float rightNonePartSize = (m_currentPlaceItemPackRect.anchoredPosition.x + m_buttonLayoutRect.anchoredPosition.x + 100) - (700 + ToScreenPosX);

        leftNonePartSize = (leftNonePartSize > 0) ? leftNonePartSize : 0.0f;
        rightNonePartSize = (rightNonePartSize > 0) ? rightNonePartSize : 0.0f;

        // The value is cast before it is doubled, so a left overflow of 65 becomes a left padding
        // of 130, which pushes the buttons back inside.
        m_buttonLayoutGroup.padding.left = (int)leftNonePartSize * 2;
        m_buttonLayoutGroup.padding.right = (int)rightNonePartSize * 2;
        LayoutRebuilder.MarkLayoutForRebuild(m_buttonLayoutRect);
    }

    public void ReleaseDecorationItem(DecorationData dData)
    {
        DecoInfo currentDecoInfo = ClientDataManager.Instance.DecoInfoList.Find(x => LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict[x.DecoID] == dData);
        // Only grid types free cells and take their sprite out of the room. Every type ends up
        // with Index -1, which marks it as owned but unplaced.
        if (dData.Type > (int)DecorationType.kFlooring)
        {
            removePlaceItemList(currentDecoInfo);
            m_decorationManager.ReleaseDecorationItem(dData.SpriteID);
        }

        currentDecoInfo.Index = -1;
    }

    private void CheckPlaceAble()
    {
        m_isPlaceAbleCell = false;
        int bitMaskIndex = 0;

        m_isPlaceAbleCell = true;
        Color c;
        // Occupied cells for the type being placed. A wallpaper or flooring type has no key here,
        // so callers only reach this for grid types.
        List<int> placedDecoIndexDic = m_placedDecoIndexDict[(DecorationType)m_currentPlaceDecorationData.Type];

        c = Color.white;
        c.a = 0.4f;

        // Resets the whole grid to translucent white before colouring the footprint, so cells from
        // the previous position do not stay coloured.
        for (int i = 0; i < m_currentTypeGridCellList.Count; i++)
        {
            m_currentTypeGridCellList[i].color = c;
        }

        List<int> placeAbleIndexList = new List<int>();

        for (int y = 0; y < m_currentPlaceDecorationData.Height; y++)
        {
            for (int x = 0; x < m_currentPlaceDecorationData.Width; x++)
            {
                // The footprint cell for column x and row y from the anchor. With the anchor at 8,
                // cell (1, 1) is 29. OnDrag keeps every such index inside the grid list.
                bitMaskIndex = m_currentPlaceitemIndex + y * 20 + x;

                placeAbleIndexList.Add(bitMaskIndex);

                // One occupied cell is enough to block the whole footprint, which is then shown
                // all red instead of green.
                if (m_isPlaceAbleCell && placedDecoIndexDic.Contains(bitMaskIndex))
                {
                    m_isPlaceAbleCell = false;
                }
            }
        }

        for (int i = 0; i < placeAbleIndexList.Count; i++)
        {
            c = m_isPlaceAbleCell ? Color.green : Color.red;
            c.a = 0.5f;
            m_currentTypeGridCellList[placeAbleIndexList[i]].color = c;
        }
    }

    public void OnClickPlaceDecoItem()
    {
        if (!m_isPlaceAbleCell)
        {
            return;
        }

        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIHouseItemLocated);

        // Changes the live DecoInfo entry in place. That change is what SendChangedDecoList later
        // finds missing from the snapshot.
        DecoInfo currentDecoInfo = ClientDataManager.Instance.DecoInfoList.Find(x => LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict[x.DecoID] == m_currentPlaceDecorationData);
        currentDecoInfo.Index = m_currentPlaceitemIndex;

        if (m_currentPlaceDecorationData.Type <= (int)DecorationType.kFlooring)
        {
            // For wallpaper and flooring, each visible list item gets ReleaseDecoration before the
            // chosen item is marked placed below.
            for (int i = 0; i < m_currenItemCount; i++)
            {
                m_uiDecorationItemList[i].ReleaseDecoration();
            }
        }
        else
        {
            m_decorationManager.PlaceDecorationItems((DecorationType)m_currentPlaceDecorationData.Type, m_currentPlaceDecorationData.SpriteID, currentDecoInfo.Index);
        }
        // Registers the occupied cells after the index is set. It does nothing for wallpaper and
        // flooring.
        addPlaceItemList(currentDecoInfo);
        m_currentUIDecorationItem.SetCurrentStateType(DecorationCurrentStatType.kPlaced);
        diableMovePanels();
    }

    public void OnClickReverseDecoItem()
    {
        // Mirrors the image horizontally. The pivot moves to the opposite bottom corner so that
        // the flipped sprite stays over the same cells: a scale of 1 uses pivot (0, 0) and a scale
        // of -1 uses pivot (1, 0).
        Vector3 revervseVector = m_currentPlaceItemImage.transform.localScale;
        revervseVector.x *= -1.0f;
        m_currentPlaceItemImage.rectTransform.pivot = new Vector2(revervseVector.x == 1.0f ? 0 : 1, 0);
        m_currentPlaceItemImage.transform.localScale = revervseVector;
    }

    private void diableMovePanels()
    {
        // Restores the unflipped pivot and scale so that the next item starts facing its default
        // way.
        m_currentPlaceItemImage.rectTransform.pivot = Vector2.zero;
        m_currentPlaceItemImage.transform.localScale = Vector3.one;

        // Hides all three grid roots, whichever one was shown.
        m_furnitureGridCellList[0].transform.parent.parent.gameObject.SetActive(false);
        m_rugGridCellList[0].transform.parent.parent.gameObject.SetActive(false);
        m_wallDecorationGridCellList[0].transform.parent.parent.gameObject.SetActive(false);

        m_flooringTransform.gameObject.SetActive(false);
        m_wallPaperTranform.gameObject.SetActive(false);

        m_currentPlaceItemPackRect.gameObject.SetActive(false);
    }

    public void OnClickCancel()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIHouseItemDeselected);
        diableMovePanels();

        // Wallpaper and flooring were previewed in the room when picked, so the manager has to put
        // back what was there. Grid items were never added to the room.
        if (m_currentPlaceDecorationData.Type <= (int)DecorationType.kFlooring)
        {
            m_decorationManager.CancelPalceDecoitem((DecorationType)m_currentPlaceDecorationData.Type);
        }
    }

    public void OnBeginDrag(BaseEventData inputData)
    {
        // Wallpaper and flooring are not moved by dragging.
        if (m_currentPlaceDecorationData.Type <= (int)DecorationType.kFlooring)
            return;

        m_movingPlaceItemIndex = m_currentPlaceitemIndex;
        m_preDeltaX = 0;
        m_preDeltaY = 0;
    }

    public void OnDrag(BaseEventData inputData)
    {
        if (m_currentPlaceDecorationData.Type <= (int)DecorationType.kFlooring)
            return;

        PointerEventData ped = (PointerEventData)inputData;

        // The drag distance is measured from the press point, not from the last event, so each
        // event recomputes the full offset from m_movingPlaceItemIndex.
        Vector3 moveDeltaValue = ped.position - ped.pressPosition;

        // The cast truncates toward zero, so a drag of 1.9 cells moves one cell and -0.9 moves
        // none.
        int deltaX = (int)(moveDeltaValue.x / m_sellSizeX);
        int deltaY = (int)(moveDeltaValue.y / m_sellSizeY);

        // Wall items may use 4 rows; furniture and rugs are limited to 3.
        int limitHeight = m_currentPlaceDecorationData.Type == (int)DecorationType.kWallDecoration ? 4 : 3;
        // Rejects an offset that would move the anchor above row 0, keeping the last accepted row
        // offset.
        if (deltaY * 20 + m_movingPlaceItemIndex < 0)
        {
            deltaY = m_preDeltaY;
        }
        // Rejects a footprint whose bottom row passes the row limit. A 2-high furniture item at
        // index 8 with deltaY 2 gives 20 + 40 + 8 = 68 >= 60, which is rejected, while deltaY 1
        // gives 48, which is kept.
        if ((m_currentPlaceDecorationData.Height - 1) * 20 + deltaY * 20 + m_movingPlaceItemIndex >= 20 * limitHeight)
        {
            deltaY = m_preDeltaY;
        }
        // The column is index % 20. This stops the anchor from wrapping to the previous row.
        if (m_movingPlaceItemIndex % 20 + deltaX < 0)
        {
            deltaX = m_preDeltaX;
        }
        // Keeps the rightmost column inside column 19. A 4-wide item at column 8 with deltaX 10
        // ends at 3 + 18 = 21, so the previous offset is kept.
        if (m_currentPlaceDecorationData.Width - 1 + (m_movingPlaceItemIndex % 20 + deltaX) >= 20)
        {
            deltaX = m_preDeltaX;
        }

        m_preDeltaX = deltaX;
        m_preDeltaY = deltaY;

        int newPlaceItemIndex = m_movingPlaceItemIndex + deltaX + deltaY * 20;
        // A last bounds check on the list before the new index is kept.
        if (newPlaceItemIndex < 0 || newPlaceItemIndex >= m_currentTypeGridCellList.Count)
        {
            return;
        }
        m_currentPlaceitemIndex = newPlaceItemIndex;

        movePlaceDecorationItem();
        CheckPlaceAble();
    }

    public void OnClickAllRelease()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        CancelOpenCurrentItemMove();

        ((UIMessagePopUp)TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp, 0)).SetMassegePopUp(BPMessageType.kOkAndCancel,
                                                        LogicDataManager.Instance.StringBagStorage.GetString("character.ui.allrelease"),
                                                        LogicDataManager.Instance.StringBagStorage.GetString("character.ui.allrelease.message"),
                                                        LogicDataManager.Instance.StringBagStorage.GetString("common.ui.ok"),
                                                        LogicDataManager.Instance.StringBagStorage.GetString("character.ui.combine.cancel"),
                                                        string.Empty, true, () =>
        {
            DecorationData dData;

            // Releases every placed entry, meaning any entry whose Index is not -1. A DecoID
            // without data is skipped.
            for (int i = 0; i < ClientDataManager.Instance.DecoInfoList.Count; ++i)
            {
                if (ClientDataManager.Instance.DecoInfoList[i].Index != -1)
                {
                    LogicDataManager.Instance.DecorationDataStorage.DecorationDataDict.TryGetValue(ClientDataManager.Instance.DecoInfoList[i].DecoID, out dData);
                    if (dData != null)
                    {
                        ReleaseDecorationItem(dData);
                    }
                }
            }

            // Wallpaper and flooring get their default look back, and the list is then redrawn so
            // that each item shows its new state.
            PlacedDefalutDecoration(DecorationType.kWallpaper);
            PlacedDefalutDecoration(DecorationType.kFlooring);

            setDecorationItem(m_currentToggleType);
        }, null, null, MessageXButtonType.kCancel, false, null);
    }

    public void OnChangeSortToggle(bool isOn)
    {
        CancelOpenCurrentItemMove();

        // The arrow shows while the sort menu is closed and the option group shows while it is
        // open.
        m_sortArrowGo.SetActive(!isOn);
        m_sortGroupGo.SetActive(isOn);

        if (isOn)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
            for (int i = 0; i < m_sortCheckGos.Length; i++)
            {
                m_sortCheckGos[i].SetActive(false);
            }
            // Check marks are indexed by sort type minus 1: kCollected shows the first and
            // kCharacter the second.
            m_sortCheckGos[(int)m_currentSortDecoType - 1].SetActive(true);
        }
    }

    public void OnChangeCharacterSort(bool isOn)
    {
        m_sortFriendArrowGo.SetActive(!isOn);
        m_sortFriendGroupGo.SetActive(isOn);

        if (isOn)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
            for (int i = 0; i < m_sortCheckGos.Length; i++)
            {
                m_sortFriendCheckGos[i].SetActive(false);
            }
            // Friend sort check marks are indexed by the character sort type value minus 2.
            m_sortFriendCheckGos[(int)m_currentCharacterSortType - 2].SetActive(true);
        }
    }

    /// <summary>
    /// Comparison used by List.Sort for decoration lists. As a side effect, each comparison also
    /// sets the sort label text.
    /// </summary>
    private int isCompareSortDecoType(DecorationData dataA, DecorationData dataB)
    {
        switch (m_currentSortDecoType)
        {
            case SortDecoType.kCollected:
                {
                    m_textCurrentSortType.text = m_textSortColleted.GetComponent<StringBagElement>().GetString();
                    // Owned means the player has any DecoInfo with this DecoID, whether placed or
                    // not.
                    bool isOwnedA = (null != ClientDataManager.Instance.DecoInfoList.Find(x => x.DecoID == dataA.DecoID));
                    bool isOwnedB = (null != ClientDataManager.Instance.DecoInfoList.Find(x => x.DecoID == dataB.DecoID));

                    // Owned items come first, and within each group the order is ascending DecoID.
                    if (isOwnedA == true && isOwnedB == false)
                        return -1;
                    if (isOwnedA == false && isOwnedB == true)
                        return 1;

                    if (isOwnedA == true && isOwnedB == true)
                    {
                        return dataA.DecoID >= dataB.DecoID ? 1 : -1;
                    }

                    return dataA.DecoID >= dataB.DecoID ? 1 : -1;
                }
            case SortDecoType.kCharacter:
                {
                    m_textCurrentSortType.text = m_textCharacterType.GetComponent<StringBagElement>().GetString();
                    // Orders by ascending CharacterType, then by ascending DecoID.
                    if (dataA.CharacterType > dataB.CharacterType)
                        return 1;
                    if (dataA.CharacterType < dataB.CharacterType)
                        return -1;

                    return dataA.DecoID >= dataB.DecoID ? 1 : -1;
                }
            default:
                break;
        }
        return 1;
    }

    /// <summary>
    /// Hides the list while it is rebuilt and shows it again once the rows, scroll position and
    /// refresh are set.
    /// </summary>
    private void updateCharacterDataList()
    {
        m_uiCharacterList.gameObject.SetActive(false);

        if (m_uiCharacterDataList.Count != 0)
        {
            m_uiCharacterDataList.Clear();
        }

        m_chracterList.Sort(isCompareSortCharacterType);

        m_textCurrentFriendSortToggle.text = m_currentCharacterSortType == CharacterSortType.kGrade ? m_textFriendSortGrade.GetComponent<StringBagElement>().GetString() : m_textFriendSortType.GetComponent<StringBagElement>().GetString();

        // Rounds the row count up, so 7 characters give 3 rows.
        int totalRowCount = (m_chracterList.Count % 3) == 0 ? m_chracterList.Count / 3 : m_chracterList.Count / 3 + 1;

        int listIndex = 0;
        for (int y = 0; y < totalRowCount; y++)
        {
            List<CharacterData> tempDataList = new List<CharacterData>();

            for (int x = 0; x < 3; x++)
            {
                listIndex = y * 3 + x;

                if (listIndex < m_chracterList.Count)
                {
                    tempDataList.Add(m_chracterList[listIndex]);
                }
                else
                {
                    // Pads the last row with nulls so that every row holds exactly three slots; 7
                    // characters give a last row of one character and two nulls.
                    tempDataList.Add(null);
                }
            }

            m_uiCharacterDataList.Add(new UICharacterData(tempDataList, false, true));
        }


        m_uiCharacterList.SetScrollListData(m_uiCharacterDataList);
        m_uiCharacterList.UpdateCurrentMoved();
        m_uiCharacterList.SetScrollMove(0);
        m_uiCharacterList.RefreshFucnction();
        m_uiCharacterList.gameObject.SetActive(true);
    }

    private int isCompareSortCharacterType(CharacterData dataA, CharacterData dataB)
    {
        switch (m_currentCharacterSortType)
        {
            case CharacterSortType.kGrade:
                {
                    // Higher grade comes first. Within a grade, A goes after B when its ID is
                    // lower or equal, so IDs come out in descending order.
                    if (dataA.grade > dataB.grade)
                        return -1;
                    if (dataA.grade < dataB.grade)
                        return 1;

                    return dataA.ID <= dataB.ID ? 1 : -1;
                }
            case CharacterSortType.kType:
                {
                    // Ascending type, then descending ID, using the same tie rule as the grade
                    // sort.
                    if (dataA.type > dataB.type)
                        return 1;
                    if (dataA.type < dataB.type)
                        return -1;

                    return dataA.ID <= dataB.ID ? 1 : -1;
                }
            default:
                return 1;
        }
    }
    #endregion
    /// <summary>
    /// Button handler: plays the touch sound, then switches the character on or off.
    /// </summary>
    public void OnClickCharacterToggle(bool isOn)
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        OnChangeCharacterToggle(isOn);
    }

    public void OnChangeCharacterToggle(bool isOn)
    {
        // Turning the character on spawns the current character's prefab under the room anchor.
        // Turning it off destroys the instance that was last spawned.
        if (isOn)
        {
            CancelOpenCurrentItemMove();
            m_characterGo = SpriteManager.Instance.GetCharacterPrefab(ClientDataManager.Instance.CurrentCharacter.m_id);

            if (m_characterGo != null && m_decorationManager != null)
            {
                m_characterGo.transform.SetParent(m_decorationManager.CharacterTransform, false);
            }
        }
        else
        {
            Destroy(m_characterGo);
        }

        // Shows whichever button switches to the opposite state.
        m_buttonOffCharacter.SetActive(!isOn);
        m_buttonOnCharacter.SetActive(isOn);
    }
}
