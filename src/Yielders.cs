using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cached yield instructions, so coroutines don't allocate a new one on every wait.
/// </summary>
public static class Yielders
{
	private static readonly WaitForEndOfFrame m_endOfFrame = new WaitForEndOfFrame();

	private static readonly Dictionary<float, WaitForSeconds> m_waitForSecondsDict = new Dictionary<float, WaitForSeconds>();

	public static WaitForEndOfFrame EndOfFrame
	{
		get { return m_endOfFrame; }
	}

	/// <summary>
	/// One WaitForSeconds per distinct number of seconds.
	/// </summary>
	public static WaitForSeconds WaitForSeconds(float seconds)
	{
		WaitForSeconds wait;
		if (m_waitForSecondsDict.TryGetValue(seconds, out wait) == false)
		{
			wait = new WaitForSeconds(seconds);
			m_waitForSecondsDict.Add(seconds, wait);
		}
		return wait;
	}
}
