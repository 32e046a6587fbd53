// Stand-in for ILRuntime (AppDomain, types, methods, adaptors, delegates, debug service): the hot-update assembly runs natively through System.Reflection instead of being interpreted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Intepreter;

namespace ILRuntime.CLR.Method
{
    public interface IMethod
    {
        string Name { get; }
        int ParameterCount { get; }
        bool IsStatic { get; }
        MethodInfo ReflectionMethodInfo { get; }
    }

    public class ILMethod : IMethod
    {
        public ILMethod(MethodInfo info) { ReflectionMethodInfo = info; }
        public MethodInfo ReflectionMethodInfo { get; private set; }
        public string Name { get { return ReflectionMethodInfo.Name; } }
        public int ParameterCount { get { return ReflectionMethodInfo.GetParameters().Length; } }
        public bool IsStatic { get { return ReflectionMethodInfo.IsStatic; } }
    }
}

namespace ILRuntime.CLR.TypeSystem
{
    public interface IType
    {
        string FullName { get; }
        string Name { get; }
        Type ReflectionType { get; }
        IMethod GetMethod(string name, int paramCount, bool declaredOnly = false);
    }

    public class ILType : IType
    {
        public ILType(Type type) { ReflectionType = type; }
        public Type ReflectionType { get; private set; }
        public string FullName { get { return ReflectionType.FullName; } }
        public string Name { get { return ReflectionType.Name; } }

        // Every method, public or not, static or instance, the type's own first, then its bases'.
        IMethod Find(string name, int paramCount, bool declaredOnly)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (Type t = ReflectionType; t != null; t = declaredOnly ? null : t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && (paramCount < 0 || m.GetParameters().Length == paramCount))
                    {
                        return new ILMethod(m);
                    }
                }
            }
            return null;
        }

        public IMethod GetMethod(string name, int paramCount, bool declaredOnly = false) { return Find(name, paramCount, declaredOnly); }

        public IMethod GetMethod(string name) { return Find(name, -1, false); }
    }
}

namespace ILRuntime.Runtime.Intepreter
{
    public class ILTypeInstance
    {
        public ILTypeInstance(ILType type, object nativeObject)
        {
            Type = type;
            NativeObject = nativeObject;
            CLRInstance = nativeObject;
        }

        public ILType Type { get; private set; }
        // The real object of the hot-update type.
        public object NativeObject { get; private set; }
        // What CLR code sees: the adaptor's object when a registered adaptor covers the type, else the real object.
        public object CLRInstance { get; set; }
    }
}

namespace ILRuntime.Runtime.Debugger
{
    public class DebugService
    {
        public int Port { get; private set; }

        /// <summary>
        /// The port is only recorded in this stub. ILRuntime opens a socket on it for its debugger
        /// to attach to.
        /// </summary>
        public void StartDebugService(int port) { Port = port; }
    }
}

namespace ILRuntime.Runtime.Enviorment
{
    public interface CrossBindingAdaptorType
    {
        ILTypeInstance ILInstance { get; }
    }

    public abstract class CrossBindingAdaptor
    {
        public abstract Type BaseCLRType { get; }
        public virtual Type[] BaseCLRTypes { get { return null; } }
        public abstract Type AdaptorType { get; }
        public abstract object CreateCLRInstance(AppDomain appdomain, ILTypeInstance instance);
    }

    public class DelegateManager
    {
        public readonly List<Type> Registered = new List<Type>();
        public readonly Dictionary<Type, Func<Delegate, Delegate>> Convertors = new Dictionary<Type, Func<Delegate, Delegate>>();

        void Add(Type t) { if (!Registered.Contains(t)) Registered.Add(t); }
        public void RegisterMethodDelegate<T1>() { Add(typeof(Action<T1>)); }
        public void RegisterMethodDelegate<T1, T2>() { Add(typeof(Action<T1, T2>)); }
        public void RegisterMethodDelegate<T1, T2, T3>() { Add(typeof(Action<T1, T2, T3>)); }
        public void RegisterMethodDelegate<T1, T2, T3, T4>() { Add(typeof(Action<T1, T2, T3, T4>)); }
        public void RegisterFunctionDelegate<TResult>() { Add(typeof(Func<TResult>)); }
        public void RegisterFunctionDelegate<T1, TResult>() { Add(typeof(Func<T1, TResult>)); }
        public void RegisterFunctionDelegate<T1, T2, TResult>() { Add(typeof(Func<T1, T2, TResult>)); }
        public void RegisterFunctionDelegate<T1, T2, T3, TResult>() { Add(typeof(Func<T1, T2, T3, TResult>)); }
        /// <summary>
        /// The convertor is only stored in this stub and nothing calls it. ILRuntime uses it to
        /// turn a script method's Action or Func into a delegate of type T.
        /// </summary>
        public void RegisterDelegateConvertor<T>(Func<Delegate, Delegate> action) { Convertors[typeof(T)] = action; }
    }

