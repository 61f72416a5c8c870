/*
 * Runs the in-game booster items and the board objects that react between moves, as part of the
 * game manager. The item coroutines (match items, random box, shuffle and colour change) each
 * block input, play an effect and wait a fixed time. They then change the tile board model and its
 * view, re-run the match, shuffle and overlay passes, and restore input. Helper routines handle
 * score gains, colour changers, time bombs, bowling pins, underlay reveals, location changers and
 * tile spawners. They work on the shared m_tileBoard, m_tileBoardView and m_clearConditionChecker
 * state. The flags m_gameState and m_inputable decide when the player may act again.
 */
using ElneFen.Logic;
using DG.Tweening;
using ProtoBufClientData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelbeLor.Library;
using TMPro;
using UnityEngine;

public partial class GameManager : TMonoSingleton<GameManager>
{
    #region old gamemanager

    /// <summary>
    /// Shared coroutine for items that destroy a given set of tiles. The hammer flips its effect on
    /// the left half of the board, and the cupid plays hearts and a cupid effect first. It then
    /// runs the usual destroy, refill and spawn chain, the toy, underlay, switch and generator
    /// passes, and finally a shuffle. Input is switched back on only at the very end, so any early
    /// exit (mission success, mission failure or failed shuffle) leaves input off.
    /// </summary>
    public IEnumerator IngameItemMatchProcess(IngameItemType usedItemType, Tile selectedTile, List<Tile> matchedTiles, float preDelay, int destroySequence)
    {
        // Input stays blocked for the whole sequence, including every awaited sub-coroutine.
        m_inputable = false;

        if (usedItemType == IngameItemType.hammer)
        {
            var hammer = EffectManager.Instance.ShowEffect(EffectType.IngameItemHammer, selectedTile.m_linkedGameObject.transform);
            
            // Integer division decides the side: with 9 columns, CurrentStageColumn / 2 is 4, so
            // columns 0 to 3 get a mirrored effect.
            if (selectedTile.m_column < CurrentStageColumn / 2)
            {
                hammer.transform.localScale = new Vector3(-1, 1, 1);
            }
            // The hammer ignores the caller's preDelay and always waits 0.87 seconds so its
            // animation can play out.
            preDelay = 0.87f;
        }
        else if (usedItemType == IngameItemType.cupid)
        {
            EffectManager.Instance.ShowEffect(EffectType.IngameItemCupid);
            SoundManager.Instance.PlayFX(SoundType.BoosterBowPrepare);
            preDelay = IngameItemColorClearPreDelay;
        }

        yield return Yielders.WaitForSeconds(preDelay);

        if(usedItemType == IngameItemType.cupid)
        {
            matchedTiles.ForEach(tile => { tile.m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.Heart); });

            PlayCupidEffect(selectedTile, matchedTiles);
            // An extra second lets the cupid effect finish before the tiles are destroyed.
            yield return Yielders.WaitForSeconds(1f);
        }

        // matchedTiles is passed by ref, so the destroy step may replace or extend the list that
        // every later step uses.
        MatchDestroyProcess(null, ref matchedTiles, destroySequence);
        // The match animation is awaited before the tiles leave the board model, so the views
        // still have their tiles while animating.
        yield return StartCoroutine(MatchViewProcess(matchedTiles));
        m_tileBoard.RemoveTiles(matchedTiles);
        m_clearConditionChecker.AddMatchedTileResult(matchedTiles);
        // The drop fill runs before new tiles spawn, so spawns only fill the cells still empty
        // after existing tiles have fallen.
        List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();
        m_tileBoardView.FillTiles(movedTiles);
        UpdateTileOverlayStateOnDrop();
        List<Tile> spawnedTiles = m_tileBoard.SpawnNewTiles();
        m_tileBoardView.SpawnTiles(spawnedTiles);

        // Spawner tiles are added to spawnedTiles on portal boards, so the settle loop below also
        // waits for them.
        SpawnNewTileBelowSpawner(spawnedTiles);

        ShowMatchResult(matchedTiles.Count);

        // On portal boards tiles fall by physics. The loop polls every frame and drops each
        // spawned or moved tile once its Rigidbody2D is kinematic again. It continues until both
        // lists are empty.
        if (CurrentStage.HasPortal())
        {
            List<Tile> settedTile;
            List<Tile> moveCompleteTile;
            while (spawnedTiles.Count != 0 || movedTiles.Count != 0)
            {
                settedTile = spawnedTiles.FindAll(t => { return t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true; });
                if(settedTile != null)
                {
                    spawnedTiles.RemoveAll(t => { return settedTile.Contains(t); });
                }
                moveCompleteTile = movedTiles.FindAll(t => { return t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true; });
                if(moveCompleteTile != null)
                {
                    movedTiles.RemoveAll(t => { return moveCompleteTile.Contains(t); });
                }
                yield return null;
            }
        }
        else
        {
            yield return Yielders.WaitForSeconds(0f);
        }

