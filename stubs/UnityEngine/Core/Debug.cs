// Stand-in for Unity's Debug (log lines printed to the console), its ILogger/Logger, and the script attributes Unity's inspector reads.
using System;

namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        static readonly ILogger s_Logger = new Logger();
        public static ILogger logger { get { return s_Logger; } }
        /// <summary>
        /// This stub fixes the value at true. Unity's isDebugBuild is false in a non-development
        /// player build.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Print(string prefix, object message)
        {
            if (s_Logger.logEnabled)
            {
                Console.WriteLine(prefix + message);
            }
        }
        public static void Log(object message) { Print("", message); }
        public static void LogWarning(object message) { Print("Warning: ", message); }
        public static void LogError(object message) { Print("Error: ", message); }
        public static void LogException(Exception exception) { Print("Exception: ", exception); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}
