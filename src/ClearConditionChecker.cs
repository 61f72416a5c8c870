/*
 * Tracks a level's remaining moves and its goals: a dictionary that maps
 * ClearCondition.GetKey(kind, color) to the count still needed. Initialize copies the goals into
 * the checker's own ClearCondition. The Add methods then take matched tiles, items, wrappers,
 * underlays and generated pieces and decrement the matching goals, and NeedThisTile and
 * NeedThisTileKind answer whether a piece still counts toward a goal. InfoChanger rewrites colored
 * specials and obstacles in place, and colored variants of some kinds also count against their
 * kind's nonColor goal.
 */
using System.Collections.Generic;

using ProtoBufClientData;

public class ClearConditionChecker {
	/// <summary>
	/// Moves left. MoveForward never takes this below zero.
	/// </summary>
	public int m_remainMoves = 0;
	/// <summary>
	/// Reused across Initialize calls, this holds the checker's working copy of the goals.
	/// </summary>
	public ClearCondition m_clearCondition = null;

	public void Initialize(int initMoveCount, ClearCondition clearCondition)
	{
		m_remainMoves = initMoveCount;

		if(m_clearCondition == null)
		{
			m_clearCondition = new ClearCondition();
		}
		// Entries are added with Add, which throws on a key already present, so this Clear call
		// has to empty the dictionary before a new level's goals are copied in.
		m_clearCondition.Clear();

		// Only this copy is decremented; the clearCondition passed in keeps its counts.
		foreach( var item in clearCondition.m_clearConditionDictionary )
		{
			m_clearCondition.m_clearConditionDictionary.Add(item.Key, item.Value);
		}
	}

	/// <summary>
	/// Changes the caller's tile so that it matches the goal keys. The listed kinds lose their
	/// color, and horizontal or vertical specials become etc_missile, so a red special_vertical
	/// counts against (etc_missile, none). Other kinds keep their color.
	/// </summary>
	private void InfoChanger( Tile tile )
	{
		if( tile.m_kind == TileKind.NormalLightObject )
		{
			tile.m_colorInfo = TileColorInfo.none;
		}
		if( tile.m_kind == TileKind.special_horizontal || tile.m_kind == TileKind.special_vertical )
		{
			tile.m_colorInfo = TileColorInfo.none;
			tile.m_kind = TileKind.etc_missile;
		}
		if(tile.m_kind == TileKind.special_bomb)
		{
			tile.m_colorInfo = TileColorInfo.none;

		}
		if(tile.m_kind == TileKind.special_colorcube)
		{
			tile.m_colorInfo = TileColorInfo.none;
		}
		if(tile.m_kind == TileKind.Ice)
		{
			tile.m_colorInfo = TileColorInfo.none;
		}
		if(tile.m_kind == TileKind.DurableLightObject)
		{
			tile.m_colorInfo = TileColorInfo.none;
		}
		if (tile.m_kind == TileKind.MergeObject)
		{
			tile.m_colorInfo = TileColorInfo.none;
		}
	}

	public void AddMatchedItemResult( int bombCount, int missileCount, int cubeCount )
	{
		// Item goals use the bomb, missile and cube kinds with color none. Each count is subtracted and
		// clamped at 0, e.g. goal 2 and 5 bombs gives 0.
		int bombClearConditionKey = ClearCondition.GetKey((int)TileKind.special_bomb, (int)TileColorInfo.none);
		int missileClearConditionKey = ClearCondition.GetKey((int)TileKind.etc_missile, (int)TileColorInfo.none);
		int cubeClearConditionKey = ClearCondition.GetKey((int)TileKind.special_colorcube, (int)TileColorInfo.none);

		if (m_clearCondition.m_clearConditionDictionary.ContainsKey(bombClearConditionKey)) {
			if (m_clearCondition.m_clearConditionDictionary [bombClearConditionKey] >= bombCount) {
				m_clearCondition.m_clearConditionDictionary [bombClearConditionKey] -= bombCount;
			} else {
				m_clearCondition.m_clearConditionDictionary [bombClearConditionKey] = 0;
			}
		}
		if (m_clearCondition.m_clearConditionDictionary.ContainsKey(missileClearConditionKey)) {
			if (m_clearCondition.m_clearConditionDictionary [missileClearConditionKey] >= missileCount) {
				m_clearCondition.m_clearConditionDictionary [missileClearConditionKey] -= missileCount;
			} else {
				m_clearCondition.m_clearConditionDictionary [missileClearConditionKey] = 0;
			}
		}
		if (m_clearCondition.m_clearConditionDictionary.ContainsKey(cubeClearConditionKey)) {
			if (m_clearCondition.m_clearConditionDictionary [cubeClearConditionKey] >= cubeCount) {
				m_clearCondition.m_clearConditionDictionary [cubeClearConditionKey] -= cubeCount;
			} else {
				m_clearCondition.m_clearConditionDictionary [cubeClearConditionKey] = 0;
			}
		}
	}

