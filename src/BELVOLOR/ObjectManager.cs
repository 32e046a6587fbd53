/*
 * Pools instantiated prefab copies per prefab path, on top of ResourceManager loading. Instantiate
 * and InstantiateAsync first take a parked copy from the recycle pool; otherwise they load the
 * prefab and clone it. Each live copy is recorded in a dictionary keyed by its GameObject instance
 * ID. ReleaseObject deactivates a copy and parks it under its path, while ReleaseObjectImmediate
 * destroys it and drops its resource reference. OnUpdate periodically unloads parked copies whose
 * resource has expired. Initialize must run before the pooling calls, since it creates the
 * collections they use, and Terminate unloads everything and sets them back to null.
 */
using System.Collections.Generic;
using System.Text;
using MMLib;
using UnityEngine;

namespace BELVOLOR
{
    public class ObjectManager:MMSingleton<ObjectManager>
    {
        protected ClassObjectPool<ResourceObject> m_ResourceObjectClassPool;
        protected ClassObjectPool<AsyncInstantiateCallback> m_AsyncInstantiateCallbackClassPool;
        /// <summary>
        /// Live copies handed out to callers, keyed by the clone's GetInstanceID. A release finds
        /// its wrapper here, so a copy made any other way cannot be released through this class.
        /// </summary>
        protected Dictionary<int, ResourceObject> m_ResourceObjectCacheDict;
        /// <summary>
        /// Parked, inactive copies grouped by prefab path. A list can become empty while its key
        /// stays in the dictionary.
        /// </summary>
        protected Dictionary<string, List<ResourceObject>> m_ResourceObjectRecyclePool;
        /// <summary>
        /// Scratch buffer reused by ResetChild so the component query fills an existing list. It is
        /// cleared before every use.
        /// </summary>
        protected List<MonoBehaviour> m_TempComponentList;
        protected bool m_bIsInitialize;                                                                              //是否已经实例化
        /// <summary>
        /// Seconds accumulated by OnUpdate since the last expiry scan.
        /// </summary>
        protected float m_IntervalTimer;

        public void Initialize()
        {
            // A second call only logs and returns, so the existing pools, dictionaries and
            // everything cached in them are kept.
            if (m_bIsInitialize)
            {
                MMLogger.Log("ObjectManager.Initialize 重复初始化");
                return;
            }
            m_ResourceObjectClassPool = MMSingleton<ResourceManager>.Instance.GetClassObjectPool<ResourceObject>(50);
            m_AsyncInstantiateCallbackClassPool = MMSingleton<ResourceManager>.Instance.GetClassObjectPool<AsyncInstantiateCallback>(50);
            m_ResourceObjectCacheDict = new Dictionary<int, ResourceObject>();
            m_ResourceObjectRecyclePool = new Dictionary<string, List<ResourceObject>>();
            m_TempComponentList = new List<MonoBehaviour>(15);
            m_bIsInitialize = true;
        }

        public void Terminate()
        {
            if (!m_bIsInitialize)
            {
                MMLogger.Log("ObjectManager.Initialize 未初始化");
                return;
            }
            // After this method the collections are null, so pooling calls that dereference them
            // fail until Initialize runs again.
            m_bIsInitialize = false;

            //资源项全部释放
            foreach (KeyValuePair<int, ResourceObject> keyValuePair in m_ResourceObjectCacheDict)
            {
                ResourceObject resourceObject = keyValuePair.Value;
                resourceObject.IsPooled = true;
                resourceObject.Unload();
            }

            m_ResourceObjectCacheDict = null;
            m_ResourceObjectClassPool = null;
            m_AsyncInstantiateCallbackClassPool = null;

            // Parked copies are unloaded the same way, walking each list from its end.
            foreach (KeyValuePair<string, List<ResourceObject>> keyValuePair in m_ResourceObjectRecyclePool)
            {
                List<ResourceObject> dicList = keyValuePair.Value;
                for (int i = dicList.Count - 1; i >= 0; i--)
                {
                    ResourceObject resourceObject = dicList[i];
                    resourceObject.Unload();
                }
                keyValuePair.Value.Clear();
            }
            m_ResourceObjectRecyclePool = null;
            m_TempComponentList = null;
        }

