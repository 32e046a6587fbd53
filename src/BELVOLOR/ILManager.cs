/*
 * Hosts the hot-update game code inside an ILRuntime interpreter. Initialize reads the assembly
 * bytes from a config asset and loads them into a new AppDomain. It then registers the adapters
 * and delegate bridges the script code needs, caches the no-argument Update, LateUpdate and
 * Terminate methods of DQ.GameMain, and finally invokes StartGame. The per-frame and shutdown
 * forwarders use the cached methods and stay idle until loading finishes, while the other entry
 * points look up their target by name on every call. Initialize must run first, because every
 * other member works through _appdomain, which is null until then.
 */
using System;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.CLR.TypeSystem;
using UnityEngine;
using System.IO;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Intepreter;
using System.Reflection;

using MMLib.UI;
using BELVOLOR.Network;
using UnityEngine.Events;
using DG.Tweening;
using MMLib;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace BELVOLOR
{
	public class ILManager : MMSingleton<ILManager>
	{
		/// <summary>
		/// Interpreter domain holding the loaded hot-update assembly; a new one is created on every
		/// Initialize call.
		/// </summary>
		private AppDomain _appdomain;
		//代码更新是否已经加载
		private bool _hotUpdateLoaded;
		/// <summary>
		/// Resolved from DQ.GameMain by name with zero parameters; a null entry makes the matching
		/// forwarder do nothing.
		/// </summary>
		private IMethod _HUProjectUpdate;
		private IMethod _HUProjectLateUpdate;
		private IMethod _HUProjectTerminate;

		public AppDomain Appdomain { get { return _appdomain; } }

		public void Initialize()
		{
			// Cleared first so that Update, LateUpdate and Terminate keep skipping their calls
			// until OnHotUpdateLoaded runs.
			_hotUpdateLoaded = false;
			_appdomain = new AppDomain();
			if (UnityEngine.Debug.isDebugBuild)
			{
				// The interpreter debug service is started only in debug builds, listening on the
				// port given here.
				_appdomain.DebugService.StartDebugService(56000);
			}

			UnityEngine.TextAsset tAsset = MMSingleton<ResourceManager>.Instance.LoadConfig("Assets/Contents/Code/HotUpdate.bytes");
			var bytes = tAsset.bytes;
			// The stream exists only for LoadAssembly and is disposed as soon as it returns.
			using (MemoryStream fs = new MemoryStream(bytes))
			{
				_appdomain.LoadAssembly(fs);
			}
			// Order matters: types appear in LoadedTypes only after LoadAssembly, and adapters and
			// delegate bridges must be registered before StartGame lets script code run.
			InitializeILRuntime();
			OnHotUpdateLoaded();
		}

		private void InitializeILRuntime()
		{
			/// 这里需要注册所有热更DLL中用到的跨域继承Adapter，否则不会生成正确的CrossBindingAdaptor
			// 由于跨域继承特殊性太多，自动生成无法实现完全无副作用生成，所以这里提供的Adapter并不会自动生成，需要开发者自行生成并把代码拷贝过来
			// 可以在ILRuntime源码中的Samples~\2.0文夹找到已经写好的Adapter
			_appdomain.RegisterCrossBindingAdaptor(new Adapt_IMessage());
			// Each adaptor lets script classes inherit or implement one host type, so host code
			// can hold script objects as that type.
			_appdomain.RegisterCrossBindingAdaptor(new CoroutineAdapter());
			_appdomain.RegisterCrossBindingAdaptor(new Adapter_LoopScrollBaseData());
			_appdomain.RegisterCrossBindingAdaptor(new Adapter_IComparable());
			_appdomain.RegisterCrossBindingAdaptor(new IComparerAdapter());

			//RegisterMethodDelegate注册方法 RegisterFunctionDelegate 注册带返回值的方法
			//RegisterDelegateConvertor注册转换器
			_appdomain.DelegateManager.RegisterMethodDelegate<Spine.TrackEntry>();
			// Pattern used throughout: RegisterMethodDelegate or RegisterFunctionDelegate declares
			// the generic Action or Func shape a script delegate travels as. The convertor then
			// wraps that Action or Func in the concrete delegate type a host API demands, here
			// Spine's TrackEntryDelegate.
			_appdomain.DelegateManager.RegisterDelegateConvertor<Spine.AnimationState.TrackEntryDelegate>((act) =>
			{
				return new Spine.AnimationState.TrackEntryDelegate((trackEntry) => { ((Action<Spine.TrackEntry>)act)(trackEntry); });
			});

			_appdomain.DelegateManager.RegisterMethodDelegate<System.Int32, System.Byte[]>();
			_appdomain.DelegateManager.RegisterMethodDelegate<System.String>();
			_appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.GameObject, UnityEngine.EventSystems.PointerEventData>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<MMLib.UI.UIEventListener.BasePointerDelegate>((act) =>
			{
				return new MMLib.UI.UIEventListener.BasePointerDelegate((UnityEngine.GameObject obj, UnityEngine.EventSystems.PointerEventData eventData) => { ((Action<UnityEngine.GameObject, UnityEngine.EventSystems.PointerEventData>)act)(obj, eventData); });
			});

			_appdomain.DelegateManager.RegisterMethodDelegate<ResourceItem, System.Object>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<ResLoadCallback>((act) =>
			{
				return new ResLoadCallback((resLoadItem, param) => { ((Action<ResourceItem, System.Object>)act)(resLoadItem, param); });
			});

			_appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Transform, UnityEngine.UI.LoopScrollBaseData[], System.Int32>();
			// Lets a script lambda returning bool over a script object be passed where a host
			// method takes Predicate<ILTypeInstance>, through this Func bridge and the convertor
			// below.
			_appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Boolean>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<System.Predicate<ILRuntime.Runtime.Intepreter.ILTypeInstance>>((act) =>
			{
				return new System.Predicate<ILRuntime.Runtime.Intepreter.ILTypeInstance>((obj) =>
				{
					return ((Func<ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Boolean>)act)(obj);
				});
			});
			_appdomain.DelegateManager.RegisterFunctionDelegate<Adapt_IMessage.Adaptor>();
			_appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Int32>();
			// Same for Comparison: a two-argument script lambda returning int can be passed where
			// a Comparison<ILTypeInstance> is expected.
			_appdomain.DelegateManager.RegisterDelegateConvertor<System.Comparison<ILRuntime.Runtime.Intepreter.ILTypeInstance>>((act) =>
			{
				return new System.Comparison<ILRuntime.Runtime.Intepreter.ILTypeInstance>((x, y) =>
				{
					return ((Func<ILRuntime.Runtime.Intepreter.ILTypeInstance, ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Int32>)act)(x, y);
				});
			});
			_appdomain.DelegateManager.RegisterMethodDelegate<System.Int32, System.Int32, System.Int32>();
			_appdomain.DelegateManager.RegisterFunctionDelegate<Adapter_IComparable.Adaptor, System.Boolean>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<System.Predicate<Adapter_IComparable.Adaptor>>((act) =>
			{
				return new System.Predicate<Adapter_IComparable.Adaptor>((obj) =>
				{
					return ((Func<Adapter_IComparable.Adaptor, System.Boolean>)act)(obj);
				});
			});

			_appdomain.DelegateManager.RegisterMethodDelegate<gcloud_voice.IGCloudVoice.GCloudVoiceCompleteCode>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<gcloud_voice.IGCloudVoice.ApplyMessageKeyCompleteHandler>((act) =>
			{
				return new gcloud_voice.IGCloudVoice.ApplyMessageKeyCompleteHandler((code) => { ((Action<gcloud_voice.IGCloudVoice.GCloudVoiceCompleteCode>)act)(code); });
			});

			_appdomain.DelegateManager.RegisterMethodDelegate<gcloud_voice.IGCloudVoice.GCloudVoiceCompleteCode, System.String, System.String>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<gcloud_voice.IGCloudVoice.UploadReccordFileCompleteHandler>((act) =>
			{
				return new gcloud_voice.IGCloudVoice.UploadReccordFileCompleteHandler((code, filepath, fileid) => { ((Action<gcloud_voice.IGCloudVoice.GCloudVoiceCompleteCode, System.String, System.String>)act)(code, filepath, fileid); });
			});

			// Reuses the three-argument method delegate registered for the upload handler, since
			// both handlers share the same parameter shape.
			_appdomain.DelegateManager.RegisterDelegateConvertor<gcloud_voice.IGCloudVoice.DownloadRecordFileCompleteHandler>((act) =>
			{
				return new gcloud_voice.IGCloudVoice.DownloadRecordFileCompleteHandler((code, filepath, fileid) => { ((Action<gcloud_voice.IGCloudVoice.GCloudVoiceCompleteCode, System.String, System.String>)act)(code, filepath, fileid); });
			});

			_appdomain.DelegateManager.RegisterMethodDelegate<gcloud_voice.IGCloudVoice.GCloudVoiceCompleteCode, System.String>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<gcloud_voice.IGCloudVoice.PlayRecordFilCompleteHandler>((act) =>
			{
				return new gcloud_voice.IGCloudVoice.PlayRecordFilCompleteHandler((code, filepath) => { ((Action<gcloud_voice.IGCloudVoice.GCloudVoiceCompleteCode, System.String>)act)(code, filepath); });
			});

			// A parameterless script lambda arrives as a plain Action and is wrapped as DOTween's
			// TweenCallback.
			_appdomain.DelegateManager.RegisterDelegateConvertor<DG.Tweening.TweenCallback>((act) =>
			{
				return new DG.Tweening.TweenCallback(() => { ((Action)act)(); });
			});

			//SROptions SRDebug
			_appdomain.DelegateManager.RegisterMethodDelegate<System.Boolean>();
			_appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<System.Boolean>>((act) =>
			{
				return new UnityEngine.Events.UnityAction<System.Boolean>((arg0) => { ((Action<System.Boolean>)act)(arg0); });
			});

			// Registers LitJson's redirections of its mapping calls in this domain.
			LitJson.JsonMapper.RegisterILRuntimeCLRRedirection(_appdomain);
			// Looks the type up by full name among the loaded types; the second argument of
			// GetMethod is the parameter count, so only overloads with no parameters match.
			IType tgm = _appdomain.LoadedTypes["DQ.GameMain"];
			_HUProjectUpdate = tgm.GetMethod("Update", 0);
			_HUProjectLateUpdate = tgm.GetMethod("LateUpdate", 0);
			_HUProjectTerminate = tgm.GetMethod("Terminate", 0);
		}

		/// <summary>
		/// Marks loading done before running StartGame, so the per-frame forwarders are already
		/// live when script code starts.
		/// </summary>
		void OnHotUpdateLoaded()
		{
			_hotUpdateLoaded = true;
			// Static call by name, with no instance and no arguments.
			_appdomain.Invoke("DQ.GameMain", "StartGame", null, null);

		}

		public void Update()
		{
			if (_hotUpdateLoaded && _HUProjectUpdate != null)
			{
				_appdomain.Invoke(_HUProjectUpdate, null, null);
			}
		}

		public void Terminate()
		{
			if (_hotUpdateLoaded && _HUProjectTerminate != null)
			{
				_appdomain.Invoke(_HUProjectTerminate, null, null);
			}
		}
		public void LateUpdate()
		{
			if (_hotUpdateLoaded && _HUProjectLateUpdate != null)
			{
				_appdomain.Invoke(_HUProjectLateUpdate, null, null);
			}
		}

		/// <summary>
		/// Unlike the per-frame calls, these are looked up by type and method name on each call and
		/// are not guarded by the loaded flag.
		/// </summary>
		public void LogicResetGame()
		{
			_appdomain.Invoke("DQ.GameMain", "ResetGame", null, null);
		}

		public void ReloadLoginScene()
		{
			_appdomain.Invoke("DQ.GameMain", "ReloadLoginScene", null, null);
		}

		public void Exit()
		{
			_appdomain.Invoke("DQ.GameMain", "Exit", null, null);
		}

		/// <summary>
		/// call when network reconnected
		/// </summary>
		public void UpdateServerTime()
		{
			// Targets DQ.CS2GSHandler rather than GameMain.
			_appdomain.Invoke("DQ.CS2GSHandler", "ReqServerTime", null, null);
		}
	}
}
