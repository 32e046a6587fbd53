using UnityEngine;
using UnityEngine.UI;

namespace MMLib
{
    /// <summary>
    /// UI動畫資料內容
    /// </summary>
    [CreateAssetMenu]
    public class UIAnimationCurveObject : ScriptableObject
    {
        /// <summary>
        /// 實際資料
        /// </summary>
        [SerializeField]
        AnimationCurve _animationCurve;
        /// <summary>
        /// 時間
        /// </summary>
        [SerializeField]
        float _time;

        /// <summary>
        /// 實際資料
        /// </summary>
        public AnimationCurve AnimationCurve { get { return _animationCurve; } }

        /// <summary>
        /// 時間
        /// </summary>
        public float Time { get { return _time; } }
    }
}
