/*
 * Resolves a match once it is found. MatchDestroyProcess marks matched tiles with a destroy
 * sequence and sets off any special tiles among them. MatchViewProcess then destroys the tiles in
 * waves by ascending sequence, playing effects and updating score after each wave;
 * MatchViewProcessWhenItemCreated handles the case where the match becomes a new item. Tiles that
 * survive a hit (a broken wrapper, a generator, a switch, a remaining life or a transformed magic
 * box) are collected in a removeList, reset and dropped from the matched list. ToyMatchProcess and
 * IceGenerateProcess are separate coroutine phases that remove toys at the bottom and spread ice,
 * linked by the m_iceTileCreatedByMagicHat flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ProtoBufClientData;
using PelbeLor.Library;
using UnityEngine;

public partial class GameManager : TMonoSingleton<GameManager>
{
	/// <summary>
	/// Ends the hint animation by returning every tile in m_animatingTile to its Idle state and
	/// emptying the list. Tiles whose view object is already gone are skipped but still cleared.
	/// </summary>
	protected void StopHint()
	{
		if (this.m_animatingTile.Count == 0)
		{
			return;
		}
		using (List<Tile>.Enumerator enumerator = this.m_animatingTile.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (enumerator.Current.m_linkedGameObject != null)
				{
					enumerator.Current.m_linkedGameObject.GetComponent<Animator>().Play(AnimatorHash.Idle);
				}
			}
		}
		this.m_animatingTile.Clear();
	}

	/// <summary>
	/// Counts the tiles that take part in a match: all tiles minus those that cannot mix or sit
	/// under a fixing wrapper. For example, 5 tiles with one unmixable and one wrapped gives 5 - 2
	/// = 3.
	/// </summary>
	protected int ValidTileCountInList(List<Tile> tiles)
	{
		int count = tiles.FindAll((Tile tile) => !tile.CanMix() || this.HasFixingWrapper(tile.m_row, tile.m_column)).Count;
		return tiles.Count - count;
	}

	/// <summary>
	/// Removes one life from the tile and redraws its sprite for the new count before the branch
	/// below. Returns true when the tile still has lives left. Callers put such tiles in their
	/// removeList so they stay on the board. When the last life is gone, the tile is destroyed and
	/// false is returned.
	/// </summary>
	protected virtual bool DetectMultiLifeTileAndProcess(Tile multiLifeTile, ref List<Tile> matchedTiles, DestroyBy destroyBY = DestroyBy.Default)
	{
		bool result = false;
		multiLifeTile.m_count--;
		if (multiLifeTile.m_linkedGameObject != null)
		{
			TileView tileView = multiLifeTile.m_linkedGameObject.GetComponent<TileView>();
			tileView.SetSpriteFor(multiLifeTile);
		}
		if (multiLifeTile.HasMultiLife())
		{
			result = true;
			ScoreCalculator.Instance.AddBrokenBlock(multiLifeTile.m_kind);
			multiLifeTile.PlayDestroyFX();
		}
		else
		{
			multiLifeTile.Destroy(destroyBY);
		}
		return result;
	}

	/// <summary>
	/// The tile's current kind is unregistered from the spawn checker first, because the tile is
	/// about to become a different kind.
	/// </summary>
	protected virtual void DetectMagicBoxTileAndProcess(Tile magicBoxTile, DestroyBy destroyBY = DestroyBy.Default)
	{
		this.TileSpawnChecker.RemoveOnBoard(magicBoxTile.m_kind, magicBoxTile.m_colorInfo);
		// A trail particle flies to the goal image only when the box counts toward the goal and
		// was not hit by a SuperOrb. It follows a CatmullRom path through a random waypoint over
		// 0.7 s, and the goal UI refreshes only when it lands.
		if (this.m_clearConditionChecker.AddMagicBoxCount(magicBoxTile) && destroyBY != DestroyBy.SuperOrb)
		{
			GameObject effect = EffectManager.Instance.ShowEffect(EffectType.TrailParticle, magicBoxTile.m_linkedGameObject.transform);
			UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
			Vector3 targetPosition = (uiGame != null) ? uiGame.GetGoalImagePosition(magicBoxTile) : Vector3.zero;
			Vector3 randomWaypoint = TileUtility.GetRandomWaypoint(magicBoxTile.m_linkedGameObject.transform.position, targetPosition);
			effect.transform.DOPath(new Vector3[]
			{
				randomWaypoint,
				targetPosition
			}, 0.7f, PathType.CatmullRom, PathMode.Full3D, 10, null).SetEase(Ease.InOutQuart).OnComplete(delegate
			{
				effect.SendMessage("Disable");
				uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
				EffectManager.Instance.ShowEffect(EffectType.GoalEffect, targetPosition);
			});
		}
		// The box is not destroyed. It turns in place into a random tile from the stage's
		// magic-hat table, keeping its board slot and view object.
		TileInfo randomTileInfoCreatedByMagicHat = this.CurrentStage.GetRandomTileInfoCreatedByMagicHat();
		// For an ice tile the flag makes the next IceGenerateProcess skip its spread and only
		// clear the flag, and the goal's ice count is raised.
		if (randomTileInfoCreatedByMagicHat.kind == (int)TileKind.Ice)
		{
			this.m_iceTileCreatedByMagicHat = true;
			this.m_clearConditionChecker.IncreaseIceCount();
		}
		magicBoxTile.m_kind = (TileKind)randomTileInfoCreatedByMagicHat.kind;
		magicBoxTile.m_colorInfo = (TileColorInfo)randomTileInfoCreatedByMagicHat.color;
		magicBoxTile.m_count = randomTileInfoCreatedByMagicHat.count;
		// Clears the cube-destruction marks and waitForDestroy so the new tile does not carry the
		// hit that opened the box into later waves.
		magicBoxTile.destroyByCube = false;
		magicBoxTile.cubeSequenceNum = 0;
		magicBoxTile.destroyedBy = TileKind.none;
		// Registers the new kind with the spawn checker, balancing the RemoveOnBoard call at the
		// top.
		this.TileSpawnChecker.AddSpawn(magicBoxTile.m_kind, magicBoxTile.m_colorInfo);
		if (magicBoxTile.m_linkedGameObject != null)
		{
			TileView tileView = magicBoxTile.m_linkedGameObject.GetComponent<TileView>();
			tileView.SetSpriteFor(magicBoxTile);
			tileView.kind = magicBoxTile.m_kind;
			tileView.colorinfo = magicBoxTile.m_colorInfo;
			SoundManager.Instance.PlayFX(SoundType.BlockMagicBox, false);
			EffectManager.Instance.ShowEffect(EffectType.MagicBoxExplosion, magicBoxTile.m_linkedGameObject.transform);
		}
		magicBoxTile.waitForDestroy = false;
		ScoreCalculator.Instance.AddBrokenBlock(TileKind.MagicBox);
	}

	/// <summary>
	/// Destroys every matched wrapper with the default cause. The list is not changed and the
	/// result is always true.
	/// </summary>
	protected bool MatchDestroyProcess(ref List<TileWrapper> totalMatchedTileWrappers)
	{
		using (List<TileWrapper>.Enumerator enumerator = totalMatchedTileWrappers.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				TileWrapper wrapper = enumerator.Current;
				this.DestroyWrapper(wrapper, DestroyBy.Default);
			}
		}
		return true;
	}

	/// <summary>
	/// Returns true, doing nothing, only when a normal selected tile has at least MinimumItemCount
	/// valid tiles in the match. Otherwise it marks the tiles for destruction, sets off their
	/// specials and returns false.
	/// </summary>
	protected bool MatchDestroyProcess(Tile selectedTile, ref List<Tile> totalMatchedTiles, int destroySequence)
	{
		if (selectedTile == null || !selectedTile.IsNormalTile() || this.ValidTileCountInList(totalMatchedTiles) < GameManager.MinimumItemCount)
		{
			// Iterates a snapshot because the special calls below receive totalMatchedTiles by ref
			// and may add to it. Only the tiles present on entry are visited here.
			List<Tile> entryTiles = new List<Tile>();
			for (int i = 0; i < totalMatchedTiles.Count; i++)
			{
				Tile tile = totalMatchedTiles[i];
				entryTiles.Add(tile);
				// A tile already waiting keeps its earlier sequence, so a tile reached by two
				// triggers is scheduled only once.
				if (!tile.waitForDestroy)
				{
					tile.waitForDestroy = true;
					tile.destroySequence = destroySequence;
				}
			}
			for (int j = 0; j < entryTiles.Count; j++)
			{
				Tile entryTile = entryTiles[j];
				// The selected tile is not set off here, nor is any tile another item has touched
				// or one held by a fixing wrapper.
				if (entryTile != selectedTile)
				{
					if (!entryTile.touchedByOtherItem)
					{
						if (!this.HasFixingWrapper(entryTile.m_row, entryTile.m_column))
						{
							if (entryTile.m_kind == TileKind.special_bomb)
							{
								// The special tile is moved one sequence later and that value is
								// passed on. With destroySequence 0, the bomb fires in wave 1 of
								// MatchViewProcess rather than with the ordinary tiles of wave 0.
								entryTile.destroySequence++;
								this.m_tileBoard.UseSpecialBomb(entryTile, ref totalMatchedTiles, entryTile.destroySequence);
							}
							else if (entryTile.m_kind == TileKind.special_vertical || entryTile.m_kind == TileKind.special_horizontal)
							{
								entryTile.destroySequence++;
								this.m_tileBoard.UseSpecialMissile(entryTile, ref totalMatchedTiles, entryTile.destroySequence);
							}
							else if (entryTile.m_kind == TileKind.special_colorcube)
							{
								entryTile.destroySequence++;
								this.m_tileBoard.UseColorCube(entryTile, ref totalMatchedTiles, entryTile.destroySequence);
							}
						}
					}
				}
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Handles a match that creates an item at selectedTile. Each matched tile is resolved by layer
	/// and kind, and destroyed tiles slide toward the selected tile. When the goal needs the new
	/// item, a trail is sent to the goal image.
	/// </summary>
	protected IEnumerator MatchViewProcessWhenItemCreated(Tile selectedTile, List<Tile> matchedTiles)
	{
		List<Tile> removeList = null;
		for (int i = 0; i < matchedTiles.Count; i++)
		{
			Tile t = matchedTiles[i];
			// A fixing wrapper absorbs the hit: only the wrapper breaks, and the tile goes in
			// removeList so it survives.
			if (this.HasFixingWrapper(t.m_row, t.m_column))
			{
				if (this.DestroyWrapper(t.m_row, t.m_column, DestroyBy.Default) != GameManager.DestroyResult.Fail)
				{
					if (removeList == null)
					{
						removeList = new List<Tile>();
					}
					removeList.Add(t);
					this.m_tileBoard.RemoveTileWrapper(t.m_row, t.m_column);
					ScoreCalculator.Instance.AddBrokenBlock(TileKind.Fence);
				}
			}
			else
			{
				// Tiles of this kind also break the wrapper and underlay on their cell, each only
				// when that destroy does not fail.
				if (t.IsDestroyBubbleToo())
				{
					if (this.DestroyWrapper(t.m_row, t.m_column, DestroyBy.Default) != GameManager.DestroyResult.Fail)
					{
						this.m_tileBoard.RemoveTileWrapper(t.m_row, t.m_column);
						ScoreCalculator.Instance.AddBrokenBlock(TileKind.UpperlayerWrap);
					}
					if (this.DestroyUnderlay(t.m_row, t.m_column, DestroyBy.Default) != GameManager.DestroyResult.Fail)
					{
						this.m_tileBoard.RemoveTileUnderlay(t.m_row, t.m_column);
					}
				}
				if (t.IsGenerator())
				{
					if (this.GeneratorTileMatchProcess(t))
					{
						ScoreCalculator.Instance.AddBrokenBlock(t.m_kind);
					}
					if (removeList == null)
					{
						removeList = new List<Tile>();
					}
					removeList.Add(t);
				}
				else if (t.IsSwitch())
				{
					this.SwitchTileMatchProcess(t);
					if (removeList == null)
					{
						removeList = new List<Tile>();
					}
					removeList.Add(t);
				}
				else
				{
					if (!t.IsSpawnAnotherTileAfterDestroy())
					{
						if (t.HasMultiLife())
						{
							if (t.IsMultiTile())
							{
								// Bowling pins resolve through BowlingPinProcess, which can itself
								// fill removeList, so the list is passed by ref.
								if (this.BowlingPinProcess(t, ref matchedTiles, ref removeList))
								{
									if (removeList == null)
									{
										removeList = new List<Tile>();
									}
									removeList.Add(t);
								}
							}
							else
							{
								if (this.DetectMultiLifeTileAndProcess(t, ref matchedTiles, DestroyBy.ItemCreation))
								{
									if (removeList == null)
									{
										removeList = new List<Tile>();
									}
									removeList.Add(t);
								}
							}
						}
						else
						{
							// ItemCreation is the cause here, unlike the Default used in
							// MatchViewProcess.
							t.Destroy(DestroyBy.ItemCreation);
						}
					}
					else if (t.m_kind == TileKind.MagicBox)
					{
						this.DetectMagicBoxTileAndProcess(t, DestroyBy.Default);
						if (removeList == null)
						{
							removeList = new List<Tile>();
						}
						removeList.Add(t);
						// The magic box stays where it is, so the slide toward the selected tile
						// is skipped.
						continue;
					}
					if (!t.IsDestroyWithoutMove())
					{
						// Any running tween on the transform is killed first so the 0.2 s slide is
						// not mixed with an earlier motion.
						DOTween.Kill(t.m_linkedGameObject.transform);
						t.m_linkedGameObject.transform.DOLocalMove(selectedTile.m_linkedGameObject.transform.localPosition, 0.2f, false).SetEase(Ease.OutSine);
					}
				}
			}
		}
		EffectManager.Instance.ShowEffect(EffectType.NormalTileToItem, selectedTile.m_linkedGameObject.transform);
		SoundManager.Instance.PlayFX(SoundType.SpecialCreated, false);
		// Survivors get their sequence and waiting flag cleared and are taken out of matchedTiles,
		// so later steps do not treat them as destroyed.
		if (removeList != null && removeList.Count > 0)
		{
			removeList.ForEach(delegate(Tile t)
			{
				t.destroySequence = 0;
				t.waitForDestroy = false;
			});
			matchedTiles.RemoveAll((Tile tile) => removeList.Contains(tile));
		}
		// Waits out the 0.2 s slide before the goal trail starts from the new item.
		yield return Yielders.WaitForSeconds(0.2f);
		if (this.m_clearConditionChecker.NeedThisTile(selectedTile))
		{
			UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
			Vector3 targetPosition = (uiGame != null) ? uiGame.GetGoalImagePosition(selectedTile.m_kind, selectedTile.m_colorInfo) : Vector3.zero;
			GameObject effect = EffectManager.Instance.ShowEffect(EffectType.TrailParticleAfterBlackhole, selectedTile.m_linkedGameObject.transform);
			Vector3 randomPos = TileUtility.GetRandomWaypoint(selectedTile.m_linkedGameObject.transform.position, targetPosition);
			effect.transform.DOPath(new Vector3[]
			{
				randomPos,
				targetPosition
			}, 0.7f, PathType.CatmullRom, PathMode.Full3D, 10, null).SetEase(Ease.InOutQuart).OnComplete(delegate
			{
				effect.SendMessage("Disable");
				uiGame.UpdateGameGoal(TileKind.none, TileColorInfo.none);
				EffectManager.Instance.ShowEffect(EffectType.GoalEffectAfterBlackhole, targetPosition);
			});
		}
		yield break;
	}

	/// <summary>
	/// Destroys matched tiles in waves by destroySequence, starting at 0. Each wave ends with
	/// character progress, a score update, a star-rate refresh and a 0.2 s pause.
	/// </summary>
	protected IEnumerator MatchViewProcess(List<Tile> matchedTiles)
	{
		int currentSequence = 0;
		int processCount = 0;
		List<Tile> removeList = null;
		bool isBombMissileProcess = false;
		// The end test compares against the count on entry, since matchedTiles can shrink during
		// the loop.
		int matchedTileCount = matchedTiles.Count;
		do
		{
			// Each wave is every tile whose destroySequence equals the current sequence.
			List<Tile> currentDestroyTiles = matchedTiles.FindAll((Tile tile) => tile.destroySequence == currentSequence);
			for (int i = 0; i < currentDestroyTiles.Count; i++)
			{
				Tile t = currentDestroyTiles[i];
				if (t != null)
				{
					if (this.HasFixingWrapper(t.m_row, t.m_column))
					{
						if (this.DestroyWrapper(t.m_row, t.m_column, DestroyBy.Default) != GameManager.DestroyResult.Fail)
						{
							if (removeList == null)
							{
								removeList = new List<Tile>();
							}
							removeList.Add(t);
							this.m_tileBoard.RemoveTileWrapper(t.m_row, t.m_column);
							ScoreCalculator.Instance.AddBrokenBlock(TileKind.Fence);
						}
					}
					else if (t.IsGenerator())
					{
						if (!this.GeneratorTileMatchProcess(t))
						{
							// A generator that does not break has its slot in this wave's list set
							// to null. The progress and score calls below then see null there,
							// though the slot still counts toward processCount.
							currentDestroyTiles[i] = null;
						}
						if (removeList == null)
						{
							removeList = new List<Tile>();
						}
						removeList.Add(t);
					}
					else if (t.IsSwitch())
					{
						this.SwitchTileMatchProcess(t);
						if (removeList == null)
						{
							removeList = new List<Tile>();
						}
						removeList.Add(t);
					}
					else if (!t.CanDestroy())
					{
						// A tile that cannot be destroyed leaves the matched list but is still
						// counted as processed in this wave.
						matchedTiles.Remove(t);
					}
					else
					{
						if (t.IsDestroyBubbleToo())
						{
							if (this.DestroyWrapper(t.m_row, t.m_column, DestroyBy.Default) != GameManager.DestroyResult.Fail)
							{
								this.m_tileBoard.RemoveTileWrapper(t.m_row, t.m_column);
								ScoreCalculator.Instance.AddBrokenBlock(TileKind.UpperlayerWrap);
							}
							if (this.DestroyUnderlay(t.m_row, t.m_column, DestroyBy.Default) != GameManager.DestroyResult.Fail)
							{
								this.m_tileBoard.RemoveTileUnderlay(t.m_row, t.m_column);
							}
						}
						// The kind is copied before Destroy runs, and the effect branches below
						// test that copy.
						TileKind kind = t.m_kind;
						// Tiles that spawn another tile or have several lives are not destroyed
						// here. The magic-box and multi-life branches below decide their outcome.
						if (!t.IsSpawnAnotherTileAfterDestroy() && !t.HasMultiLife())
						{
							t.Destroy(DestroyBy.Default);
						}
						if (kind == TileKind.special_bomb)
						{
							this.PlaySpecialBombEffect(t);
						}
						else if (kind == TileKind.special_vertical)
						{
							this.PlaySpecialVerticalEffect(t);
							SoundManager.Instance.PlayFX(SoundType.SpecialMissileUsed, false);
						}
						else if (kind == TileKind.special_horizontal)
						{
							this.PlaySpecialHorizontalEffect(t);
							SoundManager.Instance.PlayFX(SoundType.SpecialMissileUsed, false);
						}
						else if (kind == TileKind.special_cross)
						{
							this.PlaySpecialVerticalEffect(t);
							this.PlaySpecialHorizontalEffect(t);
							SoundManager.Instance.PlayFX(SoundType.ComboMissileMissile, false);
						}
						else if (kind == TileKind.special_bombmissile)
						{
							this.PlaySpecialBombMissileHorizontalEffect(t);
							// The bomb-missile plays its horizontal blast, waits 0.3 s, then plays
							// its vertical blast. The flag adds a 0.2 s wait after all waves
							// finish.
							yield return Yielders.WaitForSeconds(0.3f);
							this.PlaySpecialBombMissileVerticalEffect(t);
							isBombMissileProcess = true;
						}
						else if (kind == TileKind.special_superbomb)
						{
							this.PlaySpecialSuperBombEffect(t);
						}
						else if (t.HasMultiLife())
						{
							if (t.IsMultiTile())
							{
								if (this.BowlingPinProcess(t, ref matchedTiles, ref removeList))
								{
									if (removeList == null)
									{
										removeList = new List<Tile>();
									}
									removeList.Add(t);
								}
							}
							else
							{
								if (this.DetectMultiLifeTileAndProcess(t, ref matchedTiles, DestroyBy.Default))
								{
									if (removeList == null)
									{
										removeList = new List<Tile>();
									}
									removeList.Add(t);
								}
							}
						}
						else if (kind == TileKind.MagicBox)
						{
							this.DetectMagicBoxTileAndProcess(t, DestroyBy.Default);
							if (removeList == null)
							{
								removeList = new List<Tile>();
							}
							removeList.Add(t);
						}
						else if (kind == TileKind.special_colorcube)
						{
							// Only tiles tagged by this cube, the ones whose cubeSequenceNum
							// equals the cube's sequence, get the cube effect. If there are none,
							// the effect and its 0.3 s wait are skipped.
							List<Tile> sameSequenceTiles = this.DetectDestroyedByCube(t, matchedTiles);
							if (sameSequenceTiles.Count != 0)
							{
								this.PlayColorCubeEffect(t, sameSequenceTiles);
								yield return Yielders.WaitForSeconds(0.3f);
							}
						}
					}
				}
			}
			// The wave's size is added even when slots are null or tiles were dropped, so
			// processCount reaches the entry count once every wave has run.
			processCount += currentDestroyTiles.Count;
			currentSequence++;
			if (ClientDataManager.Instance.GetCurrentCharacter() != null)
			{
				ClientDataManager.Instance.GetCurrentCharacter().MatchProgress(currentDestroyTiles);
			}
			if (currentDestroyTiles.Count > 0)
			{
				this.UpdateCurrentScore(currentDestroyTiles);
			}
			else
			{
				// Inside a do-while, continue jumps to the loop test, so an empty sequence is
				// skipped with no score update or pause. For sequences 0, 0, 2: wave 0 gives 2,
				// wave 1 gives 0, wave 2 gives 1, and 3 ≥ 3 ends the loop.
				continue;
			}
			UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
			if (uiGame != null)
			{
				uiGame.UpdateStarRate();
			}
			yield return Yielders.WaitForSeconds(0.2f);
		}
		while (processCount < matchedTileCount);
		if (removeList != null && removeList.Count > 0)
		{
			removeList.ForEach(delegate(Tile t)
			{
				t.destroySequence = 0;
				t.waitForDestroy = false;
			});
			matchedTiles.RemoveAll((Tile tile) => removeList.Contains(tile));
		}
		if (isBombMissileProcess)
		{
			yield return Yielders.WaitForSeconds(0.2f);
		}
		yield break;
	}

	/// <summary>
	/// Returns every tile in the list except the cube itself that is marked destroyByCube with a
	/// cubeSequenceNum equal to the cube's destroySequence. For a cube at sequence 2, a tile tagged
	/// 2 is included and one tagged 1 is not.
	/// </summary>
	protected List<Tile> DetectDestroyedByCube(Tile cubeTile, List<Tile> tileList)
	{
		List<Tile> destroyedTiles = new List<Tile>();
		using (List<Tile>.Enumerator enumerator = tileList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Tile tile = enumerator.Current;
				if (cubeTile != tile)
				{
					if (tile.destroyByCube)
					{
						if (tile.cubeSequenceNum == cubeTile.destroySequence)
						{
							destroyedTiles.Add(tile);
						}
					}
				}
			}
		}
		return destroyedTiles;
	}

	/// <summary>
	/// Repeats until no toy is at the bottom. Each refill can bring another toy down, so one pass
	/// is not enough.
	/// </summary>
	protected IEnumerator ToyMatchProcess()
	{
		bool toyApproached = false;
		do
		{
			toyApproached = false;
			List<Tile> approachedToyList = this.m_tileBoard.CheckToyApproachAtBottom();
			if (approachedToyList != null && approachedToyList.Count > 0)
			{
				// The 0.35 s pause comes before the toys are destroyed.
				yield return Yielders.WaitForSeconds(0.35f);
				toyApproached = true;
				using (List<Tile>.Enumerator enumerator = approachedToyList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Tile tile = enumerator.Current;
						tile.Destroy(DestroyBy.Default);
					}
				}
				this.m_tileBoard.RemoveTiles(approachedToyList);
				// Toys reaching the bottom count toward the clear condition like matched tiles.
				this.m_clearConditionChecker.AddMatchedTileResult(approachedToyList);
				SoundManager.Instance.PlayFX(SoundType.BlockJewel, false);
				UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
				if (uiGame != null)
				{
					uiGame.UpdateStarRate();
				}
				// Tiles fall into the gaps first and new tiles spawn afterwards. The board is
				// updated first and the view follows with the tiles the board reports.
				List<Tile> movedTiles = this.m_tileBoard.FillEmptyPlace();
				this.m_tileBoardView.FillTiles(movedTiles);
				List<Tile> spawnedTiles = this.m_tileBoard.SpawnNewTiles();
				this.m_tileBoardView.SpawnTiles(spawnedTiles);
				this.SpawnNewTileBelowSpawner(spawnedTiles);
			}
		}
		while (toyApproached);
		yield break;
	}

	/// <summary>
	/// Spreads ice to at most one cell per call. An occupied iceable cell is preferred; an empty
	/// one is used only when no occupied cell is available.
	/// </summary>
	protected IEnumerator IceGenerateProcess()
	{
		if (this.m_iceTileCreatedByMagicHat)
		{
			// The flag is consumed here, so a magic box that turned into ice stands in for this
			// turn's spread.
			this.m_iceTileCreatedByMagicHat = false;
		}
		else
		{
			List<TileRowColumn> iceableTiles = this.m_tileBoard.GetIceableTiles();
			if (iceableTiles.Count == 0)
			{
				yield break;
			}
			List<TileRowColumn> noblankList = iceableTiles.FindAll((TileRowColumn t) => t.tile != null);
			List<TileRowColumn> blankList = iceableTiles.FindAll((TileRowColumn t) => t.tile == null);
			if (noblankList.Count > 0)
			{
				// Random.Range with int bounds excludes the upper bound, so the index stays in
				// 0..Count-1.
				TileRowColumn randomTileLoc = noblankList[UnityEngine.Random.Range(0, noblankList.Count)];
				// The old kind is unregistered from the spawn checker before the tile becomes Ice.
				this.TileSpawnChecker.RemoveOnBoard(randomTileLoc.tile.m_kind, randomTileLoc.tile.m_colorInfo);
				randomTileLoc.tile.m_kind = TileKind.Ice;
				randomTileLoc.tile.m_colorInfo = TileColorInfo.none;
				TileView tileview = randomTileLoc.tile.m_linkedGameObject.GetComponent<TileView>();
				tileview.Initialize(TileKind.Ice, TileColorInfo.none, randomTileLoc.row, randomTileLoc.column);
				this.m_clearConditionChecker.IncreaseIceCount();
				UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
				if (uiGame != null)
				{
					uiGame.UpdateGameGoal(TileKind.Ice, TileColorInfo.none);
					uiGame.UpdateStarRate();
				}
				SoundManager.Instance.PlayFX(SoundType.BlockIceSpread, false);
				this.ShowIceEffect(randomTileLoc.row, randomTileLoc.column);
				// The sprite is set only after the 0.3 s spread effect has played.
				yield return Yielders.WaitForSeconds(0.3f);
				tileview.SetSpriteFor(randomTileLoc.tile);
			}
			else if (blankList.Count > 0)
			{
				TileRowColumn randomblankTileLoc = blankList[UnityEngine.Random.Range(0, blankList.Count)];
				// On an empty cell a new Ice tile is created with count 0. It takes a view object
				// from the board view's Pop and is placed at the cell's position for the current
				// stage size.
				Tile newTile = this.m_tileBoard.CreateTile(TileKind.Ice, TileColorInfo.none, 0, randomblankTileLoc.row, randomblankTileLoc.column);
				newTile.m_linkedGameObject = this.m_tileBoardView.Pop();
				newTile.m_linkedGameObject.SetActive(true);
				TileView tileview = newTile.m_linkedGameObject.GetComponent<TileView>();
				tileview.Reset();
				tileview.Initialize(newTile.m_kind, newTile.m_colorInfo, newTile.m_row, newTile.m_column);
				newTile.m_linkedGameObject.transform.localPosition = TileUtility.RowColumnToPosition(this.CurrentStageRow, this.CurrentStageColumn, this.CurrentStageWidth, this.CurrentStageHeight, newTile.m_row, newTile.m_column);
				this.m_clearConditionChecker.IncreaseIceCount();
				UIGame uiGame = (UIGame)UIManager.Instance.GetUI(UIType.kGame);
				if (uiGame != null)
				{
					uiGame.UpdateGameGoal(TileKind.Ice, TileColorInfo.none);
					uiGame.UpdateStarRate();
				}
				SoundManager.Instance.PlayFX(SoundType.BlockIceSpread, false);
				this.ShowIceEffect(randomblankTileLoc.row, randomblankTileLoc.column);
				yield return Yielders.WaitForSeconds(0.3f);
				tileview.SetSpriteFor(newTile);
			}
		}
		yield break;
	}

	/// <summary>
	/// Plays the spreading smoke on an ice tile found near the target cell, scaled by 1.5. Its
	/// rotation depends on where that tile lies: 0° when its row is greater, 180° when smaller, 90°
	/// when its column is greater, -90° when smaller. If no tile is found, nothing plays; if the
	/// tile is on the same cell, the rotation is left unset.
	/// </summary>
	private void ShowIceEffect(int row, int column)
	{
		Tile tile = this.m_tileBoard.FindNearIceTile(row, column);
		if (tile == null)
		{
			return;
		}
		GameObject iceEffect = EffectManager.Instance.ShowEffect(EffectType.Icemoke2, tile.m_linkedGameObject.transform);
		if (iceEffect != null)
		{
			iceEffect.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
			if (tile.m_row > row)
			{
				iceEffect.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
			}
			else if (tile.m_row < row)
			{
				iceEffect.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
			}
			else if (tile.m_column > column)
			{
				iceEffect.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
			}
			else if (tile.m_column < column)
			{
				iceEffect.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
			}
		}
	}
}
