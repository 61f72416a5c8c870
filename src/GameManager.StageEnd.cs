/*
 * Ends a stage, either cleared or failed, and restarts it. On a clear, every special tile left on
 * the board is fired in rounds, with the board refilled after each one; then the character bonus
 * is added, the result is stored and logged, and the server is told. On a failure, the player may
 * first be offered extra moves; otherwise the failure is reported, a life may be used, and the
 * result popup opens. The file also breaks wrappers and underlays, places start items on a new
 * board, and records which in-game item the next touch will use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Linq;
using PelbeLor.Library;
using ProtoBufClientData;
using UnityEngine.SceneManagement;
using BPProtocol;
using DG.Tweening;

public partial class GameManager : PelbeLor.Library.TMonoSingleton<GameManager>
{
	/// <summary>
	/// Coroutine run after a clear. The caller's generatedItemTiles list is changed in place:
	/// special tiles found on the board are appended to it, and it is cleared and refilled each
	/// round. Input stays off for the whole sequence.
	/// </summary>
	protected IEnumerator FinalMatchProcess(List<Tile> generatedItemTiles)
    {
        m_inputable = false;
		
        List<Tile> matchedTiles = new List<Tile>();
		
		int destroySequence = 0;
		
        foreach (Tile tile in m_tileBoard.m_tiles)
        {
            // Contains stops a tile from being listed twice when the caller has already put it in
            // the list.
            if (tile == null || tile.m_kind == TileKind.normal || generatedItemTiles.Contains(tile) == true)
            {
                continue;
            }
            
            // A special tile held by a fixing wrapper stays where it is and is not fired.
            if (HasFixingWrapper(tile) == true)
            {
                continue;
            }
			
			if ( tile.m_kind == TileKind.special_horizontal ||
                tile.m_kind == TileKind.special_vertical ||
                tile.m_kind == TileKind.special_bomb ||
                tile.m_kind == TileKind.special_cross ||
                tile.m_kind == TileKind.special_colorcube )
			{
				generatedItemTiles.Add(tile);
			}
            
		}

		UIGame uiGame = PelbeLor.Library.TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame) as UIGame;

        // Each round fires the listed items and then rescans the board. Specials made or uncovered
        // by the cascade are fired in the next round, and the loop ends only when a rescan finds
        // none.
        while (generatedItemTiles.Count > 0)
        {
			destroySequence = 0;
			foreach (Tile itemTile in generatedItemTiles)
			{
				matchedTiles.Clear();

				// A tile already marked waitForDestroy is queued to be destroyed, for example by
				// an earlier blast in this round, so it is not fired a second time.
				if (itemTile.waitForDestroy == true)
				{
					continue;
				}
				
				if (itemTile.touchedByOtherItem == true)
                {
                    // 이미 다른 아이템에 의해 해당 타일에 대해 아이템이 터지는게 예약된 애들
                    continue;
				}
				
				// The flags are set before the item fires, so its own blast or a later blast in
				// the same round cannot fire it again.
				itemTile.waitForDestroy = true;
				itemTile.destroySequence = destroySequence;
				itemTile.touchedByOtherItem = true;
            
				if (itemTile.m_kind == TileKind.special_bomb)
				{
                    // Each Use* call fills matchedTiles through ref with the tiles its blast
                    // covers. matchedTiles was cleared at the top of the iteration, so only this
                    // item's tiles are handled below.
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

				// A null selected tile is passed because no player move caused this destruction.
				MatchDestroyProcess(null, ref matchedTiles, destroySequence);

				// The board model is changed only after the destroy animation finishes, so the
				// view never plays on tiles already removed from the model.
				yield return StartCoroutine(MatchViewProcess(matchedTiles));
					
				m_tileBoard.RemoveTiles(matchedTiles);
            
				// 유니티가 없으면 그냥 넘어가자
				if (uiGame != null)
				{ 
					uiGame.UpdateStarRate();
				}

                // Gravity runs before spawning: existing tiles fall first, and new tiles then fill
                // whatever empty cells remain.
                List<Tile> movedTiles = m_tileBoard.FillEmptyPlace();
                m_tileBoardView.FillTiles(movedTiles);
				
				List<Tile> spawnedTiles = m_tileBoard.SpawnNewTiles();
                m_tileBoardView.SpawnTiles(spawnedTiles);
				
				SpawnNewTileBelowSpawner(spawnedTiles);
                SetAnimatorParamToTiles(spawnedTiles, AnimatorHash.Clear, true);

				updateStarRate();

				// 움직임이 완료될때가지 기다림
				if (CurrentStage.HasPortal() == true)
				{
					while ((spawnedTiles.Count != 0) || (movedTiles.Count != 0))
					{
						var spawnSettedTile =
							spawnedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
						if (spawnSettedTile != null)
						{
							spawnedTiles.RemoveAll(t => spawnSettedTile.Contains(t));
						}

						var movedSettedTile =
							movedTiles.FindAll(t => t.m_linkedGameObject.GetComponent<Rigidbody2D>().isKinematic == true);
						if (movedSettedTile != null)
						{
							movedTiles.RemoveAll(t => movedSettedTile.Contains(t));
						}

						yield return null;
					}
				}
				else
				{
					yield return Yielders.WaitForSeconds(0.35f);
				}
			}	
			
			// The list is cleared before the rescan, so the Contains check below only guards
			// against duplicates within this scan.
			generatedItemTiles.Clear();
			
			foreach (var tile in m_tileBoard.m_tiles)
			{
				if (tile == null || tile.m_kind == TileKind.normal || generatedItemTiles.Contains(tile) == true)
				{
					continue;
				}
            
				if (HasFixingWrapper(tile) == true)
				{
					continue;
				}
				
				if ( tile.m_kind == TileKind.special_horizontal ||
				     tile.m_kind == TileKind.special_vertical ||
				     tile.m_kind == TileKind.special_bomb ||
				     tile.m_kind == TileKind.special_cross ||
				     tile.m_kind == TileKind.special_colorcube )
				{
					generatedItemTiles.Add(tile);
				}
			}
        }
		
        // The bonus is a percentage of the final score, truncated to an int. Example: a score of
        // 10001 with a bonus of 15 gives (int)1500.15 = 1500, so the score becomes 11501.
        Character currentCharacter = ClientDataManager.Instance.GetCurrentCharacter();
        
		if (currentCharacter != null)
		{
			ElneFen.Logic.CharacterData logicCharacterData = PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.GetCharacterData(currentCharacter.m_id);
            
			if (null != logicCharacterData)
			{
				m_currentStageBonusScore = (int)(m_currentScore * (logicCharacterData.bonus / 100f));
				m_currentScore += m_currentStageBonusScore;
			
				// With no game UI, or a bonus of zero, the notification and both waits are
				// skipped.
				if (uiGame != null && logicCharacterData.bonus > 0)
				{
					uiGame.ShowCharacterScoreBonusNotification(logicCharacterData.bonus);
					
					yield return Yielders.WaitForSeconds(CharacterBonusShowDelay);
					uiGame.UpdateStarRate();

					PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UICharacterBonusApply);
					yield return Yielders.WaitForSeconds(1.2200001f); // Wait enough for the character bonus notification to finish
				}
			}
		}
		
		PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.ChangeBGMVolume(SoundVolumeStandard.Half);
		
		// The star rate is recomputed after the bonus, because the bonus can lift the score past a
		// threshold.
		updateStarRate();

		// Time.time is in seconds, so the cast drops any fraction; 93.8 seconds is logged as 93.
		int gamePlayTime = (int)(Time.time - m_gameStartTime);
		// The remaining clear-condition counts are logged as zeros because the stage was cleared.
		GoogleAnalyticsBP.LogStageProgress(
			PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType,
			m_useStartItemMissile,
			m_useStartItemBomb,
			m_useStartItemColorCube,      
			m_oneClearItemUseCount,
			m_colorClearItemUseCount,
			m_colorChangerItemUseCount,
			m_shuffleItemUseCount,
			m_itemCreateUseCount,
			CurrentStage.Number,
			"clear",
			m_remainMovesForAnalytics,
			CurrentScore,
			m_currentStarRate,
			m_addMoveCount,
			gamePlayTime,
			0,
			0,
			0,
			0,
			string.Empty
		);

		// 별 갯수가 0일 때, 최소한 1개를 받을 수 있는 점수로 현재 점수를 초기화 해줘야 함
		if (CurrentStarRate == 0)
		{
			SetCurrentScoreToMinimumStarRate();
		}

		// This is stored after the score is raised to the minimum one-star score, so a clear is
		// never saved with zero stars.
		ClientDataManager.Instance.SetStageClearInfo(PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType, PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageNum, CurrentScore, m_currentStarRate);

        if (PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType == PlayType.StageTypeNormal)
        {
			// Clearing normal stage 1 also calls SetStageScoreList(1, false) before the cleared
			// score is updated.
			if (PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageNum == 1)
            {
				ClientDataManager.Instance.SetStageScoreList(1, false);
			}
			ClientDataManager.Instance.UpdateClearedMyScore( PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageNum );
		}

		// The result popup opens only inside the success callback, after the server (or the
		// editor/offline shortcut) accepts the clear.
		sendGameClear(() =>
			{
				if(PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType == PlayType.PlayType_EditorTest)
				{
					PelbeLor.Library.TMonoSingleton<UIManager>.Instance.RaiseRatingPopupChance(100);
				}
				// 별3 이상 클리어 시 무조건 평가 팝업 띄움
				else if (CurrentStage.Number >= 15 && CurrentStarRate >= 3)
				{
					PelbeLor.Library.TMonoSingleton<UIManager>.Instance.RaiseRatingPopupChance(100);
				}
			
				PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kPopUpResult);
			}
		);
	}

    /// <summary>
    /// Checks the thresholds from highest to lowest and stops at the first one met. Example: with
    /// star scores 1000/2000/3000, a score of 2500 gives 2. A score below the one-star threshold
    /// leaves m_currentStarRate unchanged.
    /// </summary>
    protected void updateStarRate()
    {
        if (m_currentScore >= CurrentStage.Star3Score)
        {
            m_currentStarRate = 3;
        }
        else if (m_currentScore >= CurrentStage.Star2Score)
        {
            m_currentStarRate = 2;
        }
        else if (m_currentScore >= CurrentStage.Star1Score)
        {
            m_currentStarRate = 1;
        }
	}
	
	
	/// <summary>
	/// A stage that ran out of moves, or had a time bomb run out, first offers extra moves through
	/// the add-move popup. Any other failure is reported at once. The state becomes GameOver before
	/// either path starts.
	/// </summary>
	public void GameOver(List<Tile> spawnedTile = null, List<Tile> timeOutTile = null)
	{
        m_gameState = GameState.GameOver;

		m_needTileBoardInitializeRetryProbReset = false; // 클리어 조건에 실패. 재시작을 위해 스폰 확률은 리셋한다.
		
		updateStarRate();

		if ((timeOutTile != null && timeOutTile.Count > 0) || RemainMoves == 0)
		{
			UIAddMovePopUp ui =
				PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kAddMove) as UIAddMovePopUp;
			// If the popup cannot be opened, the method returns here and nothing reports the
			// failure.
			if (ui == null)
			{
				return;
			}

			ui.SetDescriptionText(timeOutTile, RemainMoves);

			// Accepting the offer extends the run: time bombs gain counts, the continue is
			// counted, moves are added only when fewer than 5 remain, and AfterAddMoveAction
			// resumes play.
			Action addMove = () =>
			{
				// Every time bomb below 5 gains 5 counts each time extra moves are taken.
				AddCountToAllTimeBomb(5, null);

				m_addMoveCount++; // 광고보고 이동수를 추가한 횟수.

				if (RemainMoves < 5)
				{
					AddMove(5);
				}

				StartCoroutine(AfterAddMoveAction());
			};

			// Declining the offer reports the failure. After the server answers, it shows the bomb
			// explosion, plays the cry animation, turns off the move alert, and opens the result
			// popup.
			Action sendGameOverEnd = () =>
			{
				sendGameOver(false, () =>
				{
					if (timeOutTile != null && timeOutTile.Count > 0)
					{
						PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.TimebombExplosion,
							timeOutTile[0].m_linkedGameObject.transform);
					}

					PlayCharacterAnimation(AnimatorHash.Cry);
					
					UIGame uiGame = PelbeLor.Library.TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame) as UIGame;
					if (uiGame != null)
					{
						uiGame.SetMoveAlert(isAlertActivate: false);
					}

					float popResultDelay = 0f;

					// UnlimitedLife is a time; once it lies in the past, a life is used. The apple
					// effect then plays and the result popup waits 2 seconds for it. With
					// unlimited life active, the popup opens at once.
					if (ClientDataManager.Instance.UnlimitedLife < DateTime.UtcNow)
					{
						GameObject effectAppleDecrease =
							PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(
								EffectType.AppleDecreaseEffect, new Vector3(0, 160, 0));
						popResultDelay = 2f;
					}

					StartCoroutine(BPUtillity.SleepEndEvent(() =>
						{
							PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kPopUpResult);
						}, popResultDelay)
					);
				});
			};

			ui.SetAddMovePopUp(m_addMoveCount, addMove, sendGameOverEnd);
		}
		else
		{
			// Same sequence as the declined offer above, but without the cry animation.
			sendGameOver(false, () =>
			{
				if (timeOutTile != null && timeOutTile.Count > 0)
				{
					PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.TimebombExplosion,
						timeOutTile[0].m_linkedGameObject.transform);
				}

				UIGame uiGame = PelbeLor.Library.TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame) as UIGame;
                if (uiGame != null)
                {
					uiGame.SetMoveAlert(isAlertActivate: false);
				}

				float popResultDelay = 0f;

				if (ClientDataManager.Instance.UnlimitedLife < DateTime.UtcNow)
				{
					GameObject effectAppleDecrease = PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.AppleDecreaseEffect, new Vector3(0, 160, 0));
					popResultDelay = 2f;
				}

				StartCoroutine(BPUtillity.SleepEndEvent(() =>
				{
					PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kPopUpResult);
				}, popResultDelay)
				);

			});
		}
	}

	/// <summary>
	/// In the editor, or with no server, the callback runs at once. Otherwise the saved best score
	/// for the stage is sent, which SetStageClearInfo has already updated, rather than
	/// m_currentScore.
	/// </summary>
	protected void sendGameClear(Action requestSuccessFunc = null)
	{
        if (PelbeLor.Library.TMonoSingleton<EditorStageDataManager>.Instance != null)
        {
			requestSuccessFunc();
			return;
		}

		if (PelbeLor.Library.TMonoSingleton<BPNetworkManager>.Instance.IsNoneServer)
        {
			requestSuccessFunc();
			return;
        }
		
		PelbeLor.Library.TMonoSingleton<BPNetworkManager>.Instance.SendStageClear(
			PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageNum,
			ClientDataManager.Instance.GetBestScore(PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType, PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageNum),
			m_currentUsedMoveCountForServer,
			m_remainMovesForAnalytics,
			m_currentSkillUseCountForServer,
			isClear: true,
			ClientDataManager.Instance.UsedItemInfoList,
            PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType,
			() =>
			{
				if (requestSuccessFunc != null)
				{
					requestSuccessFunc();
				}
			}, 
			(requestType, errorType) =>
			{
				// On a request error, the player sees a message popup whose OK button sends the
				// clear again with the same callback. An error equal to
				// StageCheckResultInvalidUnkown is not retried, so the callback never runs.
				UIMessagePopUp showPopup = PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp) as UIMessagePopUp;
				if (showPopup != null)
				{
					Action okFunc = () =>
					{
						if (!errorType.Equals(RequestErrorType.StageCheckResultInvalidUnkown.ToString()))
						{
							sendGameClear(requestSuccessFunc);
						}
					};
					   
					showPopup.SetMassegePopUp(BPMessageType.kOk, requestType, 
						errorType.ToString(),
						PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"), 
						"Cancel", "No", false, okFunc);
				}
			});
	}
    
    /// <summary>
    /// Reports a failed stage with the current score. Editor and no-server runs take the shortcut,
    /// which changes no lives and logs no analytics.
    /// </summary>
    private void sendGameOver(bool isRetry = false, Action requestSuccessFunc = null)
    {
        if (PelbeLor.Library.TMonoSingleton<EditorStageDataManager>.Instance != null)
        {
			editorSendGameover(isRetry, requestSuccessFunc);
			return;
		}

		if (PelbeLor.Library.TMonoSingleton<BPNetworkManager>.Instance.IsNoneServer)
        {
			editorSendGameover(isRetry, requestSuccessFunc);
			return;
        }

		PelbeLor.Library.TMonoSingleton<BPNetworkManager>.Instance.SendStageClear(
			PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageNum,
			m_currentScore,
			m_currentUsedMoveCountForServer,
			m_clearConditionChecker.m_remainMoves,
			m_currentSkillUseCountForServer,
			isClear: false,
			ClientDataManager.Instance.UsedItemInfoList,            
            PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType,
			() =>
        	{
    
				// A loss taken at full life starts the life refresh timer from now.
				if (ClientDataManager.Instance.LifeInfo.Value == PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.GameConstantsDataStorage.GameConstantsData.MaxLife)
				{
					ClientDataManager.Instance.LifeInfo.LastRefreshTime = DateTime.UtcNow;
				}

				// 라이프를 소진하게 된 시점이면 라이프를 깎는다.
				if (ClientDataManager.Instance.UnlimitedLife < DateTime.UtcNow)
				{
					// A life is taken only when the server accepts the failure, and only while
					// unlimited life is not active.
					ClientDataManager.Instance.LifeInfo.Value--;
				}
        	
				PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.ChangeBGMVolume(SoundVolumeStandard.Half);

				int gamePlayTime = (int)(Time.time - m_gameStartTime);
				
				int remainMainClearCondition = 0;
				int remainClearConditionCount1 = 0;
				int remainClearConditionCount2 = 0;
				int remainClearConditionCount3 = 0;
				// The four remaining counts are filled through out parameters and logged so the
				// failure shows how close the player came.
				m_clearConditionChecker.GetRemainClearConditionCount(out remainMainClearCondition, out remainClearConditionCount1, out remainClearConditionCount2, out remainClearConditionCount3);

                GoogleAnalyticsBP.LogStageProgress(
					PelbeLor.Library.TMonoSingleton<StageManager>.Instance.CurrentStageType,
					m_useStartItemMissile,
					m_useStartItemBomb,
					m_useStartItemColorCube,
					m_oneClearItemUseCount,
					m_colorClearItemUseCount,
					m_colorChangerItemUseCount,
					m_shuffleItemUseCount,
					m_itemCreateUseCount,
					CurrentStage.Number,
					"fail",
					m_remainMovesForAnalytics,
					CurrentScore,
					m_currentStarRate,
					m_addMoveCount,
					gamePlayTime,
					remainMainClearCondition,
					remainClearConditionCount1,
					remainClearConditionCount2,
					remainClearConditionCount3,
					string.Empty
					);

				if (requestSuccessFunc != null)
				{
					requestSuccessFunc();
				}
				
			}, 
			(requestType, errorType) =>
			{
				UIMessagePopUp showPopup = PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kMessagePopUp) as UIMessagePopUp;
				if (showPopup != null)
				{
					// As in sendGameClear, OK retries with the same arguments unless the error is
					// StageCheckResultInvalidUnkown.
					Action okFunc = () =>
					{
						if (!errorType.Equals(RequestErrorType.StageCheckResultInvalidUnkown.ToString()))
						{
							sendGameOver(isRetry, requestSuccessFunc);
						}
					};
					   
					showPopup.SetMassegePopUp(BPMessageType.kOk, requestType, 
						errorType.ToString(),
						PelbeLor.Library.TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString("common.stage.bonus.notice"), 
						"Cancel", "No", false, okFunc);
				}
			});
    }
    
    /// <summary>
    /// Only lowers the music and runs the callback; callers always pass a callback on these paths.
    /// </summary>
    private void editorSendGameover(bool isRetry = false, Action requestSuccessFunc = null)
    {
		PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.ChangeBGMVolume(SoundVolumeStandard.Half);
		
		requestSuccessFunc();
    }

	/// <summary>
	/// Quits mid-stage by reporting it as a failed stage through the same path as GameOver.
	/// </summary>
	public void GameQuit(bool isRetry = false, Action sendGameOverEnd = null)
	{
		m_inputable = false;	// 조작되지 못하게 한다.
		m_gameState = GameState.GameOver; // 나머지 조건들 까지 설정해둔다.
		sendGameOver(isRetry, sendGameOverEnd); // 서버에 게임 정보 보내기.
		return;
	}

    /// <summary>
    /// Rebuilds the current stage for another attempt. It is refused while a stage is being played.
    /// </summary>
    public void RestartStage()
    {
        if (m_gameState == GameState.Playing)
        {
            Logger.Log("try restartStage during playing");
            return;
        }

        ResetWork();
		
		// Raises the board initialization retry probability before the board is built again below.
		IncreaseTileboardInitializeRetryProb();
		
        // The clear checker is set back to the spec's move limit and conditions before the board
        // is rebuilt.
        m_clearConditionChecker.Initialize(m_currentStageSpec.MoveLimit, m_currentStageSpec.ClearCondition);

        if (m_currentStageSpec.MultiTiles != null)
        {
            foreach (var item in m_currentStageSpec.MultiTiles)
            {
                // Every multi-tile ID in the spec must already have an entry in m_multiTileDict; a
                // missing ID throws KeyNotFoundException.
                m_multiTileDict[item.ID].Count = item.Count;
                m_multiTileDict[item.ID].ResetColor();
            }
        }

        if (m_currentStageSpec.UnderlayObjectDatas != null)
        {
            foreach (var underlayObjectData in m_currentStageSpec.UnderlayObjectDatas)
            {
                m_underlayObjectDict[underlayObjectData.ID].Reset();
            }
        }

        // Each pass resets the spawn checker before the board is initialized again, so every
        // attempt starts from fresh spawn state. The loop repeats until FindMatchTiles returns
        // true.
        do
        {
            m_tileSpawnChecker.Reset();
            m_tileSpawnChecker.Initialize(m_currentStageSpec);
            m_tileBoard.UncheckAllTiles();
            m_tileBoard.Initialize(CurrentStage);
        } while (!m_tileBoard.FindMatchTiles());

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

		UIGame uiGame = PelbeLor.Library.TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame) as UIGame;

		Character character = ClientDataManager.Instance.GetCurrentCharacter();
		if (character != null)
		{
			Skill skill = ClientDataManager.Instance.GetCurrentCharacter().SetSkill();
			if (uiGame != null)
			{
				uiGame.UpdateSkill(skill);
			}
		}
        else
        {
			// 스페셜 캐릭터가 없는
			if (uiGame != null)
			{
				uiGame.UpdateSkill(null);
			}
        }

		// Input is turned back on only after the view is rebuilt to match the new board.
		InitializeView();
		m_inputable = true;

		if (uiGame != null)
		{
			uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
			uiGame.UpdateStarRate();
		}

		PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kGame);
		PelbeLor.Library.TMonoSingleton<UIManager>.Instance.Open(UIType.kStartGoalPopUp);
		
		PelbeLor.Library.TMonoSingleton<SoundManager>.Instance.ChangeBGMVolume(SoundVolumeStandard.Normal);
	}
	
	public void SetGameStateInvaild()
    {
		m_gameState = GameState.Invalid;
	}
	
    public void ForceGameState(GameState newState)
    {
    }

    public void ChangeGameState(GameState newState)
    {
        m_gameState = newState;
    }
    
	
    /// <summary>
    /// Merge objects in the match, other than the selected tile, slide into the selected tile. A
    /// merge object held by a fixing wrapper cannot move: the wrapper is broken instead, the tile
    /// stays on the board, and it is dropped from matchedTiles.
    /// </summary>
    public void MergeObjectProcess(Tile selectedTile, ref List<Tile> matchedTiles)
    {
        List<Tile> dontDestroyList = null;
        
        foreach (var tile in matchedTiles)
        {
            if (tile.IsDestroyWithoutMove())
            {
                continue;
            }

            if (tile.m_kind != TileKind.MergeObject)
            {
                continue;
            }

            if (selectedTile == tile)
            {
                continue;
            }

            if (HasFixingWrapper(tile.m_row, tile.m_column) == true)
            {
                if (dontDestroyList == null)
                {
                    dontDestroyList = new List<Tile>();
                }
                
                dontDestroyList.Add(tile);
                // The wrapper is destroyed and removed from the board model before the tile's
                // waitForDestroy is cleared, so the tile is kept and scored as a broken fence.
                DestroyWrapper(tile.m_row, tile.m_column);
                
                tile.waitForDestroy = false;
                m_tileBoard.RemoveTileWrapper(tile.m_row, tile.m_column);
                
                ScoreCalculator.Instance.AddBrokenBlock(TileKind.Fence);
            }
            else
            {
                // A count of -1 marks the tile as merged away before it tweens to the selected
                // tile's position.
                tile.m_count = -1;

                if (tile.m_linkedGameObject != null)
                {
                    // 선택한 타일로 이동
                    Vector3 movePosition = selectedTile.m_linkedGameObject.transform.localPosition;
					// Any running tween on this transform is stopped first, so an older move
					// cannot fight the 0.2-second slide.
					DOTween.Kill(tile.m_linkedGameObject.transform);
                    tile.m_linkedGameObject.transform.DOLocalMove(movePosition, 0.2f).SetEase(Ease.OutSine);
                }
            }
        }

        // 울타리에 의해 울타리 안으로 아이템이 이동하지 못할 경우 해당 타일들을 제거하진 말아야 한다.
        if (dontDestroyList != null)
        {
            // The kept tiles are removed after the loop, because matchedTiles cannot change while
            // the foreach walks it.
            matchedTiles.RemoveAll(tile => dontDestroyList.Contains(tile));
        }
    }

    public bool HasFixingWrapper(int row, int column)
    {
        return m_tileBoard.HasFixingWrapper(row, column);
    }

    public bool HasFixingWrapper(Tile tile)
    {
        return HasFixingWrapper(tile.m_row, tile.m_column);
    }

    /// <summary>
    /// Adds the wrapper to the board model, takes a view object from the wrapper view pool, sets
    /// its sprite from the new wrapper, and places it at the grid cell's local position.
    /// </summary>
    public TileWrapper AddNewWrapper(TileKind kind, TileColorInfo color, int count, int row, int column)
    {
        TileWrapper newTileWrapper = m_tileBoard.AddWrapperAt(kind, row, column, count);
        newTileWrapper.m_linkedGameObject = m_tileWrapperBoardView.Pop();
        newTileWrapper.m_linkedGameObject.GetComponent<TileWrapperView>().SetSprite(newTileWrapper);
        
        newTileWrapper.m_linkedGameObject.transform.localPosition =
            TileUtility.RowColumnToPosition(CurrentStageRow,
                                            CurrentStageColumn,
                                            CurrentStageWidth,
                                            CurrentStageHeight,
                                            row,
                                            column
                                            );
        
        return newTileWrapper;
    }

	protected virtual DestroyResult DestroyWrapper
	(
		TileWrapper wrapper, DestroyBy destroyBY = DestroyBy.Default
	)
	{
		return DestroyWrapper(wrapper.m_row, wrapper.m_column, destroyBY);
	}

	/// <summary>
	/// Every hit on a wrapper with a view plays an explosion effect, even when the wrapper
	/// survives. A wrapper with several lives loses one, counts as a broken block for scoring, and
	/// reports Fail because it still stands.
	/// </summary>
	protected virtual DestroyResult DestroyWrapper
	(
		int row, int column, DestroyBy destroyBY = DestroyBy.Default
	)
	{
		TileWrapper destroyWrapper = m_tileBoard.GetTileWrapperAt(row, column);

		if (destroyWrapper == null)
		{
			return DestroyResult.Fail; // fail
		}

		if (destroyWrapper.m_linkedGameObject != null)
		{
			if (destroyWrapper.m_kind == TileKind.UpperlayerWrap)
			{
				PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.BubbleExplosion, destroyWrapper.m_linkedGameObject.transform);
			}
			else
			{
				PelbeLor.Library.TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.DefaultWrapperExplosion, destroyWrapper.m_linkedGameObject.transform);
			}
		}

		if (destroyWrapper.HasMultiLife() == true)
		{
			destroyWrapper.DecreaseLife();
			ScoreCalculator.Instance.AddBrokenBlock(destroyWrapper.m_kind);
			return DestroyResult.Fail; // fail
		}
		else
		{
			destroyWrapper.Destroy(destroyBY);

			// SuccessWithClearCondition means this wrapper kind counted toward a stage goal.
			if (m_clearConditionChecker.AddWrapperCount(destroyWrapper.m_kind) == true)
			{
				return DestroyResult.SuccessWithClearCondition;
			}
			else
			{
				return DestroyResult.Success;
			}
		}
	}

	/// <summary>
	/// Works like DestroyWrapper, but plays no effect. It also fails at once when the underlay
	/// reports it cannot be destroyed, and then no life is taken.
	/// </summary>
	protected virtual DestroyResult DestroyUnderlay
	(
		int row, int column, DestroyBy destroyBY = DestroyBy.Default
	)
	{
		TileUnderlay underlay = m_tileBoard.GetTileUnderlayAt(row, column);

		if (underlay == null)
		{
			return DestroyResult.Fail; // fail
		}

		if (!underlay.CanDestroy())
		{
			return DestroyResult.Fail; // fail
		}

		if (underlay.HasMultiLife() == true)
		{
			underlay.DecreaseLife();
			ScoreCalculator.Instance.AddBrokenBlock(underlay.m_kind);
			return DestroyResult.Fail; // fail
		}
		else
		{
			underlay.Destroy(destroyBY);

			if (m_clearConditionChecker.AddUnderlayCount(underlay.m_kind) == true)
			{
				return DestroyResult.SuccessWithClearCondition;
			}
			else
			{
				return DestroyResult.Success;
			}
		}
	}

    /// <summary>
    /// Turns randomly chosen startup tiles into the chosen start items, in the order missile, bomb,
    /// color cube. Returns null when no start item is used. Each chosen tile is removed from the
    /// candidate list, so no tile receives two items. If the candidates run out, the items placed
    /// so far are returned.
    /// </summary>
    protected List<Tile> SetupStartItem()
    {
        if (!m_useStartItemMissile &&
            !m_useStartItemBomb &&
            !m_useStartItemColorCube)
        {
            return null;
        }

        List<Tile> generatedItemTiles = new List<Tile>();
        
        List<Tile> tmpItemTileList = m_tileBoard.GetTransformableTilesAtStartup();
		
		if (m_useStartItemMissile)
        {
			// Random.Range with int arguments excludes the upper bound, so the index covers every
			// candidate. For an empty list it returns 0, and the check below returns before that
			// index is used.
			int index = UnityEngine.Random.Range(0, tmpItemTileList.Count);
			if (tmpItemTileList == null || tmpItemTileList.Count == 0)
			{
				return generatedItemTiles;
			}
			Tile tile = tmpItemTileList[index];
			tmpItemTileList.RemoveAt(index);
		
			// Range(0, 2) yields 0 or 1, so each direction comes up half the time.
			int direction = UnityEngine.Random.Range(0, 2);
			if (direction == 1)
			{
				tile.m_kind = TileKind.special_vertical;
			}
			else
			{
				tile.m_kind = TileKind.special_horizontal;
			}
			tile.m_colorInfo = TileColorInfo.none;
			tile.m_count = 0;
			generatedItemTiles.Add(tile);
        }

		if (m_useStartItemBomb)
        {
			int index = UnityEngine.Random.Range(0, tmpItemTileList.Count);
			if (tmpItemTileList == null || tmpItemTileList.Count == 0)
			{
				return generatedItemTiles;
			}
			Tile bombTile = tmpItemTileList[index];
            tmpItemTileList.RemoveAt(index);

			bombTile.m_kind = TileKind.special_bomb;
			bombTile.m_colorInfo = TileColorInfo.none;
			bombTile.m_count = 0;
			generatedItemTiles.Add(bombTile);
        }

        if (m_useStartItemColorCube)
        {
			int index = UnityEngine.Random.Range(0, tmpItemTileList.Count);
			if (tmpItemTileList == null || tmpItemTileList.Count == 0)
			{
				return generatedItemTiles;
			}
			Tile cubeTile = tmpItemTileList[index];
			tmpItemTileList.RemoveAt(index);
			
			cubeTile.m_kind = TileKind.special_colorcube;
			// The color cube is the only start item given a color; the missile and bomb are set to
			// TileColorInfo.none.
			GetRandomColorBasedOnSpawnableInfo(out cubeTile.m_colorInfo);
			cubeTile.m_count = 0;
			generatedItemTiles.Add(cubeTile);
        }

		return generatedItemTiles;
    }

    /// <summary>
    /// Tries the stage's spawnable colors for normal tiles, then color changers, then time bombs.
    /// The color from the last attempt is kept even when that attempt also reports false.
    /// </summary>
    public void GetRandomColorBasedOnSpawnableInfo(out TileColorInfo color)
    {
        // 가능한 색으로 나오면 return
        if (CurrentStage.GetRandomColorBasedOnSpawnableInfo(TileKind.normal, out color))
        {
            return;
        }

        if (CurrentStage.GetRandomColorBasedOnSpawnableInfo(TileKind.normal_colorchanger, out color))
        {
            return;
        }

        CurrentStage.GetRandomColorBasedOnSpawnableInfo(TileKind.normal_timebomb, out color);
    }


    /// <summary>
    /// Each of these methods puts the game into UseItem state and records which item the next board
    /// touch applies. The method names and the stored item types differ, as with Drill and hammer.
    /// </summary>
    public void UseIngameItemDrill()
    {
        m_gameState = GameState.UseItem;
        m_currentIngameItem = IngameItemType.hammer;
    }

    public void UseIngameItemHorizontalClear()
    {
        m_gameState = GameState.UseItem;
        m_currentIngameItem = IngameItemType.horizontalClear;
    }

    public void UseIngameItemVerticalClear()
    {
        m_gameState = GameState.UseItem;
        m_currentIngameItem = IngameItemType.verticalClear;
    }

    public void UseIngameItemColorClear()
    {
        m_gameState = GameState.UseItem;
        m_currentIngameItem = IngameItemType.cupid;
    }

    public void UseIngameItemColorChanger()
	{
        m_gameState = GameState.UseItem;
        m_currentIngameItem = IngameItemType.magicHat;
	}

	public void UseIngameItemShuffle()
	{
		m_gameState = GameState.UseItem;
        m_currentIngameItem = IngameItemType.mirrorBall;
	}

	public void UseIngameItemRandomBox()
	{
		m_gameState = GameState.UseItem;
        m_currentIngameItem = IngameItemType.magicWand;
	}
}
