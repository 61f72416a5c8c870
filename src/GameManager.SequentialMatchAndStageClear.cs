/*
 * Resolves the board after a skill hit or after a selected tile's chain of generated special
 * items, and runs the stage-clear sequence that turns leftover moves into special tiles. Both
 * match coroutines lock input and damage or destroy the hit objects. They report fully destroyed
 * ones to m_clearConditionChecker, refill the board through m_tileBoard and m_tileBoardView, and
 * wait for falling tiles to settle on portal stages. They then check for clear or failure, shuffle
 * if needed and unlock input. When a check passes, CheckMissionSuccess calls StageClear, which
 * starts ChangeRemainMoveToItem, which ends by starting FinalMatchProcess.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameManager : PelbeLor.Library.TMonoSingleton<GameManager>
{
    /// <summary>
    /// Handles objects hit by a skill on three layers (tiles, wrappers, underlays). Objects with
    /// more than one life lose one and stay on the board. The rest are destroyed, reported to the
    /// clear condition and removed. Returns early with input still locked if the stage is cleared
    /// or lost, or if the shuffle fails.
    /// </summary>
    protected IEnumerator SkillMatchProcess(bool isDestroySkill, List<Tile> matchedTiles, List<TileWrapper> matchedTileWrappers, List<TileUnderlay> matchedTileUnderlays, float preDelay, int destroySequence)
    {
        m_inputable = false;

        m_gameState = GameState.SkillProcessing;

        // The 0.5 seconds taken off here are waited after the shot, so the total wait before
        // effects is preDelay. For example, 1.2 gives 0.7 before the shot and 0.5 after.
        yield return Yielders.WaitForSeconds(preDelay - 0.5f);

        ShootCharacterToTiles(matchedTiles, matchedTileWrappers, matchedTileUnderlays);

        yield return Yielders.WaitForSeconds(0.5f);

        // 스킬 타겟 이펙트 처리
        int targetRow = 0;
        // These end up holding the position of the last object processed: underlays overwrite
        // wrappers, which overwrite tiles. They stay 0,0 if every list is null or empty, and
        // UpdateCurrentScore uses them as the score position.
        int targetColumn = 0;

        // matchedTiles 은 SubTile 은 포함하지 않고, BigMultilayeredObject 은 모두 포함
        if (matchedTiles != null)
        {
            // Created only when needed. Tiles placed here stay on the board, so they are later
            // taken out of matchedTiles and are neither counted for the clear condition nor
            // removed from the board.
            List<Tile> removeList = null;

            for (int i = 0; i < matchedTiles.Count; i++)
            {
                var matchedTile = matchedTiles[i];

                // 다음을 모두 만족하는 타일은 실제 player 의 목표 타일이 아니기 때문에 life 계산을 하지 않음
                // - 다중 life 를 가진 타일이고
                // - 멀티 타일이 아니면서 (즉, 다중 life 타일이 2개로 구성되어 있을 경우, 둘 중 하나만 매칭이 되었을 때는 count 를 감소시키지 않음)
                if (matchedTile.HasMultiLife() && matchedTile.IsMultiTile() == false)
                {
                    matchedTile.m_count--;
                }
                // 장애물
                if (matchedTile.m_kind == TileKind.BigMultilayeredObject)
                {
                    // matchedTiles is passed by ref and Count is read again on every pass, so
                    // entries the call appends are visited by this same loop. A true result keeps
                    // the obstacle itself on the board.
                    if (BowlingPinProcess(matchedTile, ref matchedTiles, ref removeList))
                    {
                        if (removeList == null)
                            removeList = new List<Tile>();

                        removeList.Add(matchedTile);
                    }
                }
                else if (matchedTile.HasMultiLife())
                {
                    // The tile is still alive with fewer lives, so its sprite is refreshed for the
                    // new state and it is kept off the board removal list.
                    matchedTile.PlayDestroyFX();

                    matchedTile.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(matchedTile);

                    if (removeList == null)
                        removeList = new List<Tile>();

                    removeList.Add(matchedTile);
                }
                else
                {
                    if (matchedTile.m_kind == TileKind.MagicBox)
                    {
                        // A magic box is handed to its own handler and kept out of the bulk board
                        // removal below.
                        DetectMagicBoxTileAndProcess(matchedTile);

                        if (removeList == null)
                            removeList = new List<Tile>();

                        removeList.Add(matchedTile);
                    }
                    else
                    {
                        // Only this branch destroys the tile outright. It stays in matchedTiles,
                        // so RemoveTiles at the end takes it off the board.
                        TileSpawnChecker.RemoveOnBoard(matchedTile.m_kind, matchedTile.m_colorInfo);

                        matchedTile.Destroy();
                    }
                }

                // Score and the target effect apply to every matched tile, including ones that
                // survive with a life less.
                ScoreCalculator.Instance.AddBrokenBlock(matchedTile.m_kind);

                targetRow = matchedTile.m_row;
                targetColumn = matchedTile.m_column;

                EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, matchedTile.m_linkedGameObject.transform);
            }

            //@ 여기서 제거!
            if (removeList != null)
            {
                // Removal is deferred to here so entries are not skipped while the index loop
                // runs.
                matchedTiles.RemoveAll(t => removeList.Contains(t));
            }

            // Only tiles that were really destroyed remain in the list at this point, so the clear
            // condition and the board see the same set.
            m_clearConditionChecker.AddMatchedTileResult(matchedTiles);
            m_tileBoard.RemoveTiles(matchedTiles);
        }

        if (matchedTileWrappers != null)
        {
            List<TileWrapper> removeList = null;

            for (int i = 0; i < matchedTileWrappers.Count; i++)
            {
                TileWrapper wrapper = matchedTileWrappers[i];
                // A wrapper with spare lives only loses one and stays. Other wrappers are
                // destroyed and cleared from the board cell right away, unlike tiles, which are
                // removed in bulk.
                if (wrapper.HasMultiLife())
                {
                    wrapper.DecreaseLife();

                    // 컬렉션 도중 데이터를 삭제하면 안됨으로 따로 처리.
                    if (removeList == null)
                        removeList = new List<TileWrapper>();

                    removeList.Add(wrapper);
                }
                else
                {
                    TileSpawnChecker.RemoveOnBoard(wrapper.m_kind, wrapper.m_colorInfo);

                    wrapper.Destroy();

                    m_tileBoard.RemoveTileWrapper(wrapper.m_row, wrapper.m_column);
                }

                ScoreCalculator.Instance.AddBrokenBlock(wrapper.m_kind);

                targetRow = wrapper.m_row;
                targetColumn = wrapper.m_column;

                EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, wrapper.m_linkedGameObject.transform);
            }

            if (removeList != null)
            {
                matchedTileWrappers.RemoveAll(w => removeList.Contains(w));
            }

            // Receives only destroyed wrappers, because wrappers that kept a life were filtered
            // out above.
            m_clearConditionChecker.AddMatchedTileWrapperResult(matchedTileWrappers);
        }

        if (matchedTileUnderlays != null)
        {
            List<TileUnderlay> removeList = null;

            for (int i = 0; i < matchedTileUnderlays.Count; i++)
            {
                TileUnderlay underlay = matchedTileUnderlays[i];
                // Same rule as for wrappers: a multi-life underlay loses one life and stays, any
                // other is destroyed and its cell cleared at once.
                if (underlay.HasMultiLife())
                {
                    underlay.DecreaseLife();

                    // 컬렉션 도중 데이터를 삭제하면 안됨으로 따로 처리.
                    if (removeList == null)
                        removeList = new List<TileUnderlay>();

                    removeList.Add(underlay);
                }
                else
                {
                    TileSpawnChecker.RemoveOnBoard(underlay.m_kind, underlay.m_colorInfo);

                    underlay.Destroy();

                    m_tileBoard.RemoveTileUnderlay(underlay.m_row, underlay.m_column);
                }

                ScoreCalculator.Instance.AddBrokenBlock(underlay.m_kind);

                targetRow = underlay.m_row;
                targetColumn = underlay.m_column;

                EffectManager.Instance.ShowEffect(EffectType.SkillTargetEffect, underlay.m_linkedGameObject.transform);
            }

            if (removeList != null)
            {
                matchedTileUnderlays.RemoveAll(u => removeList.Contains(u));
            }

            m_clearConditionChecker.AddMatchedTileUnderlayResult(matchedTileUnderlays);
        }

        // Uses the position of the last processed object as the score anchor.
        UpdateCurrentScore(targetRow, targetColumn);


        // Existing tiles fall into gaps first, then new tiles spawn. Overlays are re-evaluated in
        // between so the drop shows which groups can still become items.
        List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();
        m_tileBoardView.FillTiles(movedTiles);
        UpdateTileOverlayStateOnDrop();

        List<Tile> spawnedTiles = m_tileBoard.SpawnNewTiles();
        m_tileBoardView.SpawnTiles(spawnedTiles);
        // @오프 - 데이터 내려가는거 끝날 정도로만
        SpawnNewTileBelowSpawner(spawnedTiles);

        if (CurrentStage.HasPortal())
        {
            // @포탈 - 타일이 이동 완료될 때까지
            // 기대효과 : 유니티 물리엔진의 특성 상 포탈에서 튀는 일을 방지 할 수 있음
            List<Tile> settedTile;
            List<Tile> moveCompleteTile;
            // Each frame, tiles whose Rigidbody2D has turned kinematic are dropped from both
            // lists. The coroutine continues only once every moved and spawned tile has settled.
            while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
            {
                settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if(settedTile != null)
                {
                    spawnedTiles.RemoveAll(t => settedTile.Contains(t));
                }

                moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                if (moveCompleteTile != null)
                {
                    movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));
                }

                yield return null;
            }
        }
        else // 포탈이 없는 스테이지의 경우, 드롭되는 모션이 보일 정도로만
        {

            yield return Yielders.WaitForSeconds(0.0f);
        }

        // Toy matches and underlay reveals run after the refill so they see the settled board.
        yield return StartCoroutine(ToyMatchProcess());
        yield return StartCoroutine(UnderlayObjectRevealProcess());

        // Shuffle 연출때문에 추가됨.
        bool missionSuccess = CheckMissionSuccess();
        if (missionSuccess)
            yield break;

        if(CheckMissionFailed())
            yield break;

        // 셔플 체크
        yield return StartCoroutine(ShuffleProcess());

        // 셔플에 실패하면 진행 안됨
        if (m_shuffleFailed)
            yield break;

        // Runs after the shuffle so overlays reflect the final tile layout.
        UpdateTileOverlayState();

        

        // The lists were trimmed of surviving objects, so this counts only destroyed ones. For
        // example, 5 tiles with 2 surviving plus 1 destroyed wrapper gives 3 + 1 = 4.
        int matchedTilesCount = matchedTiles != null ? matchedTiles.Count : 0;
        int matchedWrappersCount = matchedTileWrappers != null ? matchedTileWrappers.Count : 0;
        int matchedUnderlayCount = matchedTileUnderlays != null ? matchedTileUnderlays.Count : 0;
        ShowMatchResult(matchedTilesCount + matchedWrappersCount + matchedUnderlayCount);

        m_gameState = GameState.Playing;
        m_inputable = true;
    }

    /// <summary>
    /// Fires a lightning bolt from the selected tile to each generated item, 0.1 seconds apart, and
    /// swaps each sprite when its bolt arrives. With 3 items and a travel time of 0.4, swaps happen
    /// at 0.5, 0.6 and 0.7, and the loop ends at 0.3. The final wait of 0.9 then hides every bolt
    /// at 1.2. An item whose effect comes back null gets no bolt and no sprite swap here.
    /// </summary>
    protected IEnumerator ChangeSprites(Tile selectedTile, List<Tile> generatedItem)
    {
        List<Tile>.Enumerator enumerator = generatedItem.GetEnumerator();
        List<GameObject> generatedLightning = new List<GameObject>();
        float lastLightTravelTime = 0.0f;
        while (enumerator.MoveNext())
        {
            Tile tile = enumerator.Current;
            TileView tileView = tile.m_linkedGameObject.GetComponent<TileView>();
            GameObject lightningSource = EffectManager.Instance.ShowEffect(EffectType.LightningSource, selectedTile.m_linkedGameObject.transform);
            if (lightningSource != null)
            {
                generatedLightning.Add(lightningSource);
                ParticleShooter lightningBolt = lightningSource.GetComponent<ParticleShooter>();
                lightningBolt.m_target = tileView.transform;
                lightningBolt.Shoot();
                yield return Yielders.WaitForSeconds(0.1f);
                StartCoroutine(DelayedSetSprite(tileView, tile, lightningBolt.TravelTime));
                lastLightTravelTime = lightningBolt.TravelTime;
            }
        }

        // Uses only the last bolt's travel time, which covers the others when all bolts share the
        // same travel time.
        yield return Yielders.WaitForSeconds(lastLightTravelTime + 0.5f);

        List<GameObject>.Enumerator lightningEnumerator = generatedLightning.GetEnumerator();
        while (lightningEnumerator.MoveNext())
        {
            lightningEnumerator.Current.SetActive(false);
        }
    }

    /// <summary>
    /// The tile has already changed kind, so progress and the clear condition are credited with
    /// m_prevKind and m_prevColorInfo, one unit each.
    /// </summary>
    private IEnumerator DelayedSetSprite(TileView tileView, Tile tile, float delay, bool affectToClearCondition = true)
    {
        yield return Yielders.WaitForSeconds(delay);

        EffectManager.Instance.ShowEffect(EffectType.Change, tileView.transform);
        SoundManager.Instance.PlayFX(SoundType.SpecialCreated);

        tileView.SetSpriteFor(tile);

        if (ClientDataManager.Instance.CurrentCharacter != null)
        {
            ClientDataManager.Instance.CurrentCharacter.MatchProgress(tile.m_prevKind, tile.m_prevColorInfo, 1);
        }

        if (affectToClearCondition == true)
        {
            // 클리어 조건에도 반영 해 줌.
            m_clearConditionChecker.AddMatchedTile(tile.m_prevKind, tile.m_prevColorInfo, 1);

            UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
            if (uiGame != null)
            {
                uiGame.UpdateSkill();
                uiGame.UpdateGameGoal();
                uiGame.UpdateStarRate();
            }
        }
    }

    /// <summary>
    /// Spends a move up front, then resolves the selected group. Plain and cube tiles are destroyed
    /// in one pass, and each remaining generated special item is fired in its own pass with its own
    /// refill. Turn-end processes follow (conveyors, ice, switches, generators, time bombs,
    /// shuffle, passive skills) before input is restored.
    /// </summary>
    protected IEnumerator SequentialMatchProcess(Tile selectedTile, List<Tile> generatedItemList, float preDelay)
    {
        bool isIceTileMatched = false;

        m_inputable = false;

        // 캐릭터가 선행시킴
        m_clearConditionChecker.MoveForward();
        m_currentUsedMoveCountForServer++;

        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (uiGame != null)
        {
            uiGame.UpdateMoveText();
        }

        yield return Yielders.WaitForSeconds(preDelay);

        List<Tile> matchedTiles = new List<Tile>();
        List<Tile> spawnedTiles = null;

        int totalMatchedTileCount = 0;

        // Normal tiles and the two cube specials are destroyed directly. Every other generated
        // item stays in generatedItemList to be shown by lightning and then fired one at a time.
        matchedTiles.AddRange(generatedItemList.FindAll(tile => tile.m_kind == TileKind.normal
                                                          || tile.m_kind == TileKind.special_missilecube
                                                          || tile.m_kind == TileKind.special_bombcube));

        generatedItemList.RemoveAll(tile => tile.m_kind == TileKind.normal
                                          || tile.m_kind == TileKind.special_missilecube
                                          || tile.m_kind == TileKind.special_bombcube);

        // Stays 0 for every pass, so all destroy passes here share one sequence value.
        int destroySequence = 0;

        GameObject lightEffect = EffectManager.Instance.ShowEffect(EffectType.Light, selectedTile.m_linkedGameObject.transform);

        yield return StartCoroutine(ChangeSprites(selectedTile, generatedItemList));

        if (lightEffect != null)
        {
            lightEffect.SetActive(false);
        }


        // 생성된 아이템이 없을 경우
        if (generatedItemList.Count == 0)
        {
            // No specials to fire, so the plain tiles go through a single destroy, view, remove
            // and refill pass.
            MatchDestroyProcess(null, ref matchedTiles, destroySequence);
            yield return StartCoroutine(MatchViewProcess(matchedTiles));
            m_tileBoard.RemoveTiles(matchedTiles);
            m_clearConditionChecker.AddMatchedTileResult(matchedTiles);

            if (uiGame != null)
            {
                uiGame.UpdateStarRate();
            }

            List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();
            m_tileBoardView.FillTiles(movedTiles);
            UpdateTileOverlayStateOnDrop();

            spawnedTiles = m_tileBoard.SpawnNewTiles();
            m_tileBoardView.SpawnTiles(spawnedTiles);
            // @오프 - 데이터 내려가는거 끝날 정도로만
            SpawnNewTileBelowSpawner(spawnedTiles);
            updateStarRate();

            if (CurrentStage.HasPortal())
            {
                // @포탈 - 타일이 이동 완료될 때까지
                // 기대효과 : 유니티 물리엔진의 특성 상 포탈에서 튀는 일을 방지 할 수 있음
                List<Tile> settedTile;
                List<Tile> moveCompleteTile;
                while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
                {

                    settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                    if (settedTile != null)
                    {
                        spawnedTiles.RemoveAll(t => settedTile.Contains(t));
                    }

                    moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                    if (moveCompleteTile != null)
                    {
                        movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));
                    }

                    yield return null;
                }
            }
            else // 포탈이 없는 스테이지의 경우, 드롭되는 모션이 보일 정도로만
            {

                yield return Yielders.WaitForSeconds(0.0f);
            }

            // Counted after the settle wait. In the item branch the count is taken before the
            // wait, and the sum is the same either way.
            totalMatchedTileCount += matchedTiles.Count;

            yield return StartCoroutine(ToyMatchProcess());
            yield return StartCoroutine(UnderlayObjectRevealProcess());
        }
        // 생성된 아이템이 있을 경우
        else if (generatedItemList.Count > 0)
        {
            // Each item adds the tiles it hits to matchedTiles, which still holds the plain tiles
            // on the first pass. Those tiles are destroyed and refilled before the next item
            // fires. Items already flagged waitForDestroy are skipped, and a kind outside the
            // three branches adds nothing but still runs a destroy pass.
            foreach (Tile itemTile in generatedItemList)
            {
                if (itemTile.waitForDestroy != false)
                    continue;

                // Flagged before use so the same item is not fired twice if it is reached again.
                itemTile.waitForDestroy = true;
                itemTile.destroySequence = destroySequence;

                if (itemTile.m_kind == TileKind.special_bomb)
                {
                    m_tileBoard.UseSpecialBomb(itemTile, ref matchedTiles, itemTile.destroySequence);
                }
                else if (itemTile.m_kind == TileKind.special_horizontal ||
                         itemTile.m_kind == TileKind.special_vertical ||
                         itemTile.m_kind == TileKind.special_cross)
                {
                    m_tileBoard.UseSpecialMissile(itemTile, ref matchedTiles, itemTile.destroySequence);
                }
                else if (itemTile.m_kind == TileKind.special_colorcube)
                {
                    m_tileBoard.UseColorCube(itemTile, ref matchedTiles, itemTile.destroySequence);
                }

                MatchDestroyProcess(null, ref matchedTiles, destroySequence);
                yield return StartCoroutine(MatchViewProcess(matchedTiles));
                m_tileBoard.RemoveTiles(matchedTiles);
                m_clearConditionChecker.AddMatchedTileResult(matchedTiles);

                if (uiGame != null)
                {
                    uiGame.UpdateStarRate();
                }

                List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();
                m_tileBoardView.FillTiles(movedTiles);
                UpdateTileOverlayStateOnDrop();

                spawnedTiles = m_tileBoard.SpawnNewTiles();
                m_tileBoardView.SpawnTiles(spawnedTiles);
                // @오프 - 데이터 내려가는거 끝날 정도로만
                SpawnNewTileBelowSpawner(spawnedTiles);
                updateStarRate();

                totalMatchedTileCount += matchedTiles.Count;

                if (CurrentStage.HasPortal())
                {
                    // @포탈 - 타일이 이동 완료될 때까지
                    // 기대효과 : 유니티 물리엔진의 특성 상 포탈에서 튀는 일을 방지 할 수 있음
                    List<Tile> settedTile;
                    List<Tile> moveCompleteTile;
                    while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
                    {

                        settedTile = spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                        if (settedTile != null)
                        {
                            spawnedTiles.RemoveAll(t => settedTile.Contains(t));
                        }

                        moveCompleteTile = movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
                        if (moveCompleteTile != null)
                        {
                            movedTiles.RemoveAll(t => moveCompleteTile.Contains(t));
                        }

                        yield return null;
                    }
                }
                else // 포탈이 없는 스테이지의 경우, 드롭되는 모션이 보일 정도로만
                {

                    yield return Yielders.WaitForSeconds(0.0f);
                }

                destroySequence = 0;

                // 얼음 타일을 매치시켰는지 체크
                if (isIceTileMatched == false)
                {
                    // Checked before the list is cleared below, since the clear discards the
                    // evidence. The single-pass branch above never sets this flag.
                    if (matchedTiles.Find(t => t.CanMakeIce()) != null)
                        isIceTileMatched = true;
                }
                
                // Cleared so the next item's pass starts empty and totalMatchedTileCount counts
                // each tile once.
                matchedTiles.Clear();

                yield return StartCoroutine(ToyMatchProcess());
                yield return StartCoroutine(UnderlayObjectRevealProcess());
            }
        }

        ShowMatchResult(totalMatchedTileCount);

        // 포탈, 얼음 매치 처리가 끝난이후 턴을 넘기면 튀는 이슈가 존재함
        yield return StartCoroutine(LocationChangeProcess());
        if(m_switchOn == false) yield return StartCoroutine(ConveyorBeltMovementProcess());
        else if(m_switchOn == true) yield return StartCoroutine(ConveyorBeltMovementProcessReverse());

        // 미션 체크
        bool missionSuccess = CheckMissionSuccess();
        if (missionSuccess)
            yield break;

        // 얼음 타일 처리
        if (isIceTileMatched == false)
        {
            // New ice grows only on turns where no matched tile could make ice.
            yield return StartCoroutine(IceGenerateProcess());
        }

        // spawnedTiles holds the spawn list from the last refill pass only.
        UpdateColorChanger(spawnedTiles);
        yield return StartCoroutine(SwitchTileProcess());

        yield return StartCoroutine(GeneratorTileProcess());

        List<Tile> timeOutTile;
        // A false result means a time bomb ran out. GameOver receives the exploded tiles and the
        // coroutine stops with input locked.
        if (UpdateTimeBomb(spawnedTiles, out timeOutTile) == false)
        {
            GameOver(spawnedTiles, timeOutTile);
            yield break;
        }
        else
        {
            if (CheckMissionFailed())
                yield break;
        }

        // 타일이 더이상 매칭되지 않을 경우 셔플
        yield return StartCoroutine(ShuffleProcess());

        // 셔플에 실패하면 진행을 할 필요가 없음. TouchDisable 상태일테니까..
        if (m_shuffleFailed)
            yield break;

        UpdateTileOverlayState();

        // Passive skills run last, on the settled and possibly shuffled board, just before input
        // is reopened.
        yield return StartCoroutine(PassiveSkillProcess());

        m_inputable = true;
    }

    /// <summary>
    /// Recomputes match groups on the new layout, then turns off overlays on tiles that can no
    /// longer form an item.
    /// </summary>
    protected void UpdateTileOverlayStateOnDrop()
    {
        m_tileBoard.FindMatchTiles();

        m_tileBoardView.SetOverlayOffIfCantBeItem(m_tileBoard);
    }

    /// <summary>
    /// Resets every overlay, then walks m_tileBoard.MatchedList. Each group's size is counted
    /// without tiles held by a fixing wrapper. A group led by a normal tile gets an item overlay
    /// for that count. Other groups get a highlight only when that count is above 1 and they have
    /// no unique overlay. Each group must be non-empty, since its first element is read.
    /// </summary>
    protected void UpdateTileOverlayState()
    {
        m_tileBoardView.SetOverlayOff(m_tileBoard);

        foreach (List<Tile> matchTile in m_tileBoard.MatchedList)
        {
            // 매칭 타일이 아닌 픽스 래퍼 제외함
            int matchCount = matchTile.FindAll(tile => !GameManager.Instance.HasFixingWrapper(tile)).Count;

            if (matchTile[0].IsNormalTile())
            {
                    m_tileBoardView.SetItemOverlay(matchTile, matchCount);
            }
            else
            {
                if (matchTile[0].HasUniqueOverlay())
                    continue;

                if (matchCount > 1)
                {
                    m_tileBoardView.SetHighlightOverlay(matchTile);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the star display first so it is current whether or not the stage ends here.
    /// </summary>
    protected bool CheckMissionSuccess()
    {
        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (uiGame != null)
        {
            uiGame.UpdateStarRate();
        }

        // On clear, StageClear starts the remaining-move conversion, and true tells the caller to
        // stop its own flow.
        if (m_clearConditionChecker.IsCleared())
        {
            Logger.Log("Stage Clear!", "#00FF00");
            StageClear();
            return true;
        }

        return false;
    }

    protected bool CheckMissionFailed()
    {
        if (m_clearConditionChecker.IsGameOver())
        {
            Logger.Log("GAME OVER!", "#FF0000");
            GameOver();
            return true;
        }

        return false;
    }


    /// <summary>
    /// Sets the Clear state, disables touch, switches tile animators to the clear pose and starts
    /// turning leftover moves into special items.
    /// </summary>
    protected void StageClear()
    {
        m_gameState = GameState.Clear;

        m_needTileBoardInitializeRetryProbReset = true;

        PlayCharacterAnimation(AnimatorHash.Happy);

        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
        if (uiGame != null)
        {
            uiGame.SetMoveAlert(false);
        }

        UIManager.Instance.TouchDisable();
        m_tileBoardView.SetOverlayOffAndSetAnimatorParam(m_tileBoard, AnimatorHash.Clear, true);

        StartCoroutine(ChangeRemainMoveToItem());
    }

    /// <summary>
    /// One reward kind is picked for the whole run: Random.Range(0, 2) returns 0 or 1. With 0, each
    /// tile becomes a horizontal or vertical missile at random; with 1, each becomes a bomb. Every
    /// remaining move converts one random untouched transformable tile and adds remaining-move
    /// score. When tiles run out, later moves still score and count down. For example, 3 moves and
    /// 2 tiles convert 2 tiles and score 3 times.
    /// </summary>
    IEnumerator ChangeRemainMoveToItem()
    {
        m_inputable = false;
        yield return Yielders.WaitForSeconds(0.5f);

        GameObject clear = Instantiate(PelbeLor.Library.ResourceManager.Instance.Load<GameObject>("Prefabs/clear"));
        SoundManager.Instance.PlayFX(SoundType.UIIngameLevelClear);

        yield return Yielders.WaitForSeconds(2f);

        int randomItem = Random.Range(0, 2);

        List<Tile> generatedTileList = new List<Tile>();
        List<Tile> remainingNormalTiles = m_tileBoard.GetTransformableTiles();

        int changeCount = m_clearConditionChecker.m_remainMoves;
        // Captured before the loop counts m_remainMoves down to zero.
        m_remainMovesForAnalytics = m_clearConditionChecker.m_remainMoves;
        UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);

        for (int i = 0; i < changeCount; i++)
        {
            if (remainingNormalTiles.Count > 0)
            {
                // Magic Wand
                int randomIndex = Random.Range(0, remainingNormalTiles.Count);
                Tile targetTile = remainingNormalTiles[randomIndex];
                // Removed from the pool so no tile is picked twice.
                remainingNormalTiles.Remove(targetTile);
                generatedTileList.Add(targetTile);
                Vector3 targetPosition = targetTile.m_linkedGameObject.transform.position;
                Vector3 startPosition = uiGame == null ? Vector3.zero : uiGame.GetRemainMovePos();
                GameObject trailParticle = EffectManager.Instance.ShowEffect(EffectType.TrailParticle, startPosition);
                if (trailParticle != null)
                {
                    trailParticle.transform.DOMove(targetPosition, 0.3f).SetEase(Ease.OutSine).OnComplete(() =>
                    {
                        trailParticle.SendMessage("Disable");
                    });
                }

                SoundManager.Instance.PlayFX(SoundType.UIIngameRemainMove);
                yield return Yielders.WaitForSeconds(0.3f);
                // The spawn tracker drops the old kind and colour, and the new special is added
                // with no colour to match its new identity.
                m_tileSpawnChecker.RemoveOnBoard(targetTile.m_kind, targetTile.m_colorInfo);
                if (randomItem == 0)
                {
                    int isHorizontal = Random.Range(0, 2);

                    if (isHorizontal == 1)
                    {
                        targetTile.m_kind = TileKind.special_horizontal;
                    }
                    else
                    {
                        targetTile.m_kind = TileKind.special_vertical;
                    }
                }
                else if (randomItem == 1)
                {
                    targetTile.m_kind = TileKind.special_bomb;
                }

                m_tileSpawnChecker.AddSpawn(targetTile.m_kind, TileColorInfo.none);
                targetTile.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(targetTile);

                EffectManager.Instance.ShowEffect(EffectType.NormalExplosion, targetTile.m_linkedGameObject.transform);
            }

            // Receives the running move index starting at 1, so each step gets a distinct value up
            // to changeCount.
            UpdateRemainMoveToCurrentScore(i + 1);

            m_clearConditionChecker.m_remainMoves--;

            if (uiGame != null)
            {
                uiGame.UpdateStarRate();
                uiGame.UpdateMoveText();
            }
        }

        // Fires the converted specials. The list holds only tiles actually converted and may be
        // empty.
        StartCoroutine(FinalMatchProcess(generatedTileList));
    }
}
