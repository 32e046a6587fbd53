/*
 * Base item data whose GetSize gives a width to the loop scroll rect, plus a source that hands out
 * and takes back item objects from an SG pool keyed by prefab name.
 */
using SG;
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class LoopScrollBaseData
    {
        public virtual float GetSize()
        {
            return 0;
        }
    }

    [Serializable]
    public class LoopScrollPrefabSource
    {
        public string prefabName;
        public string preferName;

        /// <summary>
        /// 顯示數量，預設為5
        /// </summary>
        public int poolSize = 5;

        bool inited = false;

        public virtual GameObject GetObject()
        {
            // The pool is created on the first GetObject, holding poolSize objects and growing by
            // doubling.
            if(!inited)
            {
                SGResourceManager.Instance.InitPool(prefabName, poolSize, PoolInflationType.DOUBLE);
                inited = true;
            }
  
            return SGResourceManager.Instance.GetObjectFromPool(prefabName);
        }

        public virtual void ReturnObject(Transform go)
        {
            SGResourceManager.Instance.ReturnObjectToPool(go.gameObject);
        }
    }
}
