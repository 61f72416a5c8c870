/// <summary>
/// The game's scenes. The numbers are stored (the per-scene resource hash codes in PlayerPrefs)
/// and are the keys of the SceneData table, so they must stay as they are.
/// </summary>
public enum SceneType
{
	kInvalid = -1,
	kLogo = 0,
	kLogin = 1,
	kMain = 2,
	kGame = 3,
	kCharacter = 4,
	kUserHome = 5,
}
