/*
 * Loads Unity assets by path through ResourceItem and keeps each in one path-keyed cache with a
 * reference count, so repeat loads share an item and each load or callback needs one release.
 * Synchronous loads go straight through LoadResource. Async requests are grouped by path, queued
 * per priority and drained by a coroutine that Initialize starts and Terminate stops. A release
 * unloads an item whose unload type sorts below AnyState as soon as its count reaches zero, while
 * OnUpdate periodically drops unreferenced Time-type items idle past their expiry. Initialize must
 * run first, since it creates the containers the other methods use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MMLib;
using BELVOLOR;

public class ResourceManager : MMSingleton<ResourceManager>
{
    /// <summary>
    /// Each of these path caches is built on first read and then kept, so changing ResourceDirctory
    /// afterwards leaves paths already built unchanged.
    /// </summary>
    protected static string ms_AppContentPath;
    protected static string ms_DownloadPath;
    protected static string ms_DownloadBundlesPath;
    protected static string ms_AppBundlesPath;
    protected static string ms_AppContentWWWPath;

    /// <summary>
    /// Seconds of real time an unreferenced Time-type item may stay idle before OnUpdate unloads
    /// it.
    /// </summary>
    public const float DEFAULT_EXPIRE_TIME = 300f;
    /// <summary>
    /// Minimum real seconds between two Resources.UnloadUnusedAssets calls made through
    /// UnloadUnusedAssets; 600 here.
    /// </summary>
    public const float DEFAULT_UNLOAD_TIME = 10f * 60f;
    /// <summary>
    /// Seconds of summed frame time between OnUpdate's expiry scans; 60 here.
    /// </summary>
    public const float DEFAULT_CHECK_UNLOAD = 1f * 60f;

    /// <summary>
    /// Pending async requests by path, so a second request for a path still in flight adds its
    /// callback to the first request instead of loading again.
    /// </summary>
    protected Dictionary<string, AsyncLoadResItem> m_AsyncLoadResItemDict;
    /// <summary>
    /// One first-in-first-out queue per ELoadRequestPrior value, indexed by the enum's integer
    /// value; the coroutine drains index 0 first.
    /// </summary>
    protected List<AsyncLoadResItem>[] m_LoadingAsyncResItemArray;
    protected ClassObjectPool<AsyncLoadResItem> m_AsyncLoadResItemPool;
    protected ClassObjectPool<AsyncLoadCallback> m_AsyncLoadCallbackPool;
    /// <summary>
    /// Path to loaded item; each entry's ReferenceCount counts loads not yet released.
    /// </summary>
    protected Dictionary<string, ResourceItem> m_ResourceItemLoadedPool;
    protected Dictionary<System.Type, System.Object> m_ClassObjectPool;

    private bool m_bIsInitialize = false;
    protected float m_IntervalTimer = 0;
    /// <summary>
    /// Real time of the last Resources.UnloadUnusedAssets call made by UnloadUnusedAssets.
    /// </summary>
    protected float m_fLastUnloadTime = 0f;
    protected IEnumerator m_AsyncLoadCoroutine;

    #region Properties
    public static string AppContentPath
    {
        get
        {
            if (string.IsNullOrEmpty(ms_AppContentPath))
            {
                ms_AppContentPath = Application.streamingAssetsPath + "/" + ResourceDirctory;
            }

            return ms_AppContentPath;
        }
    }

    public static string DownloadPath
    {
        get
        {
            if (string.IsNullOrEmpty(ms_DownloadPath))
            {
                ms_DownloadPath = Application.persistentDataPath + "/" + ResourceDirctory;
            }

            return ms_DownloadPath;
        }
    }

    public static string DownloadBundlesPath
    {
        get
        {
            if (string.IsNullOrEmpty(ms_DownloadBundlesPath))
            {
                ms_DownloadBundlesPath = DownloadPath + "/Bundles";
            }

            return ms_DownloadBundlesPath;
        }
    }

    public static string AppBundlesPath
    {
        get
        {
            if (string.IsNullOrEmpty(ms_AppBundlesPath))
            {
                ms_AppBundlesPath = AppContentPath + "/Bundles";
            }

            return ms_AppBundlesPath;
        }
    }

    public static string AppContentWWWPath
    {
        get
        {
            if (string.IsNullOrEmpty(ms_AppContentWWWPath))
            {
                ms_AppContentWWWPath = Application.streamingAssetsPath + "/" + ResourceDirctory;
            }
            return ms_AppContentWWWPath; ;
        }
    }

    /// <summary>
    /// When loading from bundles, readiness also requires AssetBundleManager to report itself
    /// initialized.
    /// </summary>
    public bool IsInitialize
    {
        get
        {
            if (ResourceItem.LoadFromAssetBundle)
            {
                return m_bIsInitialize && AssetBundleManager.Instance.IsInitialize;
            }
            return m_bIsInitialize;
        }
    }
    #endregion

    public static string ResourceDirctory = "Contents";

    /// <summary>
    /// Order matters: containers and pools are built first, then the queue coroutine starts, then
    /// bundle setup and shader warm-up run, because WarmUp loads through LoadResource and needs the
    /// cache to exist. A second call only logs and returns.
    /// </summary>
    public void Initialize()
    {
        if (m_bIsInitialize)
        {
            MMLogger.Log("ResourceManager.Initialize 重复初始化");
            return;
        }

        this.InitializeVariables();
        BELVOLOR.ResourceLoad.Instance.StartCoroutine(m_AsyncLoadCoroutine = this.CoroutineAsyncLoad());

        // InitializeVariables has just set LoadFromAssetBundle to true, so on this path the bundle
        // branch runs.
        if (ResourceItem.LoadFromAssetBundle)
        {
            AssetBundleManager.Instance.Initialize();
            ShaderManager.Instance.WarmUp();
        }        

        m_bIsInitialize = true;
    }

    /// <summary>
    /// Replaces every container with a new empty one, so calling it again drops all cached items
    /// and pending requests from tracking. GetClassObjectPool reads m_ClassObjectPool, so that
    /// dictionary has to exist before the two pools are fetched.
    /// </summary>
    public void InitializeVariables()
    {
        m_ResourceItemLoadedPool = new Dictionary<string, ResourceItem>();
        m_ClassObjectPool = new Dictionary<System.Type, object>();
        m_AsyncLoadResItemDict = new Dictionary<string, AsyncLoadResItem>();
        // The array length is ELoadRequestPrior.Max, so every priority below Max has its own list
        // and Max itself is not a valid priority.
        m_LoadingAsyncResItemArray = new List<AsyncLoadResItem>[(int)ELoadRequestPrior.Max];
        for (int nIndex = 0, nLength = m_LoadingAsyncResItemArray.Length; nIndex < nLength; ++nIndex)
        {
            m_LoadingAsyncResItemArray[nIndex] = new List<AsyncLoadResItem>();
        }
        m_AsyncLoadResItemPool = MMSingleton<ResourceManager>.Instance.GetClassObjectPool<AsyncLoadResItem>(50);
        m_AsyncLoadCallbackPool = MMSingleton<ResourceManager>.Instance.GetClassObjectPool<AsyncLoadCallback>(50);

        ResourceItem.LoadFromAssetBundle = true;
    }

    /// <summary>
    /// Drops every queued request and the path index, so their callbacks are never invoked. A
    /// request the coroutine has already taken out of its queue still completes and calls back.
    /// </summary>
    public void ClearupAsyncRequest()
    {
        for (int nIndex = 0, nLength = m_LoadingAsyncResItemArray.Length; nIndex < nLength; ++nIndex)
        {
            List<AsyncLoadResItem> loadingResItemList = m_LoadingAsyncResItemArray[nIndex];
            loadingResItemList.Clear();            
        }
        m_AsyncLoadResItemDict.Clear();
    }

    /// <summary>
    /// Unlike ReInitialize, every cached item is unloaded whatever its reference count before the
    /// cache is emptied.
    /// </summary>
    public void Terminate()
    {
        if (!m_bIsInitialize)
        {
            return;
        }

        m_bIsInitialize = false;

        // Stopping the coroutine also abandons any request it is waiting on, so that request's
        // callbacks never run.
        BELVOLOR.ResourceLoad.Instance.StopCoroutine(m_AsyncLoadCoroutine);

        for (int nIndex = 0, nLength = m_LoadingAsyncResItemArray.Length; nIndex < nLength; ++nIndex)
        {
            List<AsyncLoadResItem> loadingResItemList = m_LoadingAsyncResItemArray[nIndex];
            loadingResItemList.Clear();
        }

        m_AsyncLoadResItemDict.Clear();

        foreach (KeyValuePair<string, ResourceItem> item in m_ResourceItemLoadedPool)
        {
            item.Value.Unload();
        }
        m_ResourceItemLoadedPool.Clear();

        AssetBundleManager.Instance.Terminate();
    }

    /// <summary>
    /// Resets queues and cache and restarts bundle handling; it works on the existing containers,
    /// so InitializeVariables must have run before.
    /// </summary>
    public void ReInitialize()
    {
        for (int nIndex = 0, nLength = m_LoadingAsyncResItemArray.Length; nIndex < nLength; ++nIndex)
        {
            List<AsyncLoadResItem> loadingResItemList = m_LoadingAsyncResItemArray[nIndex];
            loadingResItemList.Clear();
        }

        m_AsyncLoadResItemDict.Clear();

        // Items leave the cache here without Unload being called, unlike in Terminate.
        m_ResourceItemLoadedPool.Clear();

        // After a Terminate the loader coroutine is stopped and starts again here.
        if (!m_bIsInitialize)
        {
            BELVOLOR.ResourceLoad.Instance.StartCoroutine(m_AsyncLoadCoroutine = this.CoroutineAsyncLoad());
        }

        // Shader warm-up runs again and takes a fresh cache entry, since the cache was just
        // emptied.
        if (ResourceItem.LoadFromAssetBundle)
        {
            AssetBundleManager.Instance.ReInitialize();
            ShaderManager.Instance.WarmUp();
        }                        

        m_bIsInitialize = true;
    }

    // 预先加载资源
    public void PreloadResource(string strPath)
    {
        // Loading and then releasing leaves the item's reference count as it was; ReleaseResource
        // then decides by unload type whether the item is unloaded now or stays cached for
        // OnUpdate to expire.
        ResourceItem resItem = MMSingleton<ResourceManager>.Instance.LoadResource<UnityEngine.Object>(strPath, EUnloadResType.Time);
        ReleaseResource(resItem);
    }

    // 加载资源
    public ResourceItem LoadResource(System.Type type, string strPath, EUnloadResType eUnloadResType = EUnloadResType.Time, float expireTime = DEFAULT_EXPIRE_TIME)
    {
        // A cache hit reuses the item as first loaded, ignoring the type, unload type and expiry
        // given here. Either way the item is cached with one more reference, so two loads of one
        // path give ReferenceCount 2 and need two releases; this holds even when RawObj came back
        // null and only an error is logged.
        ResourceItem item = this.GetResourceItemFromPool(strPath);
        if (item == null)
        {
            item = new ResourceItem();
            item.UnloadResType = eUnloadResType;
            item.ExpireTime = expireTime;
            item.Path = strPath;
            item.RawType = type;
            item.Load();
        }

        if (item != null && item.RawObj == null)
        {
            MMLogger.LogError("资源缓存对象存在,但是资源不存在: " + strPath);
        }

        this.CacheReourceItem(item);
        return item;
    }

    public ResourceItem LoadResource<TAsset>(string strPath, EUnloadResType eUnloadResType = EUnloadResType.Time, float expireTime = DEFAULT_EXPIRE_TIME) where TAsset : UnityEngine.Object
    {
        return this.LoadResource(typeof(TAsset), strPath, eUnloadResType, expireTime);
    }

    /// <summary>
    /// Returns RawObj cast to TAsset, or null when loading failed or the object is of another type.
    /// With the Loaded unload type the reference taken here is released at once, so the caller has
    /// nothing to release; with any other type the caller owns one reference on the path.
    /// </summary>
    public TAsset Load<TAsset>(string strPath, EUnloadResType eUnloadResType = EUnloadResType.Time, float fExpireTime = DEFAULT_EXPIRE_TIME) where TAsset : UnityEngine.Object
    {
        TAsset ret = null;
        ResourceItem item = MMSingleton<ResourceManager>.Instance.LoadResource(typeof(TAsset), strPath, eUnloadResType, fExpireTime);
        if (null != item && null != item.RawObj)
        {
            ret = item.RawObj as TAsset;
        }
        if (EUnloadResType.Loaded == eUnloadResType)
        {
            this.ReleaseResource(strPath);
        }
        return ret;
    }

    /// <summary>
    /// Uses the Loaded type, so no reference remains for the caller to release.
    /// </summary>
    public TextAsset LoadConfig(string strPath)
    {
        return this.Load<TextAsset>(strPath, EUnloadResType.Loaded);
    }


    /// <summary>
    /// Each frame walks the priority queues from index 0 upward and empties each before moving on,
    /// yielding while each item loads, so one pass can span many frames. Requests added to a queue
    /// being drained join that pass; ones added to an earlier queue wait for the next pass.
    /// Example: while an index 1 item loads, a new index 0 request waits until index 1 and all
    /// later queues are empty.
    /// </summary>
    protected IEnumerator CoroutineAsyncLoad()
    {
        while (true)
        {
            int nLength = (int)ELoadRequestPrior.Max;            
            for (int nIndex = 0; nIndex < nLength; ++nIndex)
            {
                List<AsyncLoadResItem> loadingResItemList = m_LoadingAsyncResItemArray[nIndex];

                while (loadingResItemList.Count > 0)
                {
                    // Taken from the front, so requests of one priority load in arrival order.
                    AsyncLoadResItem asyncLoadResItem = loadingResItemList[0];
                    loadingResItemList.RemoveAt(0);

                    ResourceItem resourceItem = new ResourceItem();
                    resourceItem.UnloadResType = asyncLoadResItem.UnloadResType;
                    resourceItem.ExpireTime = asyncLoadResItem.ExpireTime;
                    resourceItem.Path = asyncLoadResItem.Path;
                    resourceItem.RawType = asyncLoadResItem.ResType;
                    yield return resourceItem.AsyncLoad();

                    // A synchronous load of the same path meanwhile cached its own item; the
                    // callbacks share that one and this copy gives its bundles back.
                    ResourceItem cachedItem = GetResourceItemFromPool(resourceItem.Path);
                    if (cachedItem != null)
                    {
                        resourceItem.Unload();
                        resourceItem = cachedItem;
                    }

                    // A LoadResourceAsync for this path made inside a callback finds it already
                    // cached and is answered at once, so the list does not grow during this loop.
                    int nCallbackLength = asyncLoadResItem.CallbackList.Count;
                    for (int nIndexCb = 0; nIndexCb < nCallbackLength; ++nIndexCb)
                    {
                        AsyncLoadCallback asyncLoadCallback = asyncLoadResItem.CallbackList[nIndexCb];
                        if (asyncLoadCallback != null && asyncLoadCallback.OnAsyncLoadFinish != null)
                        {
                            // Each callback that is invoked gets its own reference, taken before
                            // it runs, so every receiver must release once. A null callback adds
                            // no reference.
                            CacheReourceItem(resourceItem);
                            asyncLoadCallback.OnAsyncLoadFinish(resourceItem, asyncLoadCallback.Param1);
                            m_AsyncLoadCallbackPool.Recycle(asyncLoadCallback);
                        }
                    }

                    // Cleared before recycling so the pooled request goes back holding no
                    // callbacks.
                    asyncLoadResItem.CallbackList.Clear();

                    // The path stays in the index until here, so requests made while it loaded
                    // were added to this item's callbacks rather than queued again.
                    m_AsyncLoadResItemDict.Remove(asyncLoadResItem.Path);
                    m_AsyncLoadResItemPool.Recycle(asyncLoadResItem);
                }
            }
            // Waits one frame between passes.
            yield return null;
        }
    }


    /// <summary>
    /// On a cache hit the callback runs before this returns, with a reference already added for it.
    /// Otherwise requests are grouped by path: the first sets the type, priority, unload type and
    /// expiry, and later ones only add their callback and param1. prior must be below
    /// ELoadRequestPrior.Max, as it indexes the queue array.
    /// </summary>
    public void LoadResourceAsync(string strPath, System.Type systemTypeInstance, ELoadRequestPrior prior, 
        ResLoadCallback fnResLoadCallback, 
        object param1 = null, 
        EUnloadResType eUnloadResType = EUnloadResType.Time,
        float fExpireTime = DEFAULT_EXPIRE_TIME)
    {
        ResourceItem resourceItem = this.GetResourceItemFromPool(strPath);
        if (resourceItem != null)
        {
            CacheReourceItem(resourceItem);
            fnResLoadCallback(resourceItem, param1);
            return;
        }

        AsyncLoadResItem asyncLoadResItem = null;
        if (!m_AsyncLoadResItemDict.TryGetValue(strPath, out asyncLoadResItem))
        {
            asyncLoadResItem = m_AsyncLoadResItemPool.Spawn(true);
            asyncLoadResItem.Path = strPath;
            asyncLoadResItem.ResType = systemTypeInstance;
            asyncLoadResItem.UnloadResType = eUnloadResType;
            asyncLoadResItem.ExpireTime = fExpireTime;

            m_AsyncLoadResItemDict.Add(strPath, asyncLoadResItem);
            m_LoadingAsyncResItemArray[(int)prior].Add(asyncLoadResItem);
        }

        AsyncLoadCallback asyncLoadCallback = m_AsyncLoadCallbackPool.Spawn(true);
        asyncLoadCallback.Param1 = param1;
        asyncLoadCallback.OnAsyncLoadFinish = fnResLoadCallback;

        asyncLoadResItem.CallbackList.Add(asyncLoadCallback);
    }

    //从对象池中获取统一的ResouceItem数据
    public ResourceItem GetResourceItemFromPool(string strPath)
    {
        // Returns null when nothing is cached for the path; unlike the load methods, no reference
        // is added.
        ResourceItem item = null;
        if (m_ResourceItemLoadedPool.TryGetValue(strPath, out item))
        {
            return item;
        }
        return null;
    }

    //缓存所有资源到字典中(内存池),方便任何地方调用一份原始对象
    public void CacheReourceItem(ResourceItem item)
    {
        // Every call adds a reference and refreshes LastUseTime, which OnUpdate measures idle time
        // from. The first item stored for a path stays the cached one; a different item with that
        // path still gets its count raised but is not stored.
        item.ReferenceCount++;
        item.LastUseTime = Time.realtimeSinceStartup;

        if (!m_ResourceItemLoadedPool.ContainsKey(item.Path))
        {
            m_ResourceItemLoadedPool.Add(item.Path, item);
        }        
    }

    /// <summary>
    /// Removes by path only and does not unload; whichever item is cached under that path is
    /// dropped.
    /// </summary>
    public void RemoveResourceItem(ResourceItem item)
    {
        m_ResourceItemLoadedPool.Remove(item.Path);
    }

    /// <summary>
    /// One pool per type, shared by all callers; nMaxCount applies only when the pool is first
    /// created and is ignored afterwards.
    /// </summary>
    public ClassObjectPool<T> GetClassObjectPool<T>(int nMaxCount) where T : class, new()
    {
        System.Type systemTypeInstance = typeof(T);
        object outObj = null;
        if (!m_ClassObjectPool.TryGetValue(systemTypeInstance, out outObj))
        {
            outObj = new ClassObjectPool<T>(nMaxCount);
            m_ClassObjectPool.Add(systemTypeInstance, outObj);
        }

        return outObj as ClassObjectPool<T>;
    }

    /// <summary>
    /// Does nothing when the path is not cached.
    /// </summary>
    public void ReleaseResource(string strPath)
    {
        ResourceItem item = this.GetResourceItemFromPool(strPath);
        if (item != null)
        {
            ReleaseResource(item);
        }
    }

    /// <summary>
    /// Example: with count 1 and an unload type below AnyState, the count drops to 0, so the item
    /// is unloaded and removed. Types at or above AnyState stay cached at any count, even below
    /// zero.
    /// </summary>
    public void ReleaseResource(ResourceItem resourceItem)
    {
        resourceItem.ReferenceCount--;
        if (resourceItem.UnloadResType < EUnloadResType.AnyState)
        {
            if (resourceItem.ReferenceCount <= 0)
            {
                resourceItem.Unload();
                this.RemoveResourceItem(resourceItem);
            }
        }
    }

    /// <summary>
    /// Scans the whole cache, since items are keyed by path; every item holding this object loses
    /// one reference.
    /// </summary>
    public void ReleaseResource(Object rawObject)
    {
        if (rawObject == null)
        {
            return;
        }

        Dictionary<string, ResourceItem>.Enumerator enumerator = this.m_ResourceItemLoadedPool.GetEnumerator();
        List<ResourceItem> matchedItems = new List<ResourceItem>();

        while (enumerator.MoveNext())
        {
            ResourceItem item = enumerator.Current.Value;
            if (item.RawObj != rawObject)
            {
                continue;
            }

            matchedItems.Add(item);
        }

        // Releases run after the scan because a release can remove entries, and changing the
        // dictionary while enumerating it throws.
        for (int nIndex = 0; nIndex < matchedItems.Count; ++nIndex)
        {
            ReleaseResource(matchedItems[nIndex]);
        }
    }

    /// <summary>
    /// The expiry scan runs once DEFAULT_CHECK_UNLOAD seconds of frame time have summed, and the
    /// overshoot is dropped when the timer resets. Frame time follows Time.timeScale, so with a
    /// time scale of 0 no scan runs, while idle time itself is measured in real time.
    /// </summary>
    public void OnUpdate()
    {
        m_IntervalTimer += Time.deltaTime;
        if (m_IntervalTimer < DEFAULT_CHECK_UNLOAD)
        {
            return;
        }
        m_IntervalTimer = 0;

        //清除未使用资源
        Dictionary<string, ResourceItem>.Enumerator enumerator = m_ResourceItemLoadedPool.GetEnumerator();

        HashSet<string> removeList = new HashSet<string>();
        while (enumerator.MoveNext())
        {
            ResourceItem item = enumerator.Current.Value;

            //EUnloadResType.AnyState 状态为一直驻留
            if (item.ReferenceCount <= 0 && (item.UnloadResType == EUnloadResType.Time))
            {
                // An ExpireTime of 0 or less never expires. Example: last used at 100 s with
                // expiry 300 s, the item is unloaded by the first scan after 400 s of real time.
                if (item.ExpireTime > 0 && Time.realtimeSinceStartup - item.LastUseTime > item.ExpireTime)
                {
                    item.Unload();
                    removeList.Add(enumerator.Current.Key);
                }
            }
        }

        // Keys are removed after the loop since changing the dictionary while enumerating it
        // throws.
        foreach (string key in removeList)
        {
            m_ResourceItemLoadedPool.Remove(key);
        }
    }

    /// <summary>
    /// Calls within DEFAULT_UNLOAD_TIME real seconds of the last run are ignored; as the last-run
    /// time starts at 0, nothing happens during the first 600 seconds after startup. The returned
    /// operation is not waited on.
    /// </summary>
    public void UnloadUnusedAssets()
    {
        if (Time.realtimeSinceStartup - m_fLastUnloadTime > DEFAULT_UNLOAD_TIME)
        {
            Resources.UnloadUnusedAssets();
            m_fLastUnloadTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Reports every cached item still holding references as a leak, with its path and count; items
    /// at zero or below are not listed.
    /// </summary>
    public void CheckResourceInfomation()
    {
        if (null == m_ResourceItemLoadedPool)
        {
            return;
        }

        Dictionary<string, ResourceItem>.Enumerator enumerator = this.m_ResourceItemLoadedPool.GetEnumerator();
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

        while (enumerator.MoveNext())
        {
            ResourceItem item = enumerator.Current.Value;
            if (item.ReferenceCount <= 0)
            {
                continue;
            }

            stringBuilder.AppendLine(string.Format("资源:{0},被引用用次数: {1}", item.Path, item.ReferenceCount));
        }

        // The header is added only when something was listed, so an empty builder means no leaks
        // and gets the other message.
        if (stringBuilder.Length > 0)
        {
            stringBuilder.Insert(0, "存在没被回收的资源\r\n");
            stringBuilder.AppendLine(string.Empty);
        }
        string strInfo = stringBuilder.ToString();
        if (string.IsNullOrEmpty(strInfo))
        {
            Debug.Log("未检查到存在资源泄漏");
        }
        else
        {
            Debug.Log("检查到资源泄漏：\r\n" + strInfo);
        }        
    }

    /// <summary>
    /// strPath is used as given, unlike the synchronous loaders, which prefix AppContentWWWPath.
    /// </summary>
    public void LoadResourceWWW(string strPath, System.Action<WWW> callback)
    {
        MMSingleton<CoroutineManager>.Instance.StartCoroutine(LoadResourceWWWInternal(strPath, callback));
    }

    private System.Collections.IEnumerator LoadResourceWWWInternal(string strPath, System.Action<WWW> callback)
    {
        // The WWW is disposed as soon as the callback returns, so the callback must read what it
        // needs before then.
        using (WWW www = new WWW(strPath))
        {
            yield return www;
            if (null != callback)
            {
                callback(www);
            }
        }
    }

    /// <summary>
    /// Blocks the calling thread, polling isDone until the request ends; returns null when the
    /// request reports an error.
    /// </summary>
    public string LoadTextWWWSync(string strPath)
    {
        using (WWW www = new WWW(AppContentWWWPath + "/" + strPath))
        {
            while (!www.isDone) { }
            if (!string.IsNullOrEmpty(www.error))
            {
                return null;
            }
            return www.text;
        }
    }

    /// <summary>
    /// Same as LoadTextWWWSync but returns the raw bytes.
    /// </summary>
    public byte[] LoadBytesWWWSync(string strPath)
    {
        using (WWW www = new WWW(AppContentWWWPath + "/" + strPath))
        {
            while (!www.isDone) { }
            if (!string.IsNullOrEmpty(www.error))
            {
                return null;
            }
            return www.bytes;
        }
    }
}
