using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PelbeLor.Library;
using TMPro;

/// <summary>
/// The stage board of the editor (Canvas/StagePanel): three grids of TileButtons of Row x Col
/// cells, row-major (index row * Col + column), for the main layer (tiles), the over layer
/// (wrappers) and the under layer (underlays), plus a grid of portal cells, one toggle per column
/// that opens the column's spawn popup, the layer toggles and the row and column fields.
/// </summary>
public class EditorStageMainPanel : MonoBehaviour
{
    #region Field & Property
    private int m_row;
    private int m_col;
    public int Row { get { return m_row; } }
    public int Col { get { return m_col; } }

    private List<TileButton> m_mainTileButtonList;
    private List<TileButton> m_overTileButtonList;
    private List<TileButton> m_underTileButtonList;
    public List<TileButton> MainTileButtonList { get { return m_mainTileButtonList; } }
    public List<TileButton> OverTileButtonList { get { return m_overTileButtonList; } }
    public List<TileButton> UnderTileBUttonList { get { return m_underTileButtonList; } }

    private List<EditorPortalItem> m_portalItemList;

    // Big objects over several main cells, and the pictures under the underlays; both are kept
    // apart from the cell presets, as in the stage data.
    private List<ProtoBufClientData.MultiTile> m_multiTileList;
    private List<ProtoBufClientData.UnderlayObjectData> m_underlayObjectList;

    private Transform m_mainGrid;
    private Transform m_overGrid;
    private Transform m_underGrid;
    private Transform m_portalGrid;

    private List<Toggle> m_columnToggleList;

    private Toggle m_wrapperToggle;
    private Toggle m_underToggle;
    private Toggle m_underObjectToggle;

    private TMP_InputField m_rowInputField;
    private TMP_InputField m_colInputField;

    public bool IsWrapperOn { get { return m_wrapperToggle.isOn; } }
    public bool IsUnderOn { get { return m_underToggle.isOn; } }
    public bool IsUnderObjectOn { get { return m_underObjectToggle.isOn; } }
    #endregion

    public void Initialize()
    {
        m_mainTileButtonList = new List<TileButton>();
        m_overTileButtonList = new List<TileButton>();
        m_underTileButtonList = new List<TileButton>();
        m_portalItemList = new List<EditorPortalItem>();
        m_multiTileList = new List<ProtoBufClientData.MultiTile>();
        m_columnToggleList = new List<Toggle>();

        m_mainGrid = transform.FindChild("MainGrid");
        m_overGrid = transform.FindChild("OverGrid");
        m_underGrid = transform.FindChild("UnderGrid");
        m_portalGrid = transform.FindChild("PortalGrid");

        for (int i = 0; i < StageEditorManager.kMaxRowCol; i++)
        {
            int col = i;
            Toggle columnToggle = transform.FindChild("ColumnToggles/Toggle" + i).GetComponent<Toggle>();
            columnToggle.onValueChanged.AddListener(isOn => onChangeColumnToggle(col, isOn));
            m_columnToggleList.Add(columnToggle);
        }

        m_wrapperToggle = transform.FindChild("WrapperToggle").GetComponent<Toggle>();
        m_underToggle = transform.FindChild("UnderToggle").GetComponent<Toggle>();
        m_underObjectToggle = transform.FindChild("UnderObjectToggle").GetComponent<Toggle>();

        m_wrapperToggle.onValueChanged.AddListener(onChangeLayerToggle);
        m_underToggle.onValueChanged.AddListener(onChangeLayerToggle);
        m_underObjectToggle.onValueChanged.AddListener(onChangeLayerToggle);

        m_rowInputField = transform.FindChild("RowInputField").GetComponent<TMP_InputField>();
        m_colInputField = transform.FindChild("ColInputField").GetComponent<TMP_InputField>();

        m_portalGrid.gameObject.SetActive(false);
        onChangeLayerToggle(false);
    }

