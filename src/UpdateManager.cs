using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Drives the UpdateTimers once a frame and hears about scene loads (SceneManager.OnSceneLoaded).
/// </summary>
public class UpdateManager : TMonoSingleton<UpdateManager>
{
	private List<UpdateTimer> m_timerList;

	private SceneType m_loadedScene;

	public override void Initialize()
	{
		m_timerList = new List<UpdateTimer>();
		m_loadedScene = SceneType.kInvalid;
	}

	public override void Destroy()
	{
		m_timerList.Clear();
	}

	public void AddTimer(UpdateTimer timer)
	{
		if (m_timerList.Contains(timer) == false)
		{
			m_timerList.Add(timer);
		}
	}

	public void RemoveTimer(UpdateTimer timer)
	{
		m_timerList.Remove(timer);
	}

	/// <summary>
	/// Timers keep running across scene loads; only the loaded scene is noted.
	/// </summary>
	public void OnSceneLoaded(SceneType scene)
	{
		m_loadedScene = scene;
	}

	private void Update()
	{
		// A copy, because a timer's callback may start or stop timers.
		UpdateTimer[] timers = m_timerList.ToArray();
		for (int i = 0; i < timers.Length; i++)
		{
			if (m_timerList.Contains(timers[i]))
			{
				timers[i].Update(Time.deltaTime);
			}
		}
	}
}
