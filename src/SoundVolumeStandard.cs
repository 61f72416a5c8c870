/// <summary>
/// BGM volume levels: Normal is full volume, Half is half of it.
/// </summary>
public enum SoundVolumeStandard
{
	Normal,
	Half,
}