	/// <summary>
	/// For each tile, this normalizes the tile, skips ignored tiles, applies the nonColor goals,
	/// and then takes one from the exact (kind, color) goal while that goal is above zero. It
	/// returns true when any goal changed.
	/// </summary>
	public bool AddMatchedTileResult( List<Tile> matchedTileList)
	{
		var iter = matchedTileList.GetEnumerator();
		bool isChanged = false;

		while( iter.MoveNext())
		{
			var tile = iter.Current;

			InfoChanger(tile);
			if(CheckIgnoreTile(tile))
			{
				continue;
			}
			// This runs before the exact-key lookup and does not stop it, so one tile can lower
			// several goals. For example, a red normal_colorchanger lowers (normal_colorchanger,
			// nonColor), (normal, red) and (normal_colorchanger, red) when all three exist.
			if(UpdateAdditionalClearCondition(tile))
			{
				isChanged = true;
			}
			// The key is built after InfoChanger, so it uses the normalized kind and color.
			int key = ClearCondition.GetKey((int)tile.m_kind, (int)tile.m_colorInfo);
			if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
			{
				continue;
			}

			// A goal that is already met is skipped rather than pushed below zero.
			if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
			{
				continue;
			}

			--m_clearCondition.m_clearConditionDictionary[key];
			Logger.Log("목표일부달성 key : " + tile.m_kind.ToString() + ", " + tile.m_colorInfo.ToString() + ", " + m_clearCondition.m_clearConditionDictionary[key] + "번 남음", "#000000");
			isChanged = true;
		}

		return isChanged;
	}


	/// <summary>
	/// Unlike the Tile version, entries are not normalized or checked against the ignore rules, and
	/// no change flag is returned.
	/// </summary>
	public void AddMatchedTileWrapperResult( List<TileWrapper> matchedTileList)
	{
		var iter = matchedTileList.GetEnumerator();
	
		while( iter.MoveNext())
		{
			var tile = iter.Current;

			int key = ClearCondition.GetKey((int)tile.m_kind, (int)tile.m_colorInfo);
			if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
			{
				continue;
			}
			
			if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
			{
				continue;
			}
			
			--m_clearCondition.m_clearConditionDictionary[key];
			Logger.Log("목표일부달성 key : " + tile.m_kind.ToString() + ", " + tile.m_colorInfo.ToString() + ", " + m_clearCondition.m_clearConditionDictionary[key] + "번 남음", "#000000");
		}
	}

