// Stand-in for the Unity engine (UnityEngine): Animator (keeps its parameters and the current state
// per layer; no state graph runs), AnimatorStateInfo, StateMachineBehaviour, Animation and
// ParticleSystem (values kept, nothing simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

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
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Parameters[id] = false; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is bool && (bool)v; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is int ? (int)v : 0; }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { object v; return m_Parameters.TryGetValue(id, out v) && v is float ? (float)v : 0f; }
        #endregion

        #region States
        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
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
            return new AnimatorStateInfo(hash, layerIndex);
        }

        public bool IsInTransition(int layerIndex) { return false; }

        #endregion
    }

    public partial struct AnimatorStateInfo
    {
        readonly int m_Hash;
        readonly int m_Layer;

        internal AnimatorStateInfo(int hash, int layer)
        {
            m_Hash = hash;
            m_Layer = layer;
        }

        // The state's name, or "Base Layer.<name>".
        public bool IsName(string name)
        {
            if (m_Hash == 0) return false;
            string current = Animator.NameOf(m_Hash);
            return Animator.StringToHash(name) == m_Hash || (current != null && name == "Base Layer." + current);
        }

        public int shortNameHash { get { return m_Hash; } }
        public float normalizedTime { get { return 1f; } }
        public float length { get { return 0f; } }
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public partial class ParticleSystem : Component
    {
        bool m_Playing;
        bool m_Paused;
        float m_StartSize = 1f;
        float m_StartSpeed = 5f;
        float m_StartLifetime = 5f;
        float m_EmissionRate = 10f;
        float m_ShapeRadius = 1f;
        float m_Duration = 5f;
        bool m_Loop = true;
        int m_MaxParticles = 1000;
        bool m_EmissionEnabled = true;

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float duration { get { return m_Duration; } }
        public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public float startLifetime { get { return m_StartLifetime; } set { m_StartLifetime = value; } }
        public float emissionRate { get { return m_EmissionRate; } set { m_EmissionRate = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { m_Playing = true; m_Paused = false; ForChildren(withChildren, p => p.Play(false)); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { m_Playing = false; m_Paused = false; ForChildren(withChildren, p => p.Stop(false)); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { m_Paused = true; ForChildren(withChildren, p => p.Pause(false)); }
        public void Clear() { }
        public void Clear(bool withChildren) { }

        void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) return;
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this) action(p);
            }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public partial struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve startSize { get { return new MinMaxCurve(m_System.m_StartSize); } set { m_System.m_StartSize = value.constant; } }
            public MinMaxCurve startSpeed { get { return new MinMaxCurve(m_System.m_StartSpeed); } set { m_System.m_StartSpeed = value.constant; } }
            public MinMaxCurve startLifetime { get { return new MinMaxCurve(m_System.m_StartLifetime); } set { m_System.m_StartLifetime = value.constant; } }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
            public bool playOnAwake { get { return m_System.playOnAwake; } set { m_System.playOnAwake = value; } }
        }

        public partial struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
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
            public float constant { get { return constantMax; } set { constantMin = value; constantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public partial struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
        }
    }
}
