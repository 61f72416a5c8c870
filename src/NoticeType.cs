/// <summary>
/// Kinds of toast notice. The number is part of the notice key ((int)type * 10000 + id).
/// </summary>
public enum NoticeType
{
	Achievement = 1,
	Mission = 2,
}
