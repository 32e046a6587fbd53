/*
 * Lets an ILRuntime script type implement System.IComparable so host CLR code can compare its
 * instances. The outer class tells the runtime which interface is adapted and which wrapper class
 * to use, and CreateCLRInstance wraps each script instance in an Adaptor whose CompareTo forwards
 * back into the script.
 */
using System;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

public class Adapter_IComparable : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get
        {
            return typeof(System.IComparable);
        }
    }

    public override Type[] BaseCLRTypes
    {
        get
        {
            // Returns null, so no list of extra base types is given beside BaseCLRType.
            return null;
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

    public class Adaptor : System.IComparable, CrossBindingAdaptorType
    {
        public ILTypeInstance ILInstance { get { return _instance; } set { _instance = value; } }

        protected ILTypeInstance _instance;

        public Adaptor(ILRuntime.Runtime.Enviorment.AppDomain appdomain, ILTypeInstance instance)
        {
            _appdomain = appdomain;
            _instance = instance;
        }

        protected ILRuntime.Runtime.Enviorment.AppDomain _appdomain { get; set; }

        public int CompareTo(object obj)
        {
            // The method is looked up by name on every call, and obj is passed as its single
            // argument.
            IMethod m = _instance.Type.GetMethod("CompareTo");
            // The result is unboxed to int, so the script's CompareTo must return an int.
            return (int)_appdomain.Invoke(m, _instance, obj);

        }
    }
}