        public GameObject Instantiate(string strPrefabPath, Transform parent = null, float fExpireTime = ResourceManager.DEFAULT_EXPIRE_TIME)
        {
            // Synchronous path. A parked copy for the path is reused when one exists; otherwise
            // the prefab is loaded with time-based unloading and fExpireTime, then cloned.
            ResourceObject resourceObject = MMSingleton<ObjectManager>.Instance.GetResourceObjectFromRecyclePool(strPrefabPath);
            if (resourceObject == null)
            {
                ResourceItem resourceItem = MMSingleton<ResourceManager>.Instance.LoadResource<GameObject>(strPrefabPath, EUnloadResType.Time, fExpireTime);
                resourceObject = m_ResourceObjectClassPool.Spawn(true);
                resourceObject.Path = strPrefabPath;
                resourceObject.ResItem = resourceItem;
                // When the load yields no asset, the reference and the ResourceObject go back and
                // null is returned.
                if (resourceItem.RawObj != null)
                {
                    resourceObject.CloneObject = Object.Instantiate(resourceItem.RawObj) as GameObject;
                }
                else
                {
                    resourceObject.Unload();
                    m_ResourceObjectClassPool.Recycle(resourceObject);
                    return null;
                }
            }
            resourceObject.LastUseTime = Time.realtimeSinceStartup;

            if (resourceObject.CloneObject != null)
            {
                // worldPositionStays is false, so the copy keeps its local transform values under
                // parent; a null parent puts it at the scene root.
                resourceObject.CloneObject.transform.SetParent(parent, false);
                int nCloneInstanceID = resourceObject.CloneObject.GetInstanceID();
                // A reused copy keeps its instance ID, so this guard stops Dictionary.Add from
                // throwing on a key that is already present.
                if (!m_ResourceObjectCacheDict.ContainsKey(nCloneInstanceID))
                {
                    m_ResourceObjectCacheDict.Add(nCloneInstanceID, resourceObject);	// 缓存ResourceObject
                }
            }
            return resourceObject.CloneObject;
        }

        /// <summary>
        /// 异步实例化
        /// </summary>
        /// <param name="strPrefabPath"></param>
        /// <param name="parent"></param>
        /// <param name="prior"></param>
        /// <param name="fnResInstantiateCallback"></param>
        /// <param name="param1"></param>
        public void InstantiateAsync(string strPrefabPath, Transform parent, ELoadRequestPrior prior, ResInstantiateCallback fnResInstantiateCallback, object param1 = null)
        {
            // A pooled hit completes synchronously: the callback runs before this method returns.
            ResourceObject resourceObject = GetResourceObjectFromRecyclePool(strPrefabPath);
            if (resourceObject != null)
            {
                if (resourceObject.CloneObject != null)
                {
                    resourceObject.CloneObject.transform.SetParent(parent, false);
                    int nCloneInstanceID = resourceObject.CloneObject.GetInstanceID();
                    if (!m_ResourceObjectCacheDict.ContainsKey(nCloneInstanceID))
                    {
                        m_ResourceObjectCacheDict.Add(nCloneInstanceID, resourceObject);    // 缓存ResourceObject
                    }
                }
                if (fnResInstantiateCallback != null)
                {
                    fnResInstantiateCallback(resourceObject.CloneObject, param1);
                }
                return;
            }
            // On a miss, a pooled AsyncInstantiateCallback carries the parent, the callback and
            // param1 through LoadResourceAsync. It comes back as param1 of
            // OnAsyncInstantiateLoadFinish.
            AsyncInstantiateCallback asyncInstantiateCallback = m_AsyncInstantiateCallbackClassPool.Spawn(true);
            asyncInstantiateCallback.fnResInstantiateCallback = fnResInstantiateCallback;
            asyncInstantiateCallback.Parent = parent;
            asyncInstantiateCallback.Param1 = param1;
            MMSingleton<ResourceManager>.Instance.LoadResourceAsync(strPrefabPath, typeof(GameObject), prior, OnAsyncInstantiateLoadFinish, asyncInstantiateCallback);
        }

