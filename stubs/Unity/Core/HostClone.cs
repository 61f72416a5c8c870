// Stand-in for the Unity engine (UnityEngine): Instantiate: clones an object with its children and
// components, copying their serialized fields and pointing references inside the copy at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component) source = ((Component)original).gameObject;
            if (source == null)
            {
                // Any Object other than a GameObject or Component is copied shallowly here, so its
                // arrays, lists and nested objects stay shared with the original. Unity instead
                // copies a ScriptableObject's serialized data into new values.
                Object copy = (Object)s_MemberwiseClone.Invoke(original, null);
                copy.m_InstanceId = Object.s_NextId++;
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone;
            bool wasCreatingAsset = s_CreatingAsset;
            s_CreatingAsset = true;
            try
            {
                clone = CloneTree(source, map);
            }
            finally
            {
                s_CreatingAsset = wasCreatingAsset;
            }
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";

            MarkScene(clone);
            Transform t = clone.transform;
            t.m_Parent = null;
            Reparent(t, null, -1);
            RegisterTree(clone);
            if (clone.activeInHierarchy) ActiveChanged(clone, true);
            if (original is Component) return (Object)map[original];
            return clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, true);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            go.m_IsPlaceholder = source.m_IsPlaceholder;
            go.m_PlaceholderDepth = source.m_PlaceholderDepth;
            map[source] = go;
            Transform st = source.transform;
            if (st.GetType() != typeof(Transform)) ReplaceTransform(go, st.GetType());
            Transform t = go.transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform) ((RectTransform)t).CopyLayout((RectTransform)st);
            map[st] = t;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                Behaviour b = copy as Behaviour;
                if (b != null) b.m_Enabled = ((Behaviour)c).m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.m_Parent = t;
                t.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        static void MarkScene(GameObject go)
        {
            go.m_IsAsset = false;
            foreach (Transform c in go.transform.m_Children) MarkScene(c.gameObject);
        }

        static void RegisterTree(GameObject go)
        {
            foreach (Component c in go.m_Components)
            {
                if (c is MonoBehaviour) s_Behaviours.Add((MonoBehaviour)c);
                if (c is Rigidbody2D) s_Rigidbodies.Add((Rigidbody2D)c);
            }
            foreach (Transform c in go.transform.m_Children) RegisterTree(c.gameObject);
        }

        // The component's own fields: for the game's scripts the serialized ones, for the stand-in's
        // components all their state. Fields of Object/Component/Behaviour/MonoBehaviour are not copied.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(RectTransform); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Host).Assembly;
                foreach (FieldInfo f in t.GetFields(DeclaredMembers))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!stub && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                    object value = f.GetValue(from);
                    object copy;
                    if (CopyValue(value, map, stub, 0, out copy)) f.SetValue(to, copy);
                }
            }
        }

        static bool CopyValue(object value, Dictionary<Object, Object> map, bool all, int depth, out object copy)
        {
            copy = value;
            if (value == null) return true;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return true;
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                if (map.TryGetValue(obj, out mapped)) copy = mapped;
                return true;
            }
            if (value is Delegate) return false;
            if (depth > 8) return false;
            if (type.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    object e;
                    dst.SetValue(CopyValue(src.GetValue(i), map, all, depth + 1, out e) ? e : src.GetValue(i), i);
                }
                copy = dst;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(type);
                foreach (object item in src)
                {
                    object e;
                    dst.Add(CopyValue(item, map, all, depth + 1, out e) ? e : item);
                }
                copy = dst;
                return true;
            }
            // A struct is taken whole, and the Object references inside it keep pointing where the
            // original's do. Unity copies only [Serializable] structs, field by field, and points
            // their references within the clone at the copy; it does not copy other structs.
            if (type.IsValueType) return true;
            if (value is IEnumerable)
            {
                // Other collections of the stand-in's components: a copy through their collection constructor.
                if (!all) return false;
                try
                {
                    copy = Activator.CreateInstance(type, value);
                    return true;
                }
                catch (MissingMethodException)
                {
                    return false;
                }
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return false;
            object clone = s_MemberwiseClone.Invoke(value, null);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(DeclaredMembers))
                {
                    if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    object e;
                    if (CopyValue(f.GetValue(value), map, all, depth + 1, out e)) f.SetValue(clone, e);
                }
            }
            copy = clone;
            return true;
        }
    }
}
