using System.Collections.Generic;
using UnityEngine;
using BPProtocol;
using ElneFen.Logic;
using PelbeLor.Library;

/// <summary>
/// The decoration room on the scene object "DecorationPrefab": its wallpaper and flooring, the
/// items placed on its three grids, and the pivot the character stands on. The grids are 20 cells
/// wide, like the home screen's; cell index = row * 20 + column, row 0 at the top.
/// </summary>
public class DecorationManager : MonoBehaviour
{
	private const int m_kGridWidth = 20;
	/// <summary>
	/// Size of one grid cell in world units (the home screen's 35-unit cells on the 1334 screen).
	/// </summary>
	private const float m_kCellSize = 35.0f;

	[SerializeField]
	private DecorationBox m_decorationBox;

	private Transform m_characterTransform;

	private SpriteRenderer m_wallpaperRenderer;
	private SpriteRenderer m_flooringRenderer;

	/// <summary>
	/// Parent of the placed items of each grid type; its position is the top-left cell.
	/// </summary>
	private Dictionary<DecorationType, Transform> m_gridTransformDict;

	/// <summary>
	/// The scene's own wallpaper and flooring, shown when no decoration of that type is placed.
	/// </summary>
	private Dictionary<DecorationType, Sprite> m_defaultSpriteDict;

	/// <summary>
	/// The wallpaper or flooring shown before a preview, which CancelPalceDecoitem puts back.
	/// </summary>
	private Dictionary<DecorationType, Sprite> m_beforePreviewSpriteDict;

	/// <summary>
	/// Placed grid items by sprite id; each decoration is owned once, so the id names one item.
	/// </summary>
	private Dictionary<string, GameObject> m_placedItemDict;

	public Transform CharacterTransform
	{
		get { return m_characterTransform; }
	}

	public DecorationBox DecorationBox
	{
		get { return m_decorationBox; }
	}

	public void Initialize()
	{
		m_characterTransform = transform.Find("CharacterPivot");

		m_wallpaperRenderer = transform.Find("Wallpaper").GetComponent<SpriteRenderer>();
		m_flooringRenderer = transform.Find("Flooring").GetComponent<SpriteRenderer>();

		m_gridTransformDict = new Dictionary<DecorationType, Transform>();
		m_gridTransformDict.Add(DecorationType.kWallDecoration, transform.Find("WallDecorationGrid"));
		m_gridTransformDict.Add(DecorationType.kRug, transform.Find("RugGrid"));
		m_gridTransformDict.Add(DecorationType.kFurniture, transform.Find("FurnitureGrid"));

		m_defaultSpriteDict = new Dictionary<DecorationType, Sprite>();
		m_defaultSpriteDict.Add(DecorationType.kWallpaper, m_wallpaperRenderer.sprite);
		m_defaultSpriteDict.Add(DecorationType.kFlooring, m_flooringRenderer.sprite);

		m_beforePreviewSpriteDict = new Dictionary<DecorationType, Sprite>();
		m_placedItemDict = new Dictionary<string, GameObject>();
	}

	/// <summary>
	/// Builds the room of a decoration list (the player's or a friend's): the items placed before
	/// are removed, the default wallpaper and flooring come back, then every entry with an Index of
	/// 0 or more is placed. Index -1 is owned but not placed.
	/// </summary>
	public void InitDecorationRoom(List<DecoInfo> decoInfos)
	{
		foreach (KeyValuePair<string, GameObject> kv in m_placedItemDict)
		{
			Destroy(kv.Value);
		}
		m_placedItemDict.Clear();

		PlaceDecorationItems(DecorationType.kWallpaper, null, 0);
		PlaceDecorationItems(DecorationType.kFlooring, null, 0);

		foreach (DecoInfo decoInfo in decoInfos)
		{
			if (decoInfo.Index < 0)
				continue;

			DecorationData dData = TMonoSingleton<LogicDataManager>.Instance.DecorationDataStorage.DecorationDataDict[decoInfo.DecoID];
			PlaceDecorationItems((DecorationType)dData.Type, dData.SpriteID, decoInfo.Index);
		}
	}

	/// <summary>
	/// Wallpaper and flooring: shows the sprite (null = the room's default). Index -1 is a preview,
	/// and the sprite shown before it is kept for CancelPalceDecoitem.
	/// Grid types: puts the item at the cell index, or moves it there if it is already placed.
	/// </summary>
	public void PlaceDecorationItems(DecorationType dType, string spriteId, int index)
	{
		if (dType == DecorationType.kWallpaper || dType == DecorationType.kFlooring)
		{
			SpriteRenderer roomRenderer = dType == DecorationType.kWallpaper ? m_wallpaperRenderer : m_flooringRenderer;

			if (index < 0)
			{
				m_beforePreviewSpriteDict[dType] = roomRenderer.sprite;
			}

			roomRenderer.sprite = spriteId == null ? m_defaultSpriteDict[dType] : m_decorationBox.GetDecorationSprite(spriteId, dType);
			return;
		}

		GameObject itemGo;
		if (!m_placedItemDict.TryGetValue(spriteId, out itemGo))
		{
			itemGo = new GameObject(spriteId);
			itemGo.transform.SetParent(m_gridTransformDict[dType], false);
			itemGo.AddComponent<SpriteRenderer>().sprite = m_decorationBox.GetDecorationSprite(spriteId, dType);
			m_placedItemDict.Add(spriteId, itemGo);
		}

		int column = index % m_kGridWidth;
		int row = index / m_kGridWidth;
		itemGo.transform.localPosition = new Vector3(column * m_kCellSize, -row * m_kCellSize, 0.0f);
	}

	/// <summary>
	/// Takes a placed grid item out of the room.
	/// </summary>
	public void ReleaseDecorationItem(string spriteId)
	{
		GameObject itemGo;
		if (m_placedItemDict.TryGetValue(spriteId, out itemGo))
		{
			Destroy(itemGo);
			m_placedItemDict.Remove(spriteId);
		}
	}

	/// <summary>
	/// Ends a wallpaper or flooring preview: the sprite shown before it comes back.
	/// </summary>
	public void CancelPalceDecoitem(DecorationType dType)
	{
		Sprite beforeSprite;
		if (m_beforePreviewSpriteDict.TryGetValue(dType, out beforeSprite))
		{
			SpriteRenderer roomRenderer = dType == DecorationType.kWallpaper ? m_wallpaperRenderer : m_flooringRenderer;
			roomRenderer.sprite = beforeSprite;
			m_beforePreviewSpriteDict.Remove(dType);
		}
	}
}
