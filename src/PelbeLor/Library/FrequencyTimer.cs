/*
 * Repeats a callback at a fixed interval by rearming a one-shot UpdateTimer from its own finish
 * handler each time it fires, until Stop halts it.
 */
using System;
using UnityEngine;

namespace PelbeLor.Library
{
    public class FrequencyTimer
    {
        private float m_frequency;
        private UpdateTimer m_timer;
        private Action m_callback;

        public FrequencyTimer()
        {
            m_frequency = 0f;
            m_timer = new UpdateTimer();
        }

        ~FrequencyTimer()
        {
            m_timer.Dispose();
        }

        public void Start(float frequency, Action callback)
        {
            m_frequency = frequency;            
            m_timer.Start(m_frequency, onFinish, null);
            m_callback = callback;
        }

        public void Stop()
        {
            m_timer.Stop();
        }

        private void onFinish()
        {
            m_callback();
            // Rearming here is what makes the timer repeat; without it the callback would fire
            // only once.
            m_timer.Start(m_frequency, onFinish, null);
        }
    }
}
