// Stand-in for the Unity engine (UnityEngine): GameObject, with its components, active flags,
// Find/FindWithTag (placeholder rule 1), GetComponent (placeholder rule 2) and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_IsPlaceholder;
        internal bool m_DontDestroyOnLoad;
        internal int m_PlaceholderDepth;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool isAsset)
        {
            m_Name = name;
            m_IsAsset = isAsset || Host.s_CreatingAsset;
            m_Components.Add(new Transform { m_GameObject = this });
            if (!m_IsAsset) Host.AddRoot(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted here; Unity throws a UnityException when the tag is not
            // defined in its tag list.
            set { m_Tag = value; }
        }

        public int layer { get; set; }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = transform.m_Parent;
                return p == null ? true : p.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string tag) { return m_Tag == tag; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive) Host.ActiveChanged(this, nowActive);
        }

        #region Components
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return Host.AddComponent(this, componentType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            // On a placeholder object a missing component is added on demand when
            // Host.CanPlaceholder allows the type, while Unity returns null for a missing
            // component.
            if (m_IsPlaceholder && !m_Destroyed && Host.CanPlaceholder(type)) return AddComponent(type);
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            }
            if (m_IsPlaceholder && !m_Destroyed)
            {
                Type t = Host.FindType(type);
                // The name is resolved to a type through Host.FindType so the same on-demand add
                // applies; Unity returns null when no component has that name.
                if (t != null && Host.CanPlaceholder(t)) return AddComponent(t);
            }
            return null;
        }

        // The first component of that type, without placeholders.
        internal Component FindComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = FindComponent(type);
            if (c != null) return c;
            foreach (Transform child in transform.m_Children)
            {
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.FindComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

        public Component[] GetComponents(Type type)
        {
            return m_Components.Where(c => type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren(typeof(T), false).Cast<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(m_Components.Where(c => type.IsInstanceOfType(c)));
            foreach (Transform child in transform.m_Children) child.gameObject.CollectInChildren(type, includeInactive, found);
        }

        #endregion

        #region Messages
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // As Unity: inactive objects get no messages.
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in m_Components.ToArray())
                {
                    if (c is MonoBehaviour && Host.InvokeMessage(c, methodName, value)) received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        #endregion

        #region Find
        public static GameObject Find(string name)
        {
            GameObject found = Host.FindActive(name);
            if (found != null) return found;
            // When no active object matches, a placeholder path is built through
            // Host.MakePlaceholderPath instead of returning null as Unity does.
            return Host.MakePlaceholderPath(null, name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // Reading Camera.main first makes a MainCamera object if none exists, so this tag
            // always finds one; Unity returns nothing when no camera has that tag, and throws for
            // undefined tags, which this never does.
            if (tag == "MainCamera") { Camera c = Camera.main; }
            return Host.AllSceneObjects().Where(g => g.activeInHierarchy && g.m_Tag == tag).ToArray();
        }

        #endregion

        internal override void DestroyNow() { Host.DestroyGameObject(this); }
    }
}
