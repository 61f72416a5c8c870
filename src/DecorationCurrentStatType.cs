/// <summary>
/// State of a decoration in the home list. The value indexes the list item's state objects and
/// UIUserHome.DecortaionBack, and the states below kUnLock (not owned) are drawn dimmed and offer a
/// preview.
/// </summary>
public enum DecorationCurrentStatType
{
	kLock = 0,
	kBuyAble = 1,
	kTimeLimit = 2,
	kUnLock = 3,
	kCollected = 4,
	kPlaced = 5,
}
