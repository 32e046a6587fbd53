/*
 * Boots a hot-update assembly and drives the static entry points of its MMGame.Sandbox.SandboxGame
 * type from Unity's lifecycle. Awake sets the singleton, initializes the shared managers, and then
 * LoadReflect loads HotUpdate.bytes with System.Reflection, resolves the entry methods and runs
 * the hot-update Awake at once. Start, Update and LateUpdate forward to the reflected methods when
 * they were found, and LateUpdate first ticks the resource, object and countdown managers. A
 * second path runs the same assembly plus its PDB in an ILRuntime AppDomain: LoadILRuntime loads
 * the code, InitializeILRuntime registers adaptors and delegate conversions and resolves the entry
 * IMethods, and OnHotUpdateLoaded calls the interpreted Awake.
 */
using System;
using System.IO;
using System.Reflection;
using Mono.Cecil.Pdb;
using UnityEngine;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Intepreter;
using BELVOLOR.Network;
using MMLib;
using Spine;
using AnimationState = Spine.AnimationState;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace BELVOLOR.Sandbox
{
    public class SandboxGameDriver : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake and null before it; if several instances exist, the last one to wake
        /// wins.
        /// </summary>
        public static SandboxGameDriver Instance;
        
        /// <summary>
        /// Created only by LoadILRuntime, so Appdomain returns null until that runs.
        /// </summary>
        private AppDomain _appdomain;
        private bool _hotUpdateLoaded;
        /// <summary>
        /// Resolved by InitializeILRuntime, which reads _appdomain.LoadedTypes and so must run
        /// after LoadILRuntime.
        /// </summary>
        private IMethod _HUProjectStart;
        private IMethod _HUProjectUpdate;
        private IMethod _HUProjectLateUpdate;
        private IMethod _HUProjectOnApplicationQuit;

        public AppDomain Appdomain
        {
            get { return _appdomain; }
        }
        
        public void Awake()
        {
            Instance = this;
            
            // The managers are initialized before LoadReflect because it reads the assembly
            // through ResourceManager.LoadConfig, and the hot-update Awake it triggers runs
            // straight away.
            MMLogger.Instance.Init();
            ResourceManager.Instance.Initialize();
            ObjectManager.Instance.Initialize();
            CoroutineManager.Instance.Initialize();
            
            LoadReflect();
        }

        private void LoadILRuntime()
        {
            _hotUpdateLoaded = false;
            _appdomain = new AppDomain();
            
            // Starts ILRuntime's debug service on port 56000 each time a domain is created.
            _appdomain.DebugService.StartDebugService(56000);

            var dllAssert = ResourceManager.Instance.LoadConfig("Assets/Contents/Code/HotUpdate.bytes");
            var dllPdbAssert = ResourceManager.Instance.LoadConfig("Assets/Contents/Code/HotUpdatePdb.bytes");
                
            byte[] assBytes = dllAssert.bytes;
            byte[] assPdbBytes = dllPdbAssert.bytes;

            // The PDB stream is loaded together with the assembly so PdbReaderProvider can read
            // its debug symbols; both streams are disposed when LoadAssembly returns.
            using (MemoryStream fs = new MemoryStream(assBytes))
            {
                using (MemoryStream p = new MemoryStream(assPdbBytes))
                {
                    _appdomain.LoadAssembly(fs, p, new PdbReaderProvider());
                }
            }
        }

        private void InitializeILRuntime()
        {
            // 跨域继承适配器
            _appdomain.RegisterCrossBindingAdaptor(new Adapt_IMessage());
            // Cross-binding adaptors let interpreted classes derive from or implement these host
            // types.
            _appdomain.RegisterCrossBindingAdaptor(new CoroutineAdapter());
            _appdomain.RegisterCrossBindingAdaptor(new Adapter_LoopScrollBaseData());
            _appdomain.RegisterCrossBindingAdaptor(new IComparerAdapter());
            
            // Each pair first registers the Action/Func signature the interpreter uses for a
            // lambda, then a convertor that wraps it in the host delegate type. For example, an
            // interpreted Spine completion handler becomes an Action<TrackEntry> and is then
            // wrapped as AnimationState.TrackEntryDelegate.
            _appdomain.DelegateManager.RegisterMethodDelegate<Spine.TrackEntry>();
            _appdomain.DelegateManager.RegisterDelegateConvertor<Spine.AnimationState.TrackEntryDelegate>((act) =>
            {
                return new AnimationState.TrackEntryDelegate((trackEntry) =>
                {
                        ((Action<Spine.TrackEntry>) act)(trackEntry);
                    });
            });
            
            _appdomain.DelegateManager.RegisterMethodDelegate<int, byte[]>();
            _appdomain.DelegateManager.RegisterMethodDelegate<string>();
            _appdomain.DelegateManager.RegisterMethodDelegate<GameObject,UnityEngine.EventSystems.PointerEventData>();
            _appdomain.DelegateManager.RegisterDelegateConvertor<MMLib.UI.UIEventListener.BasePointerDelegate>((act) =>
            {
                return new MMLib.UI.UIEventListener.BasePointerDelegate((obj, eventData) =>
                {
                    ((Action<GameObject,UnityEngine.EventSystems.PointerEventData>) act)(obj,eventData);
                });
            });
            
            _appdomain.DelegateManager.RegisterMethodDelegate<ResourceItem, object>();
            _appdomain.DelegateManager.RegisterDelegateConvertor<ResLoadCallback>((act) =>
            {
                return new ResLoadCallback((resourceItem, param1) =>
                {
                    ((Action<ResourceItem, object>)act)(resourceItem, param1);
                });
            });
            
            _appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Boolean>();
            // Lets interpreted lambdas be passed wherever a Predicate over interpreted instances
            // is expected.
            _appdomain.DelegateManager.RegisterDelegateConvertor<System.Predicate<ILRuntime.Runtime.Intepreter.ILTypeInstance>>((act) =>
            {
                return new System.Predicate<ILRuntime.Runtime.Intepreter.ILTypeInstance>((obj) =>
                {
                    return ((Func<ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Boolean>)act)(obj);
                });
            });
            
            _appdomain.DelegateManager.RegisterFunctionDelegate<Adapt_IMessage.Adaptor>();
            _appdomain.DelegateManager.RegisterFunctionDelegate<ILRuntime.Runtime.Intepreter.ILTypeInstance, ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Int32>();
            // Lets interpreted lambdas be passed wherever a Comparison over two interpreted
            // instances is expected.
            _appdomain.DelegateManager.RegisterDelegateConvertor<System.Comparison<ILRuntime.Runtime.Intepreter.ILTypeInstance>>((act) =>
            {
                return new System.Comparison<ILRuntime.Runtime.Intepreter.ILTypeInstance>((x, y) =>
                {
                    return ((Func<ILRuntime.Runtime.Intepreter.ILTypeInstance, ILRuntime.Runtime.Intepreter.ILTypeInstance, System.Int32>)act)(x, y);
                });
            });
            
            _appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.GameObject, object>();
            _appdomain.DelegateManager.RegisterDelegateConvertor<ResInstantiateCallback>((act) =>
            {
                return new ResInstantiateCallback((cloneObject, param1) =>
                {
                    ((Action<UnityEngine.GameObject, object>)act)(cloneObject, param1);
                });
            });

            _appdomain.DelegateManager.RegisterMethodDelegate<System.Int32>();
            _appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<System.Int32>>((act) =>
            {
                return new UnityEngine.Events.UnityAction<System.Int32>((arg0) => 
                {
                    ((Action<System.Int32>)act)(arg0);
                });
            });

            _appdomain.DelegateManager.RegisterMethodDelegate<System.Single>();
            _appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<System.Single>>((act) =>
            {
                return new UnityEngine.Events.UnityAction<System.Single>((arg0) =>
                {
                    ((Action<System.Single>)act)(arg0);
                });
            });

            LitJson.JsonMapper.RegisterILRuntimeCLRRedirection(_appdomain);

            // Looks up the entry type by its full name, then resolves each method by name with
            // zero parameters.
            var type = _appdomain.LoadedTypes["MMGame.Sandbox.SandboxGame"];
            
            _HUProjectStart = type.GetMethod("Start", 0, false);
            _HUProjectUpdate = type.GetMethod("Update", 0, false);
            _HUProjectLateUpdate = type.GetMethod("LateUpdate", 0, false);
            _HUProjectOnApplicationQuit = type.GetMethod("OnApplicationQuit", 0, false);
        }

        private void OnHotUpdateLoaded()
        {
            _hotUpdateLoaded = true;
            
            // A null instance and null arguments call the static, parameterless SandboxGame.Awake
            // through the interpreter.
            _appdomain.Invoke("MMGame.Sandbox.SandboxGame", "Awake", null, null);
        }

        #region UnityReflect

        private Assembly huAssembly;

        public Assembly HuAssembly
        {
            get { return huAssembly; }
        }

        private MethodInfo _start;
        private MethodInfo _update;
        private MethodInfo _lateUpdate;
        private MethodInfo _terminate;
        private MethodInfo _Awake;
        
        /// <summary>
        /// Assembly.Load reads the raw bytes, and Type.GetMethod(name) finds only public methods,
        /// returning null for any that are missing. The SandboxGame type and a public Awake must
        /// both exist, because type and _Awake are used without a null check.
        /// </summary>
        private void LoadReflect() 
        {
            var dllAssert = ResourceManager.Instance.LoadConfig("Assets/Contents/Code/HotUpdate.bytes");
                
            byte[] assBytes = dllAssert.bytes;
            huAssembly=Assembly.Load(assBytes);

            Type type = huAssembly.GetType("MMGame.Sandbox.SandboxGame");
            
            _update = type.GetMethod("Update");
            _lateUpdate = type.GetMethod("LateUpdate");
            _terminate = type.GetMethod("OnApplicationQuit");
            
            _start = type.GetMethod("Start");
            _Awake = type.GetMethod("Awake");
            
            // The target is null because the entry points are static; this runs during this
            // component's Awake.
            _Awake.Invoke(null,null);
        }
        
        private void Start()
        {
            // Unity calls Start after Awake, so the hot-update Start always follows its Awake.
            if(_start!=null)
            {
                _start.Invoke(null, null);
            }
        }
        
        public void Update()
        {
            if (_update != null)
            {
                _update.Invoke(null, null);
            }
        }
        
        public void LateUpdate()
        {
            // The managers are ticked every frame before the hot-update LateUpdate, so hot code
            // sees their state for the current frame.
            ResourceManager.Instance.OnUpdate();
            ObjectManager.Instance.OnUpdate();
            MMLib.TimeCountDownManager.Instance.OnUpdate();
            if (_lateUpdate != null)
            {
                _lateUpdate.Invoke(null, null);
            }
        }
        
        public void Terminate()
        {
            if (_terminate != null)
            {
                _terminate.Invoke(null, null);
            }
        }

        /// <summary>
        /// The managers are torn down first, so the hot-update OnApplicationQuit, reached through
        /// Terminate, runs after they have already terminated.
        /// </summary>
        public void OnApplicationQuit()
        {
            MMLogger.Instance.Uninit();
            ResourceManager.Instance.Terminate();
            ObjectManager.Instance.Terminate();
            CoroutineManager.Instance.Terminate();
            MMLib.TimeCountDownManager.Instance.Terminate();

            Terminate();
        }

        #endregion
    }
}
