/*
 * Lazily creates one T per thread on the first read of Instance, because the ThreadStatic field
 * gives each thread its own slot.
 */
using System;

namespace BELVOLOR
{
    public class MMThreadSingleton<T> where T : new()
    {
        [ThreadStaticAttribute]
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (MMThreadSingleton<T>._instance == null)
                    MMThreadSingleton<T>._instance = new T();

                return MMThreadSingleton<T>._instance;
            }
        }
    }
}
