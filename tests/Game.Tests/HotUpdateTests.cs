// Tests of the hot-update hosts: ReflectionManager, ILManager, SandboxGameDriver, BattleServerEntry, MonoActorDebuger over the
// hot-update stand-in (Assets/Resources/HotUpdate.bytes, which prints each call), and the five adaptors over script types of
// this assembly loaded into ILManager's domain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BELVOLOR;
using BELVOLOR.Network;
using BELVOLOR.Sandbox;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using MMLib;
using MMLib.Network;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Domain = ILRuntime.Runtime.Enviorment.AppDomain;
using StringValue = Google.Protobuf.WellKnownTypes.StringValue;

namespace HotUpdateScripts
{
    /// <summary>
    /// Compares by rank; CompareTo casts its argument to ScriptRank. ToString gives the rank, which
    /// the tests read through the adaptor to see the order.
    /// </summary>
    public class ScriptRank : IComparable
    {
        private readonly int m_Rank;
        public ScriptRank(int rank) { m_Rank = rank; }
        public int CompareTo(object other) { return m_Rank.CompareTo(((ScriptRank)other).m_Rank); }
        public override string ToString() { return m_Rank.ToString(); }
    }

    public class ScriptRankDescending : IComparer<ScriptRank>
    {
        /// <summary>
        /// Swapping the arguments reverses the order.
        /// </summary>
        public int Compare(ScriptRank x, ScriptRank y) { return y.CompareTo(x); }
    }

    public class ScriptRow : LoopScrollBaseData
    {
        /// <summary>
        /// Each row reports a fixed size for the scroll layout.
        /// </summary>
        private readonly float m_Size;
        public ScriptRow(float size) { m_Size = size; }
        public override float GetSize() { return m_Size; }
    }

    public class ScriptGreeting : IMessage
    {
        private string m_Text = "";
        public ScriptGreeting() { }
        public ScriptGreeting(string text) { m_Text = text; }
        public MessageDescriptor Descriptor { get { return null; } }
        /// <summary>
        /// One byte for tag 10 plus the string's length prefix and UTF-8 bytes.
        /// </summary>
        public int CalculateSize() { return 1 + CodedOutputStream.ComputeStringSize(m_Text); }
        /// <summary>
        /// Tag 10 is protobuf field 1 with the length-delimited wire type, the same layout as
        /// StringValue, so either type can parse the other's bytes.
        /// </summary>
        public void WriteTo(CodedOutputStream output) { output.WriteTag(10); output.WriteString(m_Text); }
        public override string ToString() { return m_Text; }

        public void MergeFrom(CodedInputStream input)
        {
            // ReadTag returns 0 at the end of the input, which ends the loop; fields other than
            // tag 10 are skipped.
            for (uint tag; (tag = input.ReadTag()) != 0; )
            {
                if (tag == 10) m_Text = input.ReadString(); else input.SkipLastField();
            }
        }
    }

    // A hand-written coroutine: waits a quarter second per step.
    public class ScriptCountdown : IEnumerator
    {
        private int m_Left;
        private int m_Moves;
        public ScriptCountdown(int steps) { m_Left = steps; }
        /// <summary>
        /// Each read of Current makes a new WaitForSeconds, so each step waits a quarter second.
        /// </summary>
        public object Current { get { return new WaitForSeconds(0.25f); } }
        /// <summary>
        /// Counts every call; returns true while the count before decrementing was positive. With 2
        /// steps, calls one and two return true, and call three returns false and leaves m_Left at
        /// −1.
        /// </summary>
        public bool MoveNext() { m_Moves++; return m_Left-- > 0; }
        public void Reset() { }
        /// <summary>
        /// Prints the number of MoveNext calls, plus " done" once a call has returned false.
        /// </summary>
        public override string ToString() { return m_Moves + (m_Left < 0 ? " done" : ""); }
    }
}

public class HotUpdateTests : IDisposable
{
    /// <summary>
    /// Reaches private members, such as manager flags and BattleServerEntry.StartServer, by
    /// reflection.
    /// </summary>
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
    readonly string m_OldData = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
    readonly TextWriter m_OldOut = Console.Out;
    /// <summary>
    /// Collects everything printed during a test; the constructor redirects the console to it after
    /// the managers are reset.
    /// </summary>
    readonly StringWriter m_Out = new StringWriter();