	/// <summary>
	/// Lets a colored piece count toward its kind's nonColor goal. A tile whose color is none never
	/// counts here. Returns true if any goal was decremented.
	/// </summary>
	private bool UpdateAdditionalClearCondition(Tile tile)
	{
		bool isUpdate = false;
		if( tile.m_kind == TileKind.ColorLightObject || tile.m_kind == TileKind.MultilayeredHeavyObject || tile.m_kind == TileKind.SinglelayeredHeavyObject )
		{
			if( tile.m_colorInfo != TileColorInfo.none )
			{
				int key = ClearCondition.GetKey( (int)tile.m_kind, (int)TileColorInfo.nonColor);
				if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
				{
					// The early returns skip only branches for other kinds, so the result is the
					// same as falling through.
					return false;
				}

				if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
				{
					return false;
				}
				--m_clearCondition.m_clearConditionDictionary[key];
				isUpdate = true;
			}
		}
		if( tile.m_kind == TileKind.normal_colorchanger )
		{
			if( tile.m_colorInfo != TileColorInfo.none )
			{
				int key = ClearCondition.GetKey( (int)tile.m_kind, (int)TileColorInfo.nonColor);
				if( m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
				{
					if( m_clearCondition.m_clearConditionDictionary[key] > 0 )
					{
						--m_clearCondition.m_clearConditionDictionary[key];
						isUpdate = true;
					}
				}
				
				// A colored colorchanger also counts as a normal tile of its color.
				int keyColored = ClearCondition.GetKey( (int)TileKind.normal, (int)tile.m_colorInfo);
				if( m_clearCondition.m_clearConditionDictionary.ContainsKey( keyColored ) )
				{
					if( m_clearCondition.m_clearConditionDictionary[keyColored] > 0 )
					{
						--m_clearCondition.m_clearConditionDictionary[keyColored];
						isUpdate = true;
					}
				}
			}
		}
		
		
		if( tile.m_kind == TileKind.normal_timebomb || tile.m_kind == TileKind.normal_locationChanger)
		{
			if( tile.m_colorInfo != TileColorInfo.none )
			{
				int key = ClearCondition.GetKey( (int)tile.m_kind, (int)TileColorInfo.nonColor);
				if( m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
				{
					if( m_clearCondition.m_clearConditionDictionary[key] > 0 )
					{
						--m_clearCondition.m_clearConditionDictionary[key];
						isUpdate = true;
					}
				}
			}
		}

		// AddMatchedTileResult drops BigMultilayeredObject in CheckIgnoreTile before calling this
		// method, so this branch counts only through AddMagicBoxCount or AddBowlingPinCount.
		if( tile.m_kind == TileKind.BigMultilayeredObject && tile.m_colorInfo != TileColorInfo.none )
		{
			int key = ClearCondition.GetKey( (int)tile.m_kind, (int)TileColorInfo.nonColor);
			if( m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
			{
				if( m_clearCondition.m_clearConditionDictionary[key] > 0 )
				{
					--m_clearCondition.m_clearConditionDictionary[key];
					isUpdate = true;
				}
			}
		}

		if( tile.m_kind == TileKind.MagicBox && tile.m_colorInfo != TileColorInfo.none )
		{
			int key = ClearCondition.GetKey( (int)tile.m_kind, (int)TileColorInfo.nonColor);
			if( m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
			{
				if( m_clearCondition.m_clearConditionDictionary[key] > 0 )
				{
					--m_clearCondition.m_clearConditionDictionary[key];
					isUpdate = true;
				}
			}
		}

		return isUpdate;
	}

	/// <summary>
	/// Read-only counterpart used by NeedThisTile. It returns true when a colored tile of these
	/// kinds still has a nonColor goal above zero, and it decrements nothing.
	/// </summary>
	private bool CheckAdditionalClearCondition(Tile tile)
	{
		if( tile.m_kind == TileKind.ColorLightObject || tile.m_kind == TileKind.MultilayeredHeavyObject || tile.m_kind == TileKind.normal_colorchanger || tile.m_kind == TileKind.normal_timebomb || tile.m_kind == TileKind.normal_locationChanger || tile.m_kind == TileKind.SinglelayeredHeavyObject )
		{
			if( tile.m_colorInfo != TileColorInfo.none )
			{
				int key = ClearCondition.GetKey( (int)tile.m_kind, (int)TileColorInfo.nonColor);
				if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
				{
					return false;
				}
				
				if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
				{
					return false;
				}
				return true;
			}
		}
		return false;
	}

	public void MoveForward()
	{
		// At zero the call does nothing, which keeps the count from going negative.
		if( m_remainMoves <= 0 )
		{
			return;
		}

		--m_remainMoves;

		Logger.Log("Remain : "+ m_remainMoves, "#FF0000");
	}

	/// <summary>
	/// Cleared only when every goal is exactly 0. A goal below zero would keep this false; bulk
	/// subtraction clamps at 0. An empty goal set counts as cleared.
	/// </summary>
	public bool IsCleared()
	{
		foreach( var item in m_clearCondition.m_clearConditionDictionary )
		{
			if( item.Value != 0 )
			{
				return false;
			}
		}
		return true;
	}

	public bool IsGameOver()
	{
		// Only a count of exactly zero ends the game, and the goals are not consulted here.
		if( m_remainMoves == 0 )
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Applies the nonColor goal first and then takes one from the (MagicBox, tile color) goal.
	/// Returns true if either changed.
	/// </summary>
	public bool AddMagicBoxCount( Tile magicBoxTile )
	{
		bool isUpdate = UpdateAdditionalClearCondition( magicBoxTile );
		int key = ClearCondition.GetKey((int)TileKind.MagicBox, (int)magicBoxTile.m_colorInfo);
		if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
		{
			return isUpdate;
		}
		
		if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
		{
			return isUpdate;
		}
		
		--m_clearCondition.m_clearConditionDictionary[key];
		Logger.Log("목표일부달성 key : " + TileKind.MagicBox.ToString() + ", " + TileColorInfo.none.ToString() + ", " + m_clearCondition.m_clearConditionDictionary[key] + "번 남음", "#000000");
		
		return true;
	}

	/// <summary>
	/// These tiles never lower goals through tile matching: a MergeObject with a negative m_count,
	/// and every BigMultilayeredObject.
	/// </summary>
	public bool CheckIgnoreTile( Tile tile)
	{
		if( tile.m_kind == TileKind.MergeObject && tile.m_count < 0)
		{
			return true;
		}
		if (tile.m_kind == TileKind.BigMultilayeredObject) {
			return true;
		}
		return false;
	}

	public bool NeedThisTile( Tile tile )
	{
		// This normalizes the tile in place, so asking the question also changes the tile.
		InfoChanger (tile);
		if( CheckAdditionalClearCondition( tile ))
		{
			return true;
		}

		int count = 0;

		if (tile.m_kind == TileKind.normal_colorchanger 
			|| tile.m_kind == TileKind.normal_timebomb
		   ) {
			// The second lookup runs only when the first key is missing. A key that is present
			// with 0 left returns false below without trying the normal-color key. Example: a red
			// normal_timebomb with only a (normal, red) goal of 3 gets count 3 and is needed.
			if (!m_clearCondition.m_clearConditionDictionary.TryGetValue(ClearCondition.GetKey ((int)tile.m_kind, (int)tile.m_colorInfo), out count)
			   && !m_clearCondition.m_clearConditionDictionary.TryGetValue(ClearCondition.GetKey ((int)TileKind.normal, (int)tile.m_colorInfo), out count)) {
				return false;
			}
		} else if (!m_clearCondition.m_clearConditionDictionary.TryGetValue (ClearCondition.GetKey ((int)tile.m_kind, (int)tile.m_colorInfo), out count)) {
			return false;
		}
		if( count == 0 )
		{
			return false;
		}
		// This check comes last, so an ignored tile is not needed even when goals remain.
		if(CheckIgnoreTile(tile))
		{
			return false;
		}
		return true;
	}

	public bool NeedThisTileKind( TileKind tileKind)
	{

		int count = 0;

		// Only the color-none key is read, so colored goals of this kind are not found.
		if (!m_clearCondition.m_clearConditionDictionary.TryGetValue (ClearCondition.GetKey ((int)tileKind, (int)TileColorInfo.none), out count)) {
			return false;
		}
		
		if( count == 0 )
		{
			return false;
		}
		
		return true;
	}

	public void IncreaseIceCount()
	{
		int key = ClearCondition.GetKey((int)TileKind.Ice, (int)TileColorInfo.none);
		if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
		{
			return;
		}

		// The Ice goal is raised only while it is above zero, so a met Ice goal stays met.
		if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
		{
			return;
		}

		++m_clearCondition.m_clearConditionDictionary[key];
	}

	/// <summary>
	/// Takes one from the (kind, none) goal. Returns false when that goal is missing or already
	/// met.
	/// </summary>
	public bool AddWrapperCount( TileKind wrapper)
	{
		int key = ClearCondition.GetKey((int)wrapper, (int)TileColorInfo.none);
		if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
		{
			return false;
		}

		if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
		{
			return false;
		}

		--m_clearCondition.m_clearConditionDictionary[key];
		Logger.Log("목표일부추가달성 key : " + wrapper.ToString() + ", " + m_clearCondition.m_clearConditionDictionary[key] + "번 남음", "#000000");
		return true;
	}

	public void AddGeneratedCount(Tile generatorTile, int count )
	{
		int key = ClearCondition.GetKey((int)generatorTile.m_kind, (int)generatorTile.m_colorInfo);
		if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
		{
			return;
		}
		// Subtracts the whole count and clamps at 0, e.g. 2 left minus 3 gives 0.
		if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
		{
			return;
		}
		m_clearCondition.m_clearConditionDictionary[key] -= count;
		if( m_clearCondition.m_clearConditionDictionary[key] < 0 ) m_clearCondition.m_clearConditionDictionary[key] = 0;
	}

	public void AddBowlingPinCount(Tile bowlingPinTile, int count )
	{
		int key = ClearCondition.GetKey((int)bowlingPinTile.m_kind, (int)bowlingPinTile.m_colorInfo);
		// This runs before the key check, so the nonColor goal is applied even when the exact goal
		// is missing or already met.
		UpdateAdditionalClearCondition(bowlingPinTile);
		if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
		{
			return;
		}
		if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
		{
			return;
		}
		// The whole count is subtracted at once and clamped, so 2 left minus 5 gives 0.
		m_clearCondition.m_clearConditionDictionary[key] -= count;
		if( m_clearCondition.m_clearConditionDictionary[key] < 0 ) m_clearCondition.m_clearConditionDictionary[key] = 0;
	}

	public void AddMatchedTile(TileKind kind, TileColorInfo color, int count )
	{
		int key = ClearCondition.GetKey((int)kind, (int)color);
		if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
		{
			return;
		}

		if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
		{
			return;
		}
		// Same as above: clamped, so the value never drops below zero.
		m_clearCondition.m_clearConditionDictionary[key] -= count;
		if( m_clearCondition.m_clearConditionDictionary[key] < 0 ) m_clearCondition.m_clearConditionDictionary[key] = 0;
	}

	/// <summary>
	/// Follows the same rule as AddWrapperCount, for underlay kinds.
	/// </summary>
	public bool AddUnderlayCount( TileKind underlay)
	{
		int key = ClearCondition.GetKey((int)underlay, (int)TileColorInfo.none);
		if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
		{
			return false;
		}
		
		if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
		{
			return false;
		}
		
		--m_clearCondition.m_clearConditionDictionary[key];
		Logger.Log("목표일부추가달성 key : " + underlay.ToString() + ", " + m_clearCondition.m_clearConditionDictionary[key] + "번 남음", "#000000");
		return true;
	}


	/// <summary>
	/// Like the wrapper version, this takes one per underlay, with no normalization and no change
	/// flag.
	/// </summary>
	public void AddMatchedTileUnderlayResult( List<TileUnderlay> matchedTileList)
	{
		var iter = matchedTileList.GetEnumerator();
		
		while( iter.MoveNext())
		{
			var tile = iter.Current;
			
			int key = ClearCondition.GetKey((int)tile.m_kind, (int)tile.m_colorInfo);
			if( !m_clearCondition.m_clearConditionDictionary.ContainsKey( key ) )
			{
				continue;
			}
			
			if( m_clearCondition.m_clearConditionDictionary[key] <= 0 )
			{
				continue;
			}
			
			--m_clearCondition.m_clearConditionDictionary[key];
			Logger.Log("목표일부달성 key : " + tile.m_kind.ToString() + ", " + tile.m_colorInfo.ToString() + ", " + m_clearCondition.m_clearConditionDictionary[key] + "번 남음", "#000000");
		}
	}

	/// <summary>
	/// Fills the outputs with the first four goals in the dictionary's enumeration order. Goals
	/// past the fourth are left out, and outputs without a goal stay 0. Example: two goals of 5 and
	/// 3 give 5, 3, 0, 0.
	/// </summary>
	public void GetRemainClearConditionCount(out int clearCondition1, out int clearCondition2, out int clearCondition3, out int clearCondition4)
	{
		clearCondition1 = 0;
		clearCondition2 = 0;
		clearCondition3 = 0;
		clearCondition4 = 0;

		int count = 0;
		// 변경되는 2개짜리 모드는 4개짜리 UI를 사용. 찾아보니 2개짜리 모드는 index, index를 해놨다.
		foreach(var condition in m_clearCondition.m_clearConditionDictionary)
		{
			if(count == 0)
			{
				clearCondition1 = condition.Value;
			}
			else if(count == 1)
			{
				clearCondition2 = condition.Value;
			}
			else if(count == 2)
			{
				clearCondition3 = condition.Value;
			}
			else if(count == 3)
			{
				clearCondition4 = condition.Value;
			}
			++count;
		}
	}
}
