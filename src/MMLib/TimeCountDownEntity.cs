using UnityEngine;

namespace MMLib
{
    /// <summary>
    /// Countdown in seconds that is not a MonoBehaviour, so it advances only when its owner calls
    /// Update each frame, and only while Start has activated it.
    /// </summary>
    public class TimeCountDownEntity
    {
        /// <summary>
        /// 單位：秒
        /// </summary>
        float _value;
        /// <summary>
        /// 當數值等於或小於零時，觸發事件
        /// </summary>
        System.Action _onFinished;
        /// <summary>
        /// 每秒觸發事件，參數分別為時分秒
        /// </summary>
        System.Action<int, int, int> _onSecond;
        /// <summary>
        /// 每分鐘觸發事件，參數分別為時分秒
        /// </summary>
        System.Action<int, int, int> _onMinute;
        /// <summary>
        /// 每小時觸發事件，參數分別為時分秒
        /// </summary>
        System.Action<int, int, int> _onHour;
        /// <summary>
        /// 是否開啟計數器
        /// </summary>
        bool _isActived;
        /// <summary>
        /// 上一輪的秒
        /// </summary>
        int _lastSecond;
        /// <summary>
        /// 上一輪的分
        /// </summary>
        int _lastMinute;
        /// <summary>
        /// 上一輪的時
        /// </summary>
        int _lastHour;
        /// <summary>
        /// 此輪的秒
        /// </summary>
        int _nowSecond;
        /// <summary>
        /// 此輪的分
        /// </summary>
        int _nowMinute;
        /// <summary>
        /// 此輪的時
        /// </summary>
        int _nowHour;

        public TimeCountDownEntity()
        {
        }

        /// <summary>
        /// 是否開啟計數器
        /// </summary>
        /// <returns></returns>
        public bool IsActive { get { return _isActived; } }

        /// <summary>
        /// 重置相關數值
        /// </summary>
        public void Reset()
        {
            // Only the value, callbacks and active flag are cleared; the last/now snapshots need
            // no reset because Update recomputes them before use.
            _value = 0f;
            _onFinished = null;
            _onSecond = null;
            _onMinute = null;
            _onHour = null;
            _isActived = false;
        }

        /// <summary>
        /// 開啟計數器
        /// </summary>
        public void Start()
        {
            this._isActived = true;
        }

        /// <summary>
        /// 關閉計數器
        /// </summary>
        public void Stop()
        {
            this._isActived = false;
        }

        /// <summary>
        /// 設置當前時間
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(float value)
        {
            _value = value;
        }

        /// <summary>
        /// 取得當前時間
        /// </summary>
        /// <returns></returns>
        public float GetValue()
        {
            return _value;
        }

        /// <summary>
        /// 設置時間結束時需要執行的委派事件
        /// 當數值等於或小於零時，觸發事件
        /// </summary>
        /// <param name="action"></param>
        public void SetOnFinished(System.Action action)
        {
            _onFinished = action;
        }

        /// <summary>
        /// 設置每秒觸發事件
        /// 每秒觸發事件，參數分別為時分秒
        /// </summary>
        /// <param name="action"></param>
        public void SetOnSecond(System.Action<int, int, int> action)
        {
            _onSecond = action;
        }

        /// <summary>
        /// 設置每分鐘觸發事件
        /// 每分鐘觸發事件，參數分別為時分秒
        /// </summary>
        /// <param name="action"></param>
        public void SetOnMinute(System.Action<int, int, int> action)
        {
            _onMinute = action;
        }

        /// <summary>
        /// 設置每小時觸發事件
        /// 每小時觸發事件，參數分別為時分秒
        /// </summary>
        /// <param name="action"></param>
        public void SetOnHour(System.Action<int, int, int> action)
        {
            _onHour = action;
        }

        public void Update()
        {
            if (!_isActived)
                return;

            var scale = 1.0f;
            #region 數值更新、判斷
            // Snapshot the truncated totals before subtracting, so a crossed boundary shows up as
            // a change after it. Example: 60.02 to 59.98 takes seconds from 60 to 59 and minutes
            // from 1 to 0, so both the second and minute callbacks fire.
            _lastSecond = (int)(this._value);
            _lastMinute = (int)(this._value / 60f);
            _lastHour = (int)(this._value / 3600f);

            // Time.deltaTime is scaled game time, so the countdown follows Time.timeScale.
            this._value -= Time.deltaTime * scale;
            // The counter deactivates here only when a finish callback is set, before that callback
            // runs, so a callback that sets a new value and calls Start restarts it.
            if (this._value <= 0f && _onFinished != null)
            {
                _isActived = false;
                _onFinished();
            }
            #endregion

            #region 每單位執行判斷
            // The callbacks get total hours, minutes and seconds, not clock fields. Example: 3725
            // s passes (1, 62, 3725). They still run in the frame the finish callback fires.
            _nowSecond = (int)(this._value);
            _nowMinute = (int)(this._value / 60f);
            _nowHour = (int)(this._value / 3600f);
            if (_nowSecond != _lastSecond && _onSecond != null)
                _onSecond(_nowHour, _nowMinute, _nowSecond);
            if (_nowMinute != _lastMinute && _onMinute != null)
                _onMinute(_nowHour, _nowMinute, _nowSecond);
            if (_nowHour != _lastHour && _onHour != null)
                _onHour(_nowHour, _nowMinute, _nowSecond);
            #endregion
        }
    }
}
