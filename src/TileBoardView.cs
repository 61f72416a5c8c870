/*
 * Draws a TileBoard with pooled GameObjects and animates its changes. Three container objects
 * under this transform hold the pools: plain tiles, BalloonMaker tiles and WrapMaker tiles.
 * Refresh lays out the whole board from them, and Pop hands out inactive plain tiles to SpawnTiles
 * and CreateItem. Each placed object is stored in the Tile's m_linkedGameObject, which FillTiles,
 * Shuffle and the overlay methods later read, so a tile must be linked by Refresh or a spawn
 * before those run. Positions come from TileUtility.RowColumnToPosition with the current stage
 * size from GameManager; portal stages move tiles with a falling Rigidbody2D, other stages with a
 * 0.3 s DOTween move.
 */
using DG.Tweening;
using PelbeLor.Library;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TileBoardView : MonoBehaviour
{
	/// <summary>
	/// Prefabs for plain, BalloonMaker and WrapMaker tiles; objects built from them must carry a
	/// TileView, because every placement fetches one and calls it without a null check.
	/// </summary>
	public GameObject m_tilePrefab;
	public GameObject m_cannonPrefab;
	public GameObject m_bubbleMakerPrefab;

	/// <summary>
	/// Pool containers, created on the first Refresh and parented to this transform; Pop reads
	/// m_defaultTiles, so Refresh must run before any spawn.
	/// </summary>
	GameObject m_defaultTiles;
	GameObject m_cannonTiles;
	GameObject m_bubbleMakerTiles;

	// 보드를 그린다
	public void Refresh(TileBoard tileBoard)
	{
		// 풀에 담길, 보드에서 기본적으로 쓰일 오브젝트들을 담을 GameObject
		if (m_defaultTiles == null)
		{
			m_defaultTiles = new GameObject("DefaultTiles");
			m_defaultTiles.transform.SetParent(transform, false);
		}

		// Cannon and maker counters serve two purposes: they index the next pooled child to reuse,
		// and after the loop they mark where the unused children begin.
		int cannonCount = 0;
		if (m_cannonTiles == null)
		{
			m_cannonTiles = new GameObject("CannonTiles");
			m_cannonTiles.transform.SetParent(transform, false);
		}
		int bubbleMakerCount = 0;
		if (m_bubbleMakerTiles == null)
		{
			m_bubbleMakerTiles = new GameObject("BubbleMakerTiles");
			m_bubbleMakerTiles.transform.SetParent(transform, false);
		}

		// Pre-fills the plain pool to (Columns+1)*(Rows+1) objects, e.g. 10 for 4 columns and 1
		// row, which gives at least one per cell; the pool is never shrunk here.
		int gridCount = (tileBoard.Columns + 1) * (tileBoard.Rows + 1);
		while (m_defaultTiles.transform.childCount < gridCount)
		{
			GameObject newGameObject = Instantiate(m_tilePrefab);
			newGameObject.transform.SetParent(m_defaultTiles.transform);
		}
		// One enumerator walks the plain pool in child order across the whole board, so each
		// ordinary cell takes the next child and whatever is left after the loop gets deactivated
		// below.
		IEnumerator iter = m_defaultTiles.transform.GetEnumerator();

		// 미리 만들어준 오브젝트들에 보드판 정보에 맞게 설정해준다
		for (int r = 0; r < tileBoard.Rows; r++)
		{
			for (int c = 0; c < tileBoard.Columns; c++)
			{
				Tile tile = tileBoard.GetTileAt(r, c);
				// Empty cells get no object and consume no pooled child.
				if (tile == null)
				{
					continue;
				}
                
                    GameObject tileObject = null;
                    if (tile.m_kind == TileKind.BalloonMaker)
                    {
                        // Reuses the cannon child at the current count or instantiates a new one;
                        // the count advances either way, so child index equals cannon order on the
                        // board.
                        if (cannonCount < m_cannonTiles.transform.childCount)
                        {
                            tileObject = m_cannonTiles.transform.GetChild(cannonCount).gameObject;
                        }
                        else
                        {
                            tileObject = Instantiate(m_cannonPrefab);
                            tileObject.transform.SetParent(m_cannonTiles.transform);
                        }
						cannonCount++;

						// Cannons in the left half keep scale 1 and the rest are mirrored on x;
						// with 7 columns, 7/2 = 3, so columns 0 to 2 are unmirrored.
						if(c < GameManager.Instance.CurrentStageColumn / 2)
						{
							tileObject.transform.localScale = Vector3.one;
						}
						else
						{
							tileObject.transform.localScale = new Vector3(-1, 1, 1);
						}
                    }
                    else if (tile.m_kind == TileKind.WrapMaker)
                    {
                        if (bubbleMakerCount < m_bubbleMakerTiles.transform.childCount)
                        {
                            tileObject = m_bubbleMakerTiles.transform.GetChild(bubbleMakerCount).gameObject;
                        }
                        else
                        {
                            tileObject = Instantiate(m_bubbleMakerPrefab);
                            tileObject.transform.SetParent(m_bubbleMakerTiles.transform);
                        }
						bubbleMakerCount++;
                    }
                    else
                    {
                        // The MoveNext result is not checked; this depends on the pre-fill above
                        // giving at least one child per ordinary cell.
                        iter.MoveNext();
					    tileObject = (iter.Current as Transform).gameObject;
                    }

                    tileObject.SetActive(true);
                    tile.m_linkedGameObject = tileObject;

                    TileView tileView = tileObject.GetComponent<TileView>();
                    // Reset runs before Initialize so a reused pooled object drops its previous
                    // state before taking this tile's kind, colour and cell.
                    tileView.Reset();
                    tileView.Initialize(tile.m_kind, tile.m_colorInfo, tile.m_row, tile.m_column);
                    tileView.SetSpriteFor(tile);
                    tileObject.transform.localPosition = TileUtility.RowColumnToPosition(GameManager.Instance.CurrentStageRow, GameManager.Instance.CurrentStageColumn, 
						GameManager.Instance.CurrentStageWidth, GameManager.Instance.CurrentStageHeight, r, c);
			}
		}

		// Hides pooled cannons and makers beyond those this board used, so a smaller board leaves
		// no stale pieces visible.
		for (int i = cannonCount; i < m_cannonTiles.transform.childCount; i++)
		{
			m_cannonTiles.transform.GetChild(i).gameObject.SetActive(false);
		}
		for (int i = bubbleMakerCount; i < m_bubbleMakerTiles.transform.childCount; i++)
		{
			m_bubbleMakerTiles.transform.GetChild(i).gameObject.SetActive(false);
		}

		// Continues the same enumerator, hiding only the plain children no cell took.
		while (iter.MoveNext())
		{
			Transform unusedTile = iter.Current as Transform;
			unusedTile.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Moves tiles that changed cells. The TileView still holds the old row and column, which are
	/// read as the origin before being overwritten with the tile's new cell, so a view must not be
	/// updated before this runs.
	/// </summary>
	public void FillTiles(List<Tile> movedTiles)
	{
		var movedIter = movedTiles.GetEnumerator();
		while(movedIter.MoveNext())
		{
			Tile t = movedIter.Current;

			TileView tileView = t.m_linkedGameObject.GetComponent<TileView>();
			int origRow = tileView.row;
			int origCol = tileView.column;
			int destRow = t.m_row;
			int destCol = t.m_column;
			Vector3 movedPosition = TileUtility.RowColumnToPosition(GameManager.Instance.CurrentStageRow, GameManager.Instance.CurrentStageColumn,
				GameManager.Instance.CurrentStageWidth, GameManager.Instance.CurrentStageHeight, destRow, destCol);
			tileView.row = destRow;
			tileView.column = destCol;

			Animator animator = t.m_linkedGameObject.GetComponent<Animator>();
			// 포털이 있는 스테이지인 경우
			if(GameManager.Instance.CurrentStage.HasPortal())
			{
				tileView.SetDestinationPosition();
				tileView.FindNextPortal(origRow, origCol, destRow, destCol, null);

				var rb = t.m_linkedGameObject.GetComponent<Rigidbody2D>();
				if(rb == null)
				{
					var templaterb = t.m_linkedGameObject.AddComponent<Rigidbody2D>();
					templaterb.velocity = Vector2.down * 1000;
				}
				else
				{
					rb.isKinematic = false;
					rb.velocity = Vector2.down * 1000;
				}
			}
			else
			{
			// Kills any running tween on the transform without completing it, so the new move
			// starts from wherever the tile is now; OutBack with overshoot 1.1 gives a small
			// bounce at the end of the 0.3 s move.
			DOTween.Kill(t.m_linkedGameObject.transform, false);
				t.m_linkedGameObject.transform.DOLocalMove(movedPosition, 0.3f)
					.SetEase(Ease.OutBack, 1.1f, 0);

				animator.Play(AnimatorHash.tiyong);
			}

			// idle로 변경
			animator.Play(AnimatorHash.IdleColor, 1);
			animator.SetBool(AnimatorHash.Pressed,
				false);
		}
	}

	/// <summary>
	/// Gives each newly spawned tile a pooled object, links it, and animates it onto the board from
	/// above.
	/// </summary>
	public void SpawnTiles(List<Tile> spawnedTiles)
	{
		IEnumerator spawnedTileIter = spawnedTiles.GetEnumerator();
		// lineColumn holds the entrance column of the drop line in use, and offBoardRow the next
		// off-board row in it. A new column resets the stack, so tiles in one line start at rows -3,
		// -4, -5 and so on.
		int lineColumn = -1;
	    int offBoardRow = -1;

		while (spawnedTileIter.MoveNext()) {
			Tile tile = spawnedTileIter.Current as Tile;

			GameObject newTile = Pop();
			newTile.SetActive(true);
			tile.m_linkedGameObject = newTile;

			// Non-portal spawns start one stage height above their cell: with 9 rows, a tile for
			// row 2 starts at row -7 and tweens down to row 2.
			int destRow = (tile.m_row - GameManager.Instance.CurrentStageRow);
			int destColumn = tile.m_column;
			int origRow 	= tile.m_row;
			int origColumn 	= tile.m_column;
			Vector3 tilePosition = TileUtility.RowColumnToPosition (GameManager.Instance.CurrentStageRow, GameManager.Instance.CurrentStageColumn, 
				GameManager.Instance.CurrentStageWidth, GameManager.Instance.CurrentStageHeight, origRow, origColumn);

			TileView tileView = newTile.GetComponent<TileView>();
			tileView.Reset();
			tileView.Initialize(tile.m_kind, tile.m_colorInfo, tile.m_row, tile.m_column);

			if(GameManager.Instance.CurrentStage.HasPortal())
			{
				// FindDropLine returns the cells of the drop line holding this tile, and its first
				// entry gives the entrance column.
				var portalEntrances = GameManager.Instance.PortalManager.FindDropLine(tile.m_row, tile.m_column);
				int index = portalEntrances.FindIndex(rc => {
					return rc.row == tile.m_row && rc.column == tile.m_column;
				});

                int portalOrder = 0;
                // The stack resets only when the entrance column differs from the previous tile's,
                // so tiles of one line must be adjacent in the list to stack instead of
                // overlapping at row -3.
                if (lineColumn != portalEntrances[0].column)
                {
                    lineColumn = portalEntrances[0].column;
                    portalOrder = index + 1;
                    offBoardRow = -3;
                }
			

			    // The object is placed at the off-board row in the entrance column, and
			    // FindNextPortal receives that start together with the real destination and the
			    // whole line.
			    destRow = offBoardRow;
			    destColumn = portalEntrances[0].column;
                offBoardRow--;
				tileView.SetDestinationPosition();
				tileView.FindNextPortal(destRow, destColumn, tile.m_row, tile.m_column, portalEntrances);

				tilePosition = TileUtility.RowColumnToPosition(GameManager.Instance.CurrentStageRow, GameManager.Instance.CurrentStageColumn, 
					GameManager.Instance.CurrentStageWidth, GameManager.Instance.CurrentStageHeight, destRow, destColumn);
				newTile.transform.localPosition = tilePosition;

				var rb = newTile.GetComponent<Rigidbody2D>();
				if(rb == null)
				{
					var templaterb = newTile.AddComponent<Rigidbody2D>();
					templaterb.velocity = Vector2.down * 1000;
				}
				else
				{
					rb.isKinematic = false;
					rb.velocity = Vector2.down * 1000;
				}
			}
			else
			{
				{
					newTile.transform.localPosition = TileUtility.RowColumnToPosition(GameManager.Instance.CurrentStageRow, GameManager.Instance.CurrentStageColumn, 
						GameManager.Instance.CurrentStageWidth, GameManager.Instance.CurrentStageHeight, destRow, destColumn);

					DOTween.Kill(newTile.transform, false);
					newTile.transform.DOLocalMove(tilePosition, 0.3f)
						.SetEase(Ease.OutBack, 1.1f, 0);

                    newTile.GetComponent<Animator>().Play(AnimatorHash.tiyong);
				}
			}

			// The sprite is set last, after position and physics or tween setup, so both paths
			// share it.
			tileView.SetSpriteFor(tile);
		}
	}

	/// <summary>
	/// 오브젝트풀
	/// </summary>
	public GameObject Pop()
	{
		// Returns the first inactive child of the plain pool, or a new instance parented there. A
		// reused object is still inactive, so callers activate it; two Pops without activation in
		// between return the same object.
		foreach(Transform tile in m_defaultTiles.transform)
		{
			if(tile.gameObject.activeSelf == false)
			{
				return tile.gameObject;
			}
		}

		GameObject newTile = Instantiate(m_tilePrefab);
		newTile.transform.SetParent(m_defaultTiles.transform);
		return newTile;
	}

	/// <summary>
	/// Coroutine that sends every shuffled tile to its new cell. Null tiles, tiles that cannot
	/// shuffle and tiles held by a fixing wrapper are skipped; a tile not already at its target
	/// follows a two-point CatmullRom path over 1.5 s, and the final 2 s wait lets a caller
	/// yielding on this resume after the moves end.
	/// </summary>
	public IEnumerator Shuffle(TileBoard tileBoard)
	{
		IEnumerator enumerator = tileBoard.m_tiles.GetEnumerator();
		while(enumerator.MoveNext())
		{
			Tile currentTile = enumerator.Current as Tile;
			if(currentTile == null)
				continue;

			if(currentTile.CanShuffle() == false)
				continue;

			if(tileBoard.HasFixingWrapper(currentTile))
				continue;

			Vector3 currentSpritePosition = currentTile.m_linkedGameObject.transform.localPosition;
			Vector3 targetPosition = TileUtility.RowColumnToPosition (GameManager.Instance.CurrentStageRow, GameManager.Instance.CurrentStageColumn, 
				GameManager.Instance.CurrentStageWidth, GameManager.Instance.CurrentStageHeight, currentTile.m_row, currentTile.m_column);

			if(currentSpritePosition.Equals(targetPosition) == false)
			{
				currentTile.m_linkedGameObject.transform
					.DOLocalPath(new Vector3[]
						{
							currentSpritePosition, 
							targetPosition
						}, 1.5f,
						DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D, 10)
						.SetEase(Ease.InOutSine);
			}

			// Runs even when the tile did not move, keeping the view's row and column equal to the
			// tile's, which FillTiles later reads as the origin.
			TileView tileView = currentTile.m_linkedGameObject.GetComponent<TileView>();
			tileView.Initialize(currentTile.m_kind, currentTile.m_colorInfo, currentTile.m_row, currentTile.m_column);
		}

		yield return Yielders.WaitForSeconds (2.0f);
	}

	/// <summary>
	/// Shows a newly made item tile at its cell with no overlay, linking a pooled object to it as
	/// SpawnTiles does.
	/// </summary>
	public void CreateItem(Tile itemTile, TileColorInfo colorInfo = TileColorInfo.none)
	{
		GameObject newTile = Pop();
		newTile.SetActive(true);

		TileView tileView = newTile.GetComponent<TileView>();
		tileView.Reset();
		tileView.Initialize(itemTile.m_kind, itemTile.m_colorInfo, itemTile.m_row, itemTile.m_column);
        tileView.SetOverlay(null);
        
		newTile.transform.localPosition = TileUtility.RowColumnToPosition(GameManager.Instance.CurrentStageRow, GameManager.Instance.CurrentStageColumn,
						GameManager.Instance.CurrentStageWidth, GameManager.Instance.CurrentStageHeight, itemTile.m_row, itemTile.m_column);

		itemTile.m_linkedGameObject = newTile;
		tileView.SetSpriteFor(itemTile);
	}

	public void SetOverlayOff(TileBoard tileBoard)
	{
		IEnumerator enumerator = tileBoard.m_tiles.GetEnumerator();
		while(enumerator.MoveNext())
		{
			Tile tile = enumerator.Current as Tile;
            if(tile == null)
                continue;

            tile.SetOverlayOff();
		}
	}

	/// <summary>
	/// Along with clearing overlays, sets one Animator bool on every linked object; every non-null
	/// tile must have a linked object with an Animator.
	/// </summary>
	public void SetOverlayOffAndSetAnimatorParam(TileBoard tileBoard, int animatorHash, bool value)
	{
		IEnumerator enumerator = tileBoard.m_tiles.GetEnumerator();
		while(enumerator.MoveNext())
		{
			Tile tile = enumerator.Current as Tile;
            if(tile == null)
                continue;

            tile.SetOverlayOff();
			tile.m_linkedGameObject.GetComponent<Animator>().SetBool(animatorHash, value);
		}
	}

	/// <summary>
	/// Clears overlays except on tiles in a matched group big enough to form an item: an item tile
	/// needs a group of at least 2, any other tile at least GameManager.MinimumItemCount. Only the
	/// first group containing the tile decides; tiles in no group are cleared.
	/// </summary>
	public void SetOverlayOffIfCantBeItem(TileBoard tileBoard)
	{
		IEnumerator enumerator = tileBoard.m_tiles.GetEnumerator();
		while(enumerator.MoveNext())
		{
			Tile tile = enumerator.Current as Tile;
			if(tile == null)
				continue;

			bool overlayOff = true;
			for(int i=0; i<tileBoard.MatchedList.Count; i++)
			{
				var matchedGroup = tileBoard.MatchedList[i];
				if(matchedGroup.Contains(tile))
				{
					if(tile.IsItem())
					{
						if(matchedGroup.Count < 2)
						{
							overlayOff = true;
						}
						else
						{
							overlayOff = false;
						}
					}
					else 
					{
						if(matchedGroup.Count < GameManager.MinimumItemCount)
						{
							overlayOff = true;
						}
						else
						{
							overlayOff = false;
						}
					}

					break;
				}
			}

			if(overlayOff)
			{
				tile.SetOverlayOff();
			}
		}
	}

	/// <summary>
	/// Picks one overlay for the whole group from matchingCount: the missile range gives the
	/// horizontal special sprite, the bomb range the bomb sprite, and any other count at or above
	/// MinimumItemCount the colour cube sprite. Tiles under a fixing wrapper or without a TileView
	/// are skipped.
	/// </summary>
	public void SetItemOverlay(List<Tile> tileList, int matchingCount)
	{
		if(matchingCount < GameManager.MinimumItemCount)
			return;

        if(GameManager.MissileMinCount <= matchingCount && matchingCount <= GameManager.MissileMaxCount)
        {
            var iter = tileList.GetEnumerator();
            Sprite overlaySprite = TileSpriteManager.Instance.GetOverlaySprite(TileKind.special_horizontal,
                TileColorInfo.none);
            while(iter.MoveNext())
            {
                Tile tile = iter.Current;
                if (GameManager.Instance.HasFixingWrapper(tile))
                    continue;

                var tileView = tile.m_linkedGameObject.GetComponent<TileView>();
                if(tileView == null)
                    continue;

                tileView.SetOverlay(overlaySprite);
            }
        }
        else if(GameManager.BombMinCount <= matchingCount && matchingCount <= GameManager.BombMaxCount)
        {
            var iter = tileList.GetEnumerator();
            Sprite overlaySprite = TileSpriteManager.Instance.GetOverlaySprite(TileKind.special_bomb,
                TileColorInfo.none);
            while(iter.MoveNext())
            {
                Tile tile = iter.Current;
                if (GameManager.Instance.HasFixingWrapper(tile))
                    continue;

                var tileView = tile.m_linkedGameObject.GetComponent<TileView>();
                if(tileView == null)
                    continue;

                tileView.SetOverlay(overlaySprite);
            }
        }
        else
        {
            var iter = tileList.GetEnumerator();
            Sprite overlaySprite = TileSpriteManager.Instance.GetOverlaySprite(TileKind.special_colorcube,
                TileColorInfo.none);
            while(iter.MoveNext())
            {
                Tile tile = iter.Current;
                if (GameManager.Instance.HasFixingWrapper(tile))
                    continue;

                var tileView = tile.m_linkedGameObject.GetComponent<TileView>();
                if(tileView == null)
                    continue;

                tileView.SetOverlay(overlaySprite);
            }
        }
	}

	/// <summary>
	/// Turns the highlight on for each listed tile not held by a fixing wrapper; here a missing
	/// TileView is not skipped.
	/// </summary>
	public void SetHighlightOverlay(List<Tile> tileList)
	{
		var iter = tileList.GetEnumerator();
		Sprite overlaySprite = TileSpriteManager.Instance.GetOverlaySprite(TileKind.etc_highlight,
			TileColorInfo.none);
		while(iter.MoveNext())
		{
			Tile tile = iter.Current;
            if (GameManager.Instance.HasFixingWrapper(tile))
                continue;

			var tileView = tile.m_linkedGameObject.GetComponent<TileView>();
			tileView.SetHighlight(true);
		}
	}
}
