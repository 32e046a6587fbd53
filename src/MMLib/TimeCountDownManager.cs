/*
 * Keeps a list of countdown entities and updates each one whenever OnUpdate is called; the same
 * file also defines a marker attribute that is allowed only on methods.
 */
using UnityEngine;
using System.Collections.Generic;
using MMLib;

namespace MMLib
{
    /// <summary>
    /// Button属性
    /// <para/>用于Unity序列化时反射成方法点
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class ButtonAttribute : System.Attribute
    {
        public ButtonAttribute() { }
    }

    /// <summary>
    /// 倒计时管理器
    /// </summary>
    public class TimeCountDownManager : MMSingleton<TimeCountDownManager>
    {
        // 监视剩余时间对象的池子
        public List<TimeCountDownEntity> _pool = new List<TimeCountDownEntity>();

        /// <summary>
        /// 加入监视池
        /// </summary>
        public void AddToPool(TimeCountDownEntity counter)
        {
            // Null is ignored, but duplicates are not; an entity added twice is updated twice per
            // OnUpdate.
            if (counter != null)
                _pool.Add(counter);
        }

        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        public bool ContainsCounter(TimeCountDownEntity counter)
        {
            return _pool.Contains(counter);
        }

        /// <summary>
        /// 移除池中对象
        /// </summary>
        /// <param name="entity"></param>
        public void RemoveFromPool(TimeCountDownEntity entity)
        {
            // Remove drops only the first occurrence of an entity added more than once.
            if (_pool.Contains(entity))
            {
                _pool.Remove(entity);
            }
        }

        public void OnUpdate()
        {
            // Count is read again on every iteration, so entities added during an Update call are
            // updated in the same pass.
            for (int i = 0; i < _pool.Count; ++i)
            {
                if (_pool[i] != null)
                {
                    _pool[i].Update();
                }
            }
        }

        public void Terminate()
        {
            _pool.Clear();
        }
    }
}