        /// <summary>
        /// Completion handler for InstantiateAsync misses. The wrapper's Path is taken from the
        /// loaded ResourceItem, not from the requested string.
        /// </summary>
        protected void OnAsyncInstantiateLoadFinish(ResourceItem resourceItem, object param1)
        {
            //资源加载
            AsyncInstantiateCallback asyncInstantiateCallback = param1 as AsyncInstantiateCallback;
            // Anything other than the carrier passed by InstantiateAsync is ignored: no callback
            // runs and nothing is recycled.
            if (asyncInstantiateCallback == null)
            {
                return;
            }

            ResourceObject resourceObject = m_ResourceObjectClassPool.Spawn(true);
            // If the asset is missing, the callback still runs and receives a null clone; the
            // reference and the ResourceObject go back.
            if (resourceItem.RawObj != null)
            {
                resourceObject.Path = resourceItem.Path;
                resourceObject.ResItem = resourceItem;
                resourceObject.CloneObject = Object.Instantiate(resourceItem.RawObj) as GameObject;
                if (resourceObject.CloneObject != null)
                {
                    resourceObject.CloneObject.transform.SetParent(asyncInstantiateCallback.Parent, false);
                    int nCloneInstanceID = resourceObject.CloneObject.GetInstanceID();
                    if (!m_ResourceObjectCacheDict.ContainsKey(nCloneInstanceID))
                    {
                        m_ResourceObjectCacheDict.Add(nCloneInstanceID, resourceObject);// 缓存ResourceObject
                    }
                }
            }
            else
            {
                MMSingleton<ResourceManager>.Instance.ReleaseResource(resourceItem);
                m_ResourceObjectClassPool.Recycle(resourceObject);
            }
            if (asyncInstantiateCallback.fnResInstantiateCallback != null)
            {
                asyncInstantiateCallback.fnResInstantiateCallback(resourceObject.CloneObject, asyncInstantiateCallback.Param1);
            }
            // Reset comes before Recycle, so the pooled carrier no longer holds the caller's
            // callback, parent or parameter.
            asyncInstantiateCallback.Reset();
            m_AsyncInstantiateCallbackClassPool.Recycle(asyncInstantiateCallback);
        }

        /// <summary>
        /// 资源实例化且不缓存
        /// </summary>
        /// <param name="strPrefabPath"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public GameObject InstantiateWithoutCache(string strPrefabPath, Transform parent)
        {
            // Loads with EUnloadResType.Loaded and never adds the copy to the cache dictionary.
            // ReleaseObject on the result therefore only logs an error, and the caller owns the
            // copy.
            ResourceItem resourceItem = MMSingleton<ResourceManager>.Instance.LoadResource<GameObject>(strPrefabPath, EUnloadResType.Loaded);
            GameObject cloneObject = null;
            if (resourceItem.RawObj != null)
            {
                cloneObject = Object.Instantiate(resourceItem.RawObj) as GameObject;
            }
            if (cloneObject != null)
            {
                cloneObject.transform.SetParent(parent, false);
            }
            return cloneObject;
        }

        public ResourceObject GetResourceObjectFromRecyclePool(string strPath)
        {
            List<ResourceObject> resourceList = null;
            // Takes the oldest parked copy (index 0) for the path, resets its known animation
            // components and reactivates it. Returns null when the path has no list or an empty
            // list.
            if (m_ResourceObjectRecyclePool.TryGetValue(strPath, out resourceList) && resourceList.Count > 0)
            {
                ResourceObject resourceObject = resourceList[0];
                resourceList.RemoveAt(0);
                resourceObject.IsPooled = false;

                if (resourceObject.CloneObject != null)
                {
                    MMSingleton<ObjectManager>.Instance.ResetObject(resourceObject);
                    if (!resourceObject.CloneObject.activeSelf)
                    {
                        resourceObject.CloneObject.SetActive(true);
                    }
                }
                else
                {
                    // A copy destroyed while pooled (with its old parent) is let go and the next
                    // one is tried.
                    resourceObject.Unload();
                    m_ResourceObjectClassPool.Recycle(resourceObject);
                    // The recursion ends because each step removes one entry. Example: [A
                    // destroyed, B] unloads A and returns B, while [A destroyed] returns null.
                    return GetResourceObjectFromRecyclePool(strPath);
                }
                return resourceObject;
            }
            return null;
        }

