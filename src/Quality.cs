/// <summary>
/// Frame-rate levels applied by QualityManager: Default 45 fps, Low 30, High 60.
/// </summary>
public enum Quality
{
	Default,
	Low,
	High,
}