    public class AppDomain
    {
        public readonly Dictionary<string, IType> LoadedTypes = new Dictionary<string, IType>();
        public readonly Dictionary<Type, CrossBindingAdaptor> CrossBindingAdaptors = new Dictionary<Type, CrossBindingAdaptor>();
        public DelegateManager DelegateManager { get; private set; }
        public Debugger.DebugService DebugService { get; private set; }

        public AppDomain()
        {
            DelegateManager = new DelegateManager();
            DebugService = new Debugger.DebugService();
        }

        static byte[] ReadAll(Stream s)
        {
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        public void LoadAssembly(Stream stream)
        {
            AddTypes(Assembly.Load(ReadAll(stream)));
        }

        // The symbols go to the runtime with the image, so stack traces of hot-update code carry source lines.
        public void LoadAssembly(Stream stream, Stream symbol, Mono.Cecil.Cil.ISymbolReaderProvider symbolReader)
        {
            // The symbolReader argument is ignored here and the symbol stream goes straight to the
            // runtime, while ILRuntime reads the symbols through that provider.
            AddTypes(Assembly.Load(ReadAll(stream), ReadAll(symbol)));
        }

        void AddTypes(Assembly asm)
        {
            Type[] types;
            try
            {
                types = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            foreach (Type t in types)
            {
                if (t != null)
                {
                    LoadedTypes[t.FullName] = new ILType(t);
                }
            }
        }

        public void RegisterCrossBindingAdaptor(CrossBindingAdaptor adaptor)
        {
            if (adaptor.BaseCLRType != null)
            {
                CrossBindingAdaptors[adaptor.BaseCLRType] = adaptor;
            }
            if (adaptor.BaseCLRTypes != null)
            {
                foreach (Type t in adaptor.BaseCLRTypes)
                {
                    CrossBindingAdaptors[t] = adaptor;
                }
            }
        }

        public ILTypeInstance Instantiate(string type, object[] args = null)
        {
            IType t;
            if (!LoadedTypes.TryGetValue(type, out t))
            {
                return null;
            }
            object obj = Activator.CreateInstance(t.ReflectionType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
            var inst = new ILTypeInstance((ILType)t, obj);
            foreach (var kv in CrossBindingAdaptors)
            {
                if (Covers(kv.Key, t.ReflectionType))
                {
                    inst.CLRInstance = kv.Value.CreateCLRInstance(this, inst);
                    break;
                }
            }
            return inst;
        }

        bool IsScript(Type t)
        {
            IType it;
            return t.FullName != null && LoadedTypes.TryGetValue(t.FullName, out it) && it.ReflectionType == t;
        }

        // CLR code sees script types as ILTypeInstance, so a script IComparer<Item> stands for IComparer<ILTypeInstance>.
        bool Covers(Type baseType, Type script)
        {
            if (baseType.IsAssignableFrom(script))
            {
                return true;
            }
            foreach (Type i in script.GetInterfaces())
            {
                if (i.IsGenericType && baseType == i.GetGenericTypeDefinition().MakeGenericType(Array.ConvertAll(i.GetGenericArguments(), a => IsScript(a) ? typeof(ILTypeInstance) : a)))
                {
                    return true;
                }
            }
            return false;
        }

        public object Invoke(string type, string method, object instance, params object[] p)
        {
            IType t;
            if (!LoadedTypes.TryGetValue(type, out t))
            {
                return null;
            }
            IMethod m = t.GetMethod(method, p == null ? 0 : p.Length);
            return m == null ? null : Invoke(m, instance, p);
        }

        static object Native(object o)
        {
            var il = o as ILTypeInstance;
            if (il == null && o is CrossBindingAdaptorType)
            {
                il = ((CrossBindingAdaptorType)o).ILInstance;
            }
            return il == null ? o : il.NativeObject;
        }

        public object Invoke(IMethod m, object instance, params object[] p)
        {
            if (m == null)
            {
                return null;
            }
            MethodInfo info = m.ReflectionMethodInfo;
            ParameterInfo[] ps = info.GetParameters();
            var args = new object[ps.Length];
            for (int i = 0; p != null && i < p.Length && i < args.Length; i++)
            {
                // Script code gets its own objects, not their wrappers, unless only the wrapper fits the parameter.
                object n = Native(p[i]);
                args[i] = ps[i].ParameterType.IsInstanceOfType(n) || !ps[i].ParameterType.IsInstanceOfType(p[i]) ? n : p[i];
            }
            try
            {
                return info.Invoke(info.IsStatic ? null : Native(instance), args);
            }
            catch (TargetInvocationException e)
            {
                // The script's own exception is rethrown with its original stack trace, where
                // ILRuntime raises an ILRuntimeException for errors in interpreted code.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }
    }
}
