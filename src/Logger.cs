using UnityEngine;

/// <summary>
/// The game's log. Being in the global namespace it is the Logger the game's files see, ahead of
/// UnityEngine.Logger. A colour ("#FF0000") is written as rich-text markup around the message.
/// </summary>
public static class Logger
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void Log(string message, string color)
	{
		Debug.Log(colorize(message, color));
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogWarning(string message, string color)
	{
		Debug.LogWarning(colorize(message, color));
	}

	private static string colorize(string message, string color)
	{
		return string.Format("<color={0}>{1}</color>", color, message);
	}
}
