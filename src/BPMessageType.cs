/// <summary>
/// Button layouts of the message popup.
/// </summary>
public enum BPMessageType
{
	kOk,
	kOkAndCancel,
	kOkNoCancel,
}
