// Stand-in for the Unity engine (UnityEngine): Resources, read from the host's resources folder
// (src/Resources); what isn't there is a blank placeholder of the asked type (TextAsset: null).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        internal static void Reset()
        {
            foreach (Object asset in s_Loaded.Values)
            {
                GameObject go = asset as GameObject;
                if (go != null) Host.MarkDestroyed(go);
                else asset.m_Destroyed = true;
            }
            s_Loaded.Clear();
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            Object asset;
            if (s_Loaded.TryGetValue(key, out asset) && asset) return asset;
            asset = LoadNew(path, systemTypeInstance);
            if (asset != null) s_Loaded[key] = asset;
            return asset;
        }

        static Object LoadNew(string path, Type type)
        {
            string file = FindFile(Host.ResourcesPath, path);
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
            {
                return file == null ? null : new TextAsset(name, File.ReadAllBytes(file));
            }
            return Blank(type, name);
        }

        // The file of that name with any extension, in the folder of the path.
        internal static string FindFile(string folder, string path)
        {
            if (string.IsNullOrEmpty(folder)) return null;
            string full = Path.Combine(folder, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            if (File.Exists(full) && !full.EndsWith(".meta")) return full;
            return Directory.GetFiles(dir)
                .Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"))
                .OrderBy(f => f)
                .FirstOrDefault();
        }

        // A blank placeholder asset of the asked type; a GameObject is kept as an un-instantiated prefab.
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(Object) || type == typeof(GameObject))
            {
                bool was = Host.s_CreatingAsset;
                Host.s_CreatingAsset = true;
                try
                {
                    GameObject go = new GameObject(name);
                    Host.MarkPlaceholder(go);
                    return go;
                }
                finally
                {
                    Host.s_CreatingAsset = was;
                }
            }
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = (GameObject)Blank(typeof(GameObject), name);
                return go.GetComponent(type);
            }
            if (type.IsAbstract) return null;
            Object o = (Object)Activator.CreateInstance(type, true);
            o.m_Name = name;
            return o;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        /// <summary>
        /// The request is complete before it is returned, since Load runs synchronously here. In
        /// Unity the asset may still be loading, and isDone starts false.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.m_Asset = Load(path, type);
            request.Complete();
            return request;
        }

        /// <summary>
        /// Nothing is unloaded here: the cached assets in s_Loaded stay as they are, and only an
        /// already-completed operation comes back. In Unity the call frees assets that nothing
        /// references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }
}
