/// <summary>
/// Kind of a home decoration; the numbers are DecorationData.Type in the decoration table.
/// Wallpaper and flooring cover the whole room; the types above kFlooring are placed on the
/// room's grids.
/// </summary>
public enum DecorationType
{
	kWallpaper = 1,
	kFlooring = 2,
	kWallDecoration = 3,
	kRug = 4,
	kFurniture = 5,
}
