// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm (http(s) through HttpClient in the
// background; file:// and jar:file://...!/assets/ read from disk), AssetBundle (a folder per bundle; a
// downloaded bundle is a zip of that folder), AssetBundleManifest, Caching and Hash128.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        readonly string m_Url;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        string m_LocalPath;
        AssetBundle m_AssetBundle;
        Hash128? m_CacheHash;
        // An http request runs in the background; as in Unity, a request reports done no earlier than the
        // next frame.
        Task m_Fetch;
        readonly int m_Frame = Time.frameCount;
        readonly float m_StartTime = Time.unscaledTime;
        readonly System.Diagnostics.Stopwatch m_Clock = System.Diagnostics.Stopwatch.StartNew();

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            Fetch(postData, headers);
        }

        WWW(string url, Hash128 hash, bool fromCache)
        {
            m_Url = url;
            m_CacheHash = hash;
            if (fromCache) m_LocalPath = LocalPath(url);
            else Fetch(null, null);
        }

        void Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            string path = LocalPath(m_Url);
            if (path != null)
            {
                m_LocalPath = path;
                if (Directory.Exists(path)) return;
                if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
                else m_Error = "Couldn't open file " + path;
                return;
            }
            m_Fetch = Task.Run(() => FetchHttp(postData, headers));
        }

        void FetchHttp(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, m_Url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    string contentType = "application/x-www-form-urlencoded";
                    if (headers != null && headers.ContainsKey("Content-Type")) contentType = headers["Content-Type"];
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (h.Key != "Content-Type") request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage response = s_Client.Send(request))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        response.Content.ReadAsStream().CopyTo(ms);
                        m_Bytes = ms.ToArray();
                    }
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        // file:// paths as they are; jar:file://<apk>!/assets/<file> in the streaming assets folder.
        static string LocalPath(string url)
        {
            if (url.StartsWith("jar:file://"))
            {
                int i = url.IndexOf("!/assets/", StringComparison.Ordinal);
                if (i >= 0) return Path.Combine(Application.streamingAssetsPath, Uri.UnescapeDataString(url.Substring(i + "!/assets/".Length)));
            }
            if (url.StartsWith("file://")) return Uri.UnescapeDataString(url.Substring("file://".Length));
            if (url.StartsWith("/")) return url;
            return null;
        }

        public override bool keepWaiting { get { return !isDone; } }

        public bool isDone
        {
            get
            {
                if (m_Fetch != null && !m_Fetch.IsCompleted)
                {
                    // The host runs game time faster than the wall clock: while the answer is out, the
                    // game time since the request is no more than the time the server had.
                    double ahead = Time.unscaledTime - m_StartTime - m_Clock.Elapsed.TotalSeconds;
                    if (ahead > 0) m_Fetch.Wait(TimeSpan.FromSeconds(ahead));
                }
                return (m_Fetch == null || m_Fetch.IsCompleted) && Time.frameCount > m_Frame;
            }
        }

        /// <summary>
        /// This stub reports only 0 or 1, while Unity's progress rises through fractions as the
        /// download arrives.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_Error : null; } }

        public string text
        {
            get
            {
                int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
            }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(4, 4);
                t.LoadImage(m_Bytes);
                return t;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle != null || (m_Fetch != null && !m_Fetch.IsCompleted) || m_Error != null) return m_AssetBundle;
                m_AssetBundle = AssetBundle.Open(m_Url, m_LocalPath, m_Bytes, m_CacheHash);
                // A downloaded version is kept in the cache.
                if (m_AssetBundle != null && m_CacheHash.HasValue && !Caching.IsVersionCached(m_Url, m_CacheHash.Value)) Caching.MarkCached(m_Url, m_CacheHash.Value);
                return m_AssetBundle;
            }
        }

        /// <summary>
        /// Does nothing in this stub, while Unity's Dispose cancels a download still in progress.
        /// An http fetch started here runs on to its end.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }

        // As Unity: form-style escaping, spaces as '+'.
        public static string EscapeURL(string s, Encoding e)
        {
            // The Encoding argument is ignored and the text is always escaped as UTF-8, where
            // Unity encodes it with the given encoding.
            if (s == null) return null;
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return LoadFromCacheOrDownload(url, hash, 0u); }

        // A cached bundle opens from the cache folder; otherwise it is downloaded and kept there.
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc)
        {
            // The crc is ignored in this stub, while Unity checks a nonzero crc against the
            // downloaded bundle and fails the load on a mismatch.
            return new WWW(url, hash, Caching.IsVersionCached(url, hash));
        }
    }

    public partial class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public Dictionary<string, string> headers
        {
            get
            {
                m_Headers["Content-Type"] = "application/x-www-form-urlencoded";
                return m_Headers;
            }
        }

        public byte[] data
        {
            get
            {
                string body = string.Join("&", m_Fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)));
                return Encoding.UTF8.GetBytes(body);
            }
        }
    }

    public partial class AssetBundle : Object
    {
        string m_Folder;

        // A bundle folder: the local folder itself, or a downloaded zip unpacked in the cache.
        internal static AssetBundle Open(string url, string localPath, byte[] bytes, Hash128? hash)
        {
            if (localPath != null && Directory.Exists(localPath)) return new AssetBundle { m_Folder = localPath, m_Name = Path.GetFileName(localPath.TrimEnd('/')) };
            string clean = url.Split('?')[0];
            string name = Path.GetFileName(clean.TrimEnd('/'));
            string folder = Path.Combine(Application.temporaryCachePath, "bundles", Sanitize(clean) + (hash.HasValue ? "_" + hash.Value : ""));
            if (hash.HasValue && Directory.Exists(folder) && Caching.IsVersionCached(url, hash.Value)) return new AssetBundle { m_Folder = folder, m_Name = name };
            if (bytes == null || bytes.Length < 4 || bytes[0] != 'P' || bytes[1] != 'K')
            {
                Debug.LogError("The AssetBundle '" + url + "' can't be loaded because it is not a bundle.");
                return null;
            }
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes))) zip.ExtractToDirectory(folder);
            return new AssetBundle { m_Folder = folder, m_Name = name };
        }

        static string Sanitize(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s) sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
            return sb.ToString();
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (Directory.Exists(path)) return new AssetBundle { m_Folder = path, m_Name = Path.GetFileName(path.TrimEnd('/')) };
            if (!File.Exists(path)) return null;
            return Open(path, null, File.ReadAllBytes(path), null);
        }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        // The file of that name (any extension): a TextAsset, an AssetBundleManifest, or a blank of the
        // asked type for art; null when the bundle has no such file.
        public Object LoadAsset(string name, Type type)
        {
            string file = Resources.FindFile(m_Folder, name);
            if (file == null) return null;
            if (type == typeof(AssetBundleManifest)) return AssetBundleManifest.Parse(File.ReadAllText(file));
            if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            return Resources.Blank(type, name);
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

        /// <summary>
        /// The asset is loaded synchronously and the request is completed before it is returned,
        /// where Unity's request starts unfinished and completes on a later frame.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.m_Asset = LoadAsset(name, type);
            request.Complete();
            return request;
        }

        /// <summary>
        /// Only sets m_Destroyed and ignores unloadAllLoadedObjects, while Unity given true also
        /// destroys the assets already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    // The manifest file: one bundle a line, "name hash" (the hash as 32 hex digits).
    public partial class AssetBundleManifest : Object
    {
        readonly Dictionary<string, Hash128> m_Hashes = new Dictionary<string, Hash128>();
        readonly List<string> m_Names = new List<string>();

        internal static AssetBundleManifest Parse(string text)
        {
            AssetBundleManifest m = new AssetBundleManifest { m_Name = "AssetBundleManifest" };
            foreach (string line in text.Split('\n'))
            {
                string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                m.m_Names.Add(parts[0]);
                m.m_Hashes[parts[0]] = parts.Length > 1 ? Hash128.Parse(parts[1]) : new Hash128();
            }
            return m;
        }

        public string[] GetAllAssetBundles() { return m_Names.ToArray(); }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            Hash128 h;
            return m_Hashes.TryGetValue(assetBundleName, out h) ? h : new Hash128();
        }
    }

    // Which bundle versions were downloaded, kept in a file under temporaryCachePath.
    public static partial class Caching
    {
        static string FilePath { get { return Path.Combine(Application.temporaryCachePath, "caching.txt"); } }

        static HashSet<string> Read()
        {
            return File.Exists(FilePath) ? new HashSet<string>(File.ReadAllLines(FilePath)) : new HashSet<string>();
        }

        static string Key(string url, Hash128 hash) { return url.Split('?')[0] + " " + hash; }

        public static bool IsVersionCached(string url, Hash128 hash) { return Read().Contains(Key(url, hash)); }

        internal static void MarkCached(string url, Hash128 hash)
        {
            HashSet<string> set = Read();
            set.Add(Key(url, hash));
            Directory.CreateDirectory(Application.temporaryCachePath);
            File.WriteAllLines(FilePath, set.ToArray());
        }
    }

    public partial struct Hash128 : IEquatable<Hash128>
    {
        readonly uint m_U32_0;
        readonly uint m_U32_1;
        readonly uint m_U32_2;
        readonly uint m_U32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            m_U32_0 = u32_0;
            m_U32_1 = u32_1;
            m_U32_2 = u32_2;
            m_U32_3 = u32_3;
        }

        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").PadRight(32, '0');
            return new Hash128(Convert.ToUInt32(s.Substring(0, 8), 16), Convert.ToUInt32(s.Substring(8, 8), 16), Convert.ToUInt32(s.Substring(16, 8), 16), Convert.ToUInt32(s.Substring(24, 8), 16));
        }

        public override string ToString() { return m_U32_0.ToString("x8") + m_U32_1.ToString("x8") + m_U32_2.ToString("x8") + m_U32_3.ToString("x8"); }

        public bool Equals(Hash128 other) { return m_U32_0 == other.m_U32_0 && m_U32_1 == other.m_U32_1 && m_U32_2 == other.m_U32_2 && m_U32_3 == other.m_U32_3; }
        public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
        public override int GetHashCode() { return (int)(m_U32_0 ^ m_U32_1 ^ m_U32_2 ^ m_U32_3); }
    }
}
