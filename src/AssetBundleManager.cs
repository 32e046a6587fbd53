/*
 * Resolves asset paths to asset bundles and keeps loaded bundles reference-counted. Initialize
 * reads a binary config, trying the download directory first, then a synchronous WWW load, then a
 * Resources text asset. It deserializes the config through a binder limited to the config types
 * and fills a path-to-entry dictionary. LoadAssetBundle loads an entry's bundle and each of its
 * dependencies through LoadFromFile, which caches by bundle name and increments a count; Unload
 * decrements the same bundles and unloads a bundle when its count reaches zero. Initialize must
 * run before any load, since both dictionaries are created there.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using MMLib;

/// <summary>
/// Cache record for one loaded bundle; ReferenceCount is the number of LoadFromFile calls for this
/// bundle not yet matched by UnloadAssetBundle.
/// </summary>
public class AssetBundleItem
{
    public string strBundleName;
    public AssetBundle Bundle;
    public int ReferenceCount;
}

public class AssetBundleManager : MMSingleton<AssetBundleManager>
{
    public bool IsInitialize { get; private set; }

    protected Dictionary<string, ABConfigEntity> m_AssetBundleConfigDictionary; // 名字->使用信息映射字典    RelativePath-MD5
    /// <summary>
    /// Keyed by bundle name and shared by main bundles and dependencies, so one bundle can carry
    /// counts from several asset paths.
    /// </summary>
    protected Dictionary<string, AssetBundleItem> m_LoadedBundleItemDict;  // 已经加载的Bundle


    /// <summary>
    /// Fresh dictionaries replace any old ones; IsInitialize becomes true only if a config is
    /// actually parsed, so callers can check it after this returns.
    /// </summary>
    public void Initialize()
    {
        IsInitialize = false;
        m_AssetBundleConfigDictionary = new Dictionary<string, ABConfigEntity>();
        m_LoadedBundleItemDict = new Dictionary<string, AssetBundleItem>();

        LoadAssetBundleConfig();
    }

    /// <summary>
    /// Unload(false) drops the bundles but keeps assets already loaded from them alive; the config
    /// is then read again. Returns early if Initialize never ran.
    /// </summary>
    public void ReInitialize()
    {
        if (m_LoadedBundleItemDict == null)
        {
            return;
        }
        var enumerator = m_LoadedBundleItemDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var pair = enumerator.Current;
            var Item = pair.Value;
            if (Item.Bundle != null)
            {
                Item.Bundle.Unload(false);
            }
        }
        m_LoadedBundleItemDict.Clear();
        m_AssetBundleConfigDictionary.Clear();
        Initialize();
    }

    // Bundle
    public AssetBundleItem LoadAssetBundle(string strPath)
    {
        ABConfigEntity abconfig = null;
        // 在配置文件中找不到对应的Bundle
        if (!m_AssetBundleConfigDictionary.TryGetValue(strPath, out abconfig))
        {
            MMLogger.Log("资源不在Bundle中:" + strPath);
            return null;
        }

        // 先检查是否已经加载过这个
        AssetBundleItem Item = LoadFromFile(abconfig.strBundleName);

        // When the main bundle fails to load, no dependency is loaded and no count changes.
        if (Item == null)
        {
            return null;
        }

        // Each dependency's count rises even if it was already cached; a dependency that fails is
        // only logged and the main bundle is still returned. Unload walks this same list to undo
        // the counts.
        for (int i = 0, iCnt = abconfig.BundleDepList.Count; i < iCnt; ++i)
        {
            LoadFromFile(abconfig.BundleDepList[i]);
        }

        return Item;
    }

    /// <summary>
    /// Unload(true) also destroys assets loaded from these bundles; afterwards the config
    /// dictionary is empty, so LoadAssetBundle finds no path until Initialize runs again.
    /// </summary>
    public void Terminate()
    {
        if (m_LoadedBundleItemDict == null)
        {
            return;
        }
        var enumerator = m_LoadedBundleItemDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var pair = enumerator.Current;
            var Item = pair.Value;
            if (Item.Bundle != null)
            {
                Item.Bundle.Unload(true);
            }
        }
        m_LoadedBundleItemDict.Clear();
        m_AssetBundleConfigDictionary.Clear();
        IsInitialize = false;
    }


    /// <summary>
    /// Returns the cached item or loads the file, and increments the count on success; on failure
    /// it logs, caches nothing and returns null.
    /// </summary>
    private AssetBundleItem LoadFromFile(string strBundleName)
    {
        AssetBundleItem Item = null;

        // 检查缓存
        if (!m_LoadedBundleItemDict.TryGetValue(strBundleName, out Item))
        {
            // 读取
            AssetBundle bundle = null;
            // The downloaded copy takes precedence; the app bundle path is tried only when that
            // file is missing or fails to load.
            string strLoadName = ResourceManager.DownloadBundlesPath + "/" + strBundleName;
            if (System.IO.File.Exists(strLoadName))
            {
                bundle = AssetBundle.LoadFromFile(strLoadName);
            }

            if (bundle == null)
            {
                strLoadName = ResourceManager.AppBundlesPath + "/" + strBundleName;
                bundle = AssetBundle.LoadFromFile(strLoadName);
            }
            if (bundle != null)
            {
                Item = new AssetBundleItem();
                Item.strBundleName = strBundleName;
                Item.Bundle = bundle;
                m_LoadedBundleItemDict.Add(strBundleName, Item);
            }
            else
            {
                MMLogger.LogError("依赖的Bundle不存在: " + strBundleName);
            }
        }
        if (Item != null)
        {
            Item.ReferenceCount++;
        }
        return Item;
    }

    private void LoadAssetBundleConfig()
    {
        ABConfig config = null;
        string strABCfg = ResourceManager.DownloadPath + "/AssetBundleConfig.bytes";
        byte[] bytes = null;
        if (System.IO.File.Exists(strABCfg))
        {
            bytes = System.IO.File.ReadAllBytes(strABCfg);
        }

        if (bytes == null)
        {
            // Reached only when no downloaded config file exists.
            bytes = ResourceManager.Instance.LoadBytesWWWSync("AssetBundleConfig.bytes");
        }

        if (bytes == null)
        {
            // Last fallback; if this asset is also missing, bytes stays null and the method ends
            // with the missing-config log.
            TextAsset assetConfg = Resources.Load<TextAsset>("Config/AssetBundleConfig");
            if (assetConfg != null)
            {
                bytes = assetConfg.bytes;
            }
        }
        if (bytes != null)
        {
            // 解析配置
            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bf.Binder = new ABConfigBinder();
                    // The as cast yields null when the root object is not an ABConfig, which is
                    // then handled the same as a missing config.
                    config = bf.Deserialize(ms) as ABConfig;
                }
            }
            catch (System.Exception)
            {
                // A parse failure, including a type rejected by the binder, leaves config null, so
                // IsInitialize stays false.
                Debug.LogError("下载目录的Bundle配置解析异常");
            }
        }

        if (config == null)
        {
            // 没有可用的配置
            Debug.LogError("Bundle配置不存在");
            return;
        }

        ParseAssetBundleConfig(config);
    }

    private void ParseAssetBundleConfig(ABConfig config)
    {
        for (int i = 0, iCnt = config.ABConfigList.Count; i < iCnt; ++i)
        {
            ABConfigEntity abConfig = config.ABConfigList[i];
            // Duplicate asset paths keep the first entry; later ones are ignored.
            if (!m_AssetBundleConfigDictionary.ContainsKey(abConfig.strAssetPath))
            {
                m_AssetBundleConfigDictionary.Add(abConfig.strAssetPath, abConfig);
            }
        }

        IsInitialize = true;
    }

    /// <summary>
    /// Reverses the counts LoadAssetBundle added for the same path, once for the main bundle and
    /// once per dependency; paths not in the config are ignored.
    /// </summary>
    public void Unload(ResourceItem resourceItem)
    {
        ABConfigEntity abConfig = null;
        if (!m_AssetBundleConfigDictionary.TryGetValue(resourceItem.Path, out abConfig))
        {
            return;
        }

        UnloadAssetBundle(abConfig.strBundleName);
        for (int i = 0, iCnt = abConfig.BundleDepList.Count; i < iCnt; ++i)
        {
            UnloadAssetBundle(abConfig.BundleDepList[i]);
        }

    }

    /// <summary>
    /// Names not in the cache are ignored. At zero the bundle is unloaded with Unload(false) and
    /// removed from the cache, so a later load reads the file again.
    /// </summary>
    protected void UnloadAssetBundle(string strBundleName)
    {
        AssetBundleItem Item = null;
        if (m_LoadedBundleItemDict.TryGetValue(strBundleName, out Item))
        {
            Item.ReferenceCount--;
            if (Item.ReferenceCount <= 0 && Item.Bundle != null)
            {
                Item.Bundle.Unload(false);
                Item.Bundle = null;
                m_LoadedBundleItemDict.Remove(strBundleName);
            }
        }
    }

    // 只允许反序列化Bundle配置相关的类型
    private sealed class ABConfigBinder : SerializationBinder
    {
        /// <summary>
        /// Accepts only the config classes and the list and string types they contain; any other
        /// name, including one Type.GetType cannot resolve and so returns null for, throws.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == typeof(ABConfig)
                || type == typeof(ABConfigEntity)
                || type == typeof(List<ABConfigEntity>)
                || type == typeof(List<string>)
                || type == typeof(string))
            {
                return type;
            }

            throw new SerializationException("Unexpected type in bundle config: " + typeName);
        }
    }
}
