// Stand-in for the SG pool manager that LoopScrollRect's prefab source uses: pools of prefab copies over Resources.Load<GameObject> and Object.Instantiate.
using System.Collections.Generic;
using UnityEngine;

namespace SG
{
    public enum PoolInflationType
    {
        INCREMENT,
        DOUBLE,
    }

    public class SGResourceManager : MonoBehaviour
    {
        class Pool
        {
            public GameObject Prefab;
            public PoolInflationType Inflation;
            public int Size;
            public readonly Stack<GameObject> Free = new Stack<GameObject>();
        }

        static SGResourceManager s_Instance;
        readonly Dictionary<string, Pool> m_Pools = new Dictionary<string, Pool>();
        readonly Dictionary<GameObject, string> m_Owners = new Dictionary<GameObject, string>();

        public static SGResourceManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("SGResourceManager");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<SGResourceManager>();
                }
                return s_Instance;
            }
        }

        public void InitPool(string poolName, int size, PoolInflationType type = PoolInflationType.DOUBLE)
        {
            if (m_Pools.ContainsKey(poolName))
            {
                return;
            }
            var pool = new Pool { Prefab = Resources.Load<GameObject>(poolName), Inflation = type };
            m_Pools[poolName] = pool;
            Grow(poolName, pool, size);
        }

        void Grow(string poolName, Pool pool, int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameObject go = Instantiate(pool.Prefab);
                m_Owners[go] = poolName;
                Park(go);
                pool.Free.Push(go);
            }
            pool.Size += count;
        }

        void Park(GameObject go)
        {
            go.SetActive(false);
            go.transform.SetParent(transform, false);
        }

        // Null when the pool was never set up.
        public GameObject GetObjectFromPool(string poolName, bool autoActive = true)
        {
            Pool pool;
            if (!m_Pools.TryGetValue(poolName, out pool))
            {
                return null;
            }
            if (pool.Free.Count == 0)
            {
                Grow(poolName, pool, pool.Inflation == PoolInflationType.DOUBLE ? System.Math.Max(1, pool.Size) : 1);
            }
            GameObject go = pool.Free.Pop();
            if (autoActive)
            {
                go.SetActive(true);
            }
            return go;
        }

        public void ReturnObjectToPool(GameObject go)
        {
            string poolName;
            if (!m_Owners.TryGetValue(go, out poolName))
            {
                Destroy(go);
                return;
            }
            Park(go);
            m_Pools[poolName].Free.Push(go);
        }
    }
}
