using UnityEngine;
using PelbeLor.Library;
using ProtoBufClientData;

/// <summary>
/// One tile slot of the editor (the TileButton prefab): a cell of the main, over or under layer of
/// the stage board, a goal, a next block or a magic hat slot. A click puts the editor's current
/// tile into it by the rules of its panel. The tile info is the button's own copy.
/// </summary>
public class TileButton : MonoBehaviour
{
    public ProtoBufClientData.TileInfo m_tileInfo;
    public DefaultTileView m_tileView;

    private int m_row;
    private int m_col;
    private bool m_isBoardTile;
    private EditorPanelType m_panelType;

    public int Row { get { return m_row; } }
    public int Col { get { return m_col; } }
    public EditorPanelType PanelType { get { return m_panelType; } }

    /// <summary>
    /// Starts the slot empty. Board tiles (cells of the stage board) show nothing when empty, so
    /// the layers below show through; other slots show the blank tile.
    /// </summary>
    public void Initialzie(int row, int col, bool isBoardTile, EditorPanelType pType)
    {
        m_row = row;
        m_col = col;
        m_isBoardTile = isBoardTile;

        InitTileInfo(new ProtoBufClientData.TileInfo(0, 0, 0, 0), pType);
    }

    public void InitTileInfo(ProtoBufClientData.TileInfo tInfo, EditorPanelType pType)
    {
        m_panelType = pType;
        m_tileInfo = new ProtoBufClientData.TileInfo(tInfo.kind, tInfo.color, tInfo.count, tInfo.probability);

        UpdateView();
    }

    public void UpdateView()
    {
        TileKind kind = (TileKind)m_tileInfo.kind;
        TileSpriteManager spriteManager = TMonoSingleton<TileSpriteManager>.Instance;

        if (kind == TileKind.none)
        {
            m_tileView.SetSprite(m_isBoardTile ? null : spriteManager.TileBlank);
            m_tileView.SetOverlay(null);
        }
        else if (kind == TileKind.UnderlayerObject)
        {
            // An underlay object's colour and count are its size and sprite ids.
            m_tileView.SetSprite(spriteManager.GetUnderlayObjectSprite(m_tileInfo.color, m_tileInfo.count));
            m_tileView.SetOverlay(null);
        }
        else
        {
            m_tileView.SetSprite(spriteManager.GetBaseSprite(kind, (TileColorInfo)m_tileInfo.color, m_tileInfo.count));
            m_tileView.SetOverlay(m_tileInfo.count != 0 ? spriteManager.GetOverlaySprite(kind, (TileColorInfo)m_tileInfo.color, m_tileInfo.count) : null);

            if (kind == TileKind.normal_timebomb)
            {
                m_tileView.SetCountdownText(m_tileInfo.count, TileColorInfo.none);
            }
        }

        // Both ends of a conveyor belt portal pair wear the pair's colour.
        if (m_panelType == EditorPanelType.kUnderLayMainPanel)
        {
            m_tileView.SetColor(kind == TileKind.ConveyorBeltPortal
                ? TMonoSingleton<StageEditorConveyorPortalManager>.Instance.GetPortalColor(m_tileInfo.count / 10)
                : Color.white);
        }
    }

    /// <summary>
    /// Goals and next blocks refuse a kind and colour that another slot of the panel already has.
    /// Board cells go through the stage panel, which keeps multi tiles and conveyor portals whole.
    /// </summary>
    public void OnClick()
    {
        StageEditorManager editor = TMonoSingleton<StageEditorManager>.Instance;
        ProtoBufClientData.TileInfo currentTile = editor.CurrrentTileInfo;

        switch (m_panelType)
        {
            case EditorPanelType.kClearConditionPanel:
                if (editor.ClearCondition.HasClearCondition((TileKind)currentTile.kind, (TileColorInfo)currentTile.color, this))
                {
                    editor.PlayErrorSound();
                    return;
                }

                InitTileInfo(new ProtoBufClientData.TileInfo(currentTile.kind, currentTile.color, 0, 0), m_panelType);
                break;

            case EditorPanelType.kNextBlockPanel:
                if (editor.NextBlockPanel.HasNextBlock((TileKind)currentTile.kind, (TileColorInfo)currentTile.color, this))
                {
                    editor.PlayErrorSound();
                    return;
                }

                InitTileInfo(new ProtoBufClientData.TileInfo(currentTile.kind, currentTile.color, currentTile.count, m_tileInfo.probability), m_panelType);

                // The limit rows and the column popup show the next blocks' pictures.
                editor.NextLimitPanel.UpdatePanelInfo();
                editor.LineBlockPanel.UpdateLineTiles();
                break;

            case EditorPanelType.kMagicBoxPanel:
                InitTileInfo(new ProtoBufClientData.TileInfo(currentTile.kind, currentTile.color, currentTile.count, m_tileInfo.probability), m_panelType);
                break;

            default:
                editor.StageMain.SetBoardTile(this, currentTile);
                break;
        }
    }
}
