/*
 * Loads a compiled assembly from a resource asset, creates an instance of a server manager type
 * inside it by reflection, and drives that instance from Unity's lifecycle. Start initializes
 * logging and the resource manager before loading, because the asset is read through that manager.
 */
using UnityEngine;
using System;
using System.Reflection;
using MMLib;

public class BattleServerEntry:MonoBehaviour
{
    public string IPAddress;
    public int Port;

    private Assembly _huAssembly;
    /// <summary>
    /// Methods are looked up once at startup so per-frame calls skip reflection lookup.
    /// </summary>
    private MethodInfo _methodUpdate;
    private MethodInfo _methodClose;
    private object _serverManager;

    void Start()
    {
        MMSingleton<MMLogger>.Instance.Init();
        MMSingleton<ResourceManager>.Instance.Initialize();
        StartBattleServer();
    }

    void Update()
    {
        // GetMethod returns null when the loaded type has no such method, so forwarding is skipped
        // rather than throwing.
        if (_methodUpdate != null && _serverManager != null)
        {
            _methodUpdate.Invoke(_serverManager, null);
        }
    }

    private void OnApplicationQuit()
    {
        if (_methodClose != null && _serverManager != null)
        {
            _methodClose.Invoke(_serverManager, null);
        }
    }

    private void StartBattleServer()
    {
        //HotUpdate.bytes路径
        string hotUpdatePath = "Assets/Contents/Code/HotUpdate.bytes";
        TextAsset asset = MMSingleton<ResourceManager>.Instance.LoadConfig(hotUpdatePath);
        byte[] dataBytes = asset.bytes;
        _huAssembly = Assembly.Load(dataBytes);
        Type serverType = _huAssembly.GetType("DQ.BattleServer.BattleServerManager");
        // Activator.CreateInstance needs a public parameterless constructor on the loaded type.
        _serverManager = Activator.CreateInstance(_huAssembly.GetType("DQ.BattleServer.BattleServerManager"));
        _methodUpdate = serverType.GetMethod("Update");

        _methodClose = serverType.GetMethod("Close");
        MethodInfo initializeMethod = serverType.GetMethod("Initialize");
        if (initializeMethod != null)
            initializeMethod.Invoke(_serverManager, null);
    }

    [Button]
    void StartServer()
    {
        // Depends on _huAssembly and _serverManager set in Start; arguments go as Port then
        // IPAddress.
        MethodInfo method = _huAssembly.GetType("DQ.BattleServer.BattleServerManager").GetMethod("StartServer");
        if (method != null)
            method.Invoke(_serverManager, new object[] { Port, IPAddress });
    }
}
