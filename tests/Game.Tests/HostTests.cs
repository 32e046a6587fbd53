/*
 * Runs scene scripts the way the host program does: each test adds components to GameObjects,
 * advances frames with Engine.Step, clicks with Engine.Click, and checks recorded GUI calls,
 * console output, animator parameters or transforms. The constructor clears UNITY_PLATFORM and
 * UNITY_SCENE and resets the engine, so every test starts off Android at 30 captured frames per
 * second. Dispose resets the engine again, shuts down the logger singleton and the Cubism async
 * handler, and puts back the saved variables. Console output is compared by swapping Console.Out
 * for a StringWriter around the code under test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.Raycasting;
using Live2D.Cubism.Framework.Tasking;
using Live2D.Cubism.Rendering.Masking;
using Live2D.Cubism.Samples.AsyncBenchmark;
using Live2D.Cubism.Samples.LookAt;
using Live2D.Cubism.Samples.Masking;
using Live2D.Cubism.Samples.Raycasting;
using MMLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The scene scripts as the host program runs them: components on GameObjects, frames stepped.
public class HostTests : IDisposable
{
    /// <summary>
    /// Read when the fields initialize, before the constructor clears them, so Dispose can restore
    /// what the process had.
    /// </summary>
    readonly string m_OldPlatform = Environment.GetEnvironmentVariable("UNITY_PLATFORM");
    readonly string m_OldScene = Environment.GetEnvironmentVariable("UNITY_SCENE");

    public HostTests()
    {
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        Environment.SetEnvironmentVariable("UNITY_SCENE", null);
        Engine.Reset();
        // Time.captureFramerate fixes each frame's deltaTime at 1/rate times timeScale, here 33.3
        // ms, which makes frame counts stand for exact times.
        Time.captureFramerate = 30;
    }

    public void Dispose()
    {
        Engine.Reset();
        // The logger is initialized by a test below; shutting it down here means the next test
        // starts with it uninitialized.
        MMSingleton<MMLogger>.Instance.Uninit();
        CubismBuiltinAsyncTaskHandler.Deactivate();
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", m_OldPlatform);
        Environment.SetEnvironmentVariable("UNITY_SCENE", m_OldScene);
    }

    /// <summary>
    /// Console.Out is put back in the finally block, so a failing assertion inside the action does
    /// not leave the console redirected for later tests.
    /// </summary>
    static string Output(Action action)
    {
        TextWriter old = Console.Out;
        var sw = new StringWriter();
        Console.SetOut(sw);
        try { action(); } finally { Console.SetOut(old); }
        return sw.ToString();
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Compares by distance with a 1e-4 tolerance, since directions computed from rotations are
        // not exact in float math.
        Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// Subclassing MMFPS gives access to its static counters, which keep their values between tests
    /// and must be zeroed first.
    /// </summary>
    class FpsReset : MMFPS
    {
        public static void Clear() { FPS = 0; ms_nframeCount = 0; ms_fElapsedTimer = 0; }
    }

    [Fact]
    public void MMFPS_AveragesOverHalfASecond_AndDrawsAtLeftEdgeHalfWayDown()
    {
        FpsReset.Clear();
        new GameObject("fps").AddComponent<MMFPS>();
        Time.captureFramerate = 80;
        // At 80 fps one frame is 12.5 ms; 39 frames total 487.5 ms, under half a second, so no
        // rate has been computed yet.
        Engine.Step(39);
        Assert.Equal(0f, MMFPS.FPS);
        Time.timeScale = 2.6f;
        // Time scale 2.6 makes this frame 32.5 ms, so 40 frames take 520 ms: 40 / 0.52 ≈ 76.9,
        // shown as 77.
        Engine.Step();
        Assert.Equal(77f, MMFPS.FPS);
        GUIRecord label = Assert.Single(Engine.LastGUI);
        Assert.Equal("FPS:77", label.Text);
        // The label is drawn 10 pixels from the left, half way down the screen, in a 300 by 300
        // box.
        Assert.Equal(new Rect(10f, Screen.height * 0.5f, 300f, 300f), label.Rect);
        // The count starts again: 19 frames of 26 ms are under half a second, the 20th is not.
        Time.timeScale = 2.08f;
        Engine.Step(19);
        Assert.Equal(77f, MMFPS.FPS);
        Engine.Step();
        // 20 frames over 0.52 s give ≈ 38.46, shown as 38.
        Assert.Equal(38f, MMFPS.FPS);
    }

    [Fact]
    public void DHLog_DrawsNineRows_TracksEachButtonsEvent_AndBackLoadsTheDemoScene()
    {
        var log = new GameObject("DHLog").AddComponent<DHLog>();
        Engine.Step();
        // Rows are a ninth of the screen high; row i is at y = h·i + 10, inset 50 pixels each side
        // and 10 pixels shorter than the row.
        int h = Screen.height / 9;
        string[] texts = { "DHLogDemo", "Back", "appstart log", "login log", "pay log", "ups log", "fps log", "logout log" };
        Assert.Equal(texts, Engine.LastGUI.Select(r => r.Text));
        for (int i = 0; i < texts.Length; i++)
        {
            Assert.Equal(i == 0 ? "Label" : "Button", Engine.LastGUI[i].Kind);
            Assert.Equal(new Rect(50, h * i + 10, Screen.width - 100, h - 10), Engine.LastGUI[i].Rect);
        }
        // Clicks at x = 100, in the middle of a row, and steps one frame so the click is handled
        // in that frame's OnGUI; the returned text is whatever was printed.
        Func<int, string> click = row => Output(() => { Engine.Click(100, h * row + h / 2); Engine.Step(); });
        // Row 0 is a label, so clicking it prints nothing.
        Assert.Equal("", click(0));
        Assert.Equal("[DHSDK] track appstart {start_type=1}", click(2).Trim());
        Assert.StartsWith("[DHSDK] track login {zid=1, server_id=1, role_id=7812312,", click(3));
        string pay = click(4);
        // The pay button queries the login channel before it tracks the payment, so two lines are
        // printed.
        Assert.StartsWith("[DHSDK] query login_channelId" + Environment.NewLine + "[DHSDK] track pay {pay_channel=, pay_time=2018-01-01 12:22:13,", pay);
        Assert.Contains("pay_amount=30, currency_unit=1, currency_type=CNY,", pay);
        Assert.StartsWith("[DHSDK] track ups_delay {fps=30, zid=102,", click(5));
        Assert.StartsWith("[DHSDK] track ups_fps {fps=30,", click(6));
        Assert.StartsWith("[DHSDK] track logout {zid=1,", click(7));
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        click(1);
        // The scene change takes effect on a later frame; once it does, the DHLog object of the
        // old scene is destroyed, which Unity's overloaded == reports as null.
        Engine.Step();
        Assert.Equal("DHUnionSDKUnityDemo", SceneManager.GetActiveScene().name);
        Assert.True(log == null);
    }

    static MainMenuModelController Menu(out Animator animator)
    {
        var go = new GameObject("model");
        animator = go.AddComponent<Animator>();
        var menu = go.AddComponent<MainMenuModelController>();
        // The controller uses its private _animator field; reflection sets it before the first
        // Step runs the component's start-up, after which state is 1.
        typeof(MainMenuModelController).GetField("_animator", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, animator);
        Engine.Step();
        return menu;
    }

    [Fact]
    public void MainMenuModel_TapsReadyEmotesThenCollapse_AndCollapseTimesBackToIdle()
    {
        Animator anim;
        var menu = Menu(out anim);
        Assert.Equal(1, anim.GetInteger("state"));
        menu.Tap();
        Assert.Equal(2, anim.GetInteger("state"));
        // Going from idle (1) to ready (2) sets no trigger.
        Assert.Empty(anim.triggerHistory);
        for (int i = 0; i < 9; i++)
        {
            menu.Tap();
        }
        Assert.Equal(new[] { "emo1", "emo1", "emo1" }, anim.triggerHistory.Take(3));
        Assert.Equal(9, anim.triggerHistory.Count);
        Assert.All(anim.triggerHistory, t => Assert.Contains(t, new[] { "emo1", "emo2" }));
        Assert.Equal(2, anim.GetInteger("state"));
        menu.Tap();
        // The eleventh tap switches to state 3 and sets no trigger.
        Assert.Equal(3, anim.GetInteger("state"));
        Assert.Equal(9, anim.triggerHistory.Count);
        Time.captureFramerate = 10;
        // At 10 fps, 48 frames are 4.8 s: still in state 3, and taps there neither change state
        // nor add triggers.
        Engine.Step(48);
        menu.Tap();
        menu.Tap();
        Assert.Equal(3, anim.GetInteger("state"));
        Assert.Equal(9, anim.triggerHistory.Count);
        // Four more frames reach 5.2 s, past the state 3 time, and the animator is back at state
        // 1.
        Engine.Step(4);
        Assert.Equal(1, anim.GetInteger("state"));
    }

    [Fact]
    public void MainMenuModel_ReadyTimesOutFourSecondsAfterTheLastTap_AndCountsTapsAfresh()
    {
        Animator anim;
        var menu = Menu(out anim);
        Time.captureFramerate = 10;
        menu.Tap();
        // 3.8 s after the first tap, short of the four-second timeout.
        Engine.Step(38);
        for (int i = 0; i < 5; i++)
        {
            menu.Tap();
        }
        // The five taps restart the timeout, so another 3.8 s still leaves state 2; four more
        // frames (4.2 s) end it.
        Engine.Step(38);
        Assert.Equal(2, anim.GetInteger("state"));
        Engine.Step(4);
        Assert.Equal(1, anim.GetInteger("state"));
        anim.triggerHistory.Clear();
        // From idle the first tap only goes to ready again and the next three give emo1, as at the
        // start, so the earlier taps no longer count.
        menu.Tap();
        menu.Tap();
        menu.Tap();
        menu.Tap();
        Assert.Equal(new[] { "emo1", "emo1", "emo1" }, anim.triggerHistory);
    }

    [Fact]
    public void ParticlePlayer_Play_StopsAndPlaysEverySystemFoundAtAwake()
    {
        var root = new GameObject("fx");
        var own = root.AddComponent<ParticleSystem>();
        var child = new GameObject("child").AddComponent<ParticleSystem>();
        child.transform.SetParent(root.transform);
        var grandChild = new GameObject("grandChild").AddComponent<ParticleSystem>();
        grandChild.transform.SetParent(child.transform);
        // The child was already playing; its recorded calls are cleared so only the player's own
        // calls remain.
        child.Play();
        child.calls.Clear();
        // AddComponent runs Awake at once, which is when the player collects the systems on this
        // object and below it.
        var player = root.AddComponent<ParticlePlayer>();
        // Added after Awake, so the player never touches it.
        var late = new GameObject("late").AddComponent<ParticleSystem>();
        late.transform.SetParent(root.transform);
        player.Play();
        foreach (ParticleSystem ps in new[] { own, child, grandChild })
        {
            Assert.Equal(new[] { "Stop", "Play" }, ps.calls);
            Assert.True(ps.isPlaying);
        }
        Assert.Empty(late.calls);
    }

    /// <summary>
    /// The expected log texts in the order CallAll makes the calls; each is printed with a
    /// "[DEFAULT]:" prefix off Android.
    /// </summary>
    static readonly string[] s_Logs = { "Start to Login", "Logout", "UserCenter", "SwitchAccount", "ExitApp", "Start to Pay", "RealName", "EnterGame", "CreateRole", "UpgradeRole", "ExitRole" };

    /// <summary>
    /// Calls every bridge method once, with distinct arguments so each printed line can be matched
    /// to its call.
    /// </summary>
    static void CallAll()
    {
        AXESDKBrige.Login();
        AXESDKBrige.Logout();
        AXESDKBrige.UserCenter();
        AXESDKBrige.SwitchAccount();
        AXESDKBrige.ExitApp();
        AXESDKBrige.Pay("{\"order\":7}");
        AXESDKBrige.RealName();
        AXESDKBrige.EnterGame("enter");
        AXESDKBrige.CreateRole("create");
        AXESDKBrige.UpgradeRole("up");
        AXESDKBrige.ExitRole("exit");
    }

    [Fact]
    public void AXESDKBrige_OffAndroid_OnlyLogs_AndGettersGiveDefaults()
    {
        MMSingleton<MMLogger>.Instance.Init();
        bool support = true;
        string channel = null;
        string output = Output(() => { CallAll(); support = AXESDKBrige.IsSupportExit(); channel = AXESDKBrige.GetChannel(); });
        // Split by line, dropping empties, so the comparison is line by line against s_Logs.
        Assert.Equal(s_Logs.Select(l => "[DEFAULT]:" + l), output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        Assert.False(support);
        // Off Android the getters return fixed defaults: no exit support and channel "0".
        Assert.Equal("0", channel);
    }

    [Fact]
    public void AXESDKBrige_OnAndroid_CallsTheSameNamedMethodOnTheCurrentActivity()
    {
        // With UNITY_PLATFORM set to Android the bridge goes through AndroidJava, which prints
        // each object fetch and each call.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
        string output = Output(() => { CallAll(); AXESDKBrige.IsSupportExit(); AXESDKBrige.GetChannel(); });
        const string activity = "AndroidJava com.unity3d.player.UnityPlayer.currentActivity";
        // Each call first fetches the current activity, which prints its own line; those lines are
        // removed to leave only the method calls.
        string[] calls = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where(l => l != activity).ToArray();
        // Arguments pass through unchanged, and GetChannel calls GetChannelID on the Java side.
        Assert.Equal(new[] { "Login()", "Logout()", "UserCenter()", "SwitchAccount()", "ExitApp()", "Pay({\"order\":7})", "RealName()", "EnterGame(enter)", "CreateRole(create)", "UpgradeRole(up)", "ExitRole(exit)", "IsSupportExit()", "GetChannelID()" }.Select(c => activity + "." + c), calls);
    }

    /// <summary>
    /// Draws labels a to g with spaces between them: vertical between b and c, horizontal between e
    /// and f, and vertical inside the d–f row.
    /// </summary>
    class SpacedGUI : MonoBehaviour
    {
        void OnGUI()
        {
            GUILayout.Label("a");
            GUILayout.Label("b");
            GUIHelper.InsertYSpace(30);
            GUILayout.Label("c");
            GUILayout.BeginHorizontal();
            GUILayout.Label("d");
            GUILayout.Label("e");
            GUIHelper.InsertXSpace(25);
            GUILayout.Label("f");
            GUIHelper.InsertYSpace(50);
            GUILayout.EndHorizontal();
            GUILayout.Label("g");
        }
    }

    [Fact]
    public void GUIHelper_InsertsSpaceAlongTheLayout_AndVerticalSpaceInsideARow()
    {
        new GameObject("gui").AddComponent<SpacedGUI>();
        Engine.Step();
        Rect[] r = Engine.LastGUI.Select(x => x.Rect).ToArray();
        // The b-to-c gap is the usual label gap plus 30.
        Assert.Equal(r[1].y - r[0].y + 30, r[2].y - r[1].y);
        Assert.Equal(r[4].x - r[3].x + 25, r[5].x - r[4].x);
        // d and f share a row, and the 50 of vertical space inside the row pushes g at least 50
        // below it.
        Assert.True(r[3].y == r[5].y && r[6].y >= r[3].y + 50);
    }

    [Fact]
    public void Billboarder_FacesAPerspectiveCameraAndAgainstAnOrthographicOnesForward()
    {
        var cam = new GameObject("cam").AddComponent<Camera>();
        cam.transform.position = new Vector3(3f, 0f, -4f);
        var board = new GameObject("board").AddComponent<Billboarder>();
        board.CameraToFace = cam;
        Engine.Step();
        // The camera at (3, 0, −4) is 5 from the board at the origin, so facing it gives forward
        // (0.6, 0, −0.8).
        Near(new Vector3(0.6f, 0f, -0.8f), board.transform.forward);
        cam.orthographic = true;
        cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Engine.Step();
        // The orthographic camera turned 90° about y looks along +x; the board's forward points
        // the opposite way and its up stays world up.
        Near(new Vector3(-1f, 0f, 0f), board.transform.forward);
        Near(Vector3.up, board.transform.up);
    }

    [Fact]
    public void FpsCounter_WritesTheExponentialAverageOfDeltaTime()
    {
        var text = new GameObject("ui").AddComponent<Text>();
        var counter = new GameObject("fps").AddComponent<FpsCounter>();
        counter.FpsUi = text;
        Time.captureFramerate = 50;
        Engine.Step();
        // At 50 fps a frame is 0.02 s; the average starts at 0 and moves a tenth of the way, to
        // 0.002 s, shown as 500 fps.
        Assert.Equal("(500 fps)", text.text);
        Engine.Step(200);
        // After 200 frames the average has settled on 0.02 s.
        Assert.Equal("(50 fps)", text.text);
        Time.timeScale = 1.5f;
        Engine.Step();
        // A 0.03 s frame moves the average to 0.02 + 0.1 × 0.01 = 0.021 s, and 1 / 0.021 ≈ 47.6
        // shows as 48.
        Assert.Equal("(48 fps)", text.text);
    }

    [Fact]
    public void AsyncToggler_FollowsEnableAsync_AndDeactivatesOnDestroy()
    {
        var toggler = new GameObject("async").AddComponent<AsyncToggler>();
        // Adding the component does not activate the handler; the first frame does.
        Assert.False(CubismBuiltinAsyncTaskHandler.Activated);
        Engine.Step();
        Assert.True(CubismBuiltinAsyncTaskHandler.Activated);
        toggler.EnableAsync = false;
        Engine.Step();
        Assert.False(CubismBuiltinAsyncTaskHandler.Activated);
        toggler.EnableAsync = true;
        Engine.Step();
        Assert.True(CubismBuiltinAsyncTaskHandler.Activated);
        var idle = new GameObject("idle").AddComponent<AsyncToggler>();
        idle.EnableAsync = false;
        Engine.Step();
        Object.Destroy(idle.gameObject);
        Engine.Step();
        // With only the idle toggler destroyed, the handler stays active.
        Assert.True(CubismBuiltinAsyncTaskHandler.Activated);
        Object.Destroy(toggler.gameObject);
        Engine.Step();
        // Destroying the toggler that enabled async deactivates the handler.
        Assert.False(CubismBuiltinAsyncTaskHandler.Activated);
    }

    static void Drawable(CubismModel model, string name, float z, bool raycastable)
    {
        var go = new GameObject(name);
        go.transform.SetParent(model.transform);
        go.transform.position = new Vector3(0f, 0f, z);
        go.AddComponent<CubismDrawable>().Bounds = new Bounds(Vector3.zero, new Vector3(2f, 2f, 0.1f));
        if (raycastable)
        {
            go.AddComponent<CubismRaycastable>();
        }
    }

    [Fact]
    public void RaycastHitDisplay_OnClickWritesHitCountAndDrawableNames()
    {
        var cam = new GameObject("Main Camera");
        // Tagged MainCamera so Camera.main finds it; it sits 10 units in front of the drawables.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
        var model = new GameObject("model").AddComponent<CubismModel>();
        model.gameObject.AddComponent<CubismRaycaster>();
        Drawable(model, "Face", 0f, true);
        Drawable(model, "Hair", -1f, true);
        Drawable(model, "Shadow", -2f, false);
        var display = new GameObject("display").AddComponent<RaycastHitDisplay>();
        display.Model = model;
        display.ResultsText = new GameObject("results").AddComponent<Text>();
        Engine.Step(2);
        Assert.Equal("", display.ResultsText.text);
        Engine.Click(Screen.width / 2f, Screen.height / 2f);
        Engine.Step();
        // A click at the centre hits Face and Hair but not the non-raycastable Shadow; the count
        // comes first, then each name with a trailing newline, nearest first (Hair at z = −1).
        Assert.Equal("2\nHair\nFace\n", display.ResultsText.text);
        Engine.Click(10f, 10f);
        Engine.Step();
        // A miss writes only the count, with no newline.
        Assert.Equal("0", display.ResultsText.text);
    }

    [Fact]
    public void MaskTexturePreview_PutsTheMaskTextureOnItsRenderersMaterialAtStart()
    {
        var preview = new GameObject("preview").AddComponent<MaskTexturePreview>();
        preview.MaskTexture = ScriptableObject.CreateInstance<CubismMaskTexture>();
        // Adding the preview also puts a Renderer on its object.
        Renderer renderer = preview.GetComponent<Renderer>();
        Assert.NotNull(renderer);
        Engine.Step();
        // The texture is set during Start, on the first frame.
        Assert.Same((Texture)preview.MaskTexture, renderer.material.mainTexture);
    }
}
