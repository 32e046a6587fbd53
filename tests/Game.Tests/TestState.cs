using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BELVOLOR;
using MMLib;

// The managers are static singletons: each test drops the ones it uses, and what ResourceManager
// and GameSettings cache statically, so it starts as a fresh process would.
static class TestState
{
    public const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    public static void ResetManagers(params Type[] managers)
    {
        foreach (Type t in managers)
        {
            typeof(MMSingleton<>).MakeGenericType(t).GetField("_instance", Any).SetValue(null, null);
        }
        foreach (FieldInfo f in typeof(ResourceManager).GetFields(Any).Where(f => f.Name.StartsWith("ms_")))
        {
            f.SetValue(null, null);
        }
        typeof(GameSettings).GetField("ms_Instance", Any).SetValue(null, null);
        ResourceItem.LoadFromAssetBundle = false;
    }
}

// A temporary root whose Assets and Persist folders are the dataPath and persistentDataPath until
// Dispose, which restores both variables and deletes the root.
sealed class TempPaths : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "gametests_" + Guid.NewGuid().ToString("N"));
    readonly string m_OldData = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
    readonly string m_OldPersist = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_PATH");

    public TempPaths()
    {
        Directory.CreateDirectory(Root + "/Assets/Resources");
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Root + "/Assets");
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_PATH", Root + "/Persist");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_OldData);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_PATH", m_OldPersist);
        Directory.Delete(Root, true);
    }
}

// MMLogger's lines, as a listener collects them.
class LogLines : List<string>, IMMLoggerListener
{
    public void Log(string message) { Add(message); }
}
