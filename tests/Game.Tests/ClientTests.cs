// Tests of the client: GameMainUnity booting, UpdateManager over BestHTTP against a TestHttpServer on 127.0.0.1,
// the update popup, the hand-over to the hot-update stand-in (Assets/Resources/HotUpdate.bytes, which prints each call),
// keys, pause/resume and quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BELVOLOR;
using MMLib;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit makes a fresh instance per test: the constructor builds a private temp tree, and Dispose
/// restores console, environment and the process-wide managers even after a failed test.
/// </summary>
public class ClientTests : IDisposable
{
    /// <summary>
    /// Every member kind and visibility, used to read the managers' private flags through
    /// reflection.
    /// </summary>
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
    static readonly string[] kEnv = { "UNITY_DATA_PATH", "UNITY_PERSISTENT_PATH", "UNITY_PLATFORM", "UNITY_SCENE" };
    /// <summary>
    /// Field initializers run before the constructor body, so this snapshots each variable before
    /// it is overwritten; an unset one is kept as null, and Dispose unsets it again.
    /// </summary>
    readonly Dictionary<string, string> m_OldEnv = kEnv.ToDictionary(e => e, Environment.GetEnvironmentVariable);
    /// <summary>
    /// A GUID in N format gives 32 hex digits, so each test instance gets its own folder under the
    /// temp path.
    /// </summary>
    readonly string m_Root = Path.Combine(Path.GetTempPath(), "clienttests_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Every UpdateEvents notification in arrival order, as status, message, downloaded and total
    /// bytes; Fresh clears it and subscribes again.
    /// </summary>
    readonly List<(UpdateStatus Status, string Msg, ulong Now, ulong Total)> m_Events = new List<(UpdateStatus, string, ulong, ulong)>();
    readonly StringWriter m_Out = new StringWriter();
    /// <summary>
    /// Read at construction, before the constructor redirects Console, so Dispose can put the real
    /// writer back.
    /// </summary>
    readonly TextWriter m_OldOut = Console.Out;
    TestHttpServer m_Server;

    /// <summary>
    /// Files written here play the shipped contents: settings, versions and the manifest of res
    /// 1.0.0.
    /// </summary>
    string App { get { return m_Root + "/Assets/StreamingAssets/Contents"; } }
    string Site { get { return m_Root + "/Site"; } }
    /// <summary>
    /// Persistent contents folder; the tests read the downloaded files and rewritten settings back
    /// from it.
    /// </summary>
    string Download { get { return m_Root + "/Persist/Contents"; } }
    string Output { get { return m_Out.ToString(); } }

    public ClientTests()
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs from the test binaries until a folder holds Assets/Resources/UICanvas.prefab,
        // taken as the repository root.
        while (!File.Exists(Path.Combine(repo, "Assets/Resources/UICanvas.prefab")))
        {
            // TrimEnd first, so a trailing slash does not make GetDirectoryName return the same
            // folder: /r/bin/Debug/ becomes /r/bin/Debug and then /r/bin.
            repo = Path.GetDirectoryName(repo.TrimEnd('/'));
        }
        Directory.CreateDirectory(m_Root + "/Assets/Resources");
        // Only what the boot needs is copied: the hot-update bytes, the pre-update texts and the
        // canvas prefab.
        foreach (string f in new[] { "HotUpdate.bytes", "Local_PreText.txt", "UICanvas.prefab" })
        {
            File.Copy(Path.Combine(repo, "Assets/Resources", f), m_Root + "/Assets/Resources/" + f);
        }
        Directory.CreateDirectory(App + "/Bundles");
        foreach (string f in new[] { "AssetBundleConfig.bytes", "Bundles/shaders.ab" })
        {
            File.Copy(Path.Combine(repo, "Assets/StreamingAssets/Contents", f), App + "/" + f);
        }
        Directory.CreateDirectory(Site + "/Bundles");
        // Data and persistent paths point into the temp tree; Download lies under the persistent
        // one.
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_Root + "/Assets");
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_PATH", m_Root + "/Persist");
        // Platform and scene start unset; single tests set them before starting the client.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        Environment.SetEnvironmentVariable("UNITY_SCENE", null);
        Fresh();
        // Redirected only after Fresh, so Output holds just what the test itself causes.
        Console.SetOut(m_Out);
    }

    public void Dispose()
    {
        // Console first, so anything the teardown prints goes to the real output.
        Console.SetOut(m_OldOut);
        // Resets the static managers again so the next test inherits nothing, even when this one
        // failed midway.
        Fresh();
        if (m_Server != null)
        {
            m_Server.Dispose();
        }
        foreach (var e in m_OldEnv)
        {
            Environment.SetEnvironmentVariable(e.Key, e.Value);
        }
        // Recursive delete of the whole temp tree, downloads included.
        Directory.Delete(m_Root, true);
    }

    // Engine, singletons and the cached settings and paths back to a fresh process.
    void Fresh()
    {
        Engine.Reset();
        // Known starting values; the Start test expects sleepTimeout to become NeverSleep.
        Time.captureFramerate = 30;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        TestState.ResetManagers(typeof(UpdateManager), typeof(ReflectionManager), typeof(ResourceManager), typeof(AssetBundleManager), typeof(ShaderManager),
            typeof(ObjectManager), typeof(CoroutineManager), typeof(LocalizationHelper), typeof(TimeCountDownManager), typeof(NetworkManager), typeof(MMLogger));
        // Cleared too, so Assert.Same in a test sees the instance created by that test.
        GameMainUnity.Instance = null;
        m_Events.Clear();
        // Subscribes after the reset, on the manager instance the test then drives.
        UpdateManager.Instance.UpdateEvents += a => m_Events.Add((a.Status, a.Msg, a.NowSize, a.TotalSize));
    }

    /// <summary>
    /// Lowercase hex MD5 of the UTF-8 bytes, 32 characters, the form the manifests carry and the
    /// saved manifest is checked against.
    /// </summary>
    static string Md5(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }

    static string Manifest(string version, params (int Type, string Name, string Text)[] files)
    {
        // One JSON entry per file; FileSize is the UTF-8 byte count, so (1, "Changed.txt", "new
        // text") gives FileType 1, FileSize 8 and the MD5 of new text.
        string list = string.Join(",", files.Select(f => "{\"FileType\":" + f.Type + ",\"FileName\":\"" + f.Name + "\",\"FileSize\":" + Encoding.UTF8.GetByteCount(f.Text) + ",\"MD5\":\"" + Md5(f.Text) + "\"}"));
        // TotalFileSize sums string lengths, equal to the byte sum for the ASCII texts used here;
        // TotalFileCount is the number of entries.
        return "{\"ResManifestType\":1,\"Version\":\"" + version + "\",\"AppVersion\":\"1.0.0\",\"TotalFileCount\":" + files.Length + ",\"TotalFileSize\":" + files.Sum(f => f.Text.Length) + ",\"Files\":[" + list + "]}";
    }

    // App 1.0.0 with res 1.0.0 shipping Same.txt and Changed.txt (old text); the site serves res 1.0.1 with Changed.txt
    // (new text), Same.txt and the new bundle New.ab, and a package only from 0.9.0.
    void Site101(string serverApp = "1.0.0", string serverRes = "1.0.1", bool refuse = false, params (int Type, string Name, string Text)[] extra)
    {
        // refuse goes to the server, for the case that expects every connection to fail.
        m_Server = new TestHttpServer(Site, refuse);
        // The resource URL points at the local server; the Start test looks for it in the log.
        File.WriteAllText(App + "/GameSettings.txt", "{\"URL_Resource\":\"" + m_Server.Url + "\",\"URL_LoginServer\":\"127.0.0.1\",\"URL_LoginServer_Port\":3563}");
        File.WriteAllText(App + "/AppSetting.json", "{\"AppVersion\":\"1.0.0\"}");
        File.WriteAllText(App + "/ResSetting.json", "{\"ResVersion\":\"1.0.0\"}");
        // The shipped manifest has old text for Changed.txt, so only that hash differs from the
        // site's while Same.txt matches.
        File.WriteAllText(App + "/UpdaterManifest.json", Manifest("1.0.0", (1, "Same.txt", "same"), (1, "Changed.txt", "old")));
        // Extra entries follow the three standard files, so they also reach the site manifest and
        // the disk.
        var files = new[] { (1, "Same.txt", "same"), (1, "Changed.txt", "new text"), (0, "New.ab", "bundle bytes") }.Concat(extra).ToArray();
        File.WriteAllText(Site + "/AppSetting.json", "{\"AppVersion\":\"" + serverApp + "\"}");
        File.WriteAllText(Site + "/ResSetting.json", "{\"ResVersion\":\"" + serverRes + "\"}");
        File.WriteAllText(Site + "/PackageUpdaterManifest.json", "{\"AppVersion\":\"1.0.0\",\"ResVersion\":\"" + serverRes + "\",\"BaseVersion\":\"0.9.0\",\"Files\":[{\"FromVersion\":\"0.9.0\",\"ToVersion\":\"" + serverRes + "\",\"FileName\":\"p.zip\",\"FileSize\":10,\"MD5\":\"x\",\"FileCount\":1}]}");
        File.WriteAllText(Site + "/UpdaterManifest.json", Manifest(serverRes, files));
        foreach (var f in files)
        {
            // Type 1 files sit at the site root and type 0 bundles under /Bundles/, the same
            // layout the downloaded copies are checked in.
            File.WriteAllText(Site + (f.Item1 == 1 ? "/" : "/Bundles/") + f.Item2, f.Item3);
        }
    }

    GameMainUnity StartClient()
    {
        // One frame after adding the component lets its startup run before the test inspects
        // anything.
        GameMainUnity root = new GameObject("GameMainUnity").AddComponent<GameMainUnity>();
        Engine.Step();
        return root;
    }

    // Frames until the condition holds (HTTP answers arrive on other threads); bounded.
    bool StepUntil(Func<bool> done, int frames = 600)
    {
        // Stops early once done holds; each frame also sleeps 2 ms for the HTTP threads, so 600
        // frames wait at least 1.2 s.
        for (int i = 0; i < frames && !done(); i++)
        {
            Engine.Step();
            Thread.Sleep(2);
        }
        // Checked once more, so a condition met on the last frame counts; a timeout gives false,
        // not an exception, and callers wrap it in Assert.True where it must hold.
        return done();
    }

    bool Has(UpdateStatus s) { return m_Events.Any(e => e.Status == s); }

    bool GameStarted { get { return Output.Contains("[HotUpdate] DQ.GameMain.StartGame"); } }

    /// <summary>
    /// Looks only at the last drawn frame, so null means the text was not on screen then.
    /// </summary>
    GUIRecord Drawn(string text) { return Engine.LastGUI.FirstOrDefault(r => r.Text == text); }

    // Equal versions: NO_UPDATE, then the hot-update game runs every frame.
    GameMainUnity StartUpToDate()
    {
        Site101(serverRes: "1.0.0");
        GameMainUnity root = StartClient();
        Assert.True(StepUntil(() => Output.Contains("DQ.GameMain.LateUpdate")));
        return root;
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("Android", true)]
    public void Start_InitialisesManagersAndCanvas_AnalyticsOnlyOnMobile(string platform, bool analytics)
    {
        // Null leaves the platform unset; Android makes it mobile, the only case in which both
        // analytics start lines must appear.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", platform);
        Site101();
        GameMainUnity root = StartClient();

        Assert.Same(root, GameMainUnity.Instance);
        // The resource URL from GameSettings.txt must appear in the log under a [DEFAULT] tag.
        Assert.Contains("[DEFAULT]:" + m_Server.Url, Output);
        Assert.True((bool)typeof(ResourceManager).GetField("m_bIsInitialize", Any).GetValue(ResourceManager.Instance));
        Assert.True((bool)typeof(CoroutineManager).GetField("m_bInitialized", Any).GetValue(CoroutineManager.Instance));
        Assert.True(Directory.Exists(Download));
        // Local_Pre_11 resolves through Local_PreText.txt copied in by the constructor; the
        // failure tests expect this same text.
        Assert.Equal("Update failed, please check the network and restart the game", LocalizationHelper.FormatString("Local_Pre_11"));
        Assert.Equal("UICanvas(Clone)", root.UICanvasRoot.name);
        Assert.Equal("UpdatePopup", root.UpdateUI.name);
        Assert.NotNull(root.UpdateUI.GetComponent<UpdatePopup>());
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        // Boot must have warmed up the shader variant collection ShaderManager holds.
        Assert.True(((ShaderVariantCollection)typeof(ShaderManager).GetField("m_ShaderVariantCollection", Any).GetValue(ShaderManager.Instance)).isWarmedUp);
        Assert.Equal(analytics, Output.Contains("[TapDB] onStart"));
        Assert.Equal(analytics, Output.Contains("[TalkingDataGA] OnStart"));
    }

    [Fact]
    public void Update_ChangedAndNewFiles_ConfirmDownloadsThemAndWritesManifests()
    {
        Site101();
        StartClient();
        // Waits for the offer; the extra frame lets the popup draw it before the GUI is checked.
        Assert.True(StepUntil(() => Has(UpdateStatus.HAVE_UPDATE)));
        Engine.Step();

        var have = m_Events.Last();
        Assert.Equal(new[] { UpdateStatus.GET_CUR_VERSION, UpdateStatus.HAVE_UPDATE }, m_Events.Select(e => e.Status).ToArray());
        Assert.Equal("1.0.0", m_Events[0].Msg);
        Assert.Equal("1.0.1", have.Msg);
        // Same.txt is left out as its hash matches: 8 bytes of new text plus 12 of bundle bytes
        // give 20, the figure on the popup.
        Assert.Equal((ulong)("new text".Length + "bundle bytes".Length), have.Total);
        Assert.NotNull(Drawn("Current version: 1.0.0"));
        Assert.NotNull(Drawn("New version 1.0.1: 20 bytes to download"));
        Assert.False(GameStarted);

        GUIRecord button = Drawn("Update now");
        // Clicks 5 pixels inside the button's corner, in the coordinates the GUI record uses.
        Engine.Click(button.Rect.x + 5, button.Rect.y + 5);
        Assert.True(StepUntil(() => GameStarted));
        // Two more frames so the game's Update has printed.
        Engine.Step(2);

        Assert.Equal(0, m_Server.Count("/Same.txt"));
        Assert.Equal("new text", File.ReadAllText(Download + "/Changed.txt"));
        Assert.Equal("bundle bytes", File.ReadAllText(Download + "/Bundles/New.ab"));
        // Progress must end exactly at the total, 20 bytes.
        Assert.Equal(have.Total, m_Events.Last(e => e.Status == UpdateStatus.UPDATING).Now);
        Assert.Contains(UpdateStatus.UPDATE_FINISH, m_Events.Select(e => e.Status).ToArray());
        Assert.NotNull(Drawn("Update finished"));
        Assert.Null(Drawn("Update now"));
        // Exactly once, though the game has run for several frames since.
        Assert.Equal(1, Occurrences(Output, "DQ.GameMain.StartGame"));
        Assert.Contains("DQ.GameMain.Update", Output);
        // Version file and manifest in the persistent folder are both rewritten to 1.0.1.
        Assert.Contains("\"1.0.1\"", File.ReadAllText(Download + "/ResSetting.json"));
        UpdaterManifest saved = JsonHelper.Deserialize<UpdaterManifest>(File.ReadAllText(Download + "/UpdaterManifest.json"));
        Assert.Equal("1.0.1", saved.Version);
        // In the site manifest's order with its hashes, Same.txt included though it was never
        // downloaded.
        Assert.Equal(new[] { "Same.txt:" + Md5("same"), "Changed.txt:" + Md5("new text"), "New.ab:" + Md5("bundle bytes") }, saved.Files.Select(f => f.FileName + ":" + f.MD5));
        Assert.Equal(3, saved.TotalFileCount);
    }

    /// <summary>
    /// Split count minus one counts non-overlapping hits: "aXbX" split on X gives three parts, so
    /// 2.
    /// </summary>
    static int Occurrences(string text, string word) { return text.Split(new[] { word }, StringSplitOptions.None).Length - 1; }

    [Fact]
    public void Update_NewerServerApp_GivesProgramVersionUnmatchAndStops()
    {
        Site101(serverApp: "1.1.0");
        StartClient();
        Assert.True(StepUntil(() => Has(UpdateStatus.PROGRAM_VERSION_UNMATCH)));
        // Thirty more frames to show that no further status or request follows.
        Engine.Step(30);

        Assert.Equal(new[] { UpdateStatus.PROGRAM_VERSION_UNMATCH }, m_Events.Select(e => e.Status).ToArray());
        // The version check stops before the res version is even requested.
        Assert.Equal(0, m_Server.Count("/ResSetting.json"));
        Assert.NotNull(Drawn("This app version is too old, please install the latest one"));
        Assert.False(GameStarted);
    }

    // Every download gets five tries; the fifth failure ends the update with Local_Pre_11 and no game start.
    [Theory]
    [InlineData("/AppSetting.json", 4, false)]
    [InlineData("/AppSetting.json", 5, true)]
    [InlineData("/ResSetting.json", 5, true)]
    [InlineData("/PackageUpdaterManifest.json", 5, true)]
    [InlineData("/UpdaterManifest.json", 5, true)]
    [InlineData("/Bundles/New.ab", 5, true)]
    [InlineData("refuse", 0, true)]
    [InlineData("/Escape.txt", 0, true)]
    public void Update_FailingDownloads_FiveTriesThenErrorOccur(string path, int fails, bool error)
    {
        // A manifest entry whose name leaves the download folder is refused like a failed download.
        Site101(refuse: path == "refuse", extra: path == "/Escape.txt" ? new[] { (1, "../Escape.txt", "x") } : new (int, string, string)[0]);
        // Also placed inside the served folder, so only its name can stop that entry.
        File.WriteAllText(Site + "/Escape.txt", "x");
        // Fails the first fails requests for the path: with 4 the fifth try succeeds, with 5 every
        // try fails; the refuse and escape cases pass 0.
        m_Server.FailFirst(path, fails);
        StartClient();
        // && binds tighter than ||, so the wait ends on an error, a started game, or the offer
        // shown after a single HAVE_UPDATE; each branch below asserts its own outcome.
        StepUntil(() => Has(UpdateStatus.ERROR_OCCUR) || GameStarted || m_Events.Count(e => e.Status == UpdateStatus.HAVE_UPDATE) == 1 && Drawn("Update now") != null);
        if (!error)
        {
            // Four failures then a success: five requests, and the update goes on to its offer.
            Assert.Equal(5, m_Server.Count(path));
            Assert.Contains(UpdateStatus.HAVE_UPDATE, m_Events.Select(e => e.Status).ToArray());
            return;
        }
        // A file fetched only during the download fails only once the update runs, so the test
        // starts it directly instead of clicking.
        if (Has(UpdateStatus.HAVE_UPDATE))
        {
            UpdateManager.Instance.StartUpdating();
        }
        Assert.True(StepUntil(() => Has(UpdateStatus.ERROR_OCCUR)));
        Engine.Step(30);

        // Refused connections and the escaping name have no path with a fixed request count.
        if (path != "refuse" && path != "/Escape.txt")
        {
            Assert.Equal(5, m_Server.Count(path));
        }
        Assert.Equal("Update failed, please check the network and restart the game", m_Events.Last().Msg);
        Assert.NotNull(Drawn("Update failed, please check the network and restart the game"));
        // The rejected name must be logged in the escape case and in no other.
        Assert.Equal(path == "/Escape.txt", Output.Contains("invalid res file name: ../Escape.txt"));
        Assert.False(GameStarted);
    }

    [Fact]
    public void HandOver_DownloadedResVersionCurrent_NoUpdateStartsGameAndPumpsIt()
    {
        Site101();
        // A persistent ResSetting.json at 1.0.1 must win over the shipped 1.0.0: the first event
        // reports 1.0.1 and, as that equals the server, the manifest is never fetched.
        Directory.CreateDirectory(Download);
        File.WriteAllText(Download + "/ResSetting.json", "{\"ResVersion\":\"1.0.1\"}");
        StartClient();
        Assert.True(StepUntil(() => Output.Contains("DQ.GameMain.LateUpdate")));
        Engine.Step(3);

        Assert.Equal(new[] { UpdateStatus.GET_CUR_VERSION, UpdateStatus.NO_UPDATE }, m_Events.Select(e => e.Status).ToArray());
        Assert.Equal("1.0.1", m_Events[0].Msg);
        Assert.Equal(0, m_Server.Count("/UpdaterManifest.json"));
        Assert.NotNull(ReflectionManager.Instance.HuAssembly);
        Assert.Contains("[HotUpdate] DQ.GameMain.Update", Output);
        Assert.NotNull(Drawn("Current version: 1.0.1"));
        Assert.NotNull(Drawn("Up to date"));
    }

    [Theory]
    [InlineData("s_1")]
    [InlineData("Main")]
    public void Keys_EscapeExits_GResetsLogicInS1ElseRestarts(string scene)
    {
        // s_1 takes the soft reset, any other scene, here Main, the full restart.
        Environment.SetEnvironmentVariable("UNITY_SCENE", scene);
        GameMainUnity root = StartUpToDate();
        Engine.PressKey(KeyCode.Escape);
        Engine.Step();
        Assert.Contains("[HotUpdate] DQ.GameMain.Exit", Output);

        Engine.PressKey(KeyCode.G);
        Engine.Step(2);
        bool s1 = scene == "s_1";
        Assert.Equal(s1, Output.Contains("[HotUpdate] DQ.GameMain.ResetGame(True)"));
        // Unity-style null test: after a restart the root has been destroyed and compares equal to
        // null.
        Assert.Equal(s1, root != null);
        Assert.Equal(!s1, Output.Contains("[HotUpdate] DQ.GameMain.Terminate"));
        Assert.Equal(!s1, Output.Contains("[HotUpdate] DQ.GameMain.ReloadLoginScene"));
        // A soft reset keeps CoroutineManager initialised; the restart shuts it down.
        Assert.Equal(s1, (bool)typeof(CoroutineManager).GetField("m_bInitialized", Any).GetValue(CoroutineManager.Instance));
    }

    [Fact]
    public void Pause_StoresLeaveTime_ResumeUnder45sResyncsElseResets()
    {
        // An earlier session's leave time at launch, where Unity resumes before Start; then a
        // short absence on the update popup, before the hot-update game is loaded.
        Site101();
        // Written with DateTime.ToString and read back with DateTime.Parse, so the round trip uses
        // the current culture.
        PlayerPrefs.SetString("LeaveTime", DateTime.Now.AddSeconds(-60).ToString());
        new GameObject("GameMainUnity").AddComponent<GameMainUnity>();
        // Resume before the first frame, so before Start runs.
        Engine.Pause(false);
        Engine.Step();
        Assert.True(StepUntil(() => Has(UpdateStatus.HAVE_UPDATE)));
        PlayerPrefs.SetString("LeaveTime", DateTime.Now.AddSeconds(-10).ToString());
        // Resume with no game loaded must only log, without any exception.
        Engine.Pause(false);
        Assert.Contains("[TapDB] onResume", Output);
        Assert.DoesNotContain("Exception", Output);
        // Disposed here because StartUpToDate replaces m_Server, and Dispose ends only the latest
        // one.
        m_Server.Dispose();
        Fresh();
        // Cleared so the checks below see only the second half.
        m_Out.GetStringBuilder().Clear();

        GameMainUnity root = StartUpToDate();
        Engine.Pause(true);
        // Pausing stores the current time as LeaveTime; five seconds allow for a slow run.
        Assert.True(Math.Abs((DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("LeaveTime"))).TotalSeconds) < 5);
        Assert.Contains("[TapDB] onStop", Output);

        // 44 seconds is under the 45 second limit: the game resyncs server time and goes on.
        PlayerPrefs.SetString("LeaveTime", DateTime.Now.AddSeconds(-44).ToString());
        Engine.Pause(false);
        Assert.Contains("[HotUpdate] DQ.CS2GSHandler.ReqServerTime", Output);
        Assert.Contains("[TapDB] onResume", Output);
        Assert.DoesNotContain("DQ.GameMain.Terminate", Output);

        // 45 seconds reaches the limit: no second resync, the login scene reloads and the root is
        // destroyed by the next frame.
        PlayerPrefs.SetString("LeaveTime", DateTime.Now.AddSeconds(-45).ToString());
        Engine.Pause(false);
        Engine.Step();
        Assert.Equal(1, Occurrences(Output, "DQ.CS2GSHandler.ReqServerTime"));
        Assert.Contains("[HotUpdate] DQ.GameMain.ReloadLoginScene", Output);
        Assert.True(root == null);
    }

    [Fact]
    public void Quit_TerminatesEveryManager()
    {
        StartUpToDate();
        Engine.Quit();

        Assert.Contains("[HotUpdate] DQ.GameMain.Terminate", Output);
        Assert.False((bool)typeof(ResourceManager).GetField("m_bIsInitialize", Any).GetValue(ResourceManager.Instance));
        Assert.False((bool)typeof(CoroutineManager).GetField("m_bInitialized", Any).GetValue(CoroutineManager.Instance));
        // After quit the logger must print nothing, so the output length stays unchanged.
        int before = Output.Length;
        MMLogger.Log("after quit");
        Assert.Equal(before, Output.Length);
    }

    [Theory]
    [InlineData("1.2.10", "1.2.9", 1)]
    [InlineData("1.2", "1.2.0", 0)]
    [InlineData("1.2.9", "1.2.10", -1)]
    public void CompareVersionNumber_ComparesNumericParts(string lhs, string rhs, int expected)
    {
        // Parts compare as numbers, so 10 beats 9 though "10" sorts first as text, and a missing
        // part counts as 0, making 1.2 equal 1.2.0; the result is 1, 0 or -1.
        Assert.Equal(expected, UpdateManager.Instance.CompareVersionNumber(lhs, rhs));
    }
}
