using System;
using UnityEngine;

namespace PelbeLor.Library
{
	/// <summary>
	/// A one-shot timer counted down by UpdateManager's Update in scaled game time. onUpdate, when
	/// given, gets the remaining seconds every frame; onFinish runs once when the time is up.
	/// </summary>
	public class UpdateTimer : IDisposable
	{
		private float m_remainTime;
		private Action m_onFinish;
		private Action<float> m_onUpdate;
		private bool m_isRunning;

		/// <summary>
		/// Starting a running timer starts it over with the new time and callbacks.
		/// </summary>
		public void Start(float time, Action onFinish, Action<float> onUpdate)
		{
			m_remainTime = time;
			m_onFinish = onFinish;
			m_onUpdate = onUpdate;
			if (m_isRunning == false)
			{
				m_isRunning = true;
				TMonoSingleton<UpdateManager>.Instance.AddTimer(this);
			}
		}

		public void Stop()
		{
			if (m_isRunning == false)
			{
				return;
			}

			m_isRunning = false;
			if (TMonoSingleton<UpdateManager>.Instance != null)
			{
				TMonoSingleton<UpdateManager>.Instance.RemoveTimer(this);
			}
		}

		public void Dispose()
		{
			Stop();
			m_onFinish = null;
			m_onUpdate = null;
		}

		/// <summary>
		/// Called by UpdateManager once a frame while the timer runs.
		/// </summary>
		public void Update(float deltaTime)
		{
			m_remainTime -= deltaTime;
			if (m_onUpdate != null)
			{
				m_onUpdate(Mathf.Max(m_remainTime, 0f));
			}

			if (m_remainTime <= 0f)
			{
				// Stopped before the callback, so the callback may start the timer again.
				Stop();
				if (m_onFinish != null)
				{
					m_onFinish();
				}
			}
		}
	}
}
