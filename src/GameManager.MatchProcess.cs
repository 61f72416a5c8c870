/*
 * Resolves a move or skill after the player acts, as coroutines on the GameManager singleton. Each
 * entry point locks input, removes tiles or wrappers from the board model and animates their
 * views, updates score, clear conditions and UI, then refills the board and runs follow-up board
 * processes before checking mission success or failure. ShuffleProcess runs near the end of each
 * path and reports through m_shuffleFailed, which callers must read right after it finishes. Input
 * (m_inputable) and, for skills, m_gameState are restored only when a path runs to its end; an
 * early exit on mission result, game over or shuffle failure leaves input locked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PelbeLor.Library;

public partial class GameManager : TMonoSingleton<GameManager>
{
    #region SuperCube Methods
    /// <summary>
    /// Super cube detonation: the centre tile loses its wrapper and underlay, then rings of cells
    /// around it are swept outward, and each matched tile either gets special handling (fence,
    /// generator, switch, multi-life, magic box) or is destroyed and flown into the centre. Tiles
    /// given special handling are collected in removeList and kept out of matchedTiles, so
    /// RemoveTiles, scoring and clear conditions later see only tiles that really vanish.
    /// </summary>
    protected IEnumerator SuperCubeMatchProcess(Tile selectedTile, List<Tile> matchedTiles, float preDelay)
    {
        // Set whenever any destroy returns SuccessWithClearCondition, or when the clear-condition
        // checker reports progress; it decides whether the goal trail effect is played.
        bool needUpdateClearConditionUI = false;

        // Stays false on every early exit below (mission success, time bomb game over, mission
        // failure, shuffle failure); only the last line of the coroutine turns it back on.
        m_inputable = false;

        yield return Yielders.WaitForSeconds(preDelay);

        EffectManager.Instance.ShowEffect(EffectType.SuperNova, selectedTile.m_linkedGameObject.transform); // 슈퍼큐브 폭발 이펙트 생성.
        SoundManager.Instance.PlayFX(SoundType.ComboStarStar, false); // 슈퍼큐브 폭발 사운드
        m_tileBoardPivotAnimator.SetTrigger(AnimatorHash.RainbowHole); // 타일판에 구멍뚫기 애니메이션

        // The centre cube is not part of the ring sweep (depth starts at 1), so its wrapper and
        // underlay are handled here, wrapper first, then underlay.
        if (selectedTile.IsDestroyBubbleToo())
        {
            DestroyResult destroyWrapperResult = DestroyWrapper(selectedTile.m_row, selectedTile.m_column, DestroyBy.SuperOrb);
            if (destroyWrapperResult != DestroyResult.Fail)
            {
                m_tileBoard.RemoveTileWrapper(selectedTile.m_row, selectedTile.m_column);
                ScoreCalculator.Instance.AddBrokenBlock(TileKind.UpperlayerWrap);
                if (destroyWrapperResult == DestroyResult.SuccessWithClearCondition)
                {
                    needUpdateClearConditionUI = true;
                }
            }

            DestroyResult destroyResult = DestroyUnderlay(selectedTile.m_row, selectedTile.m_column, DestroyBy.SuperOrb);
            if (destroyResult != DestroyResult.Fail)
            {
                m_tileBoard.RemoveTileUnderlay(selectedTile.m_row, selectedTile.m_column);
                if (destroyResult == DestroyResult.SuccessWithClearCondition)
                {
                    needUpdateClearConditionUI = true;
                }
            }
        }

        selectedTile.Destroy(DestroyBy.Default);        // 슈퍼큐브는 유지가 되고 폭발하면서 터진다.

        // Created lazily by whichever branch first needs it; null means no tile was set aside.
        // BowlingPinProcess also receives it by ref and may create or fill it.
        List<Tile> removeList = null;

        // testCount paces the animation in batches; usedTime totals the pauses taken so the final
        // wait tops up to SuperCubeEffectFullTime.
        int testCount = 0;
        float usedTime = 0f;

        // 내부 for문에서 검사하는 위치
        // ㅁㅁㅁㅁㅁ
        // ㅁㅁㅁㅁㅁ
        // ㅁㅁㅇㅁㅁ
        // ㅁㅁㅁㅁㅁ
        // ㅁㅁㅁㅁㅁ
        // 더욱 확장해가며 ㅇ가 있는 가로세로 라인을 검사할 수 있도록 한다.
        // 실제 필요한 만큼의 부피가 아니라 전체 맵의 반지름 만큼만 검사하도록 한다.
        int biggerValue = Mathf.Max(m_tileBoard.Rows, m_tileBoard.Columns);
        // Each depth is the square ring at Chebyshev distance depth from the cube, up to the
        // larger board side minus one. Example: a 9x7 board gives depths 1..8, enough to reach the
        // far side even from a corner cube at (0,0).
        for (int depth = 1; depth < biggerValue; depth++)
        {
            int checkColumnBegin = selectedTile.m_column - depth;
            int checkColumnEnd = selectedTile.m_column + depth;
            int checkRowBegin = selectedTile.m_row - depth;
            int checkRowEnd = selectedTile.m_row + depth;
            for (int row = checkRowBegin; row <= checkRowEnd; row++)
            {
                for (int column = checkColumnBegin; column <= checkColumnEnd; column++)
                {
                    bool gotoTheBlackHole = false;
                    // Only the border of the (2*depth+1) square is visited, so every cell is
                    // processed once across all depths; depth 1 gives 8 cells, depth 2 gives 16.
                    // Cells off the board or empty yield a null tile and are skipped.
                    if (row == checkRowBegin || row == checkRowEnd || column == checkColumnBegin || column == checkColumnEnd)
                    {
                        Tile tile = m_tileBoard.GetTileAt(row, column);
                        if (tile == null)
                        {
                            continue;
                        }

                        // The ring is a visiting order only; tiles not chosen in matchedTiles are
                        // left untouched.
                        if (matchedTiles.Contains(tile) == false)
                        {
                            continue;
                        }

                        // A fixing wrapper absorbs the hit: the wrapper breaks, the tile is
                        // dropped from matchedTiles and no longer waits for destruction, so it
                        // stays on the board and is neither flown nor counted.
                        if (HasFixingWrapper(tile.m_row, tile.m_column))
                        {
                            DestroyResult destroyWrapperResult = DestroyWrapper(tile.m_row, tile.m_column, DestroyBy.SuperOrb);
                            if (destroyWrapperResult != DestroyResult.Fail)
                            {
                                tile.waitForDestroy = false;
                                matchedTiles.Remove(tile);
                                m_tileBoard.RemoveTileWrapper(tile.m_row, tile.m_column);
                                ScoreCalculator.Instance.AddBrokenBlock(TileKind.Fence);
                                if (destroyWrapperResult == DestroyResult.SuccessWithClearCondition)
                                {
                                    needUpdateClearConditionUI = true;
                                }
                            }
                        }
                        else if (tile.IsGenerator())
                        {
                            // Score is added only when GeneratorTileMatchProcess reports true, but
                            // the generator is always set aside so it survives the removal.
                            if (GeneratorTileMatchProcess(tile))
                            {
                                ScoreCalculator.Instance.AddBrokenBlock(tile.m_kind);
                            }
                            if (removeList == null)
                            {
                                removeList = new List<Tile>();
                            }
                            removeList.Add(tile);
                        }
                        else if (tile.IsSwitch())
                        {
                            // Switches are toggled by SwitchTileMatchProcess and set aside like
                            // generators.
                            SwitchTileMatchProcess(tile);
                            if (removeList == null)
                            {
                                removeList = new List<Tile>();
                            }
                            removeList.Add(tile);
                        }
                        else if (tile.CanDestroy() == false)
                        {
                            // Indestructible tiles are simply dropped from the match; they skip
                            // the animation and do not advance testCount.
                            matchedTiles.Remove(tile);
                        }
                        else
                        {
                            // Same wrapper-then-underlay removal as for the centre cube, applied
                            // to tiles whose bubble breaks with them.
                            if (tile.IsDestroyBubbleToo())
                            {
                                DestroyResult destroyWrapperResult = DestroyWrapper(tile.m_row, tile.m_column, DestroyBy.SuperOrb);
                                if (destroyWrapperResult != DestroyResult.Fail)
                                {
                                    m_tileBoard.RemoveTileWrapper(tile.m_row, tile.m_column);
                                    ScoreCalculator.Instance.AddBrokenBlock(TileKind.UpperlayerWrap);
                                    if (destroyWrapperResult == DestroyResult.SuccessWithClearCondition)
                                    {
                                        needUpdateClearConditionUI = true;
                                    }
                                }

                                DestroyResult destroyResult = DestroyUnderlay(tile.m_row, tile.m_column, DestroyBy.SuperOrb);
                                if (destroyResult != DestroyResult.Fail)
                                {
                                    m_tileBoard.RemoveTileUnderlay(tile.m_row, tile.m_column);
                                    if (destroyResult == DestroyResult.SuccessWithClearCondition)
                                    {
                                        needUpdateClearConditionUI = true;
                                    }
                                }
                            }

                            // Multi-life tiles are set aside when their process returns true,
                            // which keeps them on the board with one life fewer; single-life tiles
                            // are destroyed with DestroyBy.SuperOrb and stay in matchedTiles.
                            if (tile.IsSpawnAnotherTileAfterDestroy() == false)
                            {
                                if (tile.HasMultiLife())
                                {
                                    if (tile.IsMultiTile())
                                    {
                                        if (BowlingPinProcess(tile, ref matchedTiles, ref removeList))
                                        {
                                            if (removeList == null)
                                            {
                                                removeList = new List<Tile>();
                                            }
                                            removeList.Add(tile);
                                        }
                                    }
                                    else
                                    {
                                        if (DetectMultiLifeTileAndProcess(tile, ref matchedTiles, DestroyBy.SuperOrb))
                                        {
                                            if (removeList == null)
                                            {
                                                removeList = new List<Tile>();
                                            }
                                            removeList.Add(tile);
                                        }
                                    }
                                }
                                else
                                {
                                    tile.Destroy(DestroyBy.SuperOrb);
                                }
                            }
                            else
                            {
                                // Among tiles that spawn another tile after destruction, only
                                // MagicBox has handling here; any other such kind is neither
                                // destroyed nor set aside, so it still flies to the centre below.
                                if (tile.m_kind == TileKind.MagicBox)
                                {
                                    DetectMagicBoxTileAndProcess(tile, DestroyBy.SuperOrb);
                                    if (removeList == null)
                                    {
                                        removeList = new List<Tile>();
                                    }
                                    removeList.Add(tile);
                                }
                            }

                            // A tile flies into the cube only if it was not set aside, i.e. it
                            // will really be removed from the board.
                            if(removeList == null || (removeList != null && !removeList.Contains(tile))){
                                gotoTheBlackHole = true;
                            }

                            // 블랙홀 초이스, 타일 다른 효과 중 택일, 대체
                            if (gotoTheBlackHole)
                            {
                                Vector3 fromPos = tile.m_linkedGameObject.transform.position;
                                Vector3 destPos = selectedTile.m_linkedGameObject.transform.position;

                                // The control point sits 100 units off the midpoint along a
                                // perpendicular (the direction rotated to (y, -x)), bending the
                                // path. Example: from (0,0) to (10,0) the direction is (1,0), the
                                // normal (0,-1), and midPos is (5,-100).
                                Vector3 centerPos = (fromPos + destPos) / 2f;
                                Vector3 directionPos = (destPos - fromPos).normalized;
                                Vector3 normalPos = new Vector3(directionPos.y, -directionPos.x);
                                Vector3 midPos = centerPos + (normalPos * 100f);
                                // Catmull-Rom path through start, offset midpoint and cube over
                                // 0.35 s with path resolution 10; the call is not awaited, so
                                // flights overlap.
                                tile.m_linkedGameObject.transform.DOPath(new Vector3[3] { fromPos, midPos, destPos }, 0.35f, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D, 10);
                            }
                            testCount++;
                            // testCount runs 1,2,3,4,5; at 5 it pauses and resets to 0, so the
                            // sweep pauses after every fifth tile that reaches this point.
                            if (testCount % 6 == 5)
                            {
                                yield return Yielders.WaitForSeconds(SuperCubeDelayPerLine);
                                usedTime += SuperCubeDelayPerLine;
                                testCount = 0;
                            }
                        }
                    }
                }
            }
        }

        /// usedTime이 최종시간이 되기까지 시간을 기다려준다.
        yield return Yielders.WaitForSeconds(SuperCubeEffectFullTime - usedTime);

        // 특별하게 처리한 경우는 제외하는 처리.
        if (removeList != null && removeList.Count > 0)
        {
            // Set-aside tiles are cleared of their pending destruction state and then removed from
            // matchedTiles so RemoveTiles leaves them in place.
            removeList.ForEach(t => { t.destroySequence = 0; t.waitForDestroy = false; });
            matchedTiles.RemoveAll(tile => removeList.Contains(tile));
        }

        if (ClientDataManager.Instance.GetCurrentCharacter() != null)
        {
            ClientDataManager.Instance.GetCurrentCharacter().MatchProgress(matchedTiles);
        }

        // Score, board removal and clear conditions all use the filtered matchedTiles, after
        // set-aside tiles were taken out.
        UpdateCurrentScore(matchedTiles);
        // Read before RemoveTiles and the refill; the goal trail below starts from this position.
        Vector3 selectedTilePosition = selectedTile.m_linkedGameObject.transform.position;

        m_tileBoard.RemoveTiles(matchedTiles);
        // The checker's result only upgrades the flag; a true value from an earlier destroy is
        // never cleared.
        bool result = m_clearConditionChecker.AddMatchedTileResult(matchedTiles);

        if (needUpdateClearConditionUI == false)
        {
            needUpdateClearConditionUI = result;
        }

        m_clearConditionChecker.MoveForward();

        // A super cube counts as one move whatever the number of tiles removed.
        m_currentUsedMoveCountForServer++;
        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (uiGame != null)
        {
            if (needUpdateClearConditionUI)
            {
                // The trail goes from the cube through a random waypoint to the goal centre over
                // 0.7 s; the goal UI is refreshed only in OnComplete, after the effect is
                // disabled, so the counter changes when the particle arrives.
                Vector3 targetPosition = (uiGame == null) ? Vector3.zero : uiGame.GetGoalCenterPosition();
                GameObject effect = EffectManager.Instance.ShowEffect(EffectType.TrailParticleAfterBlackhole, selectedTilePosition);
                Vector3 randomPos = TileUtility.GetRandomWaypoint(selectedTilePosition, targetPosition);
                effect.transform.DOPath(new Vector3[2] { randomPos, targetPosition }, 0.7f, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D, 10).SetEase(DG.Tweening.Ease.InOutQuart).OnComplete(() =>
                {
                    effect.SendMessage("Disable");
                    uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
                    EffectManager.Instance.ShowEffect(EffectType.GoalEffectAfterBlackhole, targetPosition);
                });
            }
            uiGame.UpdateStarRate();
            uiGame.UpdateMoveText();
        }


        // Model before view and fill before spawn: existing tiles drop first, then new tiles are
        // created into the cells that remain empty.
        List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();           // ?Tile를 내림.
        m_tileBoardView.FillTiles(movedTiles);                                // View를 움직이는 처리. (다 내려가고 나서 생성된 Tile 배치 처리를 위해 시간차로 내림). ?TileView가 내림.
        List<Tile> spawnedTiles = m_tileBoard.SpawnNewTiles();          // ?Tile 만듦.
        m_tileBoardView.SpawnTiles(spawnedTiles);                             // ?TileView 만듦.

        // Called with the freshly spawned tiles, after the model spawn and view spawn have both
        // run.
        SpawnNewTileBelowSpawner(spawnedTiles);
        ShowMatchResult(matchedTiles.Count);

        // On portal stages the coroutine polls each frame until every moved and spawned tile's
        // Rigidbody2D is kinematic, dropping settled tiles from both lists; other stages only wait
        // zero seconds before continuing.
        if (CurrentStage.HasPortal() == true)
        {
            // 모든 타일의 visual & model process가 끝나기까지 대기.
            while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
            {
                // 이동과 생성이 끝난 타일은 따로 뺀다.
                List<Tile> settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (settedTile != null)
                {
                    spawnedTiles.RemoveAll(t => settedTile.Contains(t));
                }

                List<Tile> moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (moveCompleteTile != null)
                {
                    movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));
                }

                yield return null;
            }
        }
        else
        {
            yield return Yielders.WaitForSeconds(0);
        }

        // The follow-up processes run strictly one after another; conveyor direction depends on
        // m_switchOn.
        yield return StartCoroutine(ToyMatchProcess());
        yield return StartCoroutine(UnderlayObjectRevealProcess());
        if (m_switchOn == false)
        {
            yield return StartCoroutine(ConveyorBeltMovementProcess());
        }
        else
        {
            yield return StartCoroutine(ConveyorBeltMovementProcessReverse());
        }

        // Mission 확인
        bool missionSuccess = CheckMissionSuccess();
        // On mission success the coroutine ends here, before ice, switches, generators, time bombs
        // or shuffling run.
        if (missionSuccess)
        {
            yield break;
        }

        // IceGenerateProcess runs only when no removed tile reports CanMakeIce.
        if (matchedTiles.Find(t => t.CanMakeIce()) == null)
        {
            yield return StartCoroutine(IceGenerateProcess());
        }

        UpdateColorChanger(spawnedTiles);
        yield return StartCoroutine(SwitchTileProcess());
        yield return StartCoroutine(GeneratorTileProcess());

        List<Tile> timeOutTile;
        // UpdateTimeBomb returning false ends the game with the spawned tiles and the bombs that
        // timed out.
        bool timeExist = UpdateTimeBomb(spawnedTiles, out timeOutTile);
        if (timeExist == false)
        {
            /// 게임 끝.
            GameOver(spawnedTiles, timeOutTile);
            yield break;
        }

        // Mission 확인
        missionSuccess = CheckMissionFailed();
        // A true result from CheckMissionFailed also ends the coroutine with input locked.
        if (missionSuccess)
        {
            yield break;
        }

        // 남은 타일판에 매칭가능 타일 있는지 찾고 없으면 섞기 처리.
        yield return StartCoroutine(ShuffleProcess());
        // Set inside ShuffleProcess when all reshuffles failed; the game is already over at this
        // point.
        if (m_shuffleFailed)
        {
            yield break;
        }

        // Overlay state is refreshed and passive skills run before the player gets input back.
        UpdateTileOverlayState();
        yield return StartCoroutine(PassiveSkillProcess());
        m_inputable = true;
    }

    /// <summary>
    /// Does nothing while a match exists. Otherwise it announces the reshuffle, waits 0.3 s and
    /// shuffles model then view, rechecking after each view coroutine. Trace: failCount 0, 1 and 2
    /// each shuffle; with still no match, failCount 3 triggers GameOver(null, null), so at most
    /// three shuffles happen.
    /// </summary>
    private IEnumerator ShuffleProcess()
    {
        // Reset on every call so a stale failure from an earlier turn cannot stop the caller.
        m_shuffleFailed = false;
        if (m_tileBoard.FindMatchTiles() == false)
        {
            SoundManager.Instance.PlayFX(SoundType.BlockRealocateInform, false);
            yield return Yielders.WaitForSeconds(0.3f);
            int failCount = 0;
            do
            {
                if (failCount >= 3)
                {
                    GameOver(null, null);
                    m_shuffleFailed = true;
                    yield break;
                }

                m_tileBoard.Shuffle();
                SoundManager.Instance.PlayFX(SoundType.BlockRealocateAction, false);
                yield return StartCoroutine(m_tileBoardView.Shuffle(m_tileBoard));
                failCount++;
            } while (m_tileBoard.FindMatchTiles() == false);
        }
    }

    /// <summary>
    /// Ordinary match. MatchDestroyProcess may change matchedTiles through ref and reports whether
    /// a special item should appear; after removal and the move count, the item is placed for
    /// selectedTile before the refill so FillEmptyPlace already sees it.
    /// </summary>
    protected IEnumerator MatchProcess(Tile selectedTile, List<Tile> matchedTiles, float preDelay, int destroySequence)
    {
        m_inputable = false;
        yield return Yielders.WaitForSeconds(preDelay);

        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        bool itemCreated = MatchDestroyProcess(selectedTile, ref matchedTiles, destroySequence);
        // When an item is created, the item view process is used and character progress, score and
        // star rate are updated here; the other branch updates none of these here.
        if (itemCreated)
        {
            yield return StartCoroutine(MatchViewProcessWhenItemCreated(selectedTile, matchedTiles));
            if (ClientDataManager.Instance.GetCurrentCharacter() != null)
            {
                ClientDataManager.Instance.GetCurrentCharacter().MatchProgress(matchedTiles);
            }
            UpdateCurrentScore(matchedTiles);
            if (uiGame != null)
            {
                uiGame.UpdateStarRate();
            }
        }
        else
        {
            yield return StartCoroutine(MatchViewProcess(matchedTiles));
        }

        // Removal, clear conditions and MoveForward run after the view coroutine has finished.
        m_tileBoard.RemoveTiles(matchedTiles);
        m_clearConditionChecker.AddMatchedTileResult(matchedTiles);
        m_clearConditionChecker.MoveForward();

        m_currentUsedMoveCountForServer++;
        if (uiGame != null)
        {
            // For a bomb-missile match the goal counter is refreshed directly.
            if (selectedTile.m_kind == TileKind.special_bombmissile)
            {
                uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
            }
            uiGame.UpdateMoveText();
        }

        if (itemCreated)
        {
            // The item strength comes from ValidTileCountInList over the final matchedTiles, and
            // its creation is recorded for missions.
            Tile itemTile = m_tileBoard.CreateItem(selectedTile, ValidTileCountInList(matchedTiles));
            m_tileBoardView.CreateItem(itemTile, itemTile.m_colorInfo);
            MissionManager.Instance.AddSpecialBlockCreationCount(itemTile.m_kind, 1);
        }

        List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();
        m_tileBoardView.FillTiles(movedTiles);
        // Called between the drop and the spawn, unlike the super cube path.
        UpdateTileOverlayStateOnDrop();
        List<Tile> spawnedTiles = m_tileBoard.SpawnNewTiles();
        m_tileBoardView.SpawnTiles(spawnedTiles);

        SpawnNewTileBelowSpawner(spawnedTiles);

        ShowMatchResult(matchedTiles.Count);

        if (CurrentStage.HasPortal())
        {
            while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
            {
                // 이동과 생성이 끝난 타일은 따로 뺀다.
                List<Tile> settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (settedTile != null)
                {
                    spawnedTiles.RemoveAll(t => settedTile.Contains(t));
                }

                List<Tile> moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (moveCompleteTile != null)
                {
                    movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));
                }
                yield return null;
            }
        }
        else
        {
            yield return Yielders.WaitForSeconds(0);
        }

        yield return StartCoroutine(ToyMatchProcess());
        yield return StartCoroutine(UnderlayObjectRevealProcess());
        // LocationChangeProcess runs in this path only, between underlay reveal and conveyor
        // movement.
        yield return StartCoroutine(LocationChangeProcess());
        if (m_switchOn == false)
        {
            yield return StartCoroutine(ConveyorBeltMovementProcess());
        }
        else
        {
            yield return StartCoroutine(ConveyorBeltMovementProcessReverse());
        }

        // Mission 확인
        bool missionSuccess = CheckMissionSuccess();
        if (missionSuccess)
        {
            yield break;
        }

        // Same rule as the super cube path: ice is generated only when no removed tile reports
        // CanMakeIce.
        if (matchedTiles.Find(t => t.CanMakeIce()) == null)
        {
            yield return StartCoroutine(IceGenerateProcess());
        }

        UpdateColorChanger(spawnedTiles);
        yield return StartCoroutine(SwitchTileProcess());
        yield return StartCoroutine(GeneratorTileProcess());

        List<Tile> timeOutTile;
        bool timeExist = UpdateTimeBomb(spawnedTiles, out timeOutTile);
        if (timeExist == false)
        {
            /// 게임 끝.
            GameOver(spawnedTiles, timeOutTile);
            yield break;
        }

        // Mission 확인
        missionSuccess = CheckMissionFailed();
        if (missionSuccess)
        {
            yield break;
        }

        yield return StartCoroutine(ShuffleProcess());             // 남은 타일판에 매칭가능 타일 있는지 찾고 없으면 섞기 처리.
        if (m_shuffleFailed)
        {
            yield break;
        }

        UpdateTileOverlayState();
        yield return StartCoroutine(PassiveSkillProcess());
        m_inputable = true;
    }

    /// <summary>
    /// Skill aimed at tiles. The character shot starts 0.5 s before preDelay ends, so the total
    /// wait is still preDelay (e.g. 1.2 gives 0.7 + 0.5). A non-destroying skill only redraws or
    /// wraps tiles and stops after the shuffle check; a destroying skill removes tiles and refills
    /// without a move count, MoveForward, item creation, conveyor, ice, switch, generator or time
    /// bomb steps.
    /// </summary>
    protected IEnumerator SkillMatchProcess(Skill currentSkill, List<Tile> matchedTiles, float preDelay, int destroySequence)
    {
        m_inputable = false;
        // SkillProcessing is set back to Playing only when the coroutine reaches one of its normal
        // ends.
        m_gameState = GameState.SkillProcessing;
        yield return Yielders.WaitForSeconds(preDelay - 0.5f);
        ShootCharacterToTiles(matchedTiles, null, null);
        yield return Yielders.WaitForSeconds(0.5f);

        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        // 타일 파괴 안하는 스킬인 경우(타일 변형 등)
        if (currentSkill.IsDestroySkill() == false)
        {
            // MakeWrapper puts a new wrapper of the skill's target kind and colour on each chosen
            // cell; other non-destroying skills redraw each tile's sprite from its current data.
            if (currentSkill is MakeWrapper)
            {
                foreach (Tile currentTile in matchedTiles)
                {
                    this.AddNewWrapper(currentSkill.TargetTile, currentSkill.TargetTileColor, 0, currentTile.m_row, currentTile.m_column);
                    EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, currentTile.m_linkedGameObject.transform);
                }
            }
            else
            {
                foreach (Tile tile in matchedTiles)
                {
                    tile.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(tile);
                    EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, tile.m_linkedGameObject.transform);
                }
            }

            if (uiGame != null)
            {
                uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
                uiGame.UpdateStarRate();
            }

            // Only success is checked on this branch; nothing was destroyed, so no refill or
            // failure check runs.
            if (CheckMissionSuccess())
            {
                yield break;
            }

            yield return StartCoroutine(ShuffleProcess());             // 남은 타일판에 매칭가능 타일 있는지 찾고 없으면 섞기 처리.
            if (m_shuffleFailed)
            {
                yield break;
            }
            UpdateTileOverlayState();

            m_gameState = GameState.Playing;
            m_inputable = true;
            yield break;
        }

        foreach (Tile tile in matchedTiles)
        {
            EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, tile.m_linkedGameObject.transform);
        }

        // A null selected tile means no item position, and the returned item flag is ignored.
        MatchDestroyProcess(null, ref matchedTiles, destroySequence);

        yield return StartCoroutine(MatchViewProcess(matchedTiles));

        m_tileBoard.RemoveTiles(matchedTiles);
        m_clearConditionChecker.AddMatchedTileResult(matchedTiles);

        if (uiGame != null)
        {
            uiGame.UpdateMoveText();
        }

        List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();      // Tile를 내림.
        m_tileBoardView.FillTiles(movedTiles);                           // View를 움직이는 처리. (다 내려가고 나서 생성된 Tile 배치 처리를 위해 시간차로 내림). TileView가 내림.
        UpdateTileOverlayStateOnDrop();
        List<Tile> spawnedTiles = m_tileBoard.SpawnNewTiles();     // Tile 만듦.
        m_tileBoardView.SpawnTiles(spawnedTiles);                        // TileView 만듦.

        SpawnNewTileBelowSpawner(spawnedTiles);
        ShowMatchResult(matchedTiles.Count);

        // Same settle-wait as the other paths: per frame on portal stages until every moved and
        // spawned tile is kinematic, otherwise a zero wait.
        if (CurrentStage.HasPortal())
        {
            // 모든 타일의 visual & model process가 끝나기까지 대기.
            while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
            {
                // 이동과 생성이 끝난 타일은 따로 뺀다.
                List<Tile> settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (settedTile != null)
                {
                    spawnedTiles.RemoveAll(t => settedTile.Contains(t));
                }

                List<Tile> moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (moveCompleteTile != null)
                {
                    movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));
                }
                yield return null;
            }
        }
        else
        {
            yield return Yielders.WaitForSeconds(0);
        }

        yield return StartCoroutine(ToyMatchProcess());
        yield return StartCoroutine(UnderlayObjectRevealProcess());

        // Mission 확인
        bool missionSuccess = CheckMissionSuccess();
        if (missionSuccess)
        {
            yield break;
        }

        // Mission 확인
        missionSuccess = CheckMissionFailed();
        if (missionSuccess)
        {
            yield break;
        }

        yield return StartCoroutine(ShuffleProcess());             // 남은 타일판에 매칭가능 타일 있는지 찾고 없으면 섞기 처리.
        if (m_shuffleFailed)
        {
            yield break;
        }

        // State is restored only after the shuffle check passes.
        UpdateTileOverlayState();
        m_gameState = GameState.Playing;
        m_inputable = true;
    }
    /// <summary>
    /// Skill aimed at wrappers. Timing matches the tile overload: preDelay minus 0.5 s, the shot,
    /// then 0.5 s. For a destroying skill the wrappers are processed, shown for a fixed 0.7 s and
    /// removed from the board with no refill; a non-destroying skill goes straight to the shuffle
    /// check.
    /// </summary>
    protected IEnumerator SkillMatchProcess(Skill skill, List<TileWrapper> matchedTileWrappers, float preDelay, int destroySequence)
    {
        m_inputable = false;
        m_gameState = GameState.SkillProcessing;

        yield return Yielders.WaitForSeconds(preDelay - 0.5f);
        ShootCharacterToTiles(null, matchedTileWrappers, null);
        yield return Yielders.WaitForSeconds(0.5f);

        for (int i = 0; i < matchedTileWrappers.Count; i++)
        {
            EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, matchedTileWrappers[i].m_linkedGameObject.transform);
        }

        // Mission checks happen only after wrappers were actually removed.
        if (skill.IsDestroySkill())
        {
            MatchDestroyProcess(ref matchedTileWrappers);

            yield return Yielders.WaitForSeconds(0.7f);
            
            m_tileBoard.RemoveTileWrappers(matchedTileWrappers);

            if (CheckMissionSuccess())
            {
                yield break;
            }

            if (CheckMissionFailed())
            {
                yield break;
            }
        }

        yield return StartCoroutine(ShuffleProcess());             // 남은 타일판에 매칭가능 타일 있는지 찾고 없으면 섞기 처리.
        if (m_shuffleFailed)
        {
            yield break;
        }
        UpdateTileOverlayState();

        // Shown after the shuffle check, using the wrapper count.
        ShowMatchResult(matchedTileWrappers.Count);

        m_gameState = GameState.Playing;
        m_inputable = true;
    }
    /// <summary>
    /// Runs a skill that needs none of the match steps: it awaits the skill's own Activate
    /// coroutine while input is locked and the state is SkillProcessing, then restores Playing and
    /// input.
    /// </summary>
    protected IEnumerator EtcSkillProcess(Skill currentSkill)
    {
        m_inputable = false;
        m_gameState = GameState.SkillProcessing;

        yield return StartCoroutine(currentSkill.Activate());

        m_gameState = GameState.Playing;
        m_inputable = true;
    }

    #endregion
}
