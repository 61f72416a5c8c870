// Stand-in for the Unity engine (UnityEngine): yield instructions and Coroutine, resumed by the Host
// frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal bool m_EndOfFrame;
        internal int m_EndOfFrameAfter;

        internal Coroutine() { }

        // Runs the routine until it yields something that waits, or ends.
        internal void Advance()
        {
            m_Wait = null;
            m_EndOfFrame = false;
            while (!m_Done)
            {
                if (m_Stack.Count == 0)
                {
                    m_Done = true;
                    Host.ResumeWaiters(this);
                    return;
                }
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    m_Done = true;
                    Debug.LogException(e);
                    Host.ResumeWaiters(this);
                    return;
                }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    m_Stack.Push((IEnumerator)current);
                    continue;
                }
                Coroutine inner = current as Coroutine;
                if (inner != null && inner.m_Done) continue;
                SetWait(current);
                return;
            }
        }

        void SetWait(object current)
        {
            m_Wait = current;
            m_ResumeFrame = Time.frameCount + 1;
            WaitForSeconds seconds = current as WaitForSeconds;
            if (seconds != null) m_ResumeTime = Time.time + seconds.m_Seconds;
            if (current is WaitForEndOfFrame)
            {
                m_EndOfFrame = true;
                m_EndOfFrameAfter = Host.s_InEndOfFrame ? Time.frameCount : Time.frameCount - 1;
            }
        }

        // Whether the routine may resume in the coroutine pass of this frame.
        internal bool Ready()
        {
            if (m_Done || m_EndOfFrame) return false;
            if (m_Wait is Coroutine) return ((Coroutine)m_Wait).m_Done;
            if (m_Wait is AsyncOperation) return ((AsyncOperation)m_Wait).isDone;
            if (Time.frameCount < m_ResumeFrame) return false;
            if (m_Wait is WaitForSeconds) return Time.time >= m_ResumeTime;
            return true;
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        bool m_AllowSceneActivation = true;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }

        /// <summary>
        /// Here the setter only stores the flag. In Unity, setting it to false holds a scene load
        /// at progress 0.9, with isDone false, until it is set back to true.
        /// </summary>
        public bool allowSceneActivation
        {
            get { return m_AllowSceneActivation; }
            set { m_AllowSceneActivation = value; }
        }

        internal void Complete()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }
}
