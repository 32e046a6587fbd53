/*
 * Provides a single ResourceLoad component on demand. One already in the scene is reused;
 * otherwise a new GameObject is created and kept across scene loads.
 */
using UnityEngine;

namespace BELVOLOR
{
    public class ResourceLoad : MonoBehaviour
    {
        private static ResourceLoad _instance;

        public static ResourceLoad Instance
        {
            get
            {
                // Unity's null check also treats a destroyed component as null, which triggers a
                // fresh lookup.
                if (_instance == null)
                {
                    _instance = Object.FindObjectOfType<ResourceLoad>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("_" + typeof(ResourceLoad).Name).AddComponent<ResourceLoad>();
                        Object.DontDestroyOnLoad(_instance);
                    }
                }
                return _instance;
            }
        }
    }
}
