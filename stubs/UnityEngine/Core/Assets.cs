// Stand-in for Unity's asset loading: Resources, TextAsset, AssetBundle (a zip of asset paths) and WWW; prefabs use the stand-in's plain-text format (one line per GameObject: path, then component names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace UnityEngine
{
    internal static class Assets
    {
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static bool IsPrefab(string assetPath, Type type)
        {
            return assetPath.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) || (type != null && (type == typeof(GameObject) || type.IsSubclassOf(typeof(Component))));
        }

        internal static Object Decode(string assetPath, byte[] bytes, Type type)
        {
            string ext = Path.GetExtension(assetPath).ToLowerInvariant();
            Object asset;
            if (IsPrefab(assetPath, type))
            {
                asset = DecodePrefab(Text(bytes));
            }
            else if (ext == ".shader")
            {
                asset = new Shader();
            }
            else if (ext == ".shadervariants")
            {
                asset = new ShaderVariantCollection();
            }
            else
            {
                // Every other extension becomes a TextAsset of the raw bytes, images and audio
                // included, where Unity would import a texture, audio clip or other asset type.
                asset = new TextAsset(bytes);
            }
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(assetPath);
            }
            return asset;
        }

        // The asset as the requested type: a prefab gives its component, another type gives null.
        internal static Object As(Object asset, Type type)
        {
            if (asset == null || type == null || type.IsInstanceOfType(asset))
            {
                return asset;
            }
            GameObject go = asset as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        internal static string Text(byte[] bytes)
        {
            string s = Encoding.UTF8.GetString(bytes);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        static GameObject DecodePrefab(string text)
        {
            Dictionary<string, GameObject> nodes = new Dictionary<string, GameObject>();
            GameObject root = null;
            foreach (string line in text.Split('\n'))
            {
                string[] tokens = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0 || tokens[0].StartsWith("#"))
                {
                    continue;
                }
                GameObject go = Node(tokens[0], nodes, ref root);
                for (int i = 1; i < tokens.Length; i++)
                {
                    Type t = FindType(tokens[i]);
                    if (t == null)
                    {
                        Debug.LogWarning("Prefab " + tokens[0] + ": no component type " + tokens[i]);
                    }
                    else
                    {
                        go.AddComponent(t);
                    }
                }
            }
            return root;
        }

        static GameObject Node(string path, Dictionary<string, GameObject> nodes, ref GameObject root)
        {
            GameObject go;
            if (nodes.TryGetValue(path, out go))
            {
                return go;
            }
            int slash = path.LastIndexOf('/');
            go = new GameObject(path.Substring(slash + 1), true);
            if (slash >= 0)
            {
                go.transform.Attach(Node(path.Substring(0, slash), nodes, ref root).transform);
            }
            else if (root == null)
            {
                root = go;
            }
            nodes[path] = go;
            return go;
        }

        // A component type by full name, then by simple name, among UnityEngine, the plug-in stand-ins and Assembly-CSharp.
        internal static Type FindType(string name)
        {
            Type found;
            if (s_Types.TryGetValue(name, out found))
            {
                return found;
            }
            foreach (string n in new[] { "Plugins", "Assembly-CSharp" })
            {
                try { Assembly.Load(n); } catch (Exception) { }
            }
            Type[] types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => { string n = a.GetName().Name; return n == "UnityEngine" || n.StartsWith("UnityEngine.") || n == "Plugins" || n == "Assembly-CSharp"; })
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(Component).IsAssignableFrom(t)).ToArray();
            found = types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name);
            s_Types[name] = found;
            return found;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { return Assets.Text(m_Bytes); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>
        /// Looks the file up on disk under dataPath/Resources on every call, matching the name
        /// without extension and ignoring case, whereas Unity reads the Resources folders built
        /// into the player.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            string full = Path.Combine(Path.Combine(Application.dataPath, "Resources"), path);
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase) || f.EndsWith(".meta"))
                {
                    continue;
                }
                string key = f + "|" + Assets.IsPrefab(f, type);
                Object asset;
                if (!s_Cache.TryGetValue(key, out asset) || asset == null)
                {
                    s_Cache[key] = asset = Assets.Decode(f, File.ReadAllBytes(f), type);
                }
                asset = Assets.As(asset, type);
                if (asset != null)
                {
                    return asset;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest r = new ResourceRequest();
            r.Schedule(() => r.m_Asset = Load(path, type));
            return r;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Drops every cached asset even if it is still referenced, so a later Load decodes a
            // new object, while Unity frees only unreferenced assets and keeps returning the same
            // ones.
            ClearCache();
            return new AsyncOperation().Schedule(() => { });
        }
        internal static void ClearCache() { s_Cache.Clear(); }
    }

    public class AssetBundle : Object
    {
        internal static readonly Dictionary<string, AssetBundle> s_Loaded = new Dictionary<string, AssetBundle>();
        readonly List<string> m_Names = new List<string>();
        readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();
        string m_Path;

        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            if (s_Loaded.ContainsKey(full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle bundle = new AssetBundle { m_Path = full, name = Path.GetFileName(path) };
            try
            {
                // All entries are read into memory here, while Unity's LoadFromFile reads only the
                // bundle header and loads assets from the file on demand.
                using (ZipFile zip = new ZipFile(full))
                {
                    foreach (ZipEntry e in zip)
                    {
                        if (e.IsFile)
                        {
                            using (Stream s = zip.GetInputStream(e))
                            using (MemoryStream ms = new MemoryStream())
                            {
                                s.CopyTo(ms);
                                bundle.m_Names.Add(e.Name);
                                bundle.m_Entries[e.Name] = ms.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Debug.LogError("Unable to read header from archive file: " + path);
                return null;
            }
            s_Loaded[full] = bundle;
            return bundle;
        }

        public bool isStreamedSceneAssetBundle { get { return m_Names.Exists(n => n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)); } }
        public string[] GetAllAssetNames() { return m_Names.Select(n => n.ToLowerInvariant()).ToArray(); }

        string Entry(string name)
        {
            Func<string, bool> same = s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase);
            return m_Names.FirstOrDefault(n => same(n) || same(Path.ChangeExtension(n, null)))
                ?? m_Names.FirstOrDefault(n => same(Path.GetFileName(n)) || same(Path.GetFileNameWithoutExtension(n)));
        }

        Object Decode(string entry, Type type)
        {
            string key = entry + "|" + Assets.IsPrefab(entry, type);
            Object asset;
            if (!m_Cache.TryGetValue(key, out asset) || asset == null)
            {
                m_Cache[key] = asset = Assets.Decode(entry, m_Entries[entry], type);
            }
            return Assets.As(asset, type);
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public Object LoadAsset(string name, Type type)
        {
            string entry = Entry(name);
            return entry == null ? null : Decode(entry, type);
        }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest();
            r.Schedule(() => { Object a = LoadAsset(name, type); r.m_Assets = a == null ? new Object[0] : new[] { a }; });
            return r;
        }
        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public Object[] LoadAllAssets(Type type)
        {
            return m_Names.Where(n => !n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).Select(n => Decode(n, type)).Where(a => a != null).ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object a in m_Cache.Values)
                {
                    DestroyImmediate(a, true);
                }
            }
            m_Cache.Clear();
            s_Loaded.Remove(m_Path);
            DestroyImmediate(this);
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                new Thread(Download) { IsBackground = true }.Start();
                return;
            }
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
            try
            {
                m_Bytes = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                m_Error = "Couldn't open file " + path;
            }
            m_Done = true;
        }

        void Download()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    m_Bytes = client.DownloadData(url);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse r = e.Response as HttpWebResponse;
                m_Error = r != null ? (int)r.StatusCode + " " + r.StatusDescription : e.Message;
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
            m_Done = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Only 0 or 1, with no partial progress while a download runs, unlike Unity.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return Assets.Text(bytes); } }
        public override bool keepWaiting { get { return !m_Done; } }
        /// <summary>
        /// Does nothing, so a running download thread goes on, while Unity's Dispose aborts a
        /// download in progress.
        /// </summary>
        public void Dispose() { }
    }
}
