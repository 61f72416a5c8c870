/// <summary>
/// How a UI is shown; passed as the screen type when the tutorial UI is opened.
/// </summary>
public enum SpawnType
{
	Clone,
}