        public void ResetObject(GameObject cloneObject)
        {
            // Public entry for resetting a copy obtained outside the pool. It shares the scratch
            // list with every other reset.
            ResetChild(cloneObject.transform);
        }

        protected void ResetObject(ResourceObject resourceObject)
        {
            GameObject goldObject = resourceObject.ResItem.RawObj as GameObject;
            // Skips the reset when the loaded asset is not a GameObject or the clone has been
            // destroyed.
            if (goldObject == null || resourceObject.CloneObject == null)
            {
                return;
            }
            ResetChild(resourceObject.CloneObject.transform);
        }

        protected void ResetChild(Transform cloneTrans)
        {
            m_TempComponentList.Clear();
            // includeInactive is true, so disabled children are reset as well; the call fills the
            // shared list in place.
            cloneTrans.GetComponentsInChildren<MonoBehaviour>(true, m_TempComponentList);
            for (int i = 0, len = m_TempComponentList.Count; i < len; i++)
            {
                Component temp = m_TempComponentList[i];
                if (temp == null)
                {
                    continue;
                }

                // This is an exact type comparison, so a subclass of these types does not match
                // and is left untouched.
                System.Type type = temp.GetType();
                if (type == typeof(NcCurveAnimation))
                {
                    NcCurveAnimation animationTemp = (NcCurveAnimation)temp;
                    // Curve animations also get their own GameObject re-enabled before they
                    // restart.
                    animationTemp.gameObject.SetActive(true);
                    animationTemp.ResetAnimation();
                }
                else if (type == typeof(NcUvAnimation))
                {
                    NcUvAnimation animationTemp = (NcUvAnimation)temp;
                    animationTemp.ResetAnimation();
                }
                else if (type == typeof(NcSpriteAnimation))
                {
                    NcSpriteAnimation animationTemp = (NcSpriteAnimation)temp;
                    animationTemp.ResetAnimation();
                }
                else if (type == typeof(Delay))
                {
                    Delay delay = (Delay)temp;
                    delay.Reset();
                }
            }
        }

        public void ReleaseObjectImmediate(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            // Destroys the copy instead of pooling it. The cache entry is removed and the clone
            // hidden; then Unload drops the ResourceItem reference and destroys the GameObject
            // before the wrapper is recycled.
            int nCloneInstanceID = go.GetInstanceID();

            ResourceObject resourceObject = null;
            m_ResourceObjectCacheDict.TryGetValue(nCloneInstanceID, out resourceObject);
            // A copy from InstantiateWithoutCache has no entry here, and neither does one already
            // released, because both release paths remove it.
            if (resourceObject == null)
            {
                MMLogger.LogError("释放的资源没有被ObjectManager创建：" + go.name + ", " + nCloneInstanceID);
                return;
            }
            if (resourceObject.IsPooled)
            {
                MMLogger.LogError("重复释放资源：" + go.name + ", " + nCloneInstanceID);
                return;
            }
            m_ResourceObjectCacheDict.Remove(nCloneInstanceID);
            if (resourceObject.CloneObject != null)
            {
                resourceObject.CloneObject.SetActive(false);
            }

            resourceObject.IsPooled = true;
            resourceObject.Unload();
            m_ResourceObjectClassPool.Recycle(resourceObject);
        }

