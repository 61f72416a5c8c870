/// <summary>
/// Character types as the Character table's "type" column numbers them (1 to 6). The NPC rivals
/// use one each: Kitty (1) plays furthest and scores highest, TuxedoSam (6) the least.
/// </summary>
public enum CharacterType
{
	Kitty = 1,
	Melody = 2,
	Purin = 3,
	Keroppi = 4,
	Badtzmaru = 5,
	TuxedoSam = 6,
}
