/*
 * Forwards error messages to Unity's Debug.LogError.
 */
using UnityEngine;

namespace PelbeLor.Library
{
	public static class LogUtility
	{
		public static void PrintLogError(string message)
		{
			Debug.LogError(message);
		}
	}
}
