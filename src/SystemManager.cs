using System;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Device-level events: the Android back key and the application pause, passed on to the
/// managers that registered for them, and whether this is a low-memory device.
/// </summary>
public class SystemManager : TMonoSingleton<SystemManager>
{
	/// <summary>
	/// Devices with less system memory than this (in MB) count as low-memory devices.
	/// </summary>
	private const int m_kLowMemorySizeMB = 1024;

	private Action<bool> m_onApplicationPauseCallback;

	private bool m_isLowMemoryDevice;

	/// <summary>
	/// Raised when the back key (Escape) is pressed.
	/// </summary>
	public event Action OnBackPressedCallback;

	public bool IsLowMemoryDevice
	{
		get { return m_isLowMemoryDevice; }
	}

	public override void Initialize()
	{
		m_isLowMemoryDevice = SystemInfo.systemMemorySize < m_kLowMemorySizeMB;
	}

	public override void Destroy()
	{
		OnBackPressedCallback = null;
		m_onApplicationPauseCallback = null;
	}

	/// <summary>
	/// Adds a pause callback; every registered callback is called with the pause state.
	/// </summary>
	public void SetOnApplicationPauseCallback(Action<bool> callback)
	{
		m_onApplicationPauseCallback += callback;
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && OnBackPressedCallback != null)
		{
			OnBackPressedCallback();
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if (m_onApplicationPauseCallback != null)
		{
			m_onApplicationPauseCallback(pauseStatus);
		}
	}
}
