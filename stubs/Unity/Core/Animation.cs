// Stand-in for the Unity engine (UnityEngine): Animator (keeps its parameters and the current state
// per layer; no state graph runs, but the clips the host gives it end in their events),
// AnimatorStateInfo, StateMachineBehaviour, Animation and ParticleSystem (values kept, nothing
// simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        static readonly List<Animator> s_Playing = new List<Animator>();

        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();
        // The controller's clips that end in something, by the state or trigger name that plays them.
        internal readonly Dictionary<int, Clip> m_Clips = new Dictionary<int, Clip>();
        [NonSerialized] Clip m_Clip;
        [NonSerialized] float m_ClipEnd;
        [NonSerialized] Clip m_NextClip;

        internal class Clip
        {
            public int Name;
            public float Length;
            public string EndEvent;
            public StateMachineBehaviour[] NextState;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // Unity hashes names with CRC32; any stable hash does here, with the names kept for IsName.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name ?? "")
            {
                crc ^= ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            int hash = (int)~crc;
            lock (s_Names) s_Names[hash] = name;
            return hash;
        }

        internal static string NameOf(int hash)
        {
            string name;
            lock (s_Names) return s_Names.TryGetValue(hash, out name) ? name : null;
        }

        #region Parameters
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            m_Parameters[id] = true;
            Clip clip;
            if (!m_Clips.TryGetValue(id, out clip)) return;
            // The transition waits for the playing clip's end (its exit time).
            if (m_Clip != null) m_NextClip = clip;
            else StartClip(clip);
        }

        public void ResetTrigger(int id)
        {
            m_Parameters[id] = false;
            if (m_NextClip != null && m_NextClip.Name == id) m_NextClip = null;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }

        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        #endregion

        #region States
        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            m_States[layer < 0 ? 0 : layer] = stateNameHash;
            Clip clip;
            if (m_Clips.TryGetValue(stateNameHash, out clip))
            {
                m_NextClip = null;
                StartClip(clip);
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            int hash;
            m_States.TryGetValue(layerIndex, out hash);
            return new AnimatorStateInfo(hash);
        }

        #endregion

        #region Clips
        void StartClip(Clip clip)
        {
            m_Clip = clip;
            m_ClipEnd = Time.unscaledTime + clip.Length;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        // Once a frame after the Updates: the clips that reached their end call their end event on the
        // animator's object and enter the state after them; a trigger's clip that waited starts. An
        // animator whose object was turned off meanwhile plays nothing more.
        internal static void AdvanceClips()
        {
            if (s_Playing.Count == 0) return;
            foreach (Animator animator in s_Playing.ToArray())
            {
                Clip clip = animator.m_Clip;
                if (clip != null && Time.unscaledTime < animator.m_ClipEnd && animator.isActiveAndEnabled) continue;
                s_Playing.Remove(animator);
                animator.m_Clip = null;
                Clip next = animator.m_NextClip;
                animator.m_NextClip = null;
                if (clip == null || !animator.isActiveAndEnabled) continue;
                if (next != null) animator.StartClip(next);
                if (clip.EndEvent != null) animator.gameObject.SendMessage(clip.EndEvent, SendMessageOptions.DontRequireReceiver);
                foreach (StateMachineBehaviour behaviour in clip.NextState) behaviour.OnStateEnter(animator, new AnimatorStateInfo(0), 0);
            }
        }

        internal static void ResetClips() { s_Playing.Clear(); }
        #endregion
    }

    public static partial class Host
    {
        /// <summary>
        /// A clip of the animator's controller, as the prefab held it (the project holds no clips): Play of
        /// the state or SetTrigger of the trigger of that name plays it for its length (unscaled time: the
        /// popups animate through a pause); at its end its animation event is sent to the animator's object
        /// and the state after it is entered, whose behaviours get OnStateEnter.
        /// </summary>
        public static void AddClip(Animator animator, string name, float length, string endEvent, params StateMachineBehaviour[] nextState)
        {
            int hash = Animator.StringToHash(name);
            animator.m_Clips[hash] = new Animator.Clip { Name = hash, Length = length, EndEvent = endEvent, NextState = nextState };
        }
    }

    public partial struct AnimatorStateInfo
    {
        readonly int m_Hash;

        internal AnimatorStateInfo(int hash)
        {
            m_Hash = hash;
        }

        // The state's name, or "Base Layer.<name>".
        public bool IsName(string name)
        {
            if (m_Hash == 0) return false;
            string current = Animator.NameOf(m_Hash);
            return Animator.StringToHash(name) == m_Hash || (current != null && name == "Base Layer." + current);
        }

        public float length { get { return 0f; } }
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public partial class ParticleSystem : Component
    {
        float m_StartSize = 1f;
        float m_StartSpeed = 5f;
        float m_StartLifetime = 5f;
        float m_EmissionRate = 10f;
        float m_ShapeRadius = 1f;
        int m_MaxParticles = 1000;

        public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        public float emissionRate { get { return m_EmissionRate; } set { m_EmissionRate = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public partial struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rate { get { return new MinMaxCurve(m_System.m_EmissionRate); } set { m_System.m_EmissionRate = value.constantMax; } }
        }

        public partial struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public float radius { get { return m_System.m_ShapeRadius; } set { m_System.m_ShapeRadius = value; } }
        }

        public partial struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                constantMin = constant;
                constantMax = constant;
            }

            public float constantMin { get; set; }
            public float constantMax { get; set; }
        }

        public partial struct Particle
        {
        }
    }
}
