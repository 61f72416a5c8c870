/// <summary>
/// Sort order of the character lists. Saved in PlayerPrefs and passed from the sort buttons as an
/// int, starting at 1 (the check marks are indexed by value - 1).
/// </summary>
public enum CharacterSortType
{
	kCollected = 1,
	kGrade = 2,
	kType = 3,
}