    #region Board
    /// <summary>
    /// Empties the board: every button and portal cell, and the portal and conveyor portal lists.
    /// </summary>
    public void ReSetStageMain()
    {
        // The conveyor list resets the under buttons' colours, so it goes before they do.
        TMonoSingleton<StageEditorManager>.Instance.ClearConveyorPortalItem();
        TMonoSingleton<StageEditorManager>.Instance.ClearPortalList();
        TMonoSingleton<StageEditorPortalManager>.Instance.ClearPortals();
        TMonoSingleton<StageEditorConveyorPortalManager>.Instance.ClearPortals();

        destroyButtons(m_mainTileButtonList);
        destroyButtons(m_overTileButtonList);
        destroyButtons(m_underTileButtonList);

        foreach (EditorPortalItem item in m_portalItemList)
        {
            Destroy(item.gameObject);
        }
        m_portalItemList.Clear();

        m_multiTileList.Clear();
        m_underlayObjectList = null;
    }

    /// <summary>
    /// Builds the board at the spec's size and shows its presets, multi tiles, portals and conveyor
    /// portals. A multi tile's cells show its life as their count.
    /// </summary>
    public void InitTiles(StageSpec sSpec)
    {
        StageEditorManager editor = TMonoSingleton<StageEditorManager>.Instance;

        buildBoard(sSpec.Row, sSpec.Column);

        for (int row = 0; row < m_row; row++)
        {
            for (int col = 0; col < m_col; col++)
            {
                int index = row * m_col + col;
                byte count;

                m_mainTileButtonList[index].InitTileInfo(sSpec.GetTileInfoForEditor(row, col), EditorPanelType.kStageMainPanel);

                TileKind wrapperKind = sSpec.GetTileWrapper(row, col, out count);
                m_overTileButtonList[index].InitTileInfo(new ProtoBufClientData.TileInfo((int)wrapperKind, 0, count, 0), EditorPanelType.kOverMainPanel);

                TileKind underlayKind = sSpec.GetTileUnderlay(row, col, out count);
                m_underTileButtonList[index].InitTileInfo(new ProtoBufClientData.TileInfo((int)underlayKind, 0, count, 0), EditorPanelType.kUnderLayMainPanel);

                if (underlayKind == TileKind.ConveyorBeltPortal)
                {
                    TMonoSingleton<StageEditorConveyorPortalManager>.Instance.AddPortalId(count / 10);
                    editor.AddConveyorPortalListItem(count / 10);
                }
            }
        }

        if (sSpec.MultiTiles != null)
        {
            foreach (ProtoBufClientData.MultiTile multiTile in sSpec.MultiTiles)
            {
                m_multiTileList.Add(copyMultiTile(multiTile));

                for (int row = multiTile.TopLeftRow; row <= multiTile.BottomRightRow; row++)
                {
                    for (int col = multiTile.TopLeftColumn; col <= multiTile.BottomRightColumn; col++)
                    {
                        TileButton button = m_mainTileButtonList[row * m_col + col];
                        button.InitTileInfo(new ProtoBufClientData.TileInfo(button.m_tileInfo.kind, button.m_tileInfo.color, (byte)multiTile.Count, 0), EditorPanelType.kStageMainPanel);
                    }
                }
            }
        }

        m_underlayObjectList = sSpec.UnderlayObjectDatas;

        if (sSpec.PortalList != null)
        {
            foreach (ProtoBufClientData.Portal portal in sSpec.PortalList)
            {
                ProtoBufClientData.Portal copy = new ProtoBufClientData.Portal();
                copy.ID = portal.ID;
                copy.Row = portal.Row;
                copy.Column = portal.Column;
                copy.PortalType = portal.PortalType;
                TMonoSingleton<StageEditorPortalManager>.Instance.EditorPortalList.Add(copy);

                m_portalItemList[portal.Row * m_col + portal.Column].SetPortalInfo(portal.Row, portal.Column, portal.ID, portal.PortalType);

                // A pair is listed once, by its Out end.
                if (portal.PortalType == ProtoBufClientData.Portal.Type.Out)
                {
                    editor.AddPortalList(portal.ID);
                }
            }
        }

        editor.OnPortalItem();
    }

    /// <summary>
    /// Writes the board into the spec. False when a portal pair or a conveyor portal pair is
    /// unfinished.
    /// </summary>
    public bool SaveMainStage(StageSpec sSpec)
    {
        foreach (ProtoBufClientData.Portal portal in TMonoSingleton<StageEditorPortalManager>.Instance.EditorPortalList)
        {
            if (!TMonoSingleton<StageEditorPortalManager>.Instance.EditorPortalList.Exists(x => x.ID == portal.ID && x.PortalType != portal.PortalType))
            {
                return false;
            }
        }

        if (TMonoSingleton<StageEditorConveyorPortalManager>.Instance.IsBatching)
        {
            return false;
        }

        writeBoard(sSpec, m_row, m_col);

        return true;
    }

