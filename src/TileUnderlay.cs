/*
 * Models one underlay cell, such as a conveyor belt, a belt portal or an item maker, with a count,
 * a linked view object and previous and next links. Destroy and DecreaseLife drive its view, sound
 * and effects; when the clear condition needs this kind, Destroy also flies a trail effect to the
 * goal image in the game UI. FindNextUnderlay links conveyor cells into chains by following each
 * belt's direction, recording chain heads in a list and jumping through linked portals.
 */
using PelbeLor.Library;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class TileUnderlay
{
	public int m_column;
	public int m_row;
	public TileKind m_kind;
	public TileColorInfo m_colorInfo;
	/// <summary>
	/// Serves as remaining life for destroyable kinds, as the direction side for ConveyorBelt, and
	/// for ConveyorBeltPortal as portal link id in the tens digit and side in the units: 23 means
	/// link 2, side 3.
	/// </summary>
	public int m_count;
	public GameObject m_linkedGameObject;

	public bool m_alreadyChecked;
	public TileUnderlay m_nextUnderlay;
	public TileUnderlay m_prevUnderlay;

	/// <summary>
	/// Does nothing without a linked object. A SuperOrb hit still plays the effects and Destroy
	/// animation but skips the goal trail.
	/// </summary>
	public void Destroy(DestroyBy destroyBY = DestroyBy.Default)
	{
		if(m_linkedGameObject == null)
			return;

		PlayDestroyFX();

		var animator = m_linkedGameObject.GetComponent<Animator>();
		animator.Play(AnimatorHash.Destroy);

		if(destroyBY == DestroyBy.SuperOrb)
			return;

		if(GameManager.Instance.m_clearConditionChecker.NeedThisTileKind(m_kind))
		{
			var effect = TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.TrailParticle, 
				m_linkedGameObject.transform);
			UIGame ui = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kGame) as UIGame;

			var destinatoin = Vector3.zero;
			if(ui != null)
				destinatoin = ui.GetGoalImagePosition(m_kind, m_colorInfo);

			// The trail bends through a random midpoint; with no game UI open, the goal is the
			// world origin.
			var midpoint = TileUtility.GetRandomWaypoint(m_linkedGameObject.transform.position, destinatoin);
            
			effect.transform.DOPath(new Vector3[]{midpoint, destinatoin}, 
				0.7f, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D, 10)
                .SetEase(Ease.InOutQuart)
                .OnComplete(()=>{
                    // On arrival the effect object is disabled by message, the goal display is
                    // refreshed and a goal effect plays at the destination.
                    effect.SendMessage("Disable");
					if(ui != null)
						ui.UpdateGameGoal(TileKind.none, TileColorInfo.none);
					TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.GoalEffect,
						destinatoin);
                });
		}
	}

	/// <summary>
	/// True while m_count is above 0; DecreaseLife lowers it by one per hit.
	/// </summary>
	public bool HasMultiLife()
	{
		if(m_count > 0)
			return true;

		return false;
	}

	/// <summary>
	/// Requires a linked object with a TileUnderlayView, whose count and sprite are resynced from
	/// this cell.
	/// </summary>
	public void DecreaseLife()
	{
		m_count--;
		var underlayView = m_linkedGameObject.GetComponent<TileUnderlayView>();
		underlayView.m_count = m_count;
		underlayView.SetSprite(this);

		PlayDestroyFX();
	}

	// PlayFX
	void PlayDestroyFX()
	{
		// Only UnderlayerBoard cells play a sound and explosion; other kinds are silent here.
		if(m_kind == TileKind.UnderlayerBoard)
		{
			TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.BlockBiscuit);
			TMonoSingleton<EffectManager>.Instance.ShowEffect(EffectType.UnderlayerExplosion,
				m_linkedGameObject.transform);
		}
	}

	/// <summary>
	/// Belts, belt portals and item makers are permanent; every other kind can be destroyed.
	/// </summary>
	public bool CanDestroy()
	{
		if(m_kind == TileKind.ConveyorBelt ||
			m_kind == TileKind.UnderlayerItemMaker || 
			m_kind == TileKind.ConveyorBeltPortal)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Compares raw counts, so belts pointing right (0) and left (1), or up (2) and down (3),
	/// facing each other count as blocked.
	/// </summary>
	bool IsOpposite(TileUnderlay nextTile)
	{
		if(m_count == 0 && nextTile.m_count == 1)
			return true;

		if(m_count == 1 && nextTile.m_count == 0)
			return true;

		if(m_count == 3 && nextTile.m_count == 2)
			return true;

		if(m_count == 2 && nextTile.m_count == 3)
			return true;

		return false;
	}

	// 컨베이어벨트 다음 타일을 찾자.
	public void FindNextUnderlay(TileBoard tileBoard, List<TileUnderlay> conveyorStartPositions)
	{
		// A portal entered from a non-portal belt jumps to the portal linked by count/10 and
		// continues the chain from there; with no linked portal the chain ends.
		if(m_kind == TileKind.ConveyorBeltPortal && 
			m_prevUnderlay != null &&
			m_prevUnderlay.m_kind != TileKind.ConveyorBeltPortal)
		{
			TileUnderlay nextUnderlay = 
				GameManager.Instance.FindLinkedPortal(this, m_count / 10);
			if(nextUnderlay == null)
				return;

			m_nextUnderlay = nextUnderlay;
			m_nextUnderlay.m_prevUnderlay = this;
			m_nextUnderlay.FindNextUnderlay(tileBoard, conveyorStartPositions);
			return;
		}

		if(m_kind != TileKind.ConveyorBelt && m_kind != TileKind.ConveyorBeltPortal)
			return;

		// An already linked cell ends the walk, which stops the recursion from revisiting a chain.
		if(m_nextUnderlay != null)
			return;

		// A cell with no predecessor when reached is recorded as a chain head.
		if(m_prevUnderlay == null)
		{
			conveyorStartPositions.Add(this);
		}

		TileUnderlay nextTile = null;
		int side = 0;
	
		if(m_kind == TileKind.ConveyorBelt)
		{
			side = m_count;
		}
		else if(m_kind == TileKind.ConveyorBeltPortal)
		{
			side = m_count % 10;
		}

		// Side 0 moves right, 1 left, 2 up (row-1) and 3 down (row+1); corner DirectionSide values
		// map onto the same four moves. A portal with count 23 has side 3 and looks at the row
		// below.
		if(side == 0 || side == (int)DirectionSide.RT || side == (int)DirectionSide.RB)
		{
			nextTile = tileBoard.GetTileUnderlayAt(m_row, m_column+1);
		}
		else if(side == 1 || side == (int)DirectionSide.LT || side == (int)DirectionSide.LB)
		{
			nextTile = tileBoard.GetTileUnderlayAt(m_row, m_column-1);
		}
		else if(side == 2 || side == (int)DirectionSide.TR || side == (int)DirectionSide.TL)
		{
			nextTile = tileBoard.GetTileUnderlayAt(m_row-1, m_column);
		}
		else if(side == 3 || side == (int)DirectionSide.BR || side == (int)DirectionSide.BL)
		{
			nextTile = tileBoard.GetTileUnderlayAt(m_row+1, m_column);
		}

		if(nextTile == null)
			return;

		// 막힌 타일인지 체크하기
		if(IsOpposite(nextTile))
		{
			return;
		}

		m_nextUnderlay = nextTile;
		m_nextUnderlay.m_prevUnderlay = this;
		// Recursion depth grows with chain length, one call per linked cell.
		nextTile.FindNextUnderlay(tileBoard, conveyorStartPositions);
	}
}
