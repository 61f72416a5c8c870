/// <summary>
/// Highlight badge of a shop item, drawn with SpriteManager's highlight sprites; a tile with no
/// sprite for its highlight hides the badge. kNone is the default, no highlight.
/// </summary>
public enum ShopHighlight
{
	kNone = 0,
}
