/*
 * Lets interpreted script types be used where CLR code needs an IComparer of ILTypeInstance. The
 * binding reports that interface as its base type and wraps each script instance in an Adaptor.
 * The Adaptor's Compare forwards both arguments to the script's two-parameter Compare method.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IComparerAdapter : ILRuntime.Runtime.Enviorment.CrossBindingAdaptor
{
    public override System.Type BaseCLRType
    {
        get
        {
            return typeof(System.Collections.Generic.IComparer<ILRuntime.Runtime.Intepreter.ILTypeInstance>);
        }
    }

    public override System.Type AdaptorType
    {
        get
        {
            return typeof(Adaptor);
        }
    }

    public override object CreateCLRInstance(ILRuntime.Runtime.Enviorment.AppDomain appdomain, ILRuntime.Runtime.Intepreter.ILTypeInstance instance)
    {
        return new Adaptor(appdomain, instance);
    }

    public class Adaptor : MyAdaptor, System.Collections.Generic.IComparer<ILRuntime.Runtime.Intepreter.ILTypeInstance>
    {
        /// <summary>
        /// In Invoke, index 0 refers to the first entry of this array, the two-parameter Compare.
        /// </summary>
        protected override AdaptHelper.AdaptMethod[] GetAdaptMethods()
        {
            return new AdaptHelper.AdaptMethod[]
            {
                new AdaptHelper.AdaptMethod()
                {
                    Name = "Compare",
                    ParamCount = 2,
                }
            };
        }

        public Adaptor(ILRuntime.Runtime.Enviorment.AppDomain appdomain, ILRuntime.Runtime.Intepreter.ILTypeInstance instance) : base(appdomain, instance)
        {
        }

        public int Compare(ILRuntime.Runtime.Intepreter.ILTypeInstance x, ILRuntime.Runtime.Intepreter.ILTypeInstance y)
        {
            // The script's result comes back as an object and is unboxed to int here.
            return (int)Invoke(0, new object[] { x, y });
        }
    }
}
