/// <summary>
/// Which button's action the X button of the message popup runs.
/// </summary>
public enum MessageXButtonType
{
	kNone,
	kOk,
	kNo,
	kCancel,
}
