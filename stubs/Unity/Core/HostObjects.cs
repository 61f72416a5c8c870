// Stand-in for the Unity engine (UnityEngine): the Host's object bookkeeping: hierarchy, components,
// lifecycle messages, Destroy, Instantiate, placeholders, coroutines and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Rigidbody2D> s_Rigidbodies = new List<Rigidbody2D>();
        internal static bool s_CreatingAsset;
        internal static bool s_InEndOfFrame;
        internal static bool s_InStep;

        const BindingFlags DeclaredMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // How deep rule 3 fills: a scene UI (0), a panel it references (1), the row prefab the panel copies (2), the
        // row's own labels and cells (3). The limit only stops references that lead back to their own types.
        const int PlaceholderDepthLimit = 4;

        #region Hierarchy
        internal static void AddRoot(GameObject go)
        {
            s_Roots.Add(go.transform);
        }

        internal static List<Transform> SiblingList(Transform t)
        {
            if (t.m_Parent != null) return t.m_Parent.m_Children;
            return s_Roots;
        }

        internal static void Reparent(Transform t, Transform parent, int index)
        {
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else s_Roots.Remove(t);
            t.m_Parent = parent;
            if (parent == null && t.gameObject.m_IsAsset) return;
            List<Transform> list = parent != null ? parent.m_Children : s_Roots;
            if (index < 0 || index > list.Count) list.Add(t);
            else list.Insert(index, t);
        }

        // Every scene object, depth first, inactive ones too.
        internal static List<GameObject> AllSceneObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (Transform root in s_Roots.ToArray()) Collect(root, all);
            return all;
        }

        static void Collect(Transform t, List<GameObject> all)
        {
            if (t.gameObject.m_Destroyed) return;
            all.Add(t.gameObject);
            foreach (Transform c in t.m_Children) Collect(c, all);
        }

        // GameObject.Find: a path from a root when it holds '/', else any active object of that name.
        internal static GameObject FindActive(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                string[] parts = path.Split('/');
                foreach (Transform root in s_Roots.ToArray())
                {
                    if (root.gameObject.name != parts[0] || !root.gameObject.activeInHierarchy) continue;
                    Transform t = root.FindExisting(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return AllSceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        // Placeholder rule 1: make the named object and its missing parents. Returns null (Unity's
        // answer) when an object of that path exists but is inactive.
        internal static GameObject MakePlaceholderPath(Transform from, string path)
        {
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            Transform t = from;
            int i = 0;
            if (from == null)
            {
                if (parts.Length == 1 && AllSceneObjects().Any(g => g.name == parts[0])) return null;
                t = s_Roots.FirstOrDefault(r => r.gameObject.name == parts[0] && !r.m_Destroyed);
                if (t != null && !t.gameObject.activeInHierarchy) return null;
                if (t == null) t = MakePlaceholder(parts[0], null).transform;
                i = 1;
            }
            for (; i < parts.Length; i++)
            {
                Transform next = t.FindExisting(parts[i]);
                if (next == null)
                {
                    if (from == null && !t.gameObject.activeInHierarchy) return null;
                    next = MakePlaceholder(parts[i], t).transform;
                }
                t = next;
            }
            if (from == null && !t.gameObject.activeInHierarchy) return null;
            return t.gameObject;
        }

        static GameObject MakePlaceholder(string name, Transform parent)
        {
            GameObject go = new GameObject(name, parent != null && parent.gameObject.m_IsAsset);
            MarkPlaceholder(go);
            if (parent != null)
            {
                go.m_PlaceholderDepth = parent.gameObject.m_PlaceholderDepth;
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        // A placeholder may stand for UI, whose objects hold a RectTransform from the start: it gets one before
        // anything holds its transform, so that transform stays the object's one (a later swap would leave
        // the references kept to the first one destroyed).
        internal static void MarkPlaceholder(GameObject go)
        {
            go.m_IsPlaceholder = true;
            ReplaceTransform(go, typeof(RectTransform));
        }

        static void ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transform;
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = go;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform c in t.m_Children) c.m_Parent = t;
            List<Transform> siblings = old.m_Parent != null ? old.m_Parent.m_Children : s_Roots;
            int index = siblings.IndexOf(old);
            if (index >= 0) siblings[index] = t;
            go.m_Components[0] = t;
            old.m_Destroyed = true;
        }
        #endregion

        #region Components
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(go.transform)) ReplaceTransform(go, type);
                return go.transform;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                {
                    if (req != null && !req.IsAbstract && go.FindComponent(req) == null) AddComponent(go, req);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = go;
            go.m_Components.Add(component);
            if (component is Rigidbody2D && !go.m_IsAsset) s_Rigidbodies.Add((Rigidbody2D)component);
            component.OnAdded();
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb == null) return component;
            FillPlaceholders(mb);
            if (go.m_IsAsset || mb.m_Destroyed) return component;
            s_Behaviours.Add(mb);
            if (go.activeInHierarchy) AwakeAndEnable(mb);
            return component;
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                CallLifecycle(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) CallLifecycle(mb, "OnEnable");
        }

        internal static bool CanPlaceholder(Type type)
        {
            if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Renderer) || type == typeof(Collider2D)) return false;
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters;
        }

        static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            Type found;
            if (!s_TypesByName.TryGetValue(name, out found))
            {
                found = FindTypeIn(name);
                s_TypesByName[name] = found;
            }
            return found;
        }

        static Type FindTypeIn(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t;
                try
                {
                    t = a.GetTypes().FirstOrDefault(x => x.Name == name || x.FullName == name);
                }
                catch (ReflectionTypeLoadException)
                {
                    continue;
                }
                if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
            }
            return null;
        }

        // Placeholder rule 3: null serialized GameObject/component fields get blank child objects. Only on
        // objects that stand for scene or prefab content (placeholders); a component the code adds to an object
        // it built keeps Unity's null fields.
        static void FillPlaceholders(MonoBehaviour mb)
        {
            GameObject go = mb.gameObject;
            if (!go.m_IsPlaceholder || go.m_PlaceholderDepth >= PlaceholderDepthLimit) return;
            foreach (FieldInfo f in SerializedFields(mb.GetType()))
            {
                Type ft = f.FieldType;
                bool isGameObject = ft == typeof(GameObject);
                if (!isGameObject && (!CanPlaceholder(ft) || IsSingleton(ft))) continue;
                object value = f.GetValue(mb);
                if (value != null && !value.Equals(null)) continue;
                GameObject child = new GameObject(f.Name, go.m_IsAsset);
                MarkPlaceholder(child);
                child.m_PlaceholderDepth = go.m_PlaceholderDepth + 1;
                child.transform.SetParent(go.transform, false);
                f.SetValue(mb, isGameObject ? (object)child : child.GetComponent(ft));
            }
        }

        // The fields Unity serializes on a script: public or [SerializeField], declared in the game's types.
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(DeclaredMembers))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
            }
        }

        static bool IsSingleton(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.Name == "TMonoSingleton`1") return true;
            }
            return false;
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
                return;
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.m_Awoken && mb.isActiveAndEnabled) CallLifecycle(mb, "OnDisable");
                if (mb.m_Awoken) CallLifecycle(mb, "OnDestroy");
                StopCoroutines(mb, x => true);
                s_Behaviours.Remove(mb);
            }
            c.m_Destroyed = true;
            c.gameObject.m_Components.Remove(c);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            if (go.activeInHierarchy) ActiveChanged(go, false);
            DestroyTree(go);
            Transform t = go.transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else s_Roots.Remove(t);
        }

        internal static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children) MarkDestroyed(child.gameObject);
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    if (mb.m_Awoken) CallLifecycle(mb, "OnDestroy");
                    StopCoroutines(mb, x => true);
                    s_Behaviours.Remove(mb);
                }
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }
        #endregion

        #region Active and enabled
        // The object's activeInHierarchy changed: Awake/OnEnable or OnDisable down its subtree.
        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go.m_IsAsset) return;
            if (active)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed && go.activeInHierarchy) AwakeAndEnable(mb);
                }
            }
            else
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_Destroyed) continue;
                    if (mb.m_Awoken && mb.m_Enabled) CallLifecycle(mb, "OnDisable");
                    StopCoroutines(mb, x => true);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf && !child.m_Destroyed) ActiveChanged(child.gameObject, active);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || !mb.gameObject.activeInHierarchy || mb.gameObject.m_IsAsset) return;
            if (b.m_Enabled) AwakeAndEnable(mb);
            else if (mb.m_Awoken) CallLifecycle(mb, "OnDisable");
        }
        #endregion

        #region Calls by name
        static readonly Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            (Type, string, bool) key = (type, name, withArgument);
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo[] methods = t.GetMethods(DeclaredMembers).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
                if (methods.Length == 0) continue;
                found = methods.FirstOrDefault(m => m.GetParameters().Length == (withArgument ? 1 : 0)) ?? methods[0];
                break;
            }
            s_Methods[key] = found;
            return found;
        }

        static object Call(Component target, MethodInfo method, object argument)
        {
            ParameterInfo[] ps = method.GetParameters();
            object[] args = new object[ps.Length];
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                if (argument == null) args[0] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
                else if (pt.IsInstanceOfType(argument)) args[0] = argument;
                else args[0] = Convert.ChangeType(argument, pt, System.Globalization.CultureInfo.InvariantCulture);
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void CallLifecycle(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, false);
            if (m == null || m.GetParameters().Length != 0) return;
            object result = Call(mb, m, null);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && !mb.m_Destroyed) StartCoroutine(mb, routine, name);
        }

        // SendMessage: the method of that name on the component, with the argument when it takes one.
        internal static bool InvokeMessage(Component target, string methodName, object value)
        {
            if (target.m_Destroyed) return false;
            MethodInfo m = FindMethod(target.GetType(), methodName, value != null);
            if (m == null) return false;
            object result = Call(target, m, value);
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null) StartCoroutine(mb, routine, methodName);
            return true;
        }

        internal static object CallMethod(MonoBehaviour target, string methodName, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), methodName, value != null);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Call(target, m, value);
        }
        #endregion

        #region Frame phases
        static float s_FixedTime;

        // FixedUpdate and the rigidbodies' steps at Time.fixedDeltaTime, to catch up with game time.
        static void RunFixedUpdates()
        {
            if (Time.fixedDeltaTime <= 0f) return;
            // This loop catches up without limit on steps per frame, whereas Unity caps the fixed
            // steps of one frame through Time.maximumDeltaTime.
            while (s_FixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                s_FixedTime += Time.fixedDeltaTime;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                {
                    if (b.m_Started && b.isActiveAndEnabled) CallLifecycle(b, "FixedUpdate");
                }
                s_Rigidbodies.RemoveAll(rb => rb.m_Destroyed);
                foreach (Rigidbody2D rb in s_Rigidbodies.ToArray()) rb.Integrate(Time.fixedDeltaTime);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                MonoBehaviour[] pending = s_Behaviours.Where(b => !b.m_Started && b.m_Awoken && b.isActiveAndEnabled).ToArray();
                if (pending.Length == 0) return;
                foreach (MonoBehaviour b in pending)
                {
                    if (b.m_Started || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    CallLifecycle(b, "Start");
                }
            }
        }
        #endregion

        #region Mouse messages
        static GameObject s_MouseTarget;

        // OnMouseDown/OnMouseDrag/OnMouseUp/OnMouseUpAsButton to the object of the collider under the
        // mouse (the first Physics2D hit at the mouse's world point), as Unity sends them before Update.
        static void SendMouseEvents()
        {
            // Only these four messages are sent here, and only for the left button. Unity also
            // sends OnMouseEnter, OnMouseOver and OnMouseExit.
            if (Input.GetMouseButtonDown(0))
            {
                s_MouseTarget = MouseHit();
                if (s_MouseTarget != null) s_MouseTarget.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                GameObject target = s_MouseTarget;
                s_MouseTarget = null;
                if (target == null) return;
                target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                if (MouseHit() == target) target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
            }
            else if (Input.GetMouseButton(0) && s_MouseTarget != null)
            {
                s_MouseTarget.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
            }
        }

        static GameObject MouseHit()
        {
            if (!AllSceneObjects().Any(g => g.activeInHierarchy && g.m_Components.Any(c => c is Collider2D))) return null;
            Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Collider2D hit = Physics2D.OverlapPoint(p);
            return hit != null ? hit.gameObject : null;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            c.Advance();
            return c;
        }

        // A coroutine that yielded this one resumes as soon as it ends, in the same frame.
        internal static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (!c.m_Done && c.m_Wait == (object)finished) c.Advance();
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner == (object)owner && !c.m_Done && match(c))
                {
                    c.m_Done = true;
                    s_Coroutines.Remove(c);
                }
            }
        }
        #endregion

        #region Destroy
        class PendingDestroy
        {
            public Object Target;
            public float Time;
        }

        static readonly List<PendingDestroy> s_PendingDestroy = new List<PendingDestroy>();

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_PendingDestroy.Add(new PendingDestroy { Target = obj, Time = Time.time + t });
        }

        static void RunDestroys()
        {
            foreach (PendingDestroy d in s_PendingDestroy.ToArray())
            {
                if (d.Time > Time.time) continue;
                s_PendingDestroy.Remove(d);
                if (d.Target) d.Target.DestroyNow();
            }
        }
        #endregion

        #region Scenes
        static SceneLoad s_PendingScene;

        internal class SceneLoad
        {
            public string Name;
            public int Frame;
            public AsyncOperation Operation;
        }

        internal static AsyncOperation QueueSceneLoad(string name, bool async)
        {
            AsyncOperation op = new AsyncOperation();
            int current = s_InStep ? Time.frameCount : Time.frameCount + 1;
            s_PendingScene = new SceneLoad { Name = name, Frame = current + (async ? 1 : 0), Operation = op };
            return op;
        }

        static void RunSceneLoad()
        {
            SceneLoad load = s_PendingScene;
            if (load == null) return;
            if (Time.frameCount < load.Frame)
            {
                // While waiting, progress is a fixed 0.5 here, where Unity reports the real
                // loading progress. The 0.9 hold while activation is not allowed matches Unity.
                load.Operation.m_Progress = 0.5f;
                return;
            }
            if (!load.Operation.allowSceneActivation)
            {
                load.Operation.m_Progress = 0.9f;
                return;
            }
            s_PendingScene = null;
            LoadSceneNow(load.Name);
            load.Operation.Complete();
        }

        static void LoadSceneNow(string name)
        {
            foreach (Transform root in s_Roots.ToArray())
            {
                if (!root.gameObject.m_DontDestroyOnLoad) DestroyGameObject(root.gameObject);
            }
            s_PendingDestroy.RemoveAll(d => !d.Target);
            Camera.s_Main = null;
            if (SceneLoaded != null) SceneLoaded(name);
        }
        #endregion
    }
}
