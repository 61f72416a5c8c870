/*
 * Resets per-play state, builds a stage and turns taps and skill buttons into board actions for
 * the game scene. LoadStartStage clears counters through ResetWork and caches the scene's board
 * views. It then has InitializeStage build data, background, views and portals in that order,
 * because the later steps read the TileBoard that InitializeData creates. Taps arrive through
 * OnInputBegin and OnInputEnd, and are acted on only once StageStart sets m_inputable and
 * m_gameState allows it. Matches, item uses and skills are handed to coroutines such as
 * MatchProcess, while Update drives life refresh and the hint timer from m_elapsedTime.
 */
using DG.Tweening;
using Facebook.MiniJSON;
using Facebook.Unity;
using ProtoBuf;
using PelbeLor.Library;
using BPProtocol;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class GameManager : TMonoSingleton<GameManager>
{
    /// <summary>
    /// Returns the play to its starting values before a stage is built. m_inputable is left false,
    /// so OnInputEnd ignores taps until StageStart runs, and m_gameState becomes Ready, which also
    /// stops the hint timer in Update.
    /// </summary>
    protected void ResetWork()
    {
        m_inputable = false;

        m_currentScore = 0;
        m_currentStarRate = 0;
        m_addMoveCount = 0;
        m_switchOn = false;
        m_gameState = GameState.Ready;

        // Time.time is seconds since the app started, so this stamps when this play began.
        m_gameStartTime = Time.time;

        m_oneClearItemUseCount = 0;
        m_colorClearItemUseCount = 0;
        m_colorChangerItemUseCount = 0;
        m_shuffleItemUseCount = 0;
        m_itemCreateUseCount = 0;
        m_currentUsedMoveCountForServer = 0;
        m_currentSkillUseCountForServer = 0;
        // Only this play's clear, reaching a new last stage, may show the beat-level panel.
        ClientDataManager.Instance.IsBeatLevel = false;

        // m_tileBoard is only created in InitializeData, so it can still be null on the first
        // load; later restarts reset the old board before InitializeData replaces it.
        if (m_tileBoard != null)
        {
            m_tileBoard.Reset();
        }

        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.ResetProgres();
        }
    }

    /// <summary>
    /// ResetWork must run before InitializeStage so that counters and state are clean when the new
    /// board and skill UI are set up.
    /// </summary>
    public void LoadStartStage()       //게임 씬이 처음 나올때나 스테이지 재 시작시 
    {
        ResetWork();

        ResetTileboardInitializeRetryProb();

        #region Get Rendering componet
        // Each view is looked up only while its cached field is null, so restarts reuse the same
        // components; InitializeBackground, InitializeView and InitializePortal dereference all of
        // them.
        if (m_tileBoardView == null)
        {
            m_tileBoardView = FindObjectOfType<TileBoardView>();
        }

        if (m_tileBackgroundView == null)
        {
            m_tileBackgroundView = FindObjectOfType<TileBackgroundView>();
        }

        if (m_tileWrapperBoardView == null)
        {
            m_tileWrapperBoardView = FindObjectOfType<TileWrapperBoardView>();
        }

        if (m_tileUnderlayBoardView == null)
        {
            m_tileUnderlayBoardView = FindObjectOfType<TileUnderlayBoardView>();
        }

        if (m_underlayObjectBoardView == null)
        {
            m_underlayObjectBoardView = FindObjectOfType<UnderlayObjectBoardView>();
        }

        if( m_tileBoardPivotAnimator == null )
        {
            // Needs a scene object tagged TileBoardPivot that carries an Animator;
            // InitializePortal parents portal objects under its transform.
            m_tileBoardPivotAnimator = GameObject.FindGameObjectWithTag("TileBoardPivot").GetComponent<Animator>();
        }
        #endregion

        // The stage type and number come from StageManager, so that must be set before the game
        // scene loads or restarts.
        InitializeStage(StageManager.Instance.CurrentStageType, StageManager.Instance.CurrentStageNum);
    }

    #region MonoSingleton
    public override void Destroy()
    {
    }
    #endregion

    #region MonoBehaviour
    void Update()
    {
        // Life keeps regenerating on the main scene once it has loaded and on the game scene, not
        // only during play.
        if ((SceneManager.Instance.CurrentScene == SceneType.kMain && SceneManager.Instance.IsSceneLoaded) || SceneManager.Instance.CurrentScene == SceneType.kGame)
        {
            UpdateLife();
        }

        // The hint countdown only advances while playing with input enabled, so it pauses during
        // Ready, item use and tutorials.
        if (m_gameState == GameState.Playing && m_inputable)
        {
            #region 힌트 타이머
            m_elapsedTime += Time.deltaTime;

            if (m_elapsedTime >= m_hintTime)
            {
                // Subtracting keeps the overshoot instead of zeroing it; with m_hintTime 5 and
                // m_elapsedTime 5.02, the remainder 0.02 carries over and the next hint comes
                // about 5 seconds later unless a touch resets the timer.
                m_elapsedTime -= m_hintTime;
                ShowHint();
            }
            #endregion
        }
    }
    #endregion

    #region 라이프
    public void UpdateLife()
    {
        // Refresh runs only below MaxLife, and the minute setting is converted to seconds, e.g. 30
        // minutes becomes 1800.
        if (ClientDataManager.Instance.LifeInfo.Value < m_gameConstData.MaxLife)
        {
            ClientDataManager.Instance.LifeInfo.Refresh(m_gameConstData.LifeRefreshAmount, m_gameConstData.LifeRefreshMinute * 60, m_gameConstData.MaxLife);
        }
    }
    #endregion

    #region 유저 입력 처리
    public void OnInputBegin(Vector3 mousePosition)
    {
        // Any touch restarts the hint countdown, even while input is disabled or an item is being
        // chosen.
        m_elapsedTime = 0f;
    }

    public void OnInputEnd(Vector3 mousePosition)
    {
        // Taps are dropped until StageStart enables input; states not listed below, such as Ready,
        // ItemProcessing or ItemDisplaying, also drop the tap.
        if (!m_inputable)
        {
            return;
        }
        if (m_gameState == GameState.Tutorial)
        {
            NormalInputProcess(mousePosition);
        }
        else if (m_gameState == GameState.Playing)
        {
            NormalInputProcess(mousePosition);
        }
        else if (m_gameState == GameState.UseItem || m_gameState == GameState.ItemWaiting)
        {
            ItemUseInputProcess(mousePosition);
        }
    }
    #endregion

    #region 아이템 준비 시간 끝남
    public void StageStart()
    {
        // Input is enabled before the start-item coroutine begins.
        m_inputable = true;
        StartCoroutine(WaitForStartItemMaking());
    }
    #endregion

    #region 터치 처리
    /// <summary>
    /// Maps the tap to a tile through the 2D physics collider under the point; a tap that hits no
    /// collider does nothing. The hit collider is assumed to carry a TileView whose row and column
    /// index m_tileBoard.
    /// </summary>
    void NormalInputProcess(Vector3 mousePosition)
    {
        // Every match started from a tap uses destroy sequence 0.
        int destroySequence = 0;
        Vector3 globalPosition = Camera.main.ScreenToWorldPoint(mousePosition);
        Collider2D hit = Physics2D.OverlapPoint(globalPosition);
        if (hit != null)
        {
            // Any tap on a tile stops the current hint, even if the tap is then rejected.
            StopHint();
            List<Tile> groupList = new List<Tile>();
            TileView view = hit.GetComponent<TileView>();
            Tile selectedTile = m_tileBoard.GetTileAt(view.row, view.column);

            //클릭한 곳에 펜스 있는지 체크
            if (HasFixingWrapper(view.row, view.column))
            {
                // A fenced tile is rejected before its kind is looked at, whatever it is.
                view.m_animator.Play(AnimatorHash.CantSelect);
                SoundManager.Instance.PlayFX(SoundType.BlockWrong);
            }
            //클릭한 타일이 노말타일이면
            else if (selectedTile.IsNormalTile())
            {
                m_tileBoard.UncheckAllTiles();
                int removedTileCount = 0;
                // CheckMatched fills groupList and returns a total, and also reports a removed
                // count; only the difference is tested.
                int totalTileCount = m_tileBoard.CheckMatched(ref groupList, view.row, view.column, false, false, ref removedTileCount);
                // At least two counted tiles are needed, e.g. total 3 with 1 removed gives 2 and
                // the match runs, while a lone tile is refused.
                if (totalTileCount - removedTileCount >= 2)
                {
                    StartCoroutine(MatchProcess(selectedTile, groupList, 0f, destroySequence));
                }
                else
                {
                    view.m_animator.Play(AnimatorHash.CantSelect);
                    SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                }
            }
            // 클릭한 타일이 무교 대상이 아닌 경우
            else if(!selectedTile.CanTouchable())
            {
                // This check comes after the normal-tile branch, so it only filters non-normal
                // tiles before the merge-object and item branches.
                view.m_animator.Play(AnimatorHash.CantSelect);
                SoundManager.Instance.PlayFX(SoundType.BlockWrong);
            }

            //클릭한 타일이 합성오브젝트이면
            else if (selectedTile.m_kind == TileKind.MergeObject)
            {
                m_tileBoard.UncheckAllTiles();
                int removedTileCount = 0;
                // Unlike the other two calls, this passes true as the fifth argument for merge
                // objects.
                int totalTileCount = m_tileBoard.CheckMatched(ref groupList, view.row, view.column, false, true, ref removedTileCount);
                if (totalTileCount - removedTileCount >= 2)
                {
                    // MergeObjectProcess may change groupList before MatchProcess starts, 0.2
                    // seconds later.
                    MergeObjectProcess(selectedTile, ref groupList);
                    StartCoroutine(MatchProcess(selectedTile, groupList, 0.2f, destroySequence));
                }
                else
                {
                    view.m_animator.Play(AnimatorHash.CantSelect);
                    SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                }
            }
            //클릭한 타일이 아이템
            else
            {
                // Reaching this branch means the tile is touchable, not normal and not a merge
                // object, so it is treated as a special item.
                m_tileBoard.UncheckAllTiles();
                int removedTileCount = 0;
                int totalTileCount = m_tileBoard.CheckMatched(ref groupList, view.row, view.column, false, false, ref removedTileCount);
                //선택한 타일이 폭파물일 경우, 2번쨰 조건 검사에 떨어지지 않음.
                if (totalTileCount - removedTileCount == 1)
                {
                    // A difference of exactly 1 means the item is used alone.
                    PlayCharacterAnimation(AnimatorHash.Like);
                    //선택한 타일을 제외한 나머지 삭제
                    groupList.RemoveAll(delegate (Tile tile)
                    {
                        // The group is cut down to the tapped tile, and the Use call for its kind
                        // then fills it with the tiles that item affects.
                        return tile != selectedTile;
                    });
                    if (selectedTile.m_kind == TileKind.special_bomb)
                    {
                        // The tapped tile is marked for destruction with its sequence before the
                        // Use call, so it stays in the group. For kinds not listed in these three
                        // branches, no coroutine is started and the tap only plays the animation.
                        selectedTile.waitForDestroy = true;
                        selectedTile.destroySequence = destroySequence;
                        m_tileBoard.UseSpecialBomb(selectedTile, ref groupList, destroySequence);
                        StartCoroutine(MatchProcess(selectedTile, groupList, 0f, destroySequence));
                    }
                    else if (selectedTile.m_kind == TileKind.special_horizontal ||
                        selectedTile.m_kind == TileKind.special_vertical ||
                        selectedTile.m_kind == TileKind.special_cross)
                    {
                        selectedTile.waitForDestroy = true;
                        selectedTile.destroySequence = destroySequence;
                        m_tileBoard.UseSpecialMissile(selectedTile, ref groupList, destroySequence);
                        StartCoroutine(MatchProcess(selectedTile, groupList, 0f, destroySequence));
                    }
                    else if (selectedTile.m_kind == TileKind.special_colorcube)
                    {
                        selectedTile.waitForDestroy = true;
                        selectedTile.destroySequence = destroySequence;
                        m_tileBoard.UseColorCube(selectedTile, ref groupList, destroySequence);
                        StartCoroutine(MatchProcess(selectedTile, groupList, 0f, destroySequence));
                    }
                }
                else if (totalTileCount - removedTileCount >= 2)
                {
                    PlayCharacterAnimation(AnimatorHash.Like);
                    SoundManager.Instance.PlayFX(SoundType.SpecialMerged);
                    int missileCount = 0;
                    int bombCount = 0;
                    int colorCubeCount = 0;

                    // Only tiles that can be combined stay in the group.
                    groupList.RemoveAll(delegate (Tile tile)
                    {
                        return !tile.CanMix();
                    });

                    List<Tile>.Enumerator Iter = groupList.GetEnumerator();
                    TileColorInfo colorInfo = TileColorInfo.none;

                    while (Iter.MoveNext())
                    {
                        Tile target = Iter.Current;

                        //합쳐지면서 펜스가있는 타일을 같이 처리하는 경우.
                        if (HasFixingWrapper(target.m_row, target.m_column))
                        {
                            // A fenced special is not absorbed: its wrapper is destroyed and
                            // scored as a broken Fence. Its waitForDestroy is cleared, so the
                            // RemoveAll below takes it out of the group.
                            DestroyWrapper(target.m_row, target.m_column);
                            target.waitForDestroy = false;
                            m_tileBoard.RemoveTileWrapper(target.m_row, target.m_column);
                            ScoreCalculator.Instance.AddBrokenBlock(TileKind.Fence);
                        }
                        else
                        {
                            // Only horizontal and vertical missiles count as missiles; a cross
                            // missile falls to the continue below like any other kind.
                            if (target.m_kind == TileKind.special_horizontal || target.m_kind == TileKind.special_vertical)
                            {
                                missileCount++;
                            }
                            else if (target.m_kind == TileKind.special_bomb)
                            {
                                bombCount++;
                            }
                            else if (target.m_kind == TileKind.special_colorcube)
                            {
                                colorCubeCount++;
                                // With several color cubes, the color of the last one in the list
                                // is kept.
                                colorInfo = target.m_colorInfo;
                            }
                            else
                            {
                                // Tiles that are not counted specials are left as they are, so
                                // whether they stay depends on the waitForDestroy value they
                                // already carry.
                                continue;
                            }

                            // Every absorbed special except the tapped one becomes a plain
                            // colourless tile marked for destruction, so only selectedTile carries
                            // the combined kind.
                            if (target != selectedTile)
                            {
                                target.m_kind = TileKind.normal;
                                target.m_colorInfo = TileColorInfo.none;
                                target.destroySequence = 0;
                                target.waitForDestroy = true;
                            }
                            // Earlier tweens on the transform are killed before the 0.5-second
                            // slide toward the tapped tile, so two moves do not run at once.
                            DOTween.Kill(target.m_linkedGameObject.transform);
                            target.m_linkedGameObject.transform.DOLocalMove(selectedTile.m_linkedGameObject.transform.localPosition, 0.5f);
                        }
                    }
                    //펜스 때문에 합쳐지지 않은 특수오브젝트는 제거
                    groupList.RemoveAll(delegate (Tile tile)
                    {
                        return !tile.waitForDestroy;
                    });

                    bool isRandomEffectAdded = false;
                    bool isSuperCube = false;
                    float delay = 0.5f;

                    // The checks run in priority order. Two or more cubes make a super cube. One
                    // cube with any bomb makes a bomb cube, even when missiles are also present.
                    // One cube with missiles makes a missile cube. With no cube, two or more bombs
                    // make a super bomb, and one bomb with a missile makes a bomb missile.
                    // Missiles alone give a cross missile without changing the tile's kind. For
                    // example, 1 bomb and 2 missiles become special_bombmissile.
                    if (colorCubeCount >= 2)
                    {
                        selectedTile.m_kind = TileKind.special_supercube;
                        m_tileBoard.UseSuperCube(selectedTile, ref groupList, destroySequence);

                        isSuperCube = true;
                    }
                    else if (colorCubeCount == 1 && bombCount > 0)
                    {
                        selectedTile.m_kind = TileKind.special_bombcube;
                        m_tileBoard.UseBombCube(selectedTile, ref groupList, colorInfo, destroySequence);

                        isRandomEffectAdded = true;
                    }
                    else if (colorCubeCount == 1 && missileCount > 0)
                    {
                        selectedTile.m_kind = TileKind.special_missilecube;
                        m_tileBoard.UseMissileCube(selectedTile, ref groupList, colorInfo, destroySequence);

                        isRandomEffectAdded = true;
                    }
                    else if (colorCubeCount == 0 && bombCount >= 2)
                    {
                        selectedTile.m_kind = TileKind.special_superbomb;
                        m_tileBoard.UseSuperBomb(selectedTile, ref groupList, destroySequence);
                        EffectManager.Instance.ShowEffect(EffectType.SuperBombAnimation, selectedTile.m_linkedGameObject.transform);

                        // The super bomb animation gets one second before destruction, instead of
                        // the default 0.5.
                        delay = 1f;
                    }
                    else if (colorCubeCount == 0 && bombCount == 1 && missileCount > 0)
                    {
                        selectedTile.m_kind = TileKind.special_bombmissile;
                        m_tileBoard.UseBombMissile(selectedTile, ref groupList, destroySequence);
                        EffectManager.Instance.ShowEffect(EffectType.BombMissileAnimation, selectedTile.m_linkedGameObject.transform);
                    }
                    else if (colorCubeCount == 0 && bombCount == 0 && missileCount >= 2)
                    {
                        m_tileBoard.UseCrossMissile(selectedTile, ref groupList, destroySequence);

                        EffectManager.Instance.ShowEffect(EffectType.MissileMissileAnimation, selectedTile.m_linkedGameObject.transform);
                    }

                    // All counts are reported, including those that fit none of the combinations
                    // above.
                    m_clearConditionChecker.AddMatchedItemResult(bombCount, missileCount, colorCubeCount);

                    UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
                    if (uiGame != null)
                    {
                        uiGame.UpdateGameGoal();
                        uiGame.UpdateStarRate();
                    }

                    //타일 스폰 체크를 레티누아르 스코어로 하므로 길 제거해주기.
                    TileSpawnChecker.RemoveOnBoardBySpecialItemCreation(missileCount, bombCount, colorCubeCount);

                    // Super cubes and cube combinations run their own coroutines without a destroy
                    // sequence. Every other case, including a group that matched no combination,
                    // goes to MatchProcess with the chosen delay.
                    if (isSuperCube)
                    {
                        StartCoroutine(SuperCubeMatchProcess(selectedTile, groupList, delay));
                    }
                    else if (isRandomEffectAdded)
                    {
                        StartCoroutine(SequentialMatchProcess(selectedTile, groupList, delay));
                    }
                    else
                    {
                        StartCoroutine(MatchProcess(selectedTile, groupList, delay, destroySequence));
                    }
                }
            }
        }
    }
    #endregion

    #region 아이템 사용 터치 처리
    /// <summary>
    /// Applies the selected in-game item to the tapped tile. Tapping off the board cancels item
    /// mode, refreshing the item UI and returning to Playing.
    /// </summary>
    void ItemUseInputProcess(Vector3 mousePosition)
    {
        int destroySequence = 0;
        Vector3 globalPosition = Camera.main.ScreenToWorldPoint(mousePosition);
        Collider2D hit = Physics2D.OverlapPoint(globalPosition);
        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (hit != null)
        {
            TileView view = hit.GetComponent<TileView>();
            Tile selectedTile = m_tileBoard.GetTileAt(view.row, view.column);
            //펜스 있는 타일을 클릭했을 경우
            if (selectedTile.IsItem() || !selectedTile.CanDestroy())
            {
                //그 곳에 펜스가 없으면
                if (!HasFixingWrapper(selectedTile.m_row, selectedTile.m_column))
                {
                    selectedTile.m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.CantSelect);
                    SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                    return;
                }
                else
                {
                    if (m_currentIngameItem == IngameItemType.magicHat ||
                        m_currentIngameItem == IngameItemType.cupid)
                    {
                        selectedTile.m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.CantSelect);
                        SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                        return;
                    }
                }
            }
            else if (selectedTile.m_kind == TileKind.ObjectMaker && !m_clearConditionChecker.NeedThisTile(selectedTile))
            {
                selectedTile.m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.CantSelect);
                SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                return;
            }

            List<Tile> groupList = new List<Tile>();
            // Switching to ItemProcessing makes OnInputEnd ignore further taps. Each refusing
            // branch below puts the state back to UseItem so the player can pick another tile.
            m_gameState = GameState.ItemProcessing;

            if (m_currentIngameItem == IngameItemType.hammer)
            {
                groupList.Add(selectedTile);
                SoundManager.Instance.PlayFX(SoundType.BoosterHammerUsed);
                // Only hammer and cupid update a use counter in this method; the row and column
                // clears update none here.
                m_oneClearItemUseCount++;
            }
            else if (m_currentIngameItem == IngameItemType.horizontalClear)
            {
                groupList = m_tileBoard.GetHorizontalTiles(selectedTile.m_row);
                PlaySpecialHorizontalEffect(selectedTile);
            }
            else if (m_currentIngameItem == IngameItemType.verticalClear)
            {
                groupList = m_tileBoard.GetVerticalTiles(selectedTile.m_column);
                PlaySpecialVerticalEffect(selectedTile);
            }
            else if (m_currentIngameItem == IngameItemType.cupid)
            {
                // Cupid needs a coloured, unfenced tile that a color cube could destroy, and then
                // takes every tile of that color.
                if (!(selectedTile.CanDestroyByColorCube(selectedTile.m_colorInfo)) ||
                    selectedTile.m_colorInfo == TileColorInfo.none ||
                    HasFixingWrapper(selectedTile))
                {
                    m_gameState = GameState.UseItem;
                    SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                    return;
                }

                groupList = m_tileBoard.GetColorMatchTiles(selectedTile.m_colorInfo);
                m_colorClearItemUseCount++;
            }
            else if (m_currentIngameItem == IngameItemType.magicHat)
            {
                if (!selectedTile.CanColorChange())
                {
                    m_gameState = GameState.UseItem;
                    SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                    return;
                }
                // The magic hat only records its target and waits for a color choice in
                // ItemWaiting; it returns before the item is spent or any match starts.
                m_colorChangeTarget = selectedTile;
                m_gameState = GameState.ItemWaiting;
                if( uiGame != null )
                {
                    uiGame.SelectedTileColor(m_colorChangeTarget.m_colorInfo);
                }
                return;
            }
            else if (m_currentIngameItem == IngameItemType.magicWand)
            {
                if (!selectedTile.CanTransformBySkill())
                {
                    m_gameState = GameState.UseItem;
                    SoundManager.Instance.PlayFX(SoundType.BlockWrong);
                    return;
                }

                // The magic wand and mirror ball run their own coroutines under ItemDisplaying and
                // return before UseUserItem and IngameItemMatchProcess below.
                m_gameState = GameState.ItemDisplaying;
                StartCoroutine(IngameItemRandomBoxProcess(selectedTile));
                m_itemCreateUseCount++;
                return;
            }
            else if (m_currentIngameItem == IngameItemType.mirrorBall)
            {
                m_gameState = GameState.ItemDisplaying;
                StartCoroutine(IngameItemShuffleProcess());
                m_shuffleItemUseCount++;
                return;
            }
            else
            {
                // Any other item type re-arms item selection without doing anything.
                m_gameState = GameState.UseItem;
                return;
            }

            // Only hammer, row clear, column clear and cupid reach this point, so the item is
            // spent here, after the target passed all checks.
            ClientDataManager.Instance.UseUserItem(m_currentIngameItem);

            if (uiGame != null)
            {
                uiGame.UpdateSetItemInfo();
            }

            StartCoroutine(IngameItemMatchProcess(m_currentIngameItem, selectedTile, groupList, 0f, destroySequence));
        }
        else
        {
            if (uiGame != null)
            {
                uiGame.UpdateSetItemInfo();
            }

            m_gameState = GameState.Playing;
        }
    }
    #endregion

    #region 스킬 사용 처리
    /// <summary>
    /// 스킬 사용시
    /// </summary>
    public void SkillProcess()
    {
        // Assumes a current character exists; PassiveSkillProcess checks for one first.
        Skill activateSkill = ClientDataManager.Instance.GetCurrentCharacter().Skill;
        if (activateSkill == null || !activateSkill.CanActivate())
        {
            SoundManager.Instance.PlayFX(SoundType.UISkillFailure);
            return;
        }
        else
        {
            List<Tile> tileList;
            List<TileWrapper> wrapperList;
            List<TileUnderlay> underlayList;

            // For tile and wrapper targets, ActivateForAll's result is ignored and an empty or
            // null output list counts as failure; for random targets its return value decides.
            // Skill resource is spent only on success, and Etc skills always run.
            if (activateSkill.Target() == AffectTo.TileNormal)
            {
                activateSkill.ActivateForAll(m_tileBoard, out tileList, out wrapperList, out underlayList);
                if (tileList == null || tileList.Count == 0)
                {
                    UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
                    if (uiGame != null)
                    {
                        uiGame.ShowCantUseSkillAnimation();
                    }
                    return;
                }
                else
                {
                    activateSkill.DecreaseSkillResource();

                    PlayCharacterAnimation(AnimatorHash.Use);
                    EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                    SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                    StartCoroutine(SkillMatchProcess(activateSkill, tileList, SkillUseDelay, 0));
                }

            }
            else if (activateSkill.Target() == AffectTo.TileWrapper)
            {
                activateSkill.ActivateForAll(m_tileBoard, out tileList, out wrapperList, out underlayList);
                if (wrapperList == null || wrapperList.Count == 0)
                {
                    UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
                    if (uiGame != null)
                    {
                        uiGame.ShowCantUseSkillAnimation();
                    }
                    return;
                }
                else
                {
                    activateSkill.DecreaseSkillResource();

                    PlayCharacterAnimation(AnimatorHash.Use);
                    EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                    SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                    // This overload of SkillMatchProcess takes the wrapper list instead of tiles.
                    StartCoroutine(SkillMatchProcess(activateSkill, wrapperList, SkillUseDelay, 0));
                }
            }
            else if (activateSkill.Target() == AffectTo.Etc)
            {
                activateSkill.DecreaseSkillResource();

                PlayCharacterAnimation(AnimatorHash.Use);
                EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                StartCoroutine(EtcSkillProcess(activateSkill));
            }

            else if (activateSkill.Target() == AffectTo.TileRandom)
            {
                /////Random Tile만 처리(ex 펀치 아이템 스킬, 랜덤 타입 여러타일, 한타일 액티브 스킬)
                if (!activateSkill.ActivateForAll(m_tileBoard, out tileList, out wrapperList, out underlayList))
                {
                    UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
                    if (uiGame != null)
                    {
                        uiGame.ShowCantUseSkillAnimation();
                    }
                    return;
                }
                else
                {
                    activateSkill.DecreaseSkillResource();

                    PlayCharacterAnimation(AnimatorHash.Use);

                    EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                    SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                    StartCoroutine(SkillMatchProcess(activateSkill.IsDestroySkill(), tileList, wrapperList, underlayList, SkillUseDelay, 0));
                }
            }

        }

        // Failed activations return early and are not counted; any path that reaches here is,
        // including a target type that none of the branches handles.
        m_currentSkillUseCountForServer++;
    }

    /// <summary>
    /// Runs the character's passive skill as a coroutine, so callers can yield on it. Unlike
    /// SkillProcess, it spends no skill resource and plays no failure feedback. It waits for the
    /// match coroutine except in the TileRandom branch, where the match is started and not awaited.
    /// </summary>
    public IEnumerator PassiveSkillProcess()
    {
        if( ClientDataManager.Instance.GetCurrentCharacter() == null )
        {
            yield break;
        }

        // Skills that are not passive end here, so active skills only fire from SkillProcess.
        Skill currentSkill = ClientDataManager.Instance.GetCurrentCharacter().Skill;
        if( currentSkill == null || currentSkill.IsPassive == false )
        {
            yield break;
        }

        if (!currentSkill.CanActivate())
        {
            yield break;
        }

        else
        {
            List<Tile> tileList;
            List<TileWrapper> wrapperList;
            List<TileUnderlay> underlayList;

            if (currentSkill.Target() == AffectTo.TileNormal)
            {
                currentSkill.ActivateForAll(m_tileBoard, out tileList, out wrapperList, out underlayList);
                if (tileList == null || tileList.Count == 0)
                {
                    yield break;
                }
                else
                {
                    PlayCharacterAnimation(AnimatorHash.Use);
                    EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                    SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                    yield return StartCoroutine(SkillMatchProcess(currentSkill, tileList, SkillUseDelay, 0));
                }
            }
            else if (currentSkill.Target() == AffectTo.TileWrapper)
            {
                currentSkill.ActivateForAll(m_tileBoard, out tileList, out wrapperList, out underlayList);
                if (wrapperList == null || wrapperList.Count == 0)
                {
                    yield break;
                }
                else
                {
                    PlayCharacterAnimation(AnimatorHash.Use);
                    EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                    SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                    yield return StartCoroutine(SkillMatchProcess(currentSkill, wrapperList, SkillUseDelay, 0));
                }
            }
            else if (currentSkill.Target() == AffectTo.Etc)
            {
                PlayCharacterAnimation(AnimatorHash.Use);
                EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                yield return StartCoroutine(EtcSkillProcess(currentSkill));
            }

            else if (currentSkill.Target() == AffectTo.TileRandom)
            {
                /////Random Tile만 처리(ex 펀치 아이템 스킬, 랜덤 타입 여러타일, 한타일 액티브 스킬)
                if (!currentSkill.ActivateForAll(m_tileBoard, out tileList, out wrapperList, out underlayList))
                {
                    yield break;
                }
                else
                {
                    PlayCharacterAnimation(AnimatorHash.Use);

                    EffectManager.Instance.ShowEffect(EffectType.SkillUseBackgroundEffect);
                    SoundManager.Instance.PlayFX(SoundType.UISkillUsed);
                    // This match is started without being yielded, so the caller continues while
                    // it runs.
                    StartCoroutine(SkillMatchProcess(currentSkill.IsDestroySkill(), tileList, wrapperList, underlayList, SkillUseDelay, 0));
                }
            }
        }

        // Counts passive uses into the same server counter as active skill uses.
        m_currentSkillUseCountForServer++;
    }

    #endregion

    #region 스테이지 전개
    /// <summary>
    /// The order matters: InitializeData creates the board that the background, view and portal
    /// steps read from.
    /// </summary>
    public void InitializeStage(PlayType stageType, int stageNum)
    {
        InitializeData(stageType, stageNum);
        InitializeBackground();
        InitializeView();
        InitializePortal();
    }

    public void InitializeData(PlayType stageType, int stageNum)
    {
        // Other play types return at once, leaving the previous stage spec and board in place.
        if( stageType == PlayType.StageTypeNormal )
        {
            m_currentStageSpec = StageManager.Instance.GetStageSpec(stageNum);
        }
        else if( stageType == PlayType.StageTypeBonus )
        {
            m_currentStageSpec = BonusStageManager.Instance.GetStageSpec(stageNum);
        }
        else
        {
            return;
        }
        
        if (m_currentStageSpec == null)
        {
            // On a missing spec the method stops before building a board, so the views are then
            // refreshed with whatever board was there before.
            Logger.LogWarning("Can't find stageNum " + stageNum.ToString(), "#FF0000");
            return;
        }

        // A fresh ClearConditionChecker is built from the spec's move limit and clear condition
        // for each stage start.
        m_clearConditionChecker = new ClearConditionChecker();
        m_clearConditionChecker.Initialize(m_currentStageSpec.MoveLimit, m_currentStageSpec.ClearCondition);

        m_tileSpawnChecker = new TileSpawnChecker();
        m_multiTileDict = new Dictionary<int, MultiTile>();

        if (m_currentStageSpec.MultiTiles != null)
        {
            var Iter = m_currentStageSpec.MultiTiles.GetEnumerator();
            while (Iter.MoveNext())
            {
                var spec = Iter.Current;
                var multiTile = new MultiTile();
                multiTile.ID = spec.ID;
                multiTile.Count = spec.Count;
                multiTile.TopLeftRow = spec.TopLeftRow;
                multiTile.TopLeftColumn = spec.TopLeftColumn;
                multiTile.BottomRightRow = spec.BottomRightRow;
                multiTile.BottomRightColumn = spec.BottomRightColumn;
                // Dictionary.Add throws on a duplicate key, so multi-tile IDs in a spec must be
                // unique; the same holds for underlay object IDs below.
                m_multiTileDict.Add( multiTile.ID, multiTile );
            }
        }

        m_underlayObjectDict = new Dictionary<int, UnderlayObject>();

        if (m_currentStageSpec.UnderlayObjectDatas != null )
        {
            var Iter = m_currentStageSpec.UnderlayObjectDatas.GetEnumerator();
            while (Iter.MoveNext())
            {
                var data = Iter.Current;
                var underlayObject = new UnderlayObject(data);
                m_underlayObjectDict.Add(data.ID, underlayObject);
            }
        }

        // The board takes its size from the current stage's row and column count.
        m_tileBoard = new TileBoard(CurrentStageRow, CurrentStageColumn);

        // The board is regenerated until FindMatchTiles succeeds. The spawn checker is reset and
        // rebuilt on each attempt, so rejected boards leave no spawn counts behind.
        do
        {
            m_tileSpawnChecker.Reset();
            m_tileSpawnChecker.Initialize(m_currentStageSpec);
            m_tileBoard.UncheckAllTiles();
            m_tileBoard.Initialize(CurrentStage);
        }
        while (!m_tileBoard.FindMatchTiles()); // 초기에는 한줄은 무조건 맞추도록

        // Start items chosen for this stage are reported to analytics with the stage number.
        if (m_useStartItemMissile)
        {
            GoogleAnalyticsBP.LogUseStartItem(CurrentStage.Number, "Missile");
        }
        if (m_useStartItemBomb)
        {
            GoogleAnalyticsBP.LogUseStartItem(CurrentStage.Number, "Bomb");
        }
        if (m_useStartItemColorCube)
        {
            GoogleAnalyticsBP.LogUseStartItem(CurrentStage.Number, "ColorCube");
        }
        Character previousCharacter = ClientDataManager.Instance.GetCurrentCharacter();
        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (previousCharacter != null)
        {
            // SetSkill is called on the character each stage start, and the skill UI is rebuilt
            // from the result. With no character, the UI is initialized with a null skill.
            Skill tempSkill = ClientDataManager.Instance.GetCurrentCharacter().SetSkill();
            if (uiGame != null)
            {
                uiGame.SkillUIInitialize();
                uiGame.UpdateSkill(tempSkill);
            }
        }
        else
        {
            if( uiGame != null )
            {
                uiGame.SkillUIInitialize();
                uiGame.UpdateSkill(null);
            }
        }
    }

    public void InitializeBackground()
    {
        // The background grid has the same dimensions as the tile board and is filled from the
        // stage's tile kind preset.
        m_tileBackground = new TileBackground(CurrentStageRow, CurrentStageColumn);
        m_tileBackground.Initialize(CurrentStage.TileKindPreset);
        m_tileBackgroundView.Refresh(m_tileBackground);
    }

    public void InitializeView()
    {
        // The tile view is refreshed before the overlay state, wrappers, underlays, conveyor belt
        // and underlay objects, all from the board and dictionaries built in InitializeData.
        m_tileBoardView.Refresh(m_tileBoard);
        UpdateTileOverlayState();

        m_tileWrapperBoardView.Refresh(m_tileBoard);
        m_tileUnderlayBoardView.Refresh(m_tileBoard);
        InitializeConveyorBelt();

        m_underlayObjectBoardView.Refresh(m_underlayObjectDict);
    }

    /// <summary>
    /// Null when the current stage has no portal, so callers must check before use.
    /// </summary>
    public PortalManager PortalManager
    {
        get
        {
            return m_portalManager;
        }
    }

    public void InitializePortal()
    {
        // Portal objects from the previous start are destroyed and the list cleared before any new
        // ones are built, so a restart does not duplicate them.
        if (m_portalList == null)
        {
            m_portalList = new List<GameObject>();
        }

        // 스테이지 시작시 포탈 초기화
        for (int i = 0; i < m_portalList.Count; i++)
        {
            if (m_portalList[i] != null)
            {
                Destroy(m_portalList[i]);
            }
        }
        m_portalList.Clear();

        if (!CurrentStage.HasPortal())
        {
            // Clearing the manager keeps a portal-less stage from using the previous stage's
            // portals.
            m_portalManager = null;
            return;
        }

        m_portalManager = new PortalManager();
        m_portalManager.Initialize(CurrentStage, m_tileBoard);

        // 스테이지 입장 , 퇴장 포탈 생성
        var Iter = CurrentStage.PortalList.GetEnumerator();
        while (Iter.MoveNext())
        {
            var portal = Iter.Current;

            GameObject portalObject = null;
            
            // Converts the portal's row and column into a local board position from the stage's
            // grid size and dimensions.
            Vector3 pos = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, portal.Row, portal.Column);

            if (portal.PortalType == ProtoBufClientData.Portal.Type.In)
            {
				portalObject = Instantiate(Resources.Load<GameObject>("Prefabs/PortalIN"));
                // worldPositionStays is false, so the localPosition set below is relative to the
                // board pivot.
                portalObject.transform.SetParent(m_tileBoardPivotAnimator.transform, false );
                // Entry portals sit 10 local units below the tile position and exit portals 10
                // above, e.g. a tile at y 0 gives -10 for In and +10 for Out.
                pos.y -= 10;
            }
            else
            {
				portalObject = Instantiate(Resources.Load<GameObject>("Prefabs/PortalOUT"));
                portalObject.transform.SetParent(m_tileBoardPivotAnimator.transform, false );
                pos.y += 10;
            }

            portalObject.transform.localPosition = pos;

            m_portalList.Add(portalObject);
        }
    }
    #endregion

    #region 힌트 처리

    /// <summary>
    /// Plays the hint animation on each tile that GetAvailableTileHint returns, outside the Playing
    /// state nothing happens.
    /// </summary>
    protected void ShowHint()
    {
        if (m_gameState == GameState.Playing)
        {
            List<Tile> hintList = m_tileBoard.GetAvailableTileHint();
            // A null list means no hint is available, and no sound is played.
            if (hintList == null)
            {
                return;
            }

            var Iter = hintList.GetEnumerator();

            while (Iter.MoveNext())
            {
                Tile tile = Iter.Current;
                tile.m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.Hint);

                // The Contains check keeps a tile from being added to m_animatingTile twice when
                // hints repeat.
                if (!m_animatingTile.Contains(tile))
                {
                    m_animatingTile.Add(tile);
                }
            }

            // The hint sound plays once per hint, however many tiles are highlighted.
            SoundManager.Instance.PlayFX(SoundType.BlockHint);
        }
    }
    #endregion
}
