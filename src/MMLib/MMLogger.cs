/*
 * Routes log messages through per-channel switches to a list of listeners. The static helpers send
 * to the shared instance on a fixed channel; Log prefixes the channel name and forwards the text
 * to every listener. Until Init runs on the instance, the switches and listeners do not exist, and
 * every message and AddListener call is dropped. Init also adds the Unity console listener as the
 * first listener.
 */
using System.Collections.Generic;

namespace MMLib
{
    public class MMLogger : MMSingletonCreator<MMLogger>
    {
        /// <summary>
        /// NUM is a count, not a channel: it sizes the switch array and EnableChannel rejects it.
        /// </summary>
        public enum LOGCHANNEL
        {
            DEFAULT,    // 默认channel
            WARNING,    // 警告channel
            ERROR,      // 错误channel
            INFO,       // 信息channel
            SERVER,     // 服务器channel
            NUM
        }

        private bool[] _enabledChannel;

        private List<IMMLoggerListener> _listeners;

        public static void Log(string msg)
        {
            LogDefault(msg);
        }

        public static void LogDefault(string msg)
        {
            MMSingleton<MMLogger>.Instance.Log(msg, LOGCHANNEL.DEFAULT);
        }

        public static void LogWarning(string msg)
        {
            MMSingleton<MMLogger>.Instance.Log(msg, LOGCHANNEL.WARNING);
        }

        public static void LogError(string msg)
        {
            MMSingleton<MMLogger>.Instance.Log(msg, LOGCHANNEL.ERROR);
        }

        public static void LogInfo(string msg)
        {
            MMSingleton<MMLogger>.Instance.Log(msg, LOGCHANNEL.INFO);
        }

        public static void LogServer(string msg)
        {
            MMSingleton<MMLogger>.Instance.Log(msg, LOGCHANNEL.SERVER);
        }

        protected override void onInit()
        {
            // One switch per channel, all enabled at start.
            _enabledChannel = new bool[(int)LOGCHANNEL.NUM];
            for (int i = 0; i < _enabledChannel.Length; i++)
            {
                _enabledChannel[i] = true;
            }

            _listeners = new List<IMMLoggerListener>();
            _listeners.Add(new UnityLogListener());
        }

        /// <summary>
        /// Listeners added before Init are dropped, not queued.
        /// </summary>
        public void AddListener(IMMLoggerListener listener)
        {
            if (IsInited)
            {
                _listeners.Add(listener);
            }
        }

        public void EnableChannel(LOGCHANNEL channel, bool isEnabled)
        {
            if (!IsInited || channel == LOGCHANNEL.NUM)
            {
                return;
            }

            _enabledChannel[(int)channel] = isEnabled;
        }

        public void DisableAllChannel()
        {
            for (int i = 0; i < _enabledChannel.Length; i++)
            {
                _enabledChannel[i] = false;
            }
        }

        public void Log(string msg, LOGCHANNEL channel)
        {
            // IsInited is checked first so the switch array is not read before Init creates it.
            if (!IsInited || !_enabledChannel[(int)channel])
            {
                return;
            }

            // Example: Log("x", LOGCHANNEL.ERROR) sends "[ERROR]:x" to each listener.
            string message = string.Format("[{0}]:", channel.ToString()) + msg;
            foreach (var listener in _listeners)
            {
                listener.Log(message);
            }
        }
    }
}
