/// <summary>
/// State of the game server as the status file's "state" entry gives it (cast from its int).
/// </summary>
public enum ServerStateType
{
	kInvalid = 0,
	kLive = 1,
	kClose = 2,
	kMaintenance = 3,
}
