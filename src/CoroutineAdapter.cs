/*
 * Wraps a script iterator so host code can enumerate it. The adaptor is registered for
 * IEnumerator<object>, IEnumerator and IDisposable, and each Adaptor forwards Current, MoveNext,
 * Reset and Dispose to the script's methods through the AppDomain. All four methods are looked up
 * together on the first member call and reused afterwards. Each member may be found under several
 * names, tried in a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

/// <summary>
/// Lets script iterator methods (coroutines) be run by StartCoroutine and other host code that
/// expects an IEnumerator.
/// </summary>
public class CoroutineAdapter : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get
        {
            // Null because this adaptor covers several interfaces, listed in BaseCLRTypes instead.
            return null;
        }
    }

    public override Type[] BaseCLRTypes
    {
        get
        {
            // The compiler's iterator classes implement all three.
            return new Type[] { typeof(IEnumerator<object>), typeof(IEnumerator), typeof(IDisposable) };
        }
    }

    public override Type AdaptorType
    {
        get
        {
            return typeof(Adaptor);
        }
    }

    public override object CreateCLRInstance(AppDomain appdomain, ILTypeInstance instance)
    {
        return new Adaptor(appdomain, instance);
    }

    public class Adaptor : IEnumerator<object>, IEnumerator, IDisposable, CrossBindingAdaptorType
    {
        private AppDomain m_AppDomain;
        private ILTypeInstance m_Instance;
        private IMethod m_CurrentMethod;
        private IMethod m_MoveNextMethod;
        private IMethod m_ResetMethod;
        private IMethod m_DisposeMethod;
        /// <summary>
        /// Set on the first look-up, so the search runs once per adaptor, and a method that was not
        /// found stays null.
        /// </summary>
        private bool m_Looked;

        public ILTypeInstance ILInstance { get { return m_Instance; } set { m_Instance = value; } }

        public Adaptor(AppDomain appdomain, ILTypeInstance instance)
        {
            m_AppDomain = appdomain;
            m_Instance = instance;
        }

        /// <summary>
        /// The compiler gives an iterator's interface members explicit names, so those are tried
        /// after the plain ones.
        /// </summary>
        private void LookUp()
        {
            if (m_Looked)
            {
                return;
            }
            m_Looked = true;
            // The plain name is tried first, then the generic interface's explicit name, then the
            // non-generic one.
            m_CurrentMethod = Find("get_Current", "System.Collections.Generic.IEnumerator<System.Object>.get_Current", "System.Collections.IEnumerator.get_Current");
            m_MoveNextMethod = Find("MoveNext", "System.Collections.IEnumerator.MoveNext");
            m_ResetMethod = Find("Reset", "System.Collections.IEnumerator.Reset");
            m_DisposeMethod = Find("Dispose", "System.IDisposable.Dispose");
        }

        private IMethod Find(params string[] names)
        {
            foreach (string name in names)
            {
                // The 0 asks for an overload with no parameters, as all four members take none.
                IMethod m = m_Instance.Type.GetMethod(name, 0);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        private object Call(IMethod m)
        {
            // Null arguments, since none of the forwarded methods take parameters.
            return m_AppDomain.Invoke(m, m_Instance, null);
        }

        public object Current
        {
            get
            {
                LookUp();
                // The script getter is invoked on every read, not cached.
                return Call(m_CurrentMethod);
            }
        }

        public bool MoveNext()
        {
            LookUp();
            // The script's return value is unboxed to bool.
            return (bool)Call(m_MoveNextMethod);
        }

        public void Reset()
        {
            LookUp();
            Call(m_ResetMethod);
        }

        public void Dispose()
        {
            LookUp();
            Call(m_DisposeMethod);
        }
    }
}
