// Stand-in for the LitJson plug-in as the game uses it (JsonMapper, JsonWriter): hands on to the LitJson 0.19.0 package, which the game assembly does not see.
extern alias LitJsonPackage;
using Pkg = LitJsonPackage::LitJson;

namespace LitJson
{
    public class JsonWriter
    {
        internal readonly Pkg.JsonWriter m_Writer = new Pkg.JsonWriter();

        public bool PrettyPrint { get { return m_Writer.PrettyPrint; } set { m_Writer.PrettyPrint = value; } }

        public override string ToString() { return m_Writer.ToString(); }
    }

    public static class JsonMapper
    {
        public static string ToJson(object obj) { return Pkg.JsonMapper.ToJson(obj); }

        public static void ToJson(object obj, JsonWriter writer) { Pkg.JsonMapper.ToJson(obj, writer.m_Writer); }

        public static T ToObject<T>(string json) { return Pkg.JsonMapper.ToObject<T>(json); }

        // Hot-update types are CLR types here, so the package maps them as it is: nothing to redirect.
        public static void RegisterILRuntimeCLRRedirection(ILRuntime.Runtime.Enviorment.AppDomain appdomain)
        {
        }
    }
}