        yield return StartCoroutine(ToyMatchProcess());
        yield return StartCoroutine(UnderlayObjectRevealProcess());

        // On mission success the coroutine stops here, without restoring m_gameState,
        // m_currentIngameItem or input.
        bool missionSuccess = CheckMissionSuccess();
        if (missionSuccess)
        {
            yield break;
        }

        yield return StartCoroutine(SwitchTileProcess());
        yield return StartCoroutine(GeneratorTileProcess());
        if (CheckMissionFailed())
        {
            yield break;
        }

        yield return StartCoroutine(ShuffleProcess());
        if (m_shuffleFailed)
        {
            yield break;
        }

        UpdateTileOverlayState();

        // Only the ItemProcessing state is turned back into Playing; any other state set during
        // the sequence is kept.
        if (m_gameState == GameState.ItemProcessing)
        {
            m_gameState = GameState.Playing;
        }

        m_currentIngameItem = IngameItemType.none;
        m_inputable = true;
    }

    /// <summary>
    /// Magic wand booster: it spends the item, then turns the selected tile into a random special
    /// tile after the effect delay.
    /// </summary>
    public IEnumerator IngameItemRandomBoxProcess(Tile selectedTile)
    {
        m_inputable = false;

        ClientDataManager.Instance.UseUserItem(m_currentIngameItem);
        UIGame uiGame = UIManager.Instance.GetUI(UIType.kGame) as UIGame;
        if (uiGame != null)
        {
            uiGame.UpdateSetItemInfo();
        }

        var magicWand = EffectManager.Instance.ShowEffect(EffectType.IngameItemRandomItem, selectedTile.m_linkedGameObject.transform);
        if (selectedTile.m_column < CurrentStageColumn / 2)
        {
            magicWand.transform.localScale = new Vector3(-1, 1, 1);
        }
        SoundManager.Instance.PlayFX(SoundType.BoosterMagicwandPrepare);

        yield return Yielders.WaitForSeconds(0.87f);

        SoundManager.Instance.PlayFX(SoundType.BoosterMagicwandUsed);
        // Random.Range with int bounds excludes the upper bound, so randomValue is 0 to 99. That
        // gives 25% horizontal, 25% vertical, 45% bomb (50 to 94) and 5% colour cube (95 to 99).
        var randomValue = UnityEngine.Random.Range(0, 100);
        if (0 <= randomValue && randomValue < 25)
        {
            selectedTile.m_kind = TileKind.special_horizontal;
            selectedTile.m_colorInfo = TileColorInfo.none;
        }
        else if (25 <= randomValue && randomValue < 50)
        {
            selectedTile.m_kind = TileKind.special_vertical;
            selectedTile.m_colorInfo = TileColorInfo.none;
        }
        else if (50 <= randomValue && randomValue < 95)
        {
            selectedTile.m_kind = TileKind.special_bomb;
            selectedTile.m_colorInfo = TileColorInfo.none;
        }
        else
        {
            // Only the colour cube keeps a colour, picked from the stage's spawnable colours; the
            // line and bomb specials are colourless.
            selectedTile.m_kind = TileKind.special_colorcube;
            GetRandomColorBasedOnSpawnableInfo(out selectedTile.m_colorInfo);
        }

        selectedTile.m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(selectedTile);

        // Matches are recomputed because the changed tile can create or break match groups.
        m_tileBoard.FindMatchTiles();
        UpdateTileOverlayState();

        m_gameState = GameState.Playing;
        m_inputable = true;
    }

    /// <summary>
    /// Mirror ball booster: it spends the item and reshuffles the board until at least one match
    /// exists. It gives up after three shuffles that still leave no match.
    /// </summary>
    public IEnumerator IngameItemShuffleProcess()
    {
        m_inputable = false;

        SoundManager.Instance.PlayFX(SoundType.BoosterMirrstarallPrepare);

        EffectManager.Instance.ShowEffect(EffectType.IngameItemMirrorBall);

        ClientDataManager.Instance.UseUserItem(m_currentIngameItem);
        UIGame uiGame = UIManager.Instance.GetUI(UIType.kGame) as UIGame;
        if (uiGame != null)
        {
            uiGame.UpdateSetItemInfo();
        }

        yield return Yielders.WaitForSeconds(0.8f);

        int failCount = 0;

        do
        {
            // failCount goes up after each shuffle. After the third shuffle without a match, the
            // next pass ends the game and sets m_shuffleFailed, so input stays off.
            if (failCount >= 3)
            {
                GameOver();
                m_shuffleFailed = true;
                yield break;
            }

            int count = 0;
            // During the tutorial on stage 28, the board is reshuffled until some match group has
            // 5 or more tiles, capped at just over 1000 tries. This makes sure a special tile can
            // be built there.
            if (CurrentStage.Number == 28 && TutorialMananger.Instance.IsShowingTutorial)
            {
                do
                {
                    bool canmakeItem = false;
                    count++;
                    m_tileBoard.Shuffle();
                    m_tileBoard.FindMatchTiles();
                    foreach (List<Tile> matchList in m_tileBoard.MatchedList)
                    {
                        if (matchList.Count >= 5)
                        {
                            canmakeItem = true;
                            break;
                        }
                    }

                    if (canmakeItem)
                    {
                        break;
                    }

                    if (count > 1000)
                    {
                        break;
                    }
                }
                while (true);
            }
            else
            {
                m_tileBoard.Shuffle();
            }

            // Overlays are turned off before the shuffle animation and rebuilt by
            // UpdateTileOverlayState once a matchable layout is found.
            m_tileBoardView.SetOverlayOff(m_tileBoard);
            yield return StartCoroutine(m_tileBoardView.Shuffle(m_tileBoard));

            failCount++;
        }
        while (!m_tileBoard.FindMatchTiles());

        UpdateTileOverlayState();

        m_gameState = GameState.Playing;
        m_inputable = true;
    }

    /// <summary>
    /// Runs after extra moves are granted: it re-checks shuffle and overlay state and then gives
    /// control back to the player.
    /// </summary>
    public IEnumerator AfterAddMoveAction()
    {
        yield return StartCoroutine(ShuffleProcess());
        if (m_shuffleFailed)
        {
            yield break;
        }

        UpdateTileOverlayState();

        m_gameState = GameState.Playing;
        m_inputable = true;
    }

    /// <summary>
    /// Magic hat booster: it recolours m_colorChangeTarget to newColor. If no target was chosen, it
    /// closes the item panels and resumes play without spending the item.
    /// </summary>
    public IEnumerator ChangeTargetColor(TileColorInfo newColor)
    {
        UIGame gameUI = UIManager.Instance.GetUI(UIType.kGame) as UIGame;
        if (gameUI != null)
        {
            gameUI.DIsableAllItemPanel();
        }

        if (m_colorChangeTarget == null)
        {
            m_gameState = GameState.Playing;
            m_inputable = true;
            yield break;
        }

        // The item is spent only after a target is confirmed, and before the effect delay.
        ClientDataManager.Instance.UseUserItem(m_currentIngameItem);
        if (gameUI != null)
        {
            gameUI.UpdateItemCount();
        }

        m_inputable = false;

        SoundManager.Instance.PlayFX(SoundType.BoosterMagichatPrepare);
        EffectManager.Instance.ShowEffect(EffectType.IngameItemMagicHat, m_colorChangeTarget.m_linkedGameObject.transform);

        yield return Yielders.WaitForSeconds(0.8f);
        SoundManager.Instance.PlayFX(SoundType.BoosterMagichatUsed);

        m_colorChangeTarget.m_colorInfo = newColor;
        TileView tileView = m_colorChangeTarget.m_linkedGameObject.GetComponent<TileView>();
        tileView.SetSpriteFor(m_colorChangeTarget);
        // m_colorChangerItemUseCount counts successful recolours only; the early exit above does
        // not reach it.
        m_colorChangerItemUseCount++;

        // The target and the current item are cleared before the shuffle check, so a failed
        // shuffle still leaves no pending colour change.
        m_colorChangeTarget = null;
        m_currentIngameItem = IngameItemType.none;

        yield return StartCoroutine(ShuffleProcess());
        if (m_shuffleFailed)
        {
            yield break;
        }

        UpdateTileOverlayState();

        m_gameState = GameState.Playing;
        m_inputable = true;
    }

    /// <summary>
    /// Returns to Playing only from the three item-related states. It does not touch m_inputable or
    /// m_currentIngameItem.
    /// </summary>
    public void CancelItemUse()
    {
        if (m_gameState == GameState.UseItem ||
            m_gameState == GameState.ItemProcessing ||
            m_gameState == GameState.ItemWaiting)
        {
            m_gameState = GameState.Playing;
        }
    }

    #region score

    /// <summary>
    /// Adds the calculator's latest score to the running total and shows a popup with that amount
    /// at the given board cell.
    /// </summary>
    public void UpdateCurrentScore(int scoreRow, int scoreColumn)
    {
        int lastScore = ScoreCalculator.Instance.GetScore();
        m_currentScore += lastScore;

        Logger.Log("점수 " + lastScore + " 오름, 현재점수 : " + m_currentScore);

        GameObject scoreObject = EffectManager.Instance.ShowEffect(EffectType.ScoreEffect);
        if (scoreObject != null)
        {
            TextMeshPro text = scoreObject.GetComponentInChildren<TextMeshPro>();
            text.text = lastScore.ToString();

            scoreObject.transform.position = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, scoreRow, scoreColumn);
        }
    }

    /// <summary>
    /// Same as the cell version, but it scores the destroyed tiles and puts the popup over one of
    /// them chosen at random. The null entries are removed from the caller's list itself, and an
    /// empty list scores nothing.
    /// </summary>
    public void UpdateCurrentScore(List<Tile> currentDestroyTiles)
    {
        currentDestroyTiles.RemoveAll(t => t == null);
        if (currentDestroyTiles.Count == 0)
        {
            return;
        }

        int lastScore = ScoreCalculator.Instance.GetScore(currentDestroyTiles);
        m_currentScore += lastScore;

        Logger.Log("점수 " + lastScore + " 오름, 현재점수 : " + m_currentScore);

        GameObject scoreObject = EffectManager.Instance.ShowEffect(EffectType.ScoreEffect);
        if (scoreObject != null)
        {
            TextMeshPro text = scoreObject.GetComponentInChildren<TextMeshPro>();
            text.text = lastScore.ToString();

            int randomChoice = UnityEngine.Random.Range(0, currentDestroyTiles.Count);

            scoreObject.transform.position = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, currentDestroyTiles[randomChoice].m_row, currentDestroyTiles[randomChoice].m_column);
        }
    }

    public void UpdateRemainMoveToCurrentScore(int count)
    {
        // Logistic bonus for leftover moves, 1000 / (1 + 6^(-0.12 × count)), truncated and rounded
        // down to a multiple of 10. For example, count 0 gives 500, and count 10 gives about
        // 895.6, which becomes 895 and then 890.
        int lastScore = (int)(1000 / (1 + Mathf.Pow(6.0f, (float)(-0.12) * count)));
        lastScore = lastScore - (lastScore % 10);
        m_currentScore += lastScore;

        Logger.Log("점수 " + lastScore + " 오름, 현재점수 : " + m_currentScore);
    }

    #endregion score

    #region color changer

    /// <summary>
    /// Gives every colour changer tile on the board a new colour, skipping those in spawnedTile.
    /// The new colour is chosen to differ from the current one where possible, and the view is
    /// updated with a pink burst.
    /// </summary>
    protected void UpdateColorChanger(List<Tile> spawnedTile)
    {
        foreach (Tile tile in m_tileBoard.m_tiles)
        {
            if (tile == null)
            {
                continue;
            }
            if (tile.m_kind != TileKind.normal_colorchanger)
            {
                continue;
            }
            if (spawnedTile != null && spawnedTile.Contains(tile))
            {
                continue;
            }

            TileColorInfo newColor;
            bool result;
            int tries = 0;
            do
            {
                // This loop only repeats while a color was found and it equals the current color.
                // It is capped at 1001 tries so a single spawnable color cannot loop forever.
                tries++;
                result = CurrentStage.GetRandomColorBasedOnSpawnableInfo(TileKind.normal_colorchanger, out newColor);
            }
            while (result && newColor == tile.m_colorInfo && tries <= 1000);

            // If the colour changer kind has no spawnable colour, the stage's colours for normal
            // tiles are used instead, with the same retry cap.
            if (!result)
            {
                tries = 0;
                do
                {
                    tries++;
                    result = CurrentStage.GetRandomColorBasedOnSpawnableInfo(TileKind.normal, out newColor);
                }
                while (result && newColor == tile.m_colorInfo && tries <= 1000);
            }

            tile.m_colorInfo = newColor;
            TileView tileView = tile.m_linkedGameObject.GetComponent<TileView>();
            tileView.SetSpriteFor(tile);
            tileView.ShowPinkBoom();
        }
    }

    #endregion color changer

    #region timebomb

    /// <summary>
    /// Adds 5 to the countdown of each time bomb whose count is below belowThis, skipping any in
    /// exceptThese. For example, with belowThis 5, a bomb at 3 goes to 8 and a bomb at 5 is left
    /// alone.
    /// </summary>
    private void AddCountToAllTimeBomb(int belowThis, List<Tile> exceptThese)
    {
        foreach (Tile tile in m_tileBoard.m_tiles)
        {
            if (tile == null)
            {
                continue;
            }
            if (tile.m_kind != TileKind.normal_timebomb)
            {
                continue;
            }
            if (exceptThese != null && exceptThese.Contains(tile))
            {
                continue;
            }
            if (tile.m_count >= belowThis)
            {
                continue;
            }

            tile.m_count += 5;
            TileView tileView = tile.m_linkedGameObject.GetComponent<TileView>();
            tileView.SetCountdownText(tile.m_count);
        }
    }

    /// <summary>
    /// Counts down each time bomb by one, except the ones just spawned, and updates its text. Bombs
    /// reaching exactly 0 go into timeOutTile, and the method returns false if any did.
    /// spawnedTiles must not be null, because Contains is called on it directly.
    /// </summary>
    protected bool UpdateTimeBomb(List<Tile> spawnedTiles, out List<Tile> timeOutTile)
    {
        bool hasAlive = true;
        timeOutTile = new List<Tile>();

        foreach (Tile tile in m_tileBoard.m_tiles)
        {
            if (tile == null)
            {
                continue;
            }
            if (tile.m_kind != TileKind.normal_timebomb)
            {
                continue;
            }
            if (spawnedTiles.Contains(tile))
            {
                continue;
            }

            tile.m_count--;
            TileView tileView = tile.m_linkedGameObject.GetComponent<TileView>();
            tileView.SetCountdownText(tile.m_count);

            if (tile.m_count == 0)
            {
                timeOutTile.Add(tile);
                hasAlive = false;
            }
        }

        return hasAlive;
    }

    #endregion timebomb

    #region bowlling

    /// <summary>
    /// Registers one hit on the bowling pin group that the tile belongs to; the tile's m_count is
    /// used as the key into m_multiTileDict. It returns true while the pin still stands. When
    /// DecreaseCount reports it spent, the whole pin is destroyed and the method returns false,
    /// which it also does for a missing or empty group.
    /// </summary>
    protected bool BowlingPinProcess(Tile tile, ref List<Tile> matchedTiles, ref List<Tile> removeList)
    {
        MultiTile multiTile = m_multiTileDict[tile.m_count];
        if (multiTile == null || multiTile.Count <= 0)
        {
            return false;
        }

        m_clearConditionChecker.AddBowlingPinCount(tile, 1);

        if (!multiTile.DecreaseCount(tile))
        {
            BowlingPinDestroy(tile.m_count, ref matchedTiles, ref removeList);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Walks the group's bounding rectangle and adds every multi-tile cell to matchedTiles once,
    /// removing it from removeList. It then destroys the group, so the whole pin is cleared in the
    /// same match.
    /// </summary>
    private void BowlingPinDestroy(int multiTileKey, ref List<Tile> matchedTiles, ref List<Tile> removeList)
    {
        MultiTile multiTile = m_multiTileDict[multiTileKey];
        for (int row = multiTile.TopLeftRow; row <= multiTile.BottomRightRow; row++)
        {
            for (int column = multiTile.TopLeftColumn; column <= multiTile.BottomRightColumn; column++)
            {
                Tile tile = m_tileBoard.GetTileAt(row, column);
                if (tile == null)
                {
                    continue;
                }
                if (!tile.IsMultiTile())
                {
                    continue;
                }
                if (!matchedTiles.Contains(tile))
                {
                    matchedTiles.Add(tile);
                }
                if (removeList != null)
                {
                    removeList.RemoveAll(t => t == tile);
                }
            }
        }
        multiTile.Destroy();
    }

    #endregion bowlling

    #region real time object

    /// <summary>
    /// Adds moves directly to the clear-condition checker's remaining count and refreshes the move
    /// display.
    /// </summary>
    public void AddMove(int additionalMove)
    {
        m_clearConditionChecker.m_remainMoves += additionalMove;

        // move text 변경.
        UIGame uiGame = UIManager.Instance.GetUI(UIType.kGame) as UIGame;
        if (uiGame != null)
        {
            uiGame.UpdateMoveText();
        }
    }

    /// <summary>
    /// Raises the score to the one-star threshold when fewer than one star has been earned; it does
    /// nothing otherwise.
    /// </summary>
    public void SetCurrentScoreToMinimumStarRate()
    {
        if (m_currentStarRate >= 1)
        {
            return;
        }

        m_currentScore = CurrentStage.Star1Score;
        m_currentStarRate = 1;

        UIGame uiGame = UIManager.Instance.GetUI(UIType.kGame) as UIGame;
        if (uiGame != null)
        {
            uiGame.UpdateGameGoal();
            uiGame.UpdateStarRate();
        }
    }

    /// <summary>
    /// Waits until the game enters StartItemSetting and input is free, then turns the chosen start
    /// items into tiles one by one, 0.5 seconds apart. It then moves to StartSkill and runs the
    /// character's start skill if it can activate.
    /// </summary>
    public IEnumerator WaitForStartItemMaking()
    {
        while (m_gameState != GameState.StartItemSetting)
        {
            yield return null;
        }

        while (!m_inputable)
        {
            yield return null;
        }

        m_inputable = false;

        List<Tile> convertedTiles = SetupStartItem();
        if (convertedTiles != null)
        {
            for (int i = 0; i < convertedTiles.Count; i++)
            {
                EffectManager.Instance.ShowEffect(EffectType.Change, convertedTiles[i].m_linkedGameObject.transform);
                SoundManager.Instance.PlayFX(SoundType.SpecialStart);
                convertedTiles[i].m_linkedGameObject.GetComponent<TileView>().SetSpriteFor(convertedTiles[i]);
                yield return Yielders.WaitForSeconds(0.5f);
            }

            // Converted tiles change the board, so matches and overlays are recomputed once, after
            // all conversions.
            m_tileBoard.FindMatchTiles();

            UpdateTileOverlayState();
        }

        m_gameState = GameState.StartSkill;
        Character currentCharacter = ClientDataManager.Instance.GetCurrentCharacter();
        if (currentCharacter != null)
        {
            Skill activeSkill = currentCharacter.Skill;
            if (activeSkill != null && activeSkill.InvokeType == InvokeType.start && activeSkill.CanActivate())
            {
                m_currentSkillUseCountForServer++;
                yield return StartCoroutine(activeSkill.ActivateStartSkill());

                // Skills targeting Etc do not touch the board, so the mission and shuffle checks
                // are skipped for them.
                if (activeSkill.Target() != AffectTo.Etc)
                {
                    bool missionSuccess = CheckMissionSuccess();
                    if (missionSuccess)
                    {
                        yield break;
                    }

                    yield return StartCoroutine(ShuffleProcess());
                    if (m_shuffleFailed)
                    {
                        yield break;
                    }

                    UpdateTileOverlayState();
                }
            }
        }

        m_gameState = GameState.Playing;
        m_inputable = true;
    }

    /// <summary>
    /// Reveals each underlay object once no tile underlay is left anywhere in its rectangle. It
    /// plays the object's destroy animation and counts it toward the clear condition. IsRevealed
    /// keeps an object from being counted twice on later calls.
    /// </summary>
    public IEnumerator UnderlayObjectRevealProcess()
    {
        if (m_underlayObjectDict == null || m_underlayObjectDict.Count == 0)
        {
            yield break;
        }

        foreach (KeyValuePair<int, UnderlayObject> pair in m_underlayObjectDict)
        {
            UnderlayObject currentUnderlayObject = pair.Value;
            if (currentUnderlayObject.IsRevealed)
            {
                continue;
            }

            bool willReveal = true;
            for (int row = currentUnderlayObject.TopLeftRow; row <= currentUnderlayObject.BottomRightRow; row++)
            {
                for (int column = currentUnderlayObject.TopLeftColumn; column <= currentUnderlayObject.BottomRightColumn; column++)
                {
                    if (m_tileBoard.GetTileUnderlayAt(row, column) != null)
                    {
                        willReveal = false;
                        break;
                    }
                }
                if (!willReveal)
                {
                    break;
                }
            }

            if (!willReveal)
            {
                continue;
            }

            currentUnderlayObject.IsRevealed = true;
            currentUnderlayObject.LinkedUnderlayObjectView.m_animator.Play(AnimatorHash.Destroy);
            yield return Yielders.WaitForSeconds(0.1f);
            m_clearConditionChecker.AddUnderlayCount(TileKind.UnderlayerObject);
        }
    }

    /// <summary>
    /// Reports the number of destroyed blocks to mission tracking, and plays the awesome reaction
    /// when a single move clears 15 or more.
    /// </summary>
    protected void ShowMatchResult(int matchedCount)
    {
        MissionManager.Instance.AddBrokenBlock(matchedCount);

        //1회 제거 블록 점수 측정
        MissionManager.Instance.RecordBlockDestroyCountInOneMove(matchedCount);

        // 15개 이상 삭제했을때 어썸 이펙트
        if (matchedCount >= 15)
        {
            PlayCharacterAnimation(AnimatorHash.Like);
            EffectManager.Instance.ShowEffect(EffectType.AwesomeEffect, new Vector3(0, 160, 0));
            SoundManager.Instance.PlayFX(SoundType.UIIngameAwesome);
        }
    }

    /// <summary>
    /// Swaps each location changer tile with a distinct random transformable tile, updating the
    /// model, the view coordinates and the board slots. The moves are animated over 0.5 seconds.
    /// </summary>
    public IEnumerator LocationChangeProcess()
    {
        List<Tile> locationChangers = null;
        foreach (Tile tile in m_tileBoard.m_tiles)
        {
            if (tile == null)
            {
                continue;
            }
            if (tile.m_kind != TileKind.obstacle_locationChanger && tile.m_kind != TileKind.normal_locationChanger)
            {
                continue;
            }
            if (locationChangers == null)
            {
                locationChangers = new List<Tile>();
            }
            locationChangers.Add(tile);
        }
        if (locationChangers == null)
        {
            yield break;
        }

        List<Tile> transformableTIles = m_tileBoard.GetTransformableTiles();
        if (transformableTIles.Count == 0)
        {
            yield break;
        }

        m_tileBoardView.SetOverlayOff(m_tileBoard);

        foreach (Tile tile in locationChangers)
        {
            Tile targetTile = transformableTIles[UnityEngine.Random.Range(0, transformableTIles.Count)];
            // Removing the chosen target makes sure no two location changers swap with the same
            // tile.
            transformableTIles.Remove(targetTile);

            // Both positions are worked out before the row and column swap, so each tile tweens to
            // the other's old cell.
            Vector3 tileLocation = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, tile.m_row, tile.m_column);
            Vector3 targetLocation = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, targetTile.m_row, targetTile.m_column);

            int targetRow = targetTile.m_row;
            int targetColumn = targetTile.m_column;

            targetTile.m_row = tile.m_row;
            targetTile.m_column = tile.m_column;
            tile.m_row = targetRow;
            tile.m_column = targetColumn;

            TileView tileView = tile.m_linkedGameObject.GetComponent<TileView>();
            TileView targetTileView = targetTile.m_linkedGameObject.GetComponent<TileView>();

            tileView.TurnOnEffect();
            targetTileView.TurnOnEffect();

            targetTileView.row = tileView.row;
            targetTileView.column = tileView.column;
            tileView.row = targetRow;
            tileView.column = targetColumn;

            // Both tiles are written back after their coordinates change, so each board slot
            // points at its new occupant.
            m_tileBoard.SetTileAt(tile);
            m_tileBoard.SetTileAt(targetTile);

            tile.m_linkedGameObject.transform.DOLocalMove(targetLocation, 0.5f);
            targetTile.m_linkedGameObject.transform.DOLocalMove(tileLocation, 0.5f);
        }
        // All swap tweens run at once, so one 0.5 second wait covers them all.
        yield return Yielders.WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Fills the cells below each extra tile spawner. On boards without a portal manager this
    /// starts a coroutine per spawner without waiting for it; otherwise it spawns physics-driven
    /// tiles at once and adds them to spawnedTiles.
    /// </summary>
    public void SpawnNewTileBelowSpawner(List<Tile> spawnedTiles)
    {
        if (m_tileBoard.m_etcTileSpawner == null || m_tileBoard.m_etcTileSpawner.Count == 0)
        {
            return;
        }

        foreach (Tile generatorTile in m_tileBoard.m_etcTileSpawner)
        {
            if(PortalManager == null)
            {
                StartCoroutine(TileSpawnerProcess(generatorTile));
            }
            else
            {
                TileSpawnerProcessInPortalBoard(generatorTile, spawnedTiles);
            }
        }
    }

    /// <summary>
    /// Walks down the spawner's column from the row below it, until it reaches an occupied cell or
    /// leaves the board. Each empty valid cell gets a new tile that starts at the spawner and
    /// tweens into place, one tile per frame. For example, with the spawner at row 2, rows 3 and 4
    /// empty and row 5 occupied, tiles go to rows 3 and 4.
    /// </summary>
    private IEnumerator TileSpawnerProcess(Tile generatorTile)
    {
        int minRow = generatorTile.m_row + 1;
        int maxRow = minRow;

        for (; m_tileBoard.IsInTileBoard(maxRow, generatorTile.m_column); maxRow++)
        {
            if (m_tileBoard.GetTileAt(maxRow, generatorTile.m_column) != null)
            {
                break;
            }
            // Cells that cannot hold a tile are skipped rather than ending the walk, so the column
            // continues past gaps.
            if (!m_tileBoard.IsValidTileLocation(maxRow, generatorTile.m_column))
            {
                //멈추면 안된다!!
                continue;
            }

            TileInfo createdByMagicHatTileInfo = CurrentStage.GetRandomTileInfoCreatedByMagicHat();
            Tile newTile = m_tileBoard.CreateTile((TileKind)createdByMagicHatTileInfo.kind, (TileColorInfo)createdByMagicHatTileInfo.color, createdByMagicHatTileInfo.count, maxRow, generatorTile.m_column);
            newTile.m_linkedGameObject = m_tileBoardView.Pop().gameObject;
            newTile.m_linkedGameObject.SetActive(true);

            TileView tileView = newTile.m_linkedGameObject.GetComponent<TileView>();
            tileView.Reset();
            tileView.Initialize(newTile.m_kind, newTile.m_colorInfo, newTile.m_row, newTile.m_column);
            newTile.m_linkedGameObject.transform.localPosition = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, generatorTile.m_row, generatorTile.m_column);
            tileView.SetSpriteFor(newTile);

            Vector3 targetLocation = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, newTile.m_row, newTile.m_column);
            newTile.m_linkedGameObject.transform.DOLocalMove(targetLocation, 0.3f).SetEase(Ease.OutBack, 1.1f, 0f);

            TileSpawnChecker.AddSpawn(newTile.m_kind, newTile.m_colorInfo);

            yield return null;
        }
    }

    /// <summary>
    /// Spawns tiles along the portal drop line that starts at the spawner; index 0 of dropLine is
    /// skipped. The free run ends just before the first cell holding a tile or a fixing wrapper.
    /// For example, with 5 entries and index 3 blocked, spawnMaxCount is 2.
    /// </summary>
    private void TileSpawnerProcessInPortalBoard(Tile generatorTile, List<Tile> spawnedTiles)
    {
        List<RowColumn> dropLine = PortalManager.FindDropLineStartedFromTileSpawner(generatorTile);
        if(dropLine.Count <= 1)
        {
            return;
        }
        int spawnMaxCount = dropLine.Count - 1;
        for(int i = 1; i < dropLine.Count; i++)
        {
            Tile newTile = m_tileBoard.GetTileAt(dropLine[i].row, dropLine[i].column);
            if (newTile == null)
            {
                if(!m_tileBoard.HasFixingWrapper(dropLine[i].row, dropLine[i].column))
                {
                    continue;
                }
            }
            spawnMaxCount = i - 1;
            break;
        }

        int spawnIndex = 0;
        // Tiles are created from the farthest free cell back toward the spawner. Each later one
        // starts one row higher (generatorTile.m_row - spawnIndex), so they line up above one
        // another and fall in order.
        for (int i = spawnMaxCount; i > 0; i--)
        {
            TileInfo createdByMagicHatTileInfo = CurrentStage.GetRandomTileInfoCreatedByMagicHat();
            Tile newTile = m_tileBoard.CreateTile((TileKind)createdByMagicHatTileInfo.kind, (TileColorInfo)createdByMagicHatTileInfo.color, createdByMagicHatTileInfo.count, dropLine[i].row, dropLine[i].column);
            newTile.m_linkedGameObject = m_tileBoardView.Pop().gameObject;
            newTile.m_linkedGameObject.SetActive(true);
            spawnedTiles.Add(newTile);

            TileView tileView = newTile.m_linkedGameObject.GetComponent<TileView>();
            tileView.Reset();
            tileView.Initialize(newTile.m_kind, newTile.m_colorInfo, newTile.m_row, newTile.m_column);
            newTile.m_linkedGameObject.transform.localPosition = TileUtility.RowColumnToPosition(CurrentStageRow, CurrentStageColumn, CurrentStageWidth, CurrentStageHeight, generatorTile.m_row - spawnIndex, generatorTile.m_column);
            tileView.SetSpriteFor(newTile);
            tileView.SetSortingLayer("Backend");
            tileView.SetStartPosition(generatorTile.m_linkedGameObject.GetComponent<TileView>().transform.position.y);

            TileSpawnChecker.AddSpawn(newTile.m_kind, newTile.m_colorInfo);

            tileView.SetDestinationPosition();
            tileView.FindNextPortal(generatorTile.m_row, generatorTile.m_column, newTile.m_row, newTile.m_column, dropLine);

            // The tile is made non-kinematic with a downward velocity so physics drives the fall.
            // The settle loop in IngameItemMatchProcess treats it as done once it is kinematic
            // again.
            Rigidbody2D rigidbody = newTile.m_linkedGameObject.GetComponent<Rigidbody2D>();

            if (rigidbody == null)
            {
                Rigidbody2D rigidBody = newTile.m_linkedGameObject.AddComponent<Rigidbody2D>();
                rigidBody.velocity = Vector2.down * 1000f;
            }
            else
            {
                rigidbody.isKinematic = false;
                rigidbody.velocity = Vector2.down * 1000f;
            }

            spawnIndex++;
        }
    }

    #endregion real time object

    #region tile initialize retry

    /// <summary>
    /// Zeroes the current board-initialize retry chance and clears the pending reset flag.
    /// </summary>
    public void ResetTileboardInitializeRetryProb()
    {
        m_tileBoardInitializeRetryProbCurrent = 0;
        m_needTileBoardInitializeRetryProbReset = false;
    }

    /// <summary>
    /// Grows the retry chance by the per-play constant, clamped to the maximum. If a reset is
    /// pending, it resets instead of growing on that call.
    /// </summary>
    public void IncreaseTileboardInitializeRetryProb()
    {
        if (m_needTileBoardInitializeRetryProbReset)
        {
            ResetTileboardInitializeRetryProb();
            return;
        }

        m_tileBoardInitializeRetryProbCurrent += m_gameConstData.TileBoardInitializeRetryProbPerPlay;
        if (m_tileBoardInitializeRetryProbCurrent > m_tileBoardInitializeRetryProbabMax)
        {
            m_tileBoardInitializeRetryProbCurrent = m_tileBoardInitializeRetryProbabMax;
        }
    }

    #endregion tile initialize retry

    #region character

    /// <summary>
    /// Caches the first Animator found under the character object, for later reaction animations.
    /// </summary>
    public void SetCharacter(GameObject characterGameObject)
    {
        m_characterAnimator = characterGameObject.GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Does nothing when no character animator has been set, so callers need not check.
    /// </summary>
    public void PlayCharacterAnimation(int animationHash)
    {
        if (m_characterAnimator == null)
        {
            return;
        }

        m_characterAnimator.Play(animationHash);
    }

    #endregion character

    #endregion old gamemanager
}