    /// <summary>
    /// An empty component that only hosts coroutines.
    /// </summary>
    class Host : MonoBehaviour { }

    class ItemSource : LoopScrollPrefabSource
    {
        /// <summary>
        /// Makes a fresh item for every request, with a RectTransform for the scroll layout.
        /// </summary>
        public override GameObject GetObject() { return new GameObject("Item", typeof(RectTransform)); }
    }

    public HotUpdateTests()
    {
        // Points the data path at the Assets folder five levels above the test binaries, where the
        // managers load their files.
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../../Assets")));
        Engine.Reset();
        Time.captureFramerate = 10;
        Fresh();
        Console.SetOut(m_Out);
    }

    public void Dispose()
    {
        // The console is restored first, so anything printed during teardown goes to the real
        // console.
        Console.SetOut(m_OldOut);
        Engine.Reset();
        Fresh();
        // 0 turns off the fixed frame time.
        Time.captureFramerate = 0;
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_OldData);
    }

    /// <summary>
    /// Resets the manager singletons and the driver's static Instance so each test creates them
    /// again.
    /// </summary>
    static void Fresh()
    {
        TestState.ResetManagers(typeof(ReflectionManager), typeof(ILManager), typeof(ResourceManager), typeof(AssetBundleManager), typeof(ShaderManager),
            typeof(ObjectManager), typeof(CoroutineManager), typeof(TimeCountDownManager), typeof(MMLogger));
        SandboxGameDriver.Instance = null;
    }

    // Console lines, the hot-update stand-in's without their "[HotUpdate] " prefix.
    string[] Lines()
    {
        return m_Out.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Replace("[HotUpdate] ", "")).ToArray();
    }

    string[] Printed(string prefix = "")
    {
        // 12 is the length of "[HotUpdate] "; both it and the given prefix are cut, and lines
        // without them are dropped.
        return m_Out.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith("[HotUpdate] " + prefix)).Select(l => l.Substring(12 + prefix.Length)).ToArray();
    }

    static bool Flag(object o, string name)
    {
        // Reads a private bool field by name; a missing field throws.
        return (bool)o.GetType().GetField(name, Any).GetValue(o);
    }

    static Domain ScriptDomain()
    {
        // ResourceManager is initialized before ILManager, the same order the host tests use.
        ResourceManager.Instance.Initialize();
        ILManager.Instance.Initialize();
        using (Stream s = File.OpenRead(typeof(HotUpdateTests).Assembly.Location))
        {
            // Loads this test assembly into the domain, so the HotUpdateScripts types run
            // interpreted.
            ILManager.Instance.Appdomain.LoadAssembly(s);
        }
        return ILManager.Instance.Appdomain;
    }

    static object New(Domain d, string type, params object[] args)
    {
        // CLRInstance is the adaptor object that CLR code sees for the interpreted instance.
        return d.Instantiate("HotUpdateScripts." + type, args).CLRInstance;
    }

    static string Script(object clr)
    {
        // Goes from the adaptor back to the interpreted instance, so the script's own ToString
        // gives the result.
        return ((CrossBindingAdaptorType)clr).ILInstance.NativeObject.ToString();
    }

    // ---- hosts ----

    [Fact]
    public void ReflectionManager_Initialize_StartsGameAndReachesEachMethod()
    {
        ResourceManager.Instance.Initialize();
        ReflectionManager rm = ReflectionManager.Instance;
        rm.Initialize();
        rm.Update();
        rm.LateUpdate();
        rm.Terminate();
        // The argument is passed on, so ResetGame prints True.
        rm.LogicResetGame(new object[] { true });
        rm.ReloadLoginScene();
        rm.Exit();
        // The server time request goes to CS2GSHandler.ReqServerTime, not GameMain.
        rm.UpdateServerTime();
        Assert.Equal(new[] { "DQ.GameMain.StartGame", "DQ.GameMain.Update", "DQ.GameMain.LateUpdate", "DQ.GameMain.Terminate", "DQ.GameMain.ResetGame(True)",
            "DQ.GameMain.ReloadLoginScene", "DQ.GameMain.Exit", "DQ.CS2GSHandler.ReqServerTime" }, Printed());
    }

    [Fact]
    public void ILManager_Initialize_DebugsRegistersAndStartsThenReachesEachMethod()
    {
        ResourceManager.Instance.Initialize();
        ILManager il = ILManager.Instance;
        il.Initialize();
        Domain d = il.Appdomain;
        // Initialize also opens the debug service, here on port 56000.
        Assert.Equal(56000, d.DebugService.Port);
        Assert.Equal(new[] { typeof(IMessage), typeof(IEnumerator<object>), typeof(IEnumerator), typeof(IDisposable), typeof(LoopScrollBaseData), typeof(IComparable),
            typeof(IComparer<ILTypeInstance>) }, d.CrossBindingAdaptors.Keys);
        Assert.Equal(15, d.DelegateManager.Registered.Count);
        Assert.Equal(12, d.DelegateManager.Convertors.Count);
        Func<ILTypeInstance, ILTypeInstance, int> func = (x, y) => 7;
        // The convertor wraps a Func in a Comparison that calls it, so the result is the Func's 7.
        Assert.Equal(7, ((Comparison<ILTypeInstance>)d.DelegateManager.Convertors[typeof(Comparison<ILTypeInstance>)](func))(null, null));
        il.Update();
        il.LateUpdate();
        il.Terminate();
        // Called with no arguments, ResetGame prints with an empty list.
        il.LogicResetGame();
        il.ReloadLoginScene();
        il.Exit();
        il.UpdateServerTime();
        Assert.Equal(new[] { "DQ.GameMain.StartGame", "DQ.GameMain.Update", "DQ.GameMain.LateUpdate", "DQ.GameMain.Terminate", "DQ.GameMain.ResetGame()",
            "DQ.GameMain.ReloadLoginScene", "DQ.GameMain.Exit", "DQ.CS2GSHandler.ReqServerTime" }, Printed());
    }

    [Fact]
    public void SandboxGameDriver_StartsManagersRunsSandboxGameThenShutsDown()
    {
        var countdown = new TimeCountDownEntity();
        // 0.05 s is shorter than one 0.1 s frame, so the countdown finishes within the stepped
        // frames.
        countdown.SetValue(0.05f);
        countdown.SetOnFinished(() => Console.WriteLine("countdown finished"));
        countdown.Start();
        TimeCountDownManager.Instance.AddToPool(countdown);
        SandboxGameDriver driver = new GameObject("Sandbox").AddComponent<SandboxGameDriver>();
        // AddComponent runs Awake, which sets Instance, starts the sandbox game and initializes
        // the resource, object and coroutine managers.
        Assert.Same(driver, SandboxGameDriver.Instance);
        Assert.Equal(new[] { "MMGame.Sandbox.SandboxGame.Awake" }, Printed());
        Assert.True(Flag(ResourceManager.Instance, "m_bIsInitialize") && Flag(ObjectManager.Instance, "m_bIsInitialize") && Flag(CoroutineManager.Instance, "m_bInitialized"));
        Engine.Step(2);
        // The countdown manager ticks in LateUpdate, before the hot-update LateUpdate.
        string[] lines = Lines();
        Assert.True(Array.IndexOf(lines, "MMGame.Sandbox.SandboxGame.Update") < Array.IndexOf(lines, "countdown finished"));
        Assert.True(Array.IndexOf(lines, "countdown finished") < Array.IndexOf(lines, "MMGame.Sandbox.SandboxGame.LateUpdate"));
        Engine.Quit();
        // Engine.Quit raises OnApplicationQuit, after which the managers are shut down and the
        // countdown pool emptied.
        Assert.Equal(new[] { "Awake", "Start", "Update", "LateUpdate", "OnApplicationQuit" }, Printed("MMGame.Sandbox.SandboxGame."));
        Assert.False(Flag(ResourceManager.Instance, "m_bIsInitialize") || Flag(ObjectManager.Instance, "m_bIsInitialize") || Flag(CoroutineManager.Instance, "m_bInitialized"));
        Assert.Empty(TimeCountDownManager.Instance._pool);
    }

    [Fact]
    public void BattleServerEntry_MakesPumpsStartsAndClosesTheServer()
    {
        BattleServerEntry entry = new GameObject("Battle").AddComponent<BattleServerEntry>();
        entry.Port = 9000;
        entry.IPAddress = "127.0.0.1";
        Engine.Step(2);
        // StartServer is private and runs here by reflection, with the port and address set above.
        typeof(BattleServerEntry).GetMethod("StartServer", Any).Invoke(entry, null);
        Engine.Quit();
        Assert.Equal(new[] { "Initialize", "Update", "StartServer(9000, 127.0.0.1)", "Close" }, Printed("DQ.BattleServer.BattleServerManager."));
    }

    [Fact]
    public void MonoActorDebuger_EachButtonCallsActorDebugerWithItsFields()
    {
        ResourceManager.Instance.Initialize();
        ReflectionManager.Instance.Initialize();
        MonoActorDebuger dbg = new GameObject("Debuger").AddComponent<MonoActorDebuger>();
        dbg.FontColor = new Color(1f, 0f, 1f);
        dbg.FontSize = 12;
        dbg.Speed = 2f;
        dbg.Acce = 3f;
        dbg.Duration = 4f;
        dbg.MoveType = 5;
        dbg.PlayAnim = 6;
        dbg.nDamage = 70;
        // The hurt type goes to ActorDebuger as its number, 4 for AddHPConst.
        dbg.HurtType = MonoActorDebuger.EHurtType_Fake.AddHPConst;
        dbg.BuffID = 1001;
        dbg.SpeedRate = 2f;
        dbg.PauseAI();
        dbg.ContinueAI();
        dbg.PopUpDamgeText();
        dbg.PlayAnimation();
        dbg.OnSpellStartPause();
        dbg.HurtDamage();
        dbg.AddBuff();
        dbg.SetSpeedRate();
        // PopUpDamgeText gets the colour's r, g and b, then font size, speed, acceleration,
        // duration and move type, in that order.
        Assert.Equal(new[] { "PauseAI", "ContinueAI", "PopUpDamgeText(1, 0, 1, 12, 2, 3, 4, 5)", "PlayAnimation(6)", "OnSpellStartPause", "HurtDamage(70, 4)",
            "AddBuff(1001)", "SetSpeedRate(2)" }, Printed("BELVOLOR.ActorDebuger."));
    }

    [Fact]
    public void MonoActorDebuger_WithoutReflectionManager_UsesSandboxGameDriversAssembly()
    {
        SandboxGameDriver driver = new GameObject("Sandbox").AddComponent<SandboxGameDriver>();
        MonoActorDebuger dbg = driver.gameObject.AddComponent<MonoActorDebuger>();
        dbg.AddBuff();
        // Without ReflectionManager initialized, AddBuff still reaches ActorDebuger, with the
        // default BuffID 1000.
        Assert.Equal(new[] { "AddBuff(1000)" }, Printed("BELVOLOR.ActorDebuger."));
        // The debuger's type is looked up in the driver's hot-update assembly.
        Assert.Same(driver.HuAssembly, ((Type)typeof(MonoActorDebuger).GetField("m_ClassInternal", Any).GetValue(dbg)).Assembly);
    }

    [Fact]
    public void BeforeLoading_FrameCallsDoNothing_NamedCallsThrow_BattleServerCloseSkipped()
    {
        ReflectionManager rm = ReflectionManager.Instance;
        rm.Update();
        rm.LateUpdate();
        rm.Terminate();
        rm.LogicResetGame(new object[] { true });
        rm.ReloadLoginScene();
        rm.Exit();
        rm.UpdateServerTime();
        ILManager.Instance.Update();
        ILManager.Instance.LateUpdate();
        ILManager.Instance.Terminate();
        // Exit throws here while Update, LateUpdate and Terminate return quietly.
        Assert.Throws<NullReferenceException>(() => ILManager.Instance.Exit());
        new GameObject("Battle").AddComponent<BattleServerEntry>();
        Engine.Quit();
        // Nothing is printed, including no Close from the battle server on quit.
        Assert.Empty(Printed());
    }

    // ---- adaptors, each made by the domain for a script type deriving from a base ILManager registered ----

    [Fact]
    public void Adapter_IComparable_ScriptCompareToSortsAdaptors()
    {
        Domain d = ScriptDomain();
        List<IComparable> ranks = new[] { 2, 3, 1 }.Select(r => (IComparable)New(d, "ScriptRank", r)).ToList();
        // Each script instance reaches the CLR as Adapter_IComparable.Adaptor, and List.Sort calls
        // the script's CompareTo through it.
        Assert.IsType<Adapter_IComparable.Adaptor>(ranks[0]);
        ranks.Sort();
        Assert.Equal("1 2 3", string.Join(" ", ranks.Select(Script)));
    }

    [Fact]
    public void IComparerAdapter_ScriptComparerSortsILTypeInstances()
    {
        Domain d = ScriptDomain();
        List<ILTypeInstance> ranks = new[] { 2, 3, 1 }.Select(r => d.Instantiate("HotUpdateScripts.ScriptRank", new object[] { r })).ToList();
        // The script comparer, seen as IComparer<ILTypeInstance>, sorts the interpreted instances
        // directly, largest rank first.
        ranks.Sort((IComparer<ILTypeInstance>)New(d, "ScriptRankDescending"));
        Assert.Equal("3 2 1", string.Join(" ", ranks.Select(r => r.NativeObject)));
    }

    [Fact]
    public void Adapter_LoopScrollBaseData_ScriptGetSizeSizesScrollItems()
    {
        Domain d = ScriptDomain();
        GameObject go = new GameObject("Scroll");
        // The object stays inactive until content, viewport, source, data and count are all set.
        go.SetActive(false);
        LoopHorizontalScrollRect scroll = go.AddComponent<LoopHorizontalScrollRect>();
        scroll.content = new GameObject("Content").AddComponent<RectTransform>();
        scroll.viewport = new GameObject("View").AddComponent<RectTransform>();
        scroll.viewport.sizeDelta = new Vector2(100f, 50f);
        scroll.prefabSource = new ItemSource();
        scroll.dataSource = new[] { 30f, 50f, 40f, 60f }.Select(s => (LoopScrollBaseData)New(d, "ScriptRow", s)).ToArray();
        scroll.totalCount = 4;
        go.SetActive(true);
        Engine.Step();
        // Items are added until they cover the 100-wide view: 30 + 50 + 40.
        Assert.Equal(120f, scroll.content.sizeDelta.x);
        // The fourth row, 60 wide, is not made.
        Assert.Equal(3, scroll.content.childCount);
    }

    [Fact]
    public void Adapt_IMessage_ScriptMessageIsSentByNetworkSystemAndMergedBack()
    {
        Domain d = ScriptDomain();
        // Port 0 lets the system pick a free port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var link = new NetworkSystem();
        bool connected = false;
        link.OnConnected += (s, e) => connected = true;
        link.Init("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        link.Connect();
        try
        {
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                // OnConnected is raised from link.Update, so the link is pumped for up to five
                // seconds until it fires.
                for (DateTime end = DateTime.UtcNow.AddSeconds(5); !connected && DateTime.UtcNow < end; System.Threading.Thread.Sleep(5))
                {
                    link.Update();
                }
                link.SendMsg(7, (IMessage)New(d, "ScriptGreeting", "hello"));
                var reader = new BinaryReader(peer.GetStream());
                // The frame starts with a little-endian length that counts the 4-byte message id
                // plus the body, so the body is length − 4 bytes.
                int length = reader.ReadInt32();
                Assert.Equal(7, reader.ReadInt32());
                byte[] body = reader.ReadBytes(length - 4);
                Assert.Equal("hello", StringValue.Parser.ParseFrom(body).Value);
                var back = (IMessage)New(d, "ScriptGreeting");
                // MergeFrom through the adaptor runs the script's own parser on the same bytes.
                back.MergeFrom(body);
                Assert.Equal("hello", Script(back));
            }
        }
        finally
        {
            // Closed in finally, so a failed assertion does not leave the socket or listener open.
            link.Close();
            listener.Stop();
        }
    }

    [Fact]
    public void CoroutineAdapter_ScriptCoroutineRunsUnderStartCoroutine()
    {
        Domain d = ScriptDomain();
        object countdown = New(d, "ScriptCountdown", 2);
        new GameObject("Host").AddComponent<Host>().StartCoroutine((IEnumerator)countdown);
        // StartCoroutine calls MoveNext once at once; the first frame does not reach the 0.25 s
        // wait, so one move is counted.
        Engine.Step();
        Assert.Equal("1", Script(countdown));
        Engine.Step(10);
        // Ten frames at 10 fps are one second, enough for both quarter-second waits; the third
        // MoveNext returns false and the coroutine ends.
        Assert.Equal("3 done", Script(countdown));
    }
}
