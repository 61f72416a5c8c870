using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the decoration sprites of the room, one list per decoration type; a sprite is found by
/// its name, the SpriteID of the decoration table.
/// </summary>
public class DecorationBox : MonoBehaviour
{
	public List<Sprite> WallpaperSprites = new List<Sprite>();
	public List<Sprite> FlooringSprites = new List<Sprite>();
	public List<Sprite> WallDecorationSprites = new List<Sprite>();
	public List<Sprite> RugSprites = new List<Sprite>();
	public List<Sprite> FurnitureSprites = new List<Sprite>();

	/// <summary>
	/// The sprite named spriteId among the sprites of the type; null when there is none.
	/// </summary>
	public Sprite GetDecorationSprite(string spriteId, DecorationType dType)
	{
		List<Sprite> sprites = null;
		switch (dType)
		{
			case DecorationType.kWallpaper:
				sprites = WallpaperSprites;
				break;
			case DecorationType.kFlooring:
				sprites = FlooringSprites;
				break;
			case DecorationType.kWallDecoration:
				sprites = WallDecorationSprites;
				break;
			case DecorationType.kRug:
				sprites = RugSprites;
				break;
			case DecorationType.kFurniture:
				sprites = FurnitureSprites;
				break;
		}

		return sprites.Find(x => x.name == spriteId);
	}
}