    /// <summary>
    /// Called by a board button's click: puts the tile into that cell of the button's layer. A big
    /// object covers kBowlingPinSize x kBowlingPinSize cells from the cell; a conveyor belt portal
    /// is an end of the pair StartBatching opened.
    /// </summary>
    public void SetBoardTile(TileButton button, ProtoBufClientData.TileInfo tInfo)
    {
        ProtoBufClientData.TileInfo newInfo = new ProtoBufClientData.TileInfo(tInfo.kind, tInfo.color, tInfo.count, 0);

        if (button.PanelType == EditorPanelType.kStageMainPanel)
        {
            // A cell of a big object takes the whole object with it.
            removeMultiTileAt(button.Row, button.Col);

            if (Tile.IsMultiTile((TileKind)tInfo.kind))
            {
                addMultiTile(button.Row, button.Col, newInfo);
                return;
            }
        }
        else if (button.PanelType == EditorPanelType.kUnderLayMainPanel && tInfo.kind == (int)TileKind.ConveyorBeltPortal)
        {
            placeConveyorPortal(button, newInfo);
            return;
        }

        button.InitTileInfo(newInfo, button.PanelType);
    }

    /// <summary>
    /// Puts the editor's current tile into every cell of the layer. Big objects and conveyor
    /// portals are placed cell by cell only.
    /// </summary>
    public void FillTileList(EditorPanelType panelType)
    {
        StageEditorManager editor = TMonoSingleton<StageEditorManager>.Instance;
        ProtoBufClientData.TileInfo tInfo = editor.CurrrentTileInfo;

        if (Tile.IsMultiTile((TileKind)tInfo.kind) || tInfo.kind == (int)TileKind.ConveyorBeltPortal)
        {
            editor.PlayErrorSound();
            return;
        }

        if (panelType == EditorPanelType.kStageMainPanel)
        {
            m_multiTileList.Clear();
        }
        else if (panelType == EditorPanelType.kUnderLayMainPanel)
        {
            editor.ClearConveyorPortalItem();
            TMonoSingleton<StageEditorConveyorPortalManager>.Instance.ClearPortals();
        }

        foreach (TileButton button in getButtonList(panelType))
        {
            button.InitTileInfo(new ProtoBufClientData.TileInfo(tInfo.kind, tInfo.color, tInfo.count, 0), panelType);
        }
    }

    /// <summary>
    /// Called by the row and column fields when their edit ends: rebuilds the board at the new
    /// size (1 to kMaxRowCol), keeping the cells, portals and objects that still fit.
    /// </summary>
    public void OnEndEditSize(string value)
    {
        int row = Mathf.Clamp(int.Parse(m_rowInputField.text), 1, StageEditorManager.kMaxRowCol);
        int col = Mathf.Clamp(int.Parse(m_colInputField.text), 1, StageEditorManager.kMaxRowCol);

        if (row == m_row && col == m_col)
        {
            return;
        }

        StageSpec resizedSpec = new StageSpec(new ProtoBufClientData.StageSpec());
        writeBoard(resizedSpec, row, col);

        ReSetStageMain();
        InitTiles(resizedSpec);
    }
    #endregion

    #region Toggles & Portals
    /// <summary>
    /// Closes the column spawn popup and turns every column toggle off.
    /// </summary>
    public void DisableToggles()
    {
        EditorLineBlockPopUp popUp = TMonoSingleton<StageEditorManager>.Instance.LineBlockPanel;

        if (popUp.gameObject.activeSelf)
        {
            popUp.CloseByToggle();
        }

        foreach (Toggle columnToggle in m_columnToggleList)
        {
            columnToggle.isOn = false;
        }
    }

