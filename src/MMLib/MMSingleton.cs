/*
 * Lazy singleton holders: MMSingleton creates one T on first Instance access under a lock, and
 * MMSingletonCreator adds an explicit Init and Uninit pair that runs overridable hooks and tracks
 * IsInited.
 */
namespace MMLib
{
    /// <summary>
    /// 单例基类
    /// 需要继承该类，并且并且可以访问无参构造函数
    /// 在游戏运行过程中，该类的单例对象会被创建且不会被销毁
    /// </summary>
    public class MMSingleton<T> where T : new()
    {
        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    // Each closed generic type has its own instance and lock, so MMSingleton<A>
                    // and MMSingleton<B> never share an instance.
                    if (_instance == null)
                    { 
                        _instance = new T();          
                    }
                    return _instance;
                }
            }
        }

        private static T _instance;

        private static object _lock = new object();
    }

    public class MMSingletonCreator<T> : MMSingleton<T> where T : class, new()
    {
        protected bool IsInited
        {
            get; private set;
        }

        //if need Init, implemention onInit, not use Awake
        protected virtual void onInit()
        {
        }

        protected virtual void onUninit()
        {
        }

        // Use this for initialization
        public void Init()
        {
            // onInit runs before IsInited is set, so code inside the hook still sees IsInited as
            // false; calling Init again runs onInit again.
            onInit();
            IsInited = true;
        }

        public void Uninit()
        {
            onUninit();
            IsInited = false;
        }

    }
}
