using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Sprites of the board: tile bodies by kind, colour and count (layers left, level), the
/// overlays that mark what a match will make, underlay objects and the conveyor belt portals.
/// Loaded from Resources "Sprites/Tile/" on first use and cached by name.
/// </summary>
public class TileSpriteManager : TMonoSingleton<TileSpriteManager>
{
	private const string m_kTilePath = "Sprites/Tile/{0}";

	private Dictionary<string, Sprite> m_spriteCache;

	private Sprite m_tileBlank;

	/// <summary>
	/// The empty tile picture.
	/// </summary>
	public Sprite TileBlank
	{
		get { return m_tileBlank; }
	}

	public override void Initialize()
	{
		m_spriteCache = new Dictionary<string, Sprite>();
		m_tileBlank = getSprite("tile_blank");
	}

	public override void Destroy()
	{
		m_spriteCache.Clear();
	}

	public Sprite GetBaseSprite(TileKind kind, TileColorInfo color, int count = 0)
	{
		return getSprite(string.Format("base_{0}_{1}_{2}", kind.ToString(), color.ToString(), count));
	}

	public Sprite GetOverlaySprite(TileKind kind, TileColorInfo color, int count = 0)
	{
		return getSprite(string.Format("overlay_{0}_{1}_{2}", kind.ToString(), color.ToString(), count));
	}

	public Sprite GetUnderlayObjectSprite(int sizeID, int spriteID)
	{
		return getSprite(string.Format("underlayobject_{0}_{1}", sizeID, spriteID));
	}

	/// <summary>
	/// The portal at either end of a conveyor belt's jump: with isEntrance the one the belt runs
	/// into, otherwise the one it comes out of.
	/// </summary>
	public Sprite GetConveyorBeltPortalSprite(bool isEntrance)
	{
		return getSprite(isEntrance ? "conveyorbelt_portal_entrance" : "conveyorbelt_portal_exit");
	}

	private Sprite getSprite(string name)
	{
		Sprite sprite;
		if (m_spriteCache.TryGetValue(name, out sprite) == false)
		{
			sprite = Resources.Load<Sprite>(string.Format(m_kTilePath, name));
			m_spriteCache.Add(name, sprite);
		}
		return sprite;
	}
}
