/*
 * Bridges script classes that implement protobuf's IMessage to host code. The adaptor is
 * registered for IMessage and wraps each script instance in an Adaptor. The Adaptor's four members
 * forward to the script's MergeFrom, WriteTo, CalculateSize and Descriptor getter by slot number
 * through MyAdaptor.Invoke, which finds each method by name and parameter count on its first use
 * and then caches it.
 */
using System;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace BELVOLOR.Network
{
    /// <summary>
    /// Lets script protobuf messages be sent and parsed by host code that expects an IMessage.
    /// </summary>
    public class Adapt_IMessage : CrossBindingAdaptor
    {
        public override Type BaseCLRType
        {
            get
            {
                return typeof(IMessage);
            }
        }

        public override Type[] BaseCLRTypes
        {
            get
            {
                // Null because the single base type is already given by BaseCLRType.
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

        public class Adaptor : MyAdaptor, IMessage
        {
            /// <summary>
            /// MyAdaptor's constructor reads the slot list from GetAdaptMethods and sizes its
            /// method cache to match.
            /// </summary>
            public Adaptor(AppDomain appdomain, ILTypeInstance instance) : base(appdomain, instance)
            {
            }

            /// <summary>
            /// Slots: 0 MergeFrom, 1 WriteTo, 2 CalculateSize, 3 Descriptor's getter.
            /// </summary>
            protected override AdaptHelper.AdaptMethod[] GetAdaptMethods()
            {
                return new AdaptHelper.AdaptMethod[]
                {
                    new AdaptHelper.AdaptMethod() { Name = "MergeFrom", ParamCount = 1 },
                    new AdaptHelper.AdaptMethod() { Name = "WriteTo", ParamCount = 1 },
                    new AdaptHelper.AdaptMethod() { Name = "CalculateSize", ParamCount = 0 },
                    new AdaptHelper.AdaptMethod() { Name = "get_Descriptor", ParamCount = 0 },
                };
            }

            public void MergeFrom(CodedInputStream input)
            {
                Invoke(0, input);
            }

            public void WriteTo(CodedOutputStream output)
            {
                Invoke(1, output);
            }

            public int CalculateSize()
            {
                // The script's result is unboxed to int, so the script method must return an int.
                return (int)Invoke(2);
            }

            public MessageDescriptor Descriptor
            {
                // Descriptor is a property, so its script getter is reached through the
                // get_Descriptor name in slot 3.
                get { return (MessageDescriptor)Invoke(3); }
            }
        }
    }
}
