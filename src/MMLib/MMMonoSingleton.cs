using UnityEngine;

namespace MMLib
{
    /// <summary>
    /// T must be the deriving class itself, so Instance returns the concrete component.
    /// </summary>
    public class MMMonoSingleton<T> : MonoBehaviour where T : MMMonoSingleton<T>
    {
        public static T Instance
        {
            get
            {
                //防止在OnDistory中GetInstance导致又重新创建对象
                if (isDestory)
                {
                    return null;
                }

                // An existing component in the scene is reused first. A new GameObject named "_"
                // plus the type name is created only when none exists; for a type Foo that is
                // "_Foo".
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        _instance = FindObjectOfType<T>();
                        if (_instance == null)
                        {
                            var singleton = new GameObject("_" + typeof(T).Name);
                            _instance = singleton.AddComponent<T>();
                            //继承该类的单例对象在切换场景后可以不被销毁
                            DontDestroyOnLoad(_instance);

                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Awake runs OnInit on every instance of T, including extra copies placed in scenes.
        /// </summary>
        private void Awake()
        {
            OnInit();
        }

        protected virtual void OnInit(){}

        protected virtual void OnDestroyBefore(){}

        public void OnDestroy()
        {
            OnDestroyBefore();

            // A scene-placed or duplicate copy that is not the instance leaves the singleton alone.
            if (!ReferenceEquals(_instance, this))
                return;

            //只销毁Monobehaviour对象，不销毁实例
            if (_instance != null)
                Destroy(_instance);

            // The flag is static and never reset, so after the instance of T is destroyed,
            // Instance returns null for the rest of the run.
            isDestory = true;

            _instance = null;
        }

        private static T _instance;

        private static object _lock = new object();

        private static bool isDestory = false;

    }
}
