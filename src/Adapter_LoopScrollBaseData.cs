/*
 * Lets an ILRuntime script class derive from LoopScrollBaseData so host scroll code can use it as
 * that base type. The outer class names the base type and wrapper class, CreateCLRInstance wraps
 * each script instance in an Adaptor, and the overridden GetSize calls the script's own GetSize
 * through the AppDomain.
 */
using System;
using UnityEngine.UI;
using ILRuntime.Runtime;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

public class Adapter_LoopScrollBaseData : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get
        {
            return typeof(LoopScrollBaseData);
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

    public class Adaptor: LoopScrollBaseData, CrossBindingAdaptorType
    {
        public ILTypeInstance ILInstance { get { return _instance; } set { _instance = value; } }

        protected ILTypeInstance _instance;

        public Adaptor(ILRuntime.Runtime.Enviorment.AppDomain appdomain, ILTypeInstance instance)
        {
            _appdomain = appdomain;
            _instance = instance;
        }

        protected ILRuntime.Runtime.Enviorment.AppDomain _appdomain { get; set; }

        public override float GetSize()
        {
            // GetSize is resolved by name on each call rather than cached.
            ILRuntime.CLR.Method.IMethod m = _instance.Type.GetMethod("GetSize");
            // Null is passed because GetSize takes no arguments; the cast unboxes, so the script
            // method must return a float.
            return (float)_appdomain.Invoke(m, _instance, null);

        }
    }
}