    /// <summary>
    /// Shows or hides the portal cells, a frame later so the click that asked is over.
    /// </summary>
    public IEnumerator ActivePortal(bool isActive)
    {
        yield return null;

        m_portalGrid.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Shows the under layer for placing conveyor portals, or gives it back to its layer toggles,
    /// a frame later so the click that asked is over.
    /// </summary>
    public IEnumerator ActiveUnderLay(bool isActive)
    {
        yield return null;

        m_underGrid.gameObject.SetActive(isActive || IsUnderOn || IsUnderObjectOn);
    }

    /// <summary>
    /// Hides both ends of a deleted portal pair.
    /// </summary>
    public void DisablePortalItem(int portalId)
    {
        foreach (EditorPortalItem item in m_portalItemList)
        {
            if (item.m_InId == portalId)
            {
                item.DisableItem(ProtoBufClientData.Portal.Type.In);
            }

            if (item.m_OutId == portalId)
            {
                item.DisableItem(ProtoBufClientData.Portal.Type.Out);
            }
        }
    }

    public void ResetUnderlayViewColor()
    {
        foreach (TileButton button in m_underTileButtonList)
        {
            button.m_tileView.SetColor(Color.white);
        }
    }

    public void SetInputfieldNavi()
    {
        TMonoSingleton<StageEditorManager>.Instance.InputFieldNavi.AddSelectTablList(m_rowInputField.gameObject);
        TMonoSingleton<StageEditorManager>.Instance.InputFieldNavi.AddSelectTablList(m_colInputField.gameObject);
    }
    #endregion

    #region Private Method
    private void buildBoard(int row, int col)
    {
        m_row = row;
        m_col = col;

        m_rowInputField.text = m_row.ToString();
        m_colInputField.text = m_col.ToString();

        m_mainGrid.GetComponent<GridLayoutGroup>().constraintCount = m_col;
        m_overGrid.GetComponent<GridLayoutGroup>().constraintCount = m_col;
        m_underGrid.GetComponent<GridLayoutGroup>().constraintCount = m_col;
        m_portalGrid.GetComponent<GridLayoutGroup>().constraintCount = m_col;

        EditorPrefabBox prefabBox = FindObjectOfType<EditorPrefabBox>();

        for (int r = 0; r < m_row; r++)
        {
            for (int c = 0; c < m_col; c++)
            {
                m_mainTileButtonList.Add(createTileButton(prefabBox, m_mainGrid, r, c, EditorPanelType.kStageMainPanel));
                m_overTileButtonList.Add(createTileButton(prefabBox, m_overGrid, r, c, EditorPanelType.kOverMainPanel));
                m_underTileButtonList.Add(createTileButton(prefabBox, m_underGrid, r, c, EditorPanelType.kUnderLayMainPanel));

                GameObject portalObject = Instantiate(prefabBox.EditorPortalItem);
                portalObject.name = string.Format("PortalItem{0}_{1}", r, c);
                portalObject.transform.SetParent(m_portalGrid, false);
                EditorPortalItem portalItem = portalObject.GetComponent<EditorPortalItem>();
                portalItem.Initialize();
                portalItem.SetPortalInfo(r, c);
                m_portalItemList.Add(portalItem);
            }
        }

        for (int i = 0; i < m_columnToggleList.Count; i++)
        {
            m_columnToggleList[i].gameObject.SetActive(i < m_col);
        }
    }

    private TileButton createTileButton(EditorPrefabBox prefabBox, Transform grid, int row, int col, EditorPanelType pType)
    {
        GameObject buttonObject = Instantiate(prefabBox.TileButton);
        buttonObject.name = string.Format("TileButton{0}_{1}", row, col);
        buttonObject.transform.SetParent(grid, false);
        buttonObject.transform.localScale = new Vector3(StageEditorManager.kButtonScaleValue, StageEditorManager.kButtonScaleValue, 1.0f);

        TileButton button = buttonObject.GetComponent<TileButton>();
        button.Initialzie(row, col, true, pType);

        return button;
    }

    private void destroyButtons(List<TileButton> buttonList)
    {
        foreach (TileButton button in buttonList)
        {
            Destroy(button.gameObject);
        }
        buttonList.Clear();
    }

    private List<TileButton> getButtonList(EditorPanelType panelType)
    {
        if (panelType == EditorPanelType.kOverMainPanel)
        {
            return m_overTileButtonList;
        }
        else if (panelType == EditorPanelType.kUnderLayMainPanel)
        {
            return m_underTileButtonList;
        }

        return m_mainTileButtonList;
    }

    /// <summary>
    /// Writes a board of row x col cells from the buttons (cells past the current board are empty)
    /// with the multi tiles, underlay objects and portal pairs that lie inside it. Multi tiles are
    /// numbered from 1 in list order.
    /// </summary>
    private void writeBoard(StageSpec sSpec, int row, int col)
    {
        int size = row * col;

        byte[] kindPreset = new byte[size];
        byte[] colorPreset = new byte[size];
        byte[] countPreset = new byte[size];
        byte[] wrapperPreset = new byte[size];
        byte[] wrapperCountPreset = new byte[size];
        byte[] underlayPreset = new byte[size];
        byte[] underlayCountPreset = new byte[size];

        for (int r = 0; r < row && r < m_row; r++)
        {
            for (int c = 0; c < col && c < m_col; c++)
            {
                int index = r * col + c;
                int buttonIndex = r * m_col + c;

                ProtoBufClientData.TileInfo mainInfo = m_mainTileButtonList[buttonIndex].m_tileInfo;
                kindPreset[index] = (byte)mainInfo.kind;
                colorPreset[index] = (byte)mainInfo.color;
                countPreset[index] = mainInfo.count;

                wrapperPreset[index] = (byte)m_overTileButtonList[buttonIndex].m_tileInfo.kind;
                wrapperCountPreset[index] = m_overTileButtonList[buttonIndex].m_tileInfo.count;

                underlayPreset[index] = (byte)m_underTileButtonList[buttonIndex].m_tileInfo.kind;
                underlayCountPreset[index] = m_underTileButtonList[buttonIndex].m_tileInfo.count;
            }
        }

        sSpec.Row = row;
        sSpec.Column = col;
        sSpec.TileKindPreset = kindPreset;
        sSpec.TileColorPreset = colorPreset;
        sSpec.TileCountPreset = countPreset;
        sSpec.TileWrapperPreset = wrapperPreset;
        sSpec.TileWrapperCountPreset = wrapperCountPreset;
        sSpec.TileUnderlayPreset = underlayPreset;
        sSpec.TileUnderlayCountPreset = underlayCountPreset;

        List<ProtoBufClientData.MultiTile> multiTiles = null;
        foreach (ProtoBufClientData.MultiTile multiTile in m_multiTileList)
        {
            if (multiTile.BottomRightRow < row && multiTile.BottomRightColumn < col)
            {
                if (multiTiles == null)
                {
                    multiTiles = new List<ProtoBufClientData.MultiTile>();
                }

                ProtoBufClientData.MultiTile copy = copyMultiTile(multiTile);
                copy.ID = multiTiles.Count + 1;
                multiTiles.Add(copy);
            }
        }
        sSpec.MultiTiles = multiTiles;

        if (m_underlayObjectList != null)
        {
            sSpec.UnderlayObjectDatas = m_underlayObjectList.FindAll(x => x.BottomRightRow < row && x.BottomRightColumn < col);
        }

        List<ProtoBufClientData.Portal> portals = TMonoSingleton<StageEditorPortalManager>.Instance.EditorPortalList.FindAll(x => x.Row < row && x.Column < col);
        // A pair with an end cut off goes as a whole.
        portals.RemoveAll(x => !portals.Exists(y => y.ID == x.ID && y.PortalType != x.PortalType));
        sSpec.PortalList = portals.ConvertAll(x =>
        {
            ProtoBufClientData.Portal copy = new ProtoBufClientData.Portal();
            copy.ID = x.ID;
            copy.Row = x.Row;
            copy.Column = x.Column;
            copy.PortalType = x.PortalType;
            return copy;
        });
    }

    private ProtoBufClientData.MultiTile copyMultiTile(ProtoBufClientData.MultiTile multiTile)
    {
        ProtoBufClientData.MultiTile copy = new ProtoBufClientData.MultiTile();
        copy.ID = multiTile.ID;
        copy.Count = multiTile.Count;
        copy.TopLeftRow = multiTile.TopLeftRow;
        copy.TopLeftColumn = multiTile.TopLeftColumn;
        copy.BottomRightRow = multiTile.BottomRightRow;
        copy.BottomRightColumn = multiTile.BottomRightColumn;
        return copy;
    }

    /// <summary>
    /// Places a big object with its top-left cell here; its life is the tile's count. Refused when
    /// it would reach past the board.
    /// </summary>
    private void addMultiTile(int row, int col, ProtoBufClientData.TileInfo tInfo)
    {
        int size = StageEditorManager.kBowlingPinSize;

        if (row + size > m_row || col + size > m_col)
        {
            TMonoSingleton<StageEditorManager>.Instance.PlayErrorSound();
            return;
        }

        for (int r = row; r < row + size; r++)
        {
            for (int c = col; c < col + size; c++)
            {
                removeMultiTileAt(r, c);
            }
        }

        ProtoBufClientData.MultiTile multiTile = new ProtoBufClientData.MultiTile();
        multiTile.Count = tInfo.count;
        multiTile.TopLeftRow = row;
        multiTile.TopLeftColumn = col;
        multiTile.BottomRightRow = row + size - 1;
        multiTile.BottomRightColumn = col + size - 1;
        m_multiTileList.Add(multiTile);

        for (int r = row; r < row + size; r++)
        {
            for (int c = col; c < col + size; c++)
            {
                m_mainTileButtonList[r * m_col + c].InitTileInfo(tInfo, EditorPanelType.kStageMainPanel);
            }
        }
    }

    /// <summary>
    /// Removes the big object covering the cell, if any, and empties all its cells.
    /// </summary>
    private void removeMultiTileAt(int row, int col)
    {
        ProtoBufClientData.MultiTile multiTile = m_multiTileList.Find(x =>
            x.TopLeftRow <= row && row <= x.BottomRightRow && x.TopLeftColumn <= col && col <= x.BottomRightColumn);

        if (multiTile == null)
        {
            return;
        }

        m_multiTileList.Remove(multiTile);

        for (int r = multiTile.TopLeftRow; r <= multiTile.BottomRightRow; r++)
        {
            for (int c = multiTile.TopLeftColumn; c <= multiTile.BottomRightColumn; c++)
            {
                m_mainTileButtonList[r * m_col + c].InitTileInfo(new ProtoBufClientData.TileInfo(0, 0, 0, 0), EditorPanelType.kStageMainPanel);
            }
        }
    }

    /// <summary>
    /// One end of the conveyor portal pair being placed: its count is the pair id * 10 + the side
    /// the tile's count gives. The second end lists the pair and gives the under layer back.
    /// </summary>
    private void placeConveyorPortal(TileButton button, ProtoBufClientData.TileInfo tInfo)
    {
        StageEditorManager editor = TMonoSingleton<StageEditorManager>.Instance;
        StageEditorConveyorPortalManager conveyorPortalManager = TMonoSingleton<StageEditorConveyorPortalManager>.Instance;

        int placedCount = conveyorPortalManager.AddPortal();

        if (placedCount == -1)
        {
            editor.PlayErrorSound();
            return;
        }

        button.InitTileInfo(new ProtoBufClientData.TileInfo(tInfo.kind, 0, (byte)(conveyorPortalManager.CurrentPortalId * 10 + tInfo.count), 0), EditorPanelType.kUnderLayMainPanel);

        if (placedCount == 1)
        {
            editor.SetPortalWarnning("2", true);
        }
        else
        {
            editor.SetPortalWarnning(string.Empty, false);
            editor.AddConveyorPortalListItem(conveyorPortalManager.CurrentPortalId);
            StartCoroutine(ActiveUnderLay(false));
        }
    }

    private void onChangeLayerToggle(bool isOn)
    {
        m_overGrid.gameObject.SetActive(IsWrapperOn);
        m_underGrid.gameObject.SetActive(IsUnderOn || IsUnderObjectOn);
    }

    /// <summary>
    /// One column's spawn popup at a time. Closing needs at least one block left allowed, or the
    /// toggle stays on.
    /// </summary>
    private void onChangeColumnToggle(int col, bool isOn)
    {
        EditorLineBlockPopUp popUp = TMonoSingleton<StageEditorManager>.Instance.LineBlockPanel;

        if (isOn)
        {
            for (int i = 0; i < m_columnToggleList.Count; i++)
            {
                if (i != col && m_columnToggleList[i].isOn)
                {
                    m_columnToggleList[i].isOn = false;
                }
            }

            popUp.Open(col, m_columnToggleList[col].transform.localPosition);
        }
        else if (popUp.gameObject.activeSelf)
        {
            if (popUp.CloseCheck())
            {
                popUp.CloseByToggle();
            }
            else
            {
                TMonoSingleton<StageEditorManager>.Instance.PlayErrorSound();
                m_columnToggleList[col].isOn = true;
            }
        }
    }
    #endregion
}
