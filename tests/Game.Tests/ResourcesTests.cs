/*
 * Checks the resource layer. ResourceManager loads from bundles listed in a
 * BinaryFormatter-serialized ABConfig, or else from the Resources folder; the tests cover its
 * reference counts, unload types and async request order. AssetBundleManager's loaded-bundle table
 * is read by reflection, and ShaderManager's outline swaps and ObjectManager's pooling of
 * instantiated copies are also tested. Bundles are plain zips whose entry names are asset paths,
 * written under the Resources, streaming or persistent contents roots. Start initialises
 * ResourceManager, and also ObjectManager and a pump object when copies are needed, and
 * Engine.Step then drives frames. The constructor and Dispose reset the same four manager
 * singletons and the engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using BELVOLOR;
using ICSharpCode.SharpZipLib.Zip;
using MMLib;
using UnityEngine;
using Xunit;

/// <summary>
/// A serializable subclass of ABConfig; written as the Resources config, it is not used, and
/// loading falls back to the plain Resources asset.
/// </summary>
[Serializable]
public class ForeignConfig : ABConfig { }

public class ResourcesTests : IDisposable
{
    /// <summary>
    /// This prefab has no bundle entry, so it loads from Resources/Fx.prefab by its file name.
    /// </summary>
    const string Fx = "Assets/Contents/Fx/Fx.prefab";
    const string SV = "Assets/Contents/Shaders/ShaderVariants.shadervariants";
    /// <summary>
    /// Binding flags used to read and write private manager fields by reflection.
    /// </summary>
    const BindingFlags Any = TestState.Any;
    readonly TempPaths m_Paths = new TempPaths();
    readonly string m_Root;
    readonly LogLines m_Logs = new LogLines();

    // Pumps the managers as the game root's Update does.
    class Pump : MonoBehaviour
    {
        void Update()
        {
            ResourceManager.Instance.OnUpdate();
            ObjectManager.Instance.OnUpdate();
        }
    }

    /// <summary>
    /// A capture framerate of 10 gives a fixed game-time step per frame; Time-based tests lower it
    /// to 1.
    /// </summary>
    public ResourcesTests()
    {
        m_Root = m_Paths.Root;
        Fresh();
        Engine.Reset();
        Time.captureFramerate = 10;
        MMSingleton<MMLogger>.Instance.Init();
        MMSingleton<MMLogger>.Instance.AddListener(m_Logs);
    }

    public void Dispose()
    {
        // ObjectManager is terminated before ResourceManager, and both before Fresh resets the
        // singletons.
        ObjectManager.Instance.Terminate();
        ResourceManager.Instance.Terminate();
        Engine.Reset();
        Fresh();
        MMSingleton<MMLogger>.Instance.Uninit();
        m_Paths.Dispose();
    }

    static void Fresh()
    {
        TestState.ResetManagers(typeof(ResourceManager), typeof(AssetBundleManager), typeof(ShaderManager), typeof(ObjectManager));
    }

    string Res { get { return m_Root + "/Assets/Resources"; } }
    string App { get { return m_Root + "/Assets/StreamingAssets/Contents"; } }
    /// <summary>
    /// Three content roots: Resources, the app's streaming contents and the persistent download
    /// contents. The config test shows a Download config wins over the App one, and a bundle in
    /// Download/Bundles replaces the App copy with the same name.
    /// </summary>
    string Download { get { return m_Root + "/Persist/Contents"; } }
    static ResourceManager RM { get { return ResourceManager.Instance; } }
    static ObjectManager OM { get { return ObjectManager.Instance; } }

    static void Write(string file, byte[] bytes)
    {
        // Creates missing parent folders, because File.WriteAllBytes does not create them.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
    }

    static void Write(string file, string text) { Write(file, Encoding.UTF8.GetBytes(text)); }

    // A bundle: a zip whose entry names are asset paths, given as path/content pairs.
    static void Bundle(string file, params string[] entries)
    {
        // ZipOutputStream closes the MemoryStream when disposed; ToArray still returns the bytes
        // of a closed MemoryStream, including the central directory written on disposal.
        MemoryStream ms = new MemoryStream();
        using (ZipOutputStream zip = new ZipOutputStream(ms))
        {
            // Entries come in path/content pairs, so the index steps by 2 and the count must be
            // even.
            for (int i = 0; i < entries.Length; i += 2)
            {
                zip.PutNextEntry(new ZipEntry(entries[i]));
                byte[] b = Encoding.UTF8.GetBytes(entries[i + 1]);
                zip.Write(b, 0, b.Length);
            }
        }
        Write(file, ms.ToArray());
    }

    // Entries "assetPath|bundle[|dep1,dep2]".
    static void Config(string file, params string[] entries)
    {
        ABConfig config = new ABConfig();
        foreach (string e in entries)
        {
            string[] p = e.Split('|');
            // Fields after the bundle name are split on commas into the dependency list.
            // "Hero|hero.ab|common.ab" gives bundle hero.ab with dependency common.ab, and with no
            // third field the list is empty.
            config.ABConfigList.Add(new ABConfigEntity { strAssetPath = p[0], strBundleName = p[1], BundleDepList = p.Skip(2).SelectMany(d => d.Split(',')).ToList() });
        }
        Serialize(file, config);
    }

    static void Serialize(string file, object o)
    {
        MemoryStream ms = new MemoryStream();
        new BinaryFormatter().Serialize(ms, o);
        Write(file, ms.ToArray());
    }

    static Dictionary<string, AssetBundleItem> Bundles()
    {
        // Reads AssetBundleManager's private table of loaded bundles, keyed by bundle name.
        return (Dictionary<string, AssetBundleItem>)typeof(AssetBundleManager).GetField("m_LoadedBundleItemDict", Any).GetValue(AssetBundleManager.Instance);
    }

    static int Refs(string bundle)
    {
        // A bundle that is not loaded counts as 0 references instead of throwing.
        return Bundles().ContainsKey(bundle) ? Bundles()[bundle].ReferenceCount : 0;
    }

    static string Text(string path)
    {
        // Each call takes a reference on the item through LoadResource.
        return ((TextAsset)RM.LoadResource<TextAsset>(path).RawObj).text;
    }

    static string Console(Action action)
    {
        // Swaps Console.Out for a StringWriter to capture the managers' reports, and restores the
        // old writer even if the action throws.
        TextWriter old = System.Console.Out, w = new StringWriter();
        System.Console.SetOut(w);
        try { action(); } finally { System.Console.SetOut(old); }
        return w.ToString();
    }

    static void Start(bool objects = false)
    {
        RM.Initialize();
        if (objects)
        {
            OM.Initialize();
            new GameObject("Pump").AddComponent<Pump>();
        }
    }

    [Fact]
    public void ClassObjectPool_Spawn_RecyclePastMax_Preload()
    {
        ClassObjectPool<ResourceObject> pool = new ClassObjectPool<ResourceObject>(2);
        Assert.Null(pool.Spawn(false));
        Assert.Equal(0, pool.NoRecycleCount);
        // With a maximum of 2, three spawns leave 3 objects out. Recycling a and b fills the pool,
        // and c is refused for exceeding the maximum. Null is refused too, yet the out count still
        // falls to 0.
        ResourceObject a = pool.Spawn(), b = pool.Spawn(true), c = pool.Spawn();
        Assert.Equal(3, pool.NoRecycleCount);
        Assert.True(pool.Recycle(a));
        Assert.True(pool.Recycle(b));
        Assert.False(pool.Recycle(c));
        Assert.False(pool.Recycle(null));
        Assert.Equal(0, pool.NoRecycleCount);
        // Pooled objects come back last in, first out, b before a, and each pooled spawn counts as
        // out again.
        Assert.Same(b, pool.Spawn(false));
        Assert.Same(a, pool.Spawn(false));
        Assert.Null(pool.Spawn(false));
        // Preload refills the empty pool to its maximum of 2, so two more spawns succeed and the
        // third returns null; the 2 earlier spawns plus these 2 give 4 out.
        pool.Preload();
        Assert.NotNull(pool.Spawn(false));
        Assert.NotNull(pool.Spawn(false));
        Assert.Null(pool.Spawn(false));
        Assert.Equal(4, pool.NoRecycleCount);
    }

    [Fact]
    public void Load_FromBundleWithDeps_ElseResources()
    {
        const string Hero = "Assets/Contents/Prefab/Hero.prefab", Tree = "Assets/Contents/Prefab/Tree.prefab", Cfg = "Assets/Contents/Code/Cfg.bytes";
        Bundle(App + "/Bundles/hero.ab", Hero, "Hero Delay\nHero/Body");
        Bundle(App + "/Bundles/tree.ab", Tree, "Tree");
        Bundle(App + "/Bundles/cfg.ab", Cfg, "from bundle");
        Bundle(App + "/Bundles/common.ab", "Assets/Contents/Common.txt", "c");
        Config(App + "/AssetBundleConfig.bytes", Hero + "|hero.ab|common.ab", Tree + "|tree.ab|common.ab", Cfg + "|cfg.ab");
        Write(Res + "/Note.txt", "from resources");
        Start();

        // Two loads of Hero return the same item with two references, while hero.ab and common.ab
        // each hold one. A bundle reference is taken once per item, not once per load, and Tree's
        // load adds a second reference to the shared common.ab.
        ResourceItem hero = RM.LoadResource<GameObject>(Hero);
        Assert.NotNull(((GameObject)hero.RawObj).transform.Find("Body"));
        Assert.Same(hero, RM.LoadResource<GameObject>(Hero));
        Assert.Equal(2, hero.ReferenceCount);
        Assert.Equal(1, Refs("hero.ab"));
        Assert.Equal(1, Refs("common.ab"));
        RM.LoadResource<GameObject>(Tree);
        Assert.Equal(2, Refs("common.ab"));

        // Without a bundle entry, only the path's file name is looked up in Resources, so
        // Assets/Contents/Config/Note.txt is served from Resources/Note.txt.
        Assert.Equal("from resources", RM.Load<TextAsset>("Assets/Contents/Config/Note.txt").text);

        // A missing asset still yields a pooled item with no object and one reference, and an
        // error naming the path is logged.
        ResourceItem missing = RM.LoadResource<TextAsset>("Assets/Contents/None.txt");
        Assert.Null(missing.RawObj);
        Assert.Same(missing, RM.GetResourceItemFromPool("Assets/Contents/None.txt"));
        Assert.Equal(1, missing.ReferenceCount);
        Assert.Contains(m_Logs, l => l.StartsWith("[ERROR]") && l.Contains("Assets/Contents/None.txt"));

        // Loaded type: the reference and the bundle go back at once; the asset stays usable.
        Assert.Equal("from bundle", RM.LoadConfig(Cfg).text);
        Assert.Null(RM.GetResourceItemFromPool(Cfg));
        Assert.False(Bundles().ContainsKey("cfg.ab"));
    }

    [Fact]
    public void LoadAsync_ByPrior_OneAtATime_Joins_CachedAtOnce()
    {
        Write(Res + "/A.txt", "a");
        Write(Res + "/B.txt", "b");
        Write(Res + "/C.txt", "c");
        Start();
        List<string> calls = new List<string>();
        Dictionary<string, int> frames = new Dictionary<string, int>();
        ResLoadCallback cb = (item, p) => { calls.Add((string)p + "=" + ((TextAsset)item.RawObj).text); frames[(string)p] = Engine.FrameCount; };
        // B is requested at High priority, so it loads before the Low request for A. The second,
        // High request for A joins the pending one, so a1 and a2 fire in the same frame, a1 first,
        // and A ends with two references.
        RM.LoadResourceAsync("x/A.txt", typeof(TextAsset), ELoadRequestPrior.Low, cb, "a1");
        RM.LoadResourceAsync("x/B.txt", typeof(TextAsset), ELoadRequestPrior.High, cb, "b1");
        RM.LoadResourceAsync("x/A.txt", typeof(TextAsset), ELoadRequestPrior.High, cb, "a2");
        Assert.Empty(calls);
        Engine.Step(20);
        Assert.Equal(new[] { "b1=b", "a1=a", "a2=a" }, calls);
        Assert.True(frames["b1"] < frames["a1"]);
        Assert.Equal(frames["a1"], frames["a2"]);
        ResourceItem a = RM.GetResourceItemFromPool("x/A.txt");
        Assert.Equal(2, a.ReferenceCount);

        // A cached item calls back immediately inside LoadResourceAsync and adds a third
        // reference, without waiting for a frame.
        RM.LoadResourceAsync("x/A.txt", typeof(TextAsset), ELoadRequestPrior.Low, cb, "a3");
        Assert.Equal("a3=a", calls.Last());
        Assert.Equal(3, a.ReferenceCount);

        // A cleared request is dropped and a new one loads; after a restart one loader runs.
        RM.LoadResourceAsync("x/C.txt", typeof(TextAsset), ELoadRequestPrior.High, cb, "dropped");
        // ClearupAsyncRequest drops the pending "dropped" request, so only c1 is called back for
        // C.
        RM.ClearupAsyncRequest();
        RM.LoadResourceAsync("x/C.txt", typeof(TextAsset), ELoadRequestPrior.High, cb, "c1");
        Engine.Step(20);
        // Terminate clears the item's object. After Initialize, B and C load in separate frames in
        // request order. Skip(4) passes over b1, a1, a2 and a3.
        RM.Terminate();
        Assert.Null(a.RawObj);
        RM.Initialize();
        RM.LoadResourceAsync("x/B.txt", typeof(TextAsset), ELoadRequestPrior.High, cb, "b2");
        RM.LoadResourceAsync("x/C.txt", typeof(TextAsset), ELoadRequestPrior.High, cb, "c2");
        Engine.Step(20);
        Assert.Equal(new[] { "c1=c", "b2=b", "c2=c" }, calls.Skip(4));
        Assert.True(frames["b2"] < frames["c2"]);
    }

    [Fact]
    public void LoadAsync_ReleaseInCallback_SyncLoadMeanwhile_AfterTerminate()
    {
        Write(Res + "/A.txt", "a");
        Write(Res + "/B.txt", "b");
        Start();
        ResLoadCallback release = (item, p) => RM.ReleaseResource(item);
        // The reference is taken before the callback runs, cached or freshly loaded.
        ResourceItem b = RM.LoadResource<TextAsset>("x/B.txt", EUnloadResType.Loaded);
        // B is cached, so its releasing callback runs at once. That takes and then gives back one
        // reference, leaving the synchronous load's single reference and the object.
        RM.LoadResourceAsync("x/B.txt", typeof(TextAsset), ELoadRequestPrior.High, release, null, EUnloadResType.Loaded);
        Assert.Equal(1, b.ReferenceCount);
        Assert.NotNull(b.RawObj);
        // A, loaded fresh and released in its callback, drops to zero and, being Loaded-typed,
        // leaves the pool.
        RM.LoadResourceAsync("x/A.txt", typeof(TextAsset), ELoadRequestPrior.High, release, null, EUnloadResType.Loaded);
        Engine.Step(20);
        Assert.Null(RM.GetResourceItemFromPool("x/A.txt"));

        // A synchronous load while the request waits: the callback gets the cached item.
        ResourceItem got = null;
        RM.LoadResourceAsync("x/A.txt", typeof(TextAsset), ELoadRequestPrior.High, (item, p) => got = item, null, EUnloadResType.Loaded);
        // The synchronous load caches A before the queued request runs, so the callback gets that
        // same item, and each load adds one reference, making two.
        ResourceItem a = RM.LoadResource<TextAsset>("x/A.txt", EUnloadResType.Loaded);
        Engine.Step(20);
        Assert.Same(a, got);
        Assert.Equal(2, a.ReferenceCount);

        RM.Terminate();
        // After Terminate, ReInitialize lets a default-typed async load of A succeed again.
        RM.ReInitialize();
        RM.LoadResourceAsync("x/A.txt", typeof(TextAsset), ELoadRequestPrior.High, (item, p) => got = item);
        Engine.Step(20);
        Assert.Equal("a", ((TextAsset)got.RawObj).text);
    }

    [Fact]
    public void Release_LoadedAtZero_AnyStateStays_TimeExpires()
    {
        const string A = "Assets/Contents/A.txt", B = "Assets/Contents/B.txt";
        Bundle(App + "/Bundles/a.ab", A, "a");
        Bundle(App + "/Bundles/b.ab", B, "b");
        Bundle(App + "/Bundles/dep.ab", "Assets/Contents/D.txt", "d");
        Config(App + "/AssetBundleConfig.bytes", A + "|a.ab|dep.ab", B + "|b.ab|dep.ab");
        Write(Res + "/T.txt", "t");
        Start(true);
        // At one frame per second, a Time-typed item lingers for 59 frames after release and goes
        // on the 60th, even with a 0.01 s time and the 30 ms sleep.
        Time.captureFramerate = 1;

        // A is loaded twice, so it holds two references. Releasing by item keeps the object;
        // releasing by path brings it to zero, and because it is Loaded-typed, the item and a.ab
        // unload. dep.ab keeps the one reference B still holds.
        ResourceItem a = RM.LoadResource<TextAsset>(A, EUnloadResType.Loaded);
        RM.LoadResource<TextAsset>(A, EUnloadResType.Loaded);
        ResourceItem b = RM.LoadResource<TextAsset>(B, EUnloadResType.AnyState);
        ResourceItem t = RM.LoadResource<TextAsset>("x/T.txt", EUnloadResType.Time, 0.01f);
        AssetBundle bundleA = a.BundleItem.Bundle;
        RM.ReleaseResource(a);
        Assert.NotNull(a.RawObj);
        RM.ReleaseResource(A);
        Assert.Null(a.RawObj);
        Assert.Null(RM.GetResourceItemFromPool(A));
        Assert.False(Bundles().ContainsKey("a.ab"));
        Assert.True(bundleA == null);
        Assert.Equal(1, Refs("dep.ab"));

        // Releasing by the raw object also works; the AnyState B stays pooled, with its object, at
        // zero references.
        RM.ReleaseResource(b.RawObj);
        RM.ReleaseResource(t.RawObj);
        Assert.Equal(0, b.ReferenceCount);
        Thread.Sleep(30);
        Engine.Step(59);
        Assert.Same(t, RM.GetResourceItemFromPool("x/T.txt"));
        Engine.Step();
        Assert.Null(RM.GetResourceItemFromPool("x/T.txt"));
        Assert.Null(t.RawObj);
        Assert.Same(b, RM.GetResourceItemFromPool(B));
        Assert.NotNull(b.RawObj);

        // ResourceObject as ObjectManager uses it: Reset forgets, Unload releases once and destroys.
        GameObject go = new GameObject("Copy");
        // Setting ResItem through a load takes a reference. After Reset, b still holds 1, while
        // the copy survives and the object's path and clone are cleared.
        ResourceObject ro = new ResourceObject { Path = B, CloneObject = go, ResItem = RM.LoadResource<TextAsset>(B, EUnloadResType.AnyState) };
        ro.Reset();
        Assert.Equal(1, b.ReferenceCount);
        Assert.True(go != null && ro.CloneObject == null && ro.Path == "");
        ro.CloneObject = go;
        ro.ResItem = b;
        // Unload gives back the reference and destroys the copy; Unity finishes a Destroy at the
        // end of the frame, hence the Step before checking.
        ro.Unload();
        Engine.Step();
        Assert.Equal(0, b.ReferenceCount);
        Assert.True(go == null);
    }

    [Fact]
    public void BundleConfig_Sources_Binder_Duplicates_Unload()
    {
        const string One = "Assets/Contents/One.txt";
        Write(Res + "/One.txt", "plain");
        Bundle(App + "/Bundles/one.ab", One, "app one");
        Bundle(App + "/Bundles/two.ab", One, "app two");
        Bundle(App + "/Bundles/three.ab", One, "res three");
        Bundle(Download + "/Bundles/one.ab", One, "downloaded one");
        Config(Res + "/Config/AssetBundleConfig.bytes", One + "|three.ab");
        Start();
        // With only the Resources config present, One is read from three.ab, not from
        // Resources/One.txt.
        Assert.Equal("res three", Text(One));

        ForeignConfig foreign = new ForeignConfig();
        foreign.ABConfigList.Add(new ABConfigEntity { strAssetPath = One, strBundleName = "one.ab" });
        // Once the Resources config holds a ForeignConfig, it is not used after UnloadUnusedAssets
        // and ReInitialize, and One falls back to the plain Resources text.
        Serialize(Res + "/Config/AssetBundleConfig.bytes", foreign);
        Resources.UnloadUnusedAssets();
        RM.ReInitialize();
        Assert.Equal("plain", Text(One));

        Config(App + "/AssetBundleConfig.bytes", One + "|two.ab");
        RM.ReInitialize();
        Assert.Equal("app two", Text(One));
        AssetBundle two = Bundles()["two.ab"].Bundle;

        // The Download config lists One twice; the first entry, one.ab, wins and is read from
        // Download/Bundles. Reinitialising unloads the two.ab loaded before.
        Config(Download + "/AssetBundleConfig.bytes", One + "|one.ab", One + "|two.ab");
        RM.ReInitialize();
        Assert.True(two == null);
        Assert.Equal("downloaded one", Text(One));

        AssetBundle one = Bundles()["one.ab"].Bundle;
        // Terminate unloads every loaded bundle, empties the table and marks AssetBundleManager as
        // not initialised.
        RM.Terminate();
        Assert.True(one == null);
        Assert.Empty(Bundles());
        Assert.False(AssetBundleManager.Instance.IsInitialize);
    }

    [Fact]
    public void WWWLoads_StreamingAssetsContents_NullOnError()
    {
        Write(App + "/GameSettings.txt", "ip=127.0.0.1");
        // The synchronous loads read from the app's streaming contents by file name and return
        // null for a missing file.
        Assert.Equal("ip=127.0.0.1", RM.LoadTextWWWSync("GameSettings.txt"));
        Assert.Equal(Encoding.UTF8.GetBytes("ip=127.0.0.1"), RM.LoadBytesWWWSync("GameSettings.txt"));
        Assert.Null(RM.LoadTextWWWSync("None.txt"));
        Assert.Null(RM.LoadBytesWWWSync("None.txt"));

        List<WWW> got = new List<WWW>();
        // Both callbacks arrive within two frames; a missing file shows up as a non-empty error on
        // its WWW, not as a null.
        RM.LoadResourceWWW(ResourceManager.AppContentWWWPath + "/GameSettings.txt", got.Add);
        RM.LoadResourceWWW(ResourceManager.AppContentWWWPath + "/None.txt", got.Add);
        Engine.Step(2);
        Assert.Equal("ip=127.0.0.1", got[0].text);
        Assert.False(string.IsNullOrEmpty(got[1].error));
    }

    [Fact]
    public void ShaderManager_WarmUp_Outline_UnloadPast100()
    {
        Bundle(App + "/Bundles/shaders.ab", SV, "", "Assets/Contents/Shaders/Toon.shader", "");
        Config(App + "/AssetBundleConfig.bytes", SV + "|shaders.ab");
        Write(Res + "/UNOShaderUNLIT Color Diffuse Outline .shader", "");
        Write(Res + "/UNOShaderUNLIT Color Diffuse .shader", "");
        Start();
        // The variant collection listed in the config is already warmed up when Initialize
        // returns.
        Assert.True(((ShaderVariantCollection)RM.GetResourceItemFromPool(SV).RawObj).isWarmedUp);

        GameObject body = new GameObject("Body");
        GameObject cape = new GameObject("Cape");
        cape.transform.SetParent(body.transform, false);
        cape.SetActive(false);
        // Three materials sit on two renderers, one of them on an inactive child. ShowOutline and
        // HideOutline reach the inactive child too, so all three shaders swap.
        body.AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
        cape.AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) };
        Func<string[]> shaders = () => body.GetComponentsInChildren<SkinnedMeshRenderer>(true).SelectMany(r => r.sharedMaterials).Select(m => m.shader.name).ToArray();
        ShaderManager.Instance.ShowOutline(body);
        Assert.Equal(Enumerable.Repeat("UNOShaderUNLIT Color Diffuse Outline ", 3), shaders());
        ShaderManager.Instance.HideOutline(body);
        Assert.Equal(Enumerable.Repeat("UNOShaderUNLIT Color Diffuse ", 3), shaders());

        // 6 copies so far; 3 more a call: past 100 after 32 more calls, so the 33rd unloads.
        typeof(ResourceManager).GetField("m_fLastUnloadTime", Any).SetValue(RM, -1000f);
        for (int i = 0; i < 32; i++)
        {
            ShaderManager.Instance.ShowOutline(body);
        }
        Assert.DoesNotContain(m_Logs, l => l.StartsWith("[WARNING]"));
        // Holding the cached shader shows that the 33rd call unloaded it: Resources returns a new
        // object afterwards, while RM.UnloadUnusedAssets right after keeps the reloaded one.
        Shader cached = Resources.Load<Shader>("UNOShaderUNLIT Color Diffuse ");
        ShaderManager.Instance.ShowOutline(body);
        Assert.Single(m_Logs, l => l.StartsWith("[WARNING]"));
        Shader reloaded = Resources.Load<Shader>("UNOShaderUNLIT Color Diffuse ");
        Assert.NotSame(cached, reloaded);
        RM.UnloadUnusedAssets();
        Assert.Same(reloaded, Resources.Load<Shader>("UNOShaderUNLIT Color Diffuse "));
    }

    [Fact]
    public void ObjectManager_ReuseOldest_ResetEffects_Release()
    {
        Write(Res + "/Fx.prefab", "Fx NcCurveAnimation NcUvAnimation\nFx/Child Delay NcSpriteAnimation");
        Start(true);
        Transform parent = new GameObject("Parent").transform;
        // Each Instantiate takes one reference on the prefab item, so two copies give a count of
        // 2.
        GameObject a = OM.Instantiate(Fx, parent);
        GameObject b = OM.Instantiate(Fx);
        Assert.Same(parent, a.transform.parent);
        ResourceItem item = RM.GetResourceItemFromPool(Fx);
        Assert.Equal(2, item.ReferenceCount);
        // Three frames let the child's Delay component accumulate elapsed time before the copies
        // are released.
        Engine.Step(3);
        Assert.True(a.GetComponentsInChildren<Delay>(true)[0].ElapsedTime > 0);

        // Released copies are deactivated and pooled. Releasing a pooled copy again, releasing it
        // immediately, and releasing a copy ObjectManager never made each log one error, three in
        // all.
        OM.ReleaseObject(a);
        OM.ReleaseObject(b);
        Assert.False(a.activeSelf);
        int errors = m_Logs.Count(l => l.StartsWith("[ERROR]"));
        OM.ReleaseObject(a);
        OM.ReleaseObjectImmediate(a);
        OM.ReleaseObject(new GameObject("Foreign"));
        Assert.Equal(errors + 3, m_Logs.Count(l => l.StartsWith("[ERROR]")));

        // The next Instantiate reuses the oldest pooled copy, a, active again and with all four
        // effect components' ElapsedTime reset to 0. The count stays 2 because pooled copies keep
        // their references.
        GameObject c = OM.Instantiate(Fx);
        Assert.Same(a, c);
        Assert.True(c.activeSelf);
        Assert.Equal(new float[4], new[] { c.GetComponent<NcCurveAnimation>().ElapsedTime, c.GetComponent<NcUvAnimation>().ElapsedTime,
            c.GetComponentsInChildren<Delay>(true)[0].ElapsedTime, c.GetComponentsInChildren<NcSpriteAnimation>(true)[0].ElapsedTime });
        Assert.Equal(2, item.ReferenceCount);

        // A copy made by InstantiateWithoutCache is not tracked, so releasing it logs a fourth
        // error.
        GameObject free = OM.InstantiateWithoutCache(Fx, parent);
        Assert.Same(parent, free.transform.parent);
        OM.ReleaseObject(free);
        Assert.Equal(errors + 4, m_Logs.Count(l => l.StartsWith("[ERROR]")));

        string report = Console(() => OM.CheckResourceInfomation());
        Assert.Contains(c.name, report);
        // The count still reads 2 right after ReleaseObjectImmediate. c is gone one frame later;
        // the object report then shows the expected line, and ResourceManager's report still names
        // Fx.
        OM.ReleaseObjectImmediate(c);
        Assert.Equal(2, item.ReferenceCount);
        Engine.Step();
        Assert.True(c == null);
        Assert.Contains("未检查到存在资源泄漏", Console(() => OM.CheckResourceInfomation()));
        Assert.Contains(Fx, Console(() => RM.CheckResourceInfomation()));
    }

    [Fact]
    public void ObjectManager_InstantiateAsync()
    {
        Write(Res + "/Fx.prefab", "Fx Delay");
        Start(true);
        Transform parent = new GameObject("Parent").transform;
        List<KeyValuePair<GameObject, object>> got = new List<KeyValuePair<GameObject, object>>();
        ResInstantiateCallback cb = (go, p) => got.Add(new KeyValuePair<GameObject, object>(go, p));
        // The first request waits for frames, then calls back with p1, the copy under parent, and
        // one reference.
        OM.InstantiateAsync(Fx, parent, ELoadRequestPrior.Middle, cb, "p1");
        Assert.Empty(got);
        Engine.Step(20);
        GameObject first = got.Single().Key;
        Assert.Equal("p1", got[0].Value);
        Assert.Same(parent, first.transform.parent);
        Assert.Equal(1, RM.GetResourceItemFromPool(Fx).ReferenceCount);

        OM.ReleaseObject(first);
        // With a pooled copy available, InstantiateAsync calls back at once with that copy,
        // reactivated, with no frame in between.
        OM.InstantiateAsync(Fx, null, ELoadRequestPrior.Middle, cb, "p2");
        Assert.Same(first, got[1].Key);
        Assert.Equal("p2", got[1].Value);
        Assert.True(first.activeSelf);

        // A pooled copy destroyed with its old parent gives way to a fresh copy.
        OM.ReleaseObject(OM.Instantiate(Fx, parent));
        UnityEngine.Object.Destroy(parent.gameObject);
        Engine.Step();
        Assert.True(OM.Instantiate(Fx) != null);
        Assert.Equal(2, RM.GetResourceItemFromPool(Fx).ReferenceCount);
    }

    [Fact]
    public void ObjectManager_Expiry_Terminate()
    {
        Write(Res + "/Fx.prefab", "Fx");
        Write(Res + "/Keep.prefab", "Keep");
        Start(true);
        Time.captureFramerate = 1;
        // A copy instantiated with a 0.01 s time survives 59 frames after release and is destroyed
        // on the 60th, and its item drops to zero references.
        GameObject pooled = OM.Instantiate(Fx, null, 0.01f);
        GameObject live = OM.Instantiate("Assets/Contents/Keep.prefab");
        ResourceItem fx = RM.GetResourceItemFromPool(Fx);
        ResourceItem keep = RM.GetResourceItemFromPool("Assets/Contents/Keep.prefab");
        OM.ReleaseObject(pooled);
        Thread.Sleep(30);
        Engine.Step(59);
        Assert.True(pooled != null);
        Engine.Step();
        Assert.True(pooled == null);
        Assert.Equal(0, fx.ReferenceCount);

        // Terminate destroys even a live copy that was never released, and gives back its
        // reference within one frame.
        OM.Terminate();
        Engine.Step();
        Assert.True(live == null);
        Assert.Equal(0, keep.ReferenceCount);
    }
}
