/*
 * Holds the timing constants and per-stage state of the board manager, and runs its conveyor
 * belts. InitializeConveyorBelt builds the belts once from the board's underlays. It links them,
 * trims the start list down to chain heads, records one end per remaining start in the same order,
 * then creates the portal objects. ConveyorBeltMovementProcess and its reverse twin are coroutines
 * that shift the tile on each belt cell one step along the chain (forward via m_nextUnderlay,
 * reverse via m_prevUnderlay). They push the tile at the far end off the belt, wait for the
 * tweens, refill and spawn the board, and finally await ToyMatchProcess. Every walk here relies on
 * the underlays' shared m_alreadyChecked flags, so UncheckUnderlays has to run before each walk
 * starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElneFen.Logic;
using DG.Tweening;
using ProtoBufClientData;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.UI;

public partial class GameManager : TMonoSingleton<GameManager>
{	
    #region Constant

    public const int kStarMaxNum = 3;		// 별 최대 개수
    public const int kInGameItemMax = 5;    // 인 게임에서 사용 가능한 최대 수
    public const int kTileColorMax = 6;

    private const float StartItemMakingDelay = 0.5f;
    
    private const float AfterSpawnDelay = 0f;
    
    private const float ToyMatchDelay = 0.35f; // 블록 스폰 시작 직후 성냥공장 검사까지의 딜레이
    private const float FinalMatchSpawnDelay = 0.35f;    // 성냥공장 검사 후 블록 스폰 직전까지의 딜레이
    
    private const float ShufflePreDelay = 0.3f;
    private const float RemainMoveToItemDelay = 0.3f;
    
    private const float SuperCubeDelayPerLine = 0.14f; // 블록 간의 딜레이
    private const float SuperCubeEffectFullTime = 3.75f;

    private const float ConveyorBeltPreDelay = 0.5f;    // 컨베이어벨트 움직이기 전 딜레이
    /// <summary>
    /// Used both as the DOLocalMove duration of every belt step and as the single wait after all
    /// belts have moved, so the wait always covers the tweens; change it in one place only.
    /// </summary>
    private const float ConveyorBeltPostDelay = 0.75f;  // 컨베이어벨트 옮긴 횟수 - 1 * 0.75

    // 아이템
    private const float ItemCreationTime = 0.2f;        // 아이템 생성 시간

    // 블록 생성
    private const float TileDestroyDelay = 0.2f;      // 블록 소멸 이후 블록 생성까지의 딜레이

    private const float MergeObjectPreDelay = 0.2f;
    private const float MergeObjectMergeTime = 0.2f;

	private const float IngameItemRandomBoxEffectPreDelay = 0.87f;
    private const float IngameItemMirrorBallEffectPreDelay = 0.8f;
    private const float IngameItemMagicHatEffectPreDelay = 0.8f;
    private const float IngameItemColorClearPreDelay = 0.9f;
    private const float IngameItemColorClearPostDelay = 1f;

	private const float IngameItemHammerEffectPreDelay = 0.87f;	

    private const float BombMissileDelay = 0.2f;

    public const float SkillUseDelay = 2.15f;
    public const float SkillShootTime = 0.5f;
    
    private const float CharacterBonusShowDelay = 1.18f;
    private const float CharacterBonusAnimationTime = 2.4f;

    public const int MoveAlertNum = 5;

    #endregion

    #region ConveyorBelt

    /// <summary>
    /// After InitializeConveyorBelt this holds only chain heads; forward movement starts at each
    /// entry and follows m_nextUnderlay.
    /// </summary>
    public List<TileUnderlay> m_conveyorBeltStartPosition = new List<TileUnderlay>();
    /// <summary>
    /// Filled by GetConveyorBeltEndPosition with one entry per start, in the same order; reverse
    /// movement starts here and follows m_prevUnderlay. Both lists are cleared only in
    /// MakeConveyorBeltLink, so calling GetConveyorBeltEndPosition on its own would append
    /// duplicates.
    /// </summary>
    public List<TileUnderlay> m_conveyorBeltEndPosition = new List<TileUnderlay>();
    GameObject m_conveyorBeltPortals;

    #endregion

    #region StagePlayerSetting
    
    protected bool m_switchOn = false;

    #endregion

    #region CurrentGameStage
    
    private GameState m_gameState;
    public ClearConditionChecker m_clearConditionChecker;
    private StageSpec m_currentStageSpec;
    private ElneFen.Logic.GameConstantsData m_gameConstData;
    
    // Managers
    public TileBoard m_tileBoard;
    public TileBackground m_tileBackground;

    public TileBoardView m_tileBoardView;
    public TileBackgroundView m_tileBackgroundView;
    public TileWrapperBoardView m_tileWrapperBoardView;
	public TileUnderlayBoardView m_tileUnderlayBoardView;
    public UnderlayObjectBoardView m_underlayObjectBoardView;

    protected bool m_inputable = false;
    protected bool m_iceTileCreatedByMagicHat = false;

    public float m_hintTime = 4.4f;
    private float m_elapsedTime = 0f;

    public List<Tile> m_animatingTile = new List<Tile>();
    
    // Score
    protected int m_currentScore = 0;
    
    // 인게임 아이템 사용 중복 방지
    public bool m_useStartItemMissile = false;
    public bool m_useStartItemBomb = false;
    public bool m_useStartItemColorCube = false;
    
    // 인게임 아이템 사용되었음을 저장할 """전역 변수"""
    public IngameItemType m_currentIngameItem;
    public Tile m_colorChangeTarget = null;

    // Star
    protected int m_currentStarRate = 0;

    // 게임 분석용 정보
    public int m_remainMovesForAnalytics = 0;

	// Portal List
	private List<GameObject> m_portalList;
	
	// Tile board initialize retry prob
	private TileSpawnChecker m_tileSpawnChecker;
    public Dictionary<int, MultiTile> m_multiTileDict = new Dictionary<int, MultiTile>();

    // AddMove
    public int m_addMoveCount = 0;                // 무브 추가한 횟수

    // Shuffle
    protected bool m_shuffleFailed = false;

    public Dictionary<int, UnderlayObject> m_underlayObjectDict = new Dictionary<int, UnderlayObject>();

   	// Play Duration
    public float m_gameStartTime;

    // Item Usage
    public int m_oneClearItemUseCount = 0;
    public int m_colorClearItemUseCount = 0;
    public int m_colorChangerItemUseCount = 0;
    public int m_shuffleItemUseCount = 0;
    public int m_itemCreateUseCount = 0;

    // 타일 보드 초기화 확률
    public bool m_needTileBoardInitializeRetryProbReset = false;
    public int m_tileBoardInitializeRetryProbabMax = 0;
    public int m_tileBoardInitializeRetryProbCurrent = 0;

    // ====== View ======
    public Animator m_characterAnimator;
    private UICurrency m_uiCurrency;
    private Animator m_tileBoardPivotAnimator;
    
    // ====== ETC ======
    public static readonly int MinimumItemCount = 5;

    #endregion

    #region ForServer
    // Remain Move Score
    private int m_currentUsedMoveCountForServer;
    
    // Skill
    private int m_currentSkillUseCountForServer = 0;
    
    // Portal
    private PortalManager m_portalManager;
    #endregion
    
    // Stage Bonus Score
    public int m_currentStageBonusScore = 0;
    
    #region Constant - Bonus Depreciation

    // SuperCube 
    public static readonly int MissileMinCount = 5;
    public static readonly int MissileMaxCount = 6;
    public static readonly int BombMinCount = 7;
    public static readonly int BombMaxCount = 8;
    public static readonly int ColorCubeMinCount = 9;
    
    public static readonly int MissileSpeed = 1000;                // 미사일 진행 속도

	#endregion
    
    #region Method - Bonus Depreciation

    // 컨베이어벨트가 끝나는 포지션을 검사
    public void InitializeConveyorBelt()
    {
        // Order matters: links and the raw start list must exist before they can be pruned.
        MakeConveyorBeltLink();
        VerificationConveyorBeltStartPosition();
        // Ends are derived from the pruned start list, so this must follow the verification step.
        GetConveyorBeltEndPosition();
        MakeConveyorBeltPortalGameObject();
    }

    private void MakeConveyorBeltLink()
    {
        // Both lists are emptied here, so running InitializeConveyorBelt again rebuilds them
        // instead of appending to the old ones.
        m_conveyorBeltStartPosition.Clear();
        m_conveyorBeltEndPosition.Clear();

        foreach (TileUnderlay tileUnderlay in m_tileBoard.m_tileUnderlays)
        {
            if (tileUnderlay == null)
                continue;

            // Only the ConveyorBelt kind is handed to FindNextUnderlay from this loop;
            // ConveyorBeltPortal underlays are never a starting point here.
            if (tileUnderlay.m_kind != TileKind.ConveyorBelt)
                continue;

            // The list starts empty, so this skip only takes effect for underlays that enter the
            // start list while this loop is running; FindNextUnderlay is handed the list.
            if (m_conveyorBeltStartPosition.Contains(tileUnderlay))
                continue;
            
            tileUnderlay.FindNextUnderlay(m_tileBoard, m_conveyorBeltStartPosition);
        }
    }

    /// <summary>
    /// Drops every start that another start's chain runs into, so only the heads of chains remain.
    /// </summary>
    private void VerificationConveyorBeltStartPosition()
    {
        // Starts to drop are collected first and removed after the scan, because removing from
        // m_conveyorBeltStartPosition inside its own foreach would throw.
        var duplicateList = new List<TileUnderlay>();

        foreach (TileUnderlay startPositioin in m_conveyorBeltStartPosition)
        {
            // Flags are reset before each start so every chain is traced independently; within one
            // walk the flag stops a closed loop from being followed forever.
            m_tileBoard.UncheckUnderlays();
            var tempStartPosition = startPositioin;
            while (tempStartPosition.m_nextUnderlay != null &&
                   tempStartPosition.m_nextUnderlay.m_alreadyChecked == false)
            {
                // Example: starts [A, C] with chain A→B→C→D. The walk from A reaches C, which is
                // itself a start, so C is marked and later removed, leaving [A].
                if (m_conveyorBeltStartPosition.Contains(tempStartPosition.m_nextUnderlay))
                {
                    duplicateList.Add(tempStartPosition.m_nextUnderlay);
                    break;
                }

                tempStartPosition.m_alreadyChecked = true;
                tempStartPosition = tempStartPosition.m_nextUnderlay;
            }
        }

        if (duplicateList.Count > 0)
        {
            m_conveyorBeltStartPosition.RemoveAll(x => duplicateList.Contains(x));
        }
    }

    /// <summary>
    /// Appends one end per start, in start order, to m_conveyorBeltEndPosition.
    /// </summary>
    private void GetConveyorBeltEndPosition()
    {
        m_tileBoard.UncheckUnderlays();

        foreach (TileUnderlay startPoint in m_conveyorBeltStartPosition)
        {
            // With no predecessor the chain is open, so its end is found by walking to the tail.
            if (startPoint.m_prevUnderlay == null)
            {
                var tempStartPoint = startPoint;
                // Stops at the last underlay, whose m_nextUnderlay is null, or at the first one
                // already flagged on this walk.
                while (tempStartPoint.m_nextUnderlay != null && tempStartPoint.m_alreadyChecked == false)
                {
                    tempStartPoint.m_alreadyChecked = true;
                    tempStartPoint = tempStartPoint.m_nextUnderlay;
                }
                // Flags are reset after each walk so the next start's walk is not cut short by
                // this one.
                m_tileBoard.UncheckUnderlays();
                m_conveyorBeltEndPosition.Add(tempStartPoint);
            }
            else
            {
                // A start that has a predecessor ends at the underlay just before it, so the
                // reverse pass begins there.
                m_conveyorBeltEndPosition.Add(startPoint.m_prevUnderlay);
            }
        }
    }

    /// <summary>
    /// Shifts the tile on each belt cell one step toward m_nextUnderlay, pushes the last one off
    /// the belt, then refills the board and runs the match check.
    /// </summary>
    public IEnumerator ConveyorBeltMovementProcess()
    {
        // With no belts, nothing is delayed or refilled.
        if (m_conveyorBeltStartPosition.Count == 0)
            yield break;
        
        yield return Yielders.WaitForSeconds(ConveyorBeltPreDelay);

        // The flags are cleared once for all belts, not once per belt. An underlay moved by an
        // earlier belt therefore also stops any later belt that reaches it, so no cell is shifted
        // twice in one pass.
        m_tileBoard.UncheckUnderlays();

        foreach (var t in m_conveyorBeltStartPosition)
        {
            var currentTileUnderlay = t;
            var nextUnderlay = currentTileUnderlay.m_nextUnderlay;
			// The head's tile is lifted off the board so its cell is empty; each loop step then
			// writes the carried tile into the following cell.
			var currentTile = m_tileBoard.GetTileAt(currentTileUnderlay.m_row, currentTileUnderlay.m_column);

			if (currentTile != null)
				m_tileBoard.RemoveTile(currentTile.m_row, currentTile.m_column);

            // Ends at the tail (nextUnderlay null) or at an underlay already moved this pass. A
            // loop returning to its own head stops here, because the head is flagged on the first
            // iteration.
            while (nextUnderlay != null && nextUnderlay.m_alreadyChecked == false)
            {
                Sprite _moveInSprite = null;
                Sprite _moveOutSprite = null;

                // Portal cells swap in fake sprites so a tile appears to vanish into one portal
                // and come out of the linked one.
                if (currentTileUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                {
                    if (currentTileUnderlay.m_prevUnderlay != null &&
                        currentTileUnderlay.m_prevUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        // At this point the cell holds the tile written into it by the previous
                        // step, so this is the tile arriving from the previous portal, shown as
                        // the move-in sprite.
                        var prevTile = m_tileBoard.GetTileAt(currentTileUnderlay.m_row, currentTileUnderlay.m_column);
                        if (prevTile != null)
                        {
                            _moveInSprite = prevTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                    else if (currentTileUnderlay.m_nextUnderlay != null &&
                        currentTileUnderlay.m_nextUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        if (currentTile != null)
                        {
                            // Here the carried tile is about to leave toward the next portal, so
                            // its sprite is shown as the move-out sprite.
                            _moveOutSprite = currentTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                }

                currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().Action();

                // Flagging stops this underlay from being shifted again by a later belt or by a
                // loop that comes back to it.
                currentTileUnderlay.m_alreadyChecked = true;

                // The occupant of the next cell is read before SetTileAt overwrites that cell, so
                // it can be carried on in the next step.
                var nextTile = m_tileBoard.GetTileAt(nextUnderlay.m_row, nextUnderlay.m_column);

                if (currentTile != null)
                {
                    currentTile.m_row = nextUnderlay.m_row;
                    currentTile.m_column = nextUnderlay.m_column;

                    if (currentTileUnderlay.m_kind == TileKind.ConveyorBeltPortal &&
                        nextUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        // Between two portals the tile is hidden for the length of the tween, so
                        // it is not seen sliding across the gap.
                        currentTile.m_linkedGameObject.GetComponent<DefaultTileView>().HideSprite(ConveyorBeltPostDelay);
                    }
                    
                    currentTile.m_linkedGameObject.transform.DOLocalMove(
                        nextUnderlay.m_linkedGameObject.transform.localPosition, ConveyorBeltPostDelay
                    ).SetEase(Ease.Linear);

                    var currentTileView = currentTile.m_linkedGameObject.GetComponent<TileView>();
                    // The view's row and column are kept equal to the model's after each move.
                    currentTileView.column = currentTile.m_column;
                    currentTileView.row = currentTile.m_row;
                }

                
                // This also runs when currentTile is null, so an empty cell is moved forward along
                // the belt just like a tile.
                m_tileBoard.SetTileAt(currentTile, nextUnderlay.m_row, nextUnderlay.m_column);

                currentTileUnderlay = nextUnderlay;
                nextUnderlay = currentTileUnderlay.m_nextUnderlay;
                // The tile that sat in the next cell becomes the one carried in the next
                // iteration.
                currentTile = nextTile;
            }

            // The walk stopped at an already-flagged underlay, not at the tail, so the carried
            // tile may either drop into that cell or be lost.
            if (nextUnderlay != null)
            {
                Sprite _moveInSprite = null;
                Sprite _moveOutSprite = null;

                if (currentTileUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                {
                    if (currentTileUnderlay.m_prevUnderlay != null &&
                        currentTileUnderlay.m_prevUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        var prevTile = m_tileBoard.GetTileAt(currentTileUnderlay.m_row, currentTileUnderlay.m_column);
                        if (prevTile != null)
                        {
                            _moveInSprite = prevTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                    else if (currentTileUnderlay.m_nextUnderlay != null &&
                        currentTileUnderlay.m_nextUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        if (currentTile != null)
                        {
                            _moveOutSprite = currentTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                }

                // If that cell holds a tile whose own coordinates equal the cell, the carried tile
                // is destroyed and removed from TileSpawnChecker's counts. Otherwise it moves in.
                // For a loop whose head was emptied at the start, this lets the last tile wrap
                // into the head.
                var tempTile = m_tileBoard.GetTileAt(nextUnderlay.m_row, nextUnderlay.m_column);
                if (tempTile != null && tempTile.m_row == nextUnderlay.m_row &&
                    tempTile.m_column == nextUnderlay.m_column)
                {
                    if (currentTile != null)
                    {
                        TileSpawnChecker.RemoveOnBoard(currentTile.m_kind, currentTile.m_colorInfo);
                        currentTile.DestroyImmediately();
                    }
                }
                else
                {
                    if (currentTile != null)
                    {
                        currentTile.m_row = nextUnderlay.m_row;
                        currentTile.m_column = nextUnderlay.m_column;
                        
                        currentTile.m_linkedGameObject.transform.DOLocalMove(
                            nextUnderlay.m_linkedGameObject.transform.localPosition, ConveyorBeltPostDelay
                        ).SetEase(Ease.Linear);

                        var currentTileView = currentTile.m_linkedGameObject.GetComponent<TileView>();
                        currentTileView.column = currentTile.m_column;
                        currentTileView.row = currentTile.m_row;
                    }
                    // As on the main path, an empty value is also written into the cell.
                    m_tileBoard.SetTileAt(currentTile, nextUnderlay.m_row, nextUnderlay.m_column);
                }

                currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().Action();
            }
            else
            {
                // Tail of an open belt: the tile on the last cell is pushed one step past the belt
                // in a direction chosen by the underlay's m_count.
                currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().Action();

                // when end belt, move forwardf.
                if (currentTile != null) {
                    // Both stay -1 when m_count is none of the listed values, and that pair is
                    // still passed to IsValidTileLocation.
                    int targetRow = -1;
                    int targetColumn = -1;
                    // Example: a tail with m_count 2 at row 4, column 3 targets row 3, column 3;
                    // with m_count 0 it targets row 4, column 4.
                    if (currentTileUnderlay.m_count == 2 || currentTileUnderlay.m_count == 8 || currentTileUnderlay.m_count == 9)
                    {
                        targetRow = currentTileUnderlay.m_row - 1;
                        targetColumn = currentTileUnderlay.m_column;
                    }
                    else if (currentTileUnderlay.m_count == 3 || currentTileUnderlay.m_count == 10 || currentTileUnderlay.m_count == 11)
                    {
                        targetRow = currentTileUnderlay.m_row + 1;
                        targetColumn = currentTileUnderlay.m_column;
                    }
                    else if (currentTileUnderlay.m_count == 1 || currentTileUnderlay.m_count == 5 || currentTileUnderlay.m_count == 7)
                    {
                        targetRow = currentTileUnderlay.m_row;
                        targetColumn = currentTileUnderlay.m_column - 1;
                    }
                    else if (currentTileUnderlay.m_count == 0 || currentTileUnderlay.m_count == 4 || currentTileUnderlay.m_count == 6)
                    {
                        targetRow = currentTileUnderlay.m_row;
                        targetColumn = currentTileUnderlay.m_column + 1;
                    }

                    // A target off the board destroys the pushed tile and updates
                    // TileSpawnChecker's counts.
                    if(m_tileBoard.IsValidTileLocation(targetRow, targetColumn) == false)
                    {
                        TileSpawnChecker.RemoveOnBoard(currentTile.m_kind, currentTile.m_colorInfo);
                        currentTile.DestroyImmediately();
                    }
                    else
                    {
                        // Any tile already at the target is destroyed first, so the cell ends up
                        // with only the pushed tile.
                        var targetTile = m_tileBoard.GetTileAt(targetRow, targetColumn);
                        if (targetTile != null)
                        {
                            TileSpawnChecker.RemoveOnBoard(targetTile.m_kind, targetTile.m_colorInfo);
                            targetTile.DestroyImmediately();
                        }

                        currentTile.m_row = targetRow;
                        currentTile.m_column = targetColumn;
                        // This overload is called after m_row and m_column are set, and it takes
                        // the position from them.
                        m_tileBoard.SetTileAt(currentTile);
                        
                        var currentTileView = currentTile.m_linkedGameObject.GetComponent<TileView>();
                        currentTileView.column = currentTile.m_column;
                        currentTileView.row = currentTile.m_row; 
                        // The target is not a belt underlay, so its local position comes from the
                        // stage's row, column, width and height instead of a linked object.
                        var targetPosition = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn,
                            CurrentStageWidth, CurrentStageHeight, targetRow, targetColumn);
                        currentTile.m_linkedGameObject.transform.DOLocalMove(targetPosition, ConveyorBeltPostDelay)
                            .SetEase(Ease.Linear);
                    }
                }
            }
        }
        
        // Runs once after every belt has been processed.
        ActivateBeltPortalAnimator();

        // The wait equals the tween duration, so tiles have arrived before the board is refilled.
        yield return Yielders.WaitForSeconds(ConveyorBeltPostDelay);
        
        // Tiles fall into the cells emptied by the belt move, and new tiles are then spawned; the
        // view is updated after each model step.
        var movedTiles = m_tileBoard.FillEmptyPlace();
        
        m_tileBoardView.FillTiles(movedTiles);

        var spawnedTiles = m_tileBoard.SpawnNewTiles();
        m_tileBoardView.SpawnTiles(spawnedTiles);

        SpawnNewTileBelowSpawner(spawnedTiles);
        
        if (CurrentStage.HasPortal ())
        {
            // On stages with portals, the coroutine polls each frame and removes tiles from both
            // lists once their Rigidbody2D becomes kinematic. It continues only when both lists
            // are empty.
            while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
            {
                var settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (settedTile != null)
                    spawnedTiles.RemoveAll(t => settedTile.Contains(t));

                var moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (moveCompleteTile != null)
                    movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));

                yield return null;
            }
        }
        else
        {
            // Stages without portals do not poll physics and continue after this single yield.
            yield return Yielders.WaitForSeconds(0f);
        }

        // The match check runs as a nested coroutine, so this process finishes only after it does.
        yield return StartCoroutine(ToyMatchProcess());
    }

    /// <summary>
    /// Mirror of ConveyorBeltMovementProcess: starts at each end and carries tiles toward
    /// m_prevUnderlay. The portal checks look at the next and previous links the other way round,
    /// views play ActionReverse, and the tail push goes in the opposite direction.
    /// </summary>
    public IEnumerator ConveyorBeltMovementProcessReverse()
    {
        // Ends exist only after GetConveyorBeltEndPosition has run, so with no belts this exits
        // immediately.
        if (m_conveyorBeltEndPosition.Count == 0)
            yield break;

        yield return Yielders.WaitForSeconds(ConveyorBeltPreDelay);

		// As in the forward pass, flags are reset once, so cells moved by one belt stop every
		// later belt.
		m_tileBoard.UncheckUnderlays();

        foreach (var t in m_conveyorBeltEndPosition)
        {
            var currentTileUnderlay = t;
            var nextUnderlay = currentTileUnderlay.m_prevUnderlay;
			var currentTile = m_tileBoard.GetTileAt(currentTileUnderlay.m_row, currentTileUnderlay.m_column);

			// The end cell is emptied first; tiles then shift backward into it one cell at a time.
			if (currentTile != null)
				m_tileBoard.RemoveTile(currentTile.m_row, currentTile.m_column);

            // Stops at the head of an open chain or at an underlay already moved this pass.
            while (nextUnderlay != null && nextUnderlay.m_alreadyChecked == false)
            {
                Sprite _moveInSprite = null;
                Sprite _moveOutSprite = null;
                
                if (currentTileUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                {
                    if (currentTileUnderlay.m_nextUnderlay != null &&
                        currentTileUnderlay.m_nextUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        // In reverse, a tile arrives from the next underlay, so a portal next link
                        // supplies the move-in sprite.
                        var prevTile = m_tileBoard.GetTileAt(currentTileUnderlay.m_row, currentTileUnderlay.m_column);
                        if (prevTile != null)
                        {
                            _moveInSprite = prevTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                    else if (currentTileUnderlay.m_prevUnderlay != null &&
                        currentTileUnderlay.m_prevUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        if (currentTile != null)
                        {
                            _moveOutSprite = currentTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                }

                currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().ActionReverse();

                currentTileUnderlay.m_alreadyChecked = true;

                // Read before SetTileAt below overwrites the cell, so the original occupant is
                // carried on next.
                var nextTile = m_tileBoard.GetTileAt(nextUnderlay.m_row, nextUnderlay.m_column);

                if (currentTile != null)
                {
                    currentTile.m_row = nextUnderlay.m_row;
                    currentTile.m_column = nextUnderlay.m_column;
					
					if (currentTileUnderlay.m_kind == TileKind.ConveyorBeltPortal && nextUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        currentTile.m_linkedGameObject.GetComponent<DefaultTileView>().HideSprite(ConveyorBeltPostDelay);
                    }
                    
                    currentTile.m_linkedGameObject.transform.DOLocalMove(
                        nextUnderlay.m_linkedGameObject.transform.localPosition, ConveyorBeltPostDelay
                    ).SetEase(Ease.Linear);

                    var currentTileView = currentTile.m_linkedGameObject.GetComponent<TileView>();
                    currentTileView.column = currentTile.m_column;
                    currentTileView.row = currentTile.m_row;
                }

                // An empty value is carried backward as well when currentTile is null.
                m_tileBoard.SetTileAt(currentTile, nextUnderlay.m_row, nextUnderlay.m_column);

                currentTileUnderlay = nextUnderlay;
                nextUnderlay = currentTileUnderlay.m_prevUnderlay;
                currentTile = nextTile;
            }

            if (nextUnderlay != null)
            {
                Sprite _moveInSprite = null;
                Sprite _moveOutSprite = null;

                if (currentTileUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                {
                    if (currentTileUnderlay.m_nextUnderlay != null &&
                        currentTileUnderlay.m_nextUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        var prevTile = m_tileBoard.GetTileAt(currentTileUnderlay.m_row, currentTileUnderlay.m_column);
                        if (prevTile != null)
                        {
                            _moveInSprite = prevTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                    else if (currentTileUnderlay.m_prevUnderlay != null &&
                        currentTileUnderlay.m_prevUnderlay.m_kind == TileKind.ConveyorBeltPortal)
                    {
                        if (currentTile != null)
                        {
                            _moveOutSprite = currentTile.m_linkedGameObject.GetComponent<DefaultTileView>().m_baseSpriteRenderer.sprite;
                        }
                        currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().SetFakeSprite(_moveOutSprite, _moveInSprite);
                    }
                }

                // Same rule as forward: an occupant whose coordinates match the cell makes the
                // carried tile get destroyed; otherwise the tile moves in.
                var tempTile = m_tileBoard.GetTileAt(nextUnderlay.m_row, nextUnderlay.m_column);
                if (tempTile != null && tempTile.m_row == nextUnderlay.m_row &&
                    tempTile.m_column == nextUnderlay.m_column)
                {
                    if (currentTile != null)
                    {
                        TileSpawnChecker.RemoveOnBoard(currentTile.m_kind, currentTile.m_colorInfo);
                        currentTile.DestroyImmediately();
                    }
                }
                else
                {
                    if (currentTile != null)
                    {
                        currentTile.m_row = nextUnderlay.m_row;
                        currentTile.m_column = nextUnderlay.m_column;
                        
                        currentTile.m_linkedGameObject.transform.DOLocalMove(
                            nextUnderlay.m_linkedGameObject.transform.localPosition, ConveyorBeltPostDelay
                        ).SetEase(Ease.Linear);

                        var currentTileView = currentTile.m_linkedGameObject.GetComponent<TileView>();;
                        currentTileView.column = currentTile.m_column;
                        currentTileView.row = currentTile.m_row;
                    }
                    m_tileBoard.SetTileAt(currentTile, nextUnderlay.m_row, nextUnderlay.m_column);
                }
            }
            else
            {
                currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().ActionReverse();

                // when end belt, move forwardf.
                if (currentTile != null) {
                    int targetRow = -1;
                    int targetColumn = -1;
                    // Each direction is the opposite of the forward pass. Example: m_count 2 at
                    // row 4, column 3 targets row 5, column 3; m_count 0 targets row 4, column 2.
                    if (currentTileUnderlay.m_count == 2 || currentTileUnderlay.m_count == 8 || currentTileUnderlay.m_count == 9)
                    {
                        targetRow = currentTileUnderlay.m_row + 1;
                        targetColumn = currentTileUnderlay.m_column;
                    }
                    else if (currentTileUnderlay.m_count == 3 || currentTileUnderlay.m_count == 10 || currentTileUnderlay.m_count == 11)
                    {
                        targetRow = currentTileUnderlay.m_row - 1;
                        targetColumn = currentTileUnderlay.m_column;
                    }
                    else if (currentTileUnderlay.m_count == 1 || currentTileUnderlay.m_count == 5 || currentTileUnderlay.m_count == 7)
                    {
                        targetRow = currentTileUnderlay.m_row;
                        targetColumn = currentTileUnderlay.m_column + 1;
                    }
                    else if (currentTileUnderlay.m_count == 0 || currentTileUnderlay.m_count == 4 || currentTileUnderlay.m_count == 6)
                    {
                        targetRow = currentTileUnderlay.m_row;
                        targetColumn = currentTileUnderlay.m_column - 1;
                    }

                    // An off-board target destroys the pushed tile and updates the spawn counts.
                    if(m_tileBoard.IsValidTileLocation(targetRow, targetColumn) == false)
                    {
                        TileSpawnChecker.RemoveOnBoard(currentTile.m_kind, currentTile.m_colorInfo);
                        currentTile.DestroyImmediately();
                    }
                    else
                    {
                        // The target's occupant is destroyed before the pushed tile replaces it.
                        var targetTile = m_tileBoard.GetTileAt(targetRow, targetColumn);
                        if (targetTile != null)
                        {
                            TileSpawnChecker.RemoveOnBoard(targetTile.m_kind, targetTile.m_colorInfo);
                            targetTile.DestroyImmediately();
                        }

                        currentTile.m_row = targetRow;
                        currentTile.m_column = targetColumn;
                        m_tileBoard.SetTileAt(currentTile);
                        
                        var currentTileView = currentTile.m_linkedGameObject.GetComponent<TileView>();;
                        currentTileView.column = currentTile.m_column;
                        currentTileView.row = currentTile.m_row;
                        var targetPosition = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn,
                            CurrentStageWidth, CurrentStageHeight, targetRow, targetColumn);
                        currentTile.m_linkedGameObject.transform.DOLocalMove(targetPosition, ConveyorBeltPostDelay)
                            .SetEase(Ease.Linear);
                    }
                }
            }
            currentTileUnderlay.m_linkedGameObject.GetComponent<TileUnderlayView>().ActionReverse();
        }

        ActivateBeltPortalAnimator();

        // Waits out the belt tweens before refilling the board.
        yield return Yielders.WaitForSeconds(ConveyorBeltPostDelay);

		var movedTiles = m_tileBoard.FillEmptyPlace();

        m_tileBoardView.FillTiles(movedTiles);

        var spawnedTiles = m_tileBoard.SpawnNewTiles();
        m_tileBoardView.SpawnTiles(spawnedTiles);

        SpawnNewTileBelowSpawner(spawnedTiles);

        if (CurrentStage.HasPortal())
        {
            // Same settling poll as the forward pass: the coroutine waits until every spawned and
            // fallen tile's Rigidbody2D is kinematic.
            while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
            {
                var settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (settedTile != null)
                    spawnedTiles.RemoveAll(t => settedTile.Contains(t));

                var moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (moveCompleteTile != null)
                    movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));

                yield return null;
            }
        }
        else
        {
            yield return Yielders.WaitForSeconds(0f);
        }

        // The match check is awaited before the reverse process ends.
        yield return StartCoroutine(ToyMatchProcess());
    }

    /// <summary>
    /// Scans every underlay and returns the first ConveyorBeltPortal, other than inPortal, whose
    /// m_count divided by 10 equals portalIndex; returns null when none matches.
    /// </summary>
    public TileUnderlay FindLinkedPortal(TileUnderlay inPortal, int portalIndex)
    {
        foreach (TileUnderlay tileUnderlay in m_tileBoard.m_tileUnderlays)
        {
            if (tileUnderlay == null)
                continue;

            if (tileUnderlay.m_kind != TileKind.ConveyorBeltPortal)
                continue;

            if (tileUnderlay == inPortal)
                continue;

            // Integer division groups the portals: m_count 23 and 27 both give index 2, so either
            // can be returned, depending on enumeration order.
            if (tileUnderlay.m_count / 10 != portalIndex)
                continue;

            return tileUnderlay;
        }

        return null;
    }

    #endregion
}
