// Stand-in for the Unity engine (UnityEngine): Animator (keeps its parameters and the current state
// per layer; no state graph runs), AnimatorStateInfo, StateMachineBehaviour, Animation and
// ParticleSystem (values kept, nothing simulated).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();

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
        public void SetTrigger(int id) { m_Parameters[id] = true; }
        public void ResetTrigger(int id) { m_Parameters[id] = false; }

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
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            int hash;
            m_States.TryGetValue(layerIndex, out hash);
            return new AnimatorStateInfo(hash);
        }

        #endregion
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