        public void ReleaseObject(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            // Parks the copy under its prefab path. It is only deactivated and keeps its
            // ResourceItem reference, so a later instantiate of that path reuses it.
            int nCloneInstanceID = go.GetInstanceID();

            ResourceObject resourceObject = null;
            m_ResourceObjectCacheDict.TryGetValue(nCloneInstanceID, out resourceObject);
            if (resourceObject == null)
            {
                MMLogger.LogError("释放的资源没有被ObjectManager创建：" + go.name + ", " + nCloneInstanceID);
                return;
            }
            if (resourceObject.IsPooled)
            {
                MMLogger.LogError("重复释放资源：" + go.name + ", " + nCloneInstanceID);
                return;
            }
            List<ResourceObject> resourceObjectList = null;
            if (!m_ResourceObjectRecyclePool.TryGetValue(resourceObject.Path, out resourceObjectList))
            {
                resourceObjectList = new List<ResourceObject>();
                m_ResourceObjectRecyclePool.Add(resourceObject.Path, resourceObjectList);
            }
            // Removing the entry means a second ReleaseObject for the same GameObject reaches the
            // not-created error; reuse adds it back under the same ID.
            m_ResourceObjectCacheDict.Remove(nCloneInstanceID);
            if (resourceObject.CloneObject != null)
            {
                resourceObject.CloneObject.SetActive(false);
            }
            resourceObjectList.Add(resourceObject);
            resourceObject.IsPooled = true;
        }

        public void OnUpdate()
        {
            //此方法必须放在Update中，否则只有在Load的时候才判断资源的回收，在游戏场景没释放前切换的话就不会释放，极端情况下导致内存过高
            m_IntervalTimer += Time.deltaTime;
            // Runs the scan once at least DEFAULT_CHECK_UNLOAD seconds of frame time have
            // accumulated, then restarts the count at zero and drops any excess.
            if (m_IntervalTimer < ResourceManager.DEFAULT_CHECK_UNLOAD)
            {
                return;
            }
            m_IntervalTimer = 0;
            Dictionary<string, List<ResourceObject>>.Enumerator enumerator = m_ResourceObjectRecyclePool.GetEnumerator();
            while (enumerator.MoveNext())
            {
                List<ResourceObject> dicList = enumerator.Current.Value;
                // Walks backwards so that RemoveAt(i) does not shift entries still to be visited.
                for (int i = dicList.Count - 1; i >= 0; i--)
                {
                    ResourceObject resourceObject = dicList[i];
                    // An ExpireTime of zero or less means never expire. Example: with ExpireTime
                    // 30 and LastUseTime 100, at time 131 the gap is 31 > 30, so the copy is
                    // unloaded and its wrapper recycled; at 130 it stays.
                    if (resourceObject.ResItem.ExpireTime > 0 && (Time.realtimeSinceStartup - resourceObject.ResItem.LastUseTime) > resourceObject.ResItem.ExpireTime)
                    {
                        resourceObject.Unload();
                        dicList.RemoveAt(i);
                        m_ResourceObjectClassPool.Recycle(resourceObject);
                    }
                }
            }
        }

        /// <summary>
        /// 检查资源完整性
        /// </summary>
        public void CheckResourceInfomation()
        {
            // Reports live copies still handed out. A copy destroyed elsewhere is listed by its
            // path instead of its GameObject name.
            if (m_ResourceObjectCacheDict == null)
            {
                return;
            }
            Dictionary<int, ResourceObject>.Enumerator enumerator = m_ResourceObjectCacheDict.GetEnumerator();
            StringBuilder builder = new StringBuilder();
            while (enumerator.MoveNext())
            {
                ResourceObject resourceObject = enumerator.Current.Value;
                if (!resourceObject.IsPooled)
                {
                    builder.AppendLine(string.Format("实例化资源:{0}", resourceObject.CloneObject == null ? "资源已被销毁 " + resourceObject.Path : resourceObject.CloneObject.name));
                }
            }
            // The header is added only when something was found, so an empty builder selects the
            // no-leak message.
            if (builder.Length > 0)
            {
                builder.Insert(0, "存在没被回收的实例化资源\r\n");
                builder.AppendLine(string.Empty);
            }
            string result = builder.ToString();
            if (string.IsNullOrEmpty(result))
            {
                Debug.Log("未检查到存在资源泄漏");
            }
            else
            {
                Debug.Log("检查到资源泄漏：\r\n" + result);
            }
        }

    }
}
