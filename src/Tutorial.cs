/// <summary>
/// Holds the enums of the tutorial table. Every value is read as a number from the TutorialData
/// table, so the numbers must stay as they are.
/// </summary>
public class Tutorial
{
	/// <summary>
	/// When a tutorial is checked. The number is part of the read-tutorial key
	/// (stage + type * 10000).
	/// </summary>
	public enum CheckType
	{
		kDefaultValue = 0,
		kGameStart = 1,
		kGameClear = 2,
		kBeforeStagePopup = 3,
		kAfterStagePopup = 4,
		kTutorailLoad = 5,
	}

	/// <summary>
	/// What the tutorial spotlights.
	/// </summary>
	public enum ObjectType
	{
		kDefaultValue = 0,
		kGameObject = 1,
		kUI = 2,
		kBlock = 3,
		kBlocks = 4,
		kSceneChange = 5,
	}

	/// <summary>
	/// How a tutorial step ends.
	/// </summary>
	public enum EndType
	{
		kWaitTime = 0,
		kObjectClick = 1,
	}

	public enum ArrowDirection
	{
		kInvaild = 0,
		kLeft = 1,
		kRight = 2,
		kDown = 3,
		kUp = 4,
		kBlock = 5,
	}

	/// <summary>
	/// kNone: shown once ever (kept in the user's read list); kOnce: once per run.
	/// </summary>
	public enum RepeatType
	{
		kNone = 0,
		kOnce = 1,
		kInvaild = 2,
	}

	/// <summary>
	/// Character picture of the tutorial text panel.
	/// </summary>
	public enum CharacterSpriteType
	{
		kDefaultValue = 0,
	}
}
