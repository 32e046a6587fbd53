/*
 * Runs the hot-update code through plain .NET reflection instead of an interpreter. Initialize
 * loads the same assembly bytes with Assembly.Load, resolves DQ.GameMain's entry methods by name
 * and immediately calls StartGame. Each forwarder makes a static call and does nothing when its
 * method was not found.
 */
using System;
using System.Reflection;
using UnityEngine;
using MMLib;

namespace BELVOLOR
{
	public class ReflectionManager : MMSingleton<ReflectionManager>
	{
		private Assembly _huAssembly;
		public Assembly HuAssembly { get { return _huAssembly; } }

		private MethodInfo _start;
		private MethodInfo _update;
		private MethodInfo _lateUpdate;
		private MethodInfo _terminate;
		private MethodInfo _logicReset;
		private MethodInfo _reloadLoginScene;
		private MethodInfo _logout;

		public void Initialize()
		{
			TextAsset tAsset = MMSingleton<ResourceManager>.Instance.LoadConfig("Assets/Contents/Code/HotUpdate.bytes");
			byte[] result = tAsset.bytes;

			_huAssembly = Assembly.Load(result);
			Type mgr = _huAssembly.GetType("DQ.GameMain");

			// Type.GetMethod with a name alone returns null when the method is absent and throws
			// when the name is overloaded.
			_update = mgr.GetMethod("Update");
			_lateUpdate = mgr.GetMethod("LateUpdate");
			_terminate = mgr.GetMethod("Terminate");
			_start = mgr.GetMethod("StartGame");
			_logicReset = mgr.GetMethod("ResetGame");
			_reloadLoginScene = mgr.GetMethod("ReloadLoginScene");
			_logout = mgr.GetMethod("Exit");

			Start();
		}

		private void Start()
		{
			if (null != _start) _start.Invoke(null, null);
		}

		public void Update()
		{
			if (null != _update) _update.Invoke(null, null);
		}
		public void LateUpdate()
		{
			if (null != _lateUpdate) _lateUpdate.Invoke(null, null);
		}
		public void Terminate()
		{
			if (null != _terminate) _terminate.Invoke(null, null);
		}
		/// <summary>
		/// The param array is passed unchanged as the argument list and must match ResetGame's
		/// parameters.
		/// </summary>
		public void LogicResetGame(object[] param)
		{
			if (null != _logicReset) _logicReset.Invoke(null, param);
		}

        public void ReloadLoginScene()
        {
            if (null != _reloadLoginScene) _reloadLoginScene.Invoke(null, null);
        }

        public void Exit()
        {
            if (null != _logout) _logout.Invoke(null, null);
        }

        public void UpdateServerTime()
        {
            // Does nothing until Initialize has loaded the assembly; a missing type or method
            // still throws.
            if (null == _huAssembly) return;
            // Looked up on every call rather than cached.
            var mgr = _huAssembly.GetType("DQ.CS2GSHandler");
            MethodInfo methodInfo = mgr.GetMethod("ReqServerTime");
            methodInfo.Invoke(null, null);
        }
    }
}
