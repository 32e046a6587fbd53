/*
 * Unit tests for the game's UI components and static managers, driven frame by frame through
 * Engine.Step at 8 frames a second, so one frame is 0.125 s of game time. The constructor and
 * Dispose both run Fresh, and each test gets its own TempPaths root and invariant culture, so no
 * test sees another's singletons or files. Resources are written as text files under
 * Assets/Resources with Res. Localisation tables are built from JSON rows with Row and Table, then
 * Loc initialises ResourceManager before LocalizationHelper. Set and First use reflection to reach
 * private fields that the setups and assertions depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BELVOLOR;
using Live2D.Cubism.Rendering.Masking;
using MMLib;
using MMLib.UI;
using SG;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using TT = MMLib.UITweenAnimation.UITweenType;
using L = MMLib.LocalizationHelper;

public class UiTests : IDisposable
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
    readonly TempPaths m_Paths = new TempPaths();
    readonly string m_Root;
    /// <summary>
    /// Saved so that Dispose can restore the culture that the constructor and the language tests
    /// replace.
    /// </summary>
    readonly CultureInfo m_Culture = Thread.CurrentThread.CurrentCulture;

    public class Pt { public int X; public string N; }
    /// <summary>
    /// Every item is 90 wide, and with contentSpacing 10 each one takes the 100-unit step the
    /// scroll assertions count in.
    /// </summary>
    class Data : LoopScrollBaseData { public override float GetSize() { return 90f; } }
    /// <summary>
    /// The OnInit counter lets the singleton test check that creating the instance initialises it
    /// exactly once.
    /// </summary>
    class Solo : MMMonoSingleton<Solo> { public int Inits; protected override void OnInit() { Inits++; } }
    /// <summary>
    /// Countdown entities advance only through TimeCountDownManager.OnUpdate, and this component
    /// calls it once per frame while it is in the scene.
    /// </summary>
    class Pump : MonoBehaviour { void Update() { TimeCountDownManager.Instance.OnUpdate(); } }

    // Each test gets its own dataPath and persistentDataPath, fresh singletons and 8 frames a second.
    public UiTests()
    {
        m_Root = m_Paths.Root;
        Directory.CreateDirectory(m_Root + "/Assets/StreamingAssets/Contents");
        // Fixes number formatting for the asserted strings; the language-fallback test sets its
        // own cultures after this.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Fresh();
        Time.captureFramerate = 8;
    }

    public void Dispose()
    {
        // Reset again on teardown, so singletons built by this test don't carry into the next.
        Fresh();
        Thread.CurrentThread.CurrentCulture = m_Culture;
        m_Paths.Dispose();
    }

    /// <summary>
    /// Writes private or static fields; pass null as target for static ones.
    /// </summary>
    static void Set(Type t, string field, object target, object value) { t.GetField(field, Any).SetValue(target, value); }

    static void Fresh()
    {
        Engine.Reset();
        TestState.ResetManagers(typeof(ResourceManager), typeof(AssetBundleManager), typeof(ShaderManager), typeof(L), typeof(MMLogger), typeof(TimeManager),
            typeof(TimeCountDownManager), typeof(CoroutineManager));
    }

    void Res(string name, string text) { File.WriteAllText(m_Root + "/Assets/Resources/" + name, text); }
    /// <summary>
    /// Values are inserted without escaping, so they must not contain quotes or backslashes.
    /// </summary>
    static string Row(string k, string zh, string en) { return "{\"Key\":\"" + k + "\",\"Chinese\":\"" + zh + "\",\"English\":\"" + en + "\"}"; }
    static string Table(params string[] rows) { return "[" + string.Join(",", rows) + "]"; }

    // The pre-text table, read as the game root starts: ResourceManager first, then LocalizationHelper.
    void Loc(params string[] rows)
    {
        Res("Local_PreText.txt", Table(rows));
        ResourceManager.Instance.Initialize();
        L.Instance.Initialize();
    }

    static string Capture(Action a)
    {
        TextWriter old = Console.Out, w = new StringWriter();
        Console.SetOut(w);
        // The finally restores Console.Out even if the action throws, so later output still
        // reaches the real console.
        try { a(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    /// <summary>
    /// Disabling and re-enabling runs the enable path again, which is where StyleText reloads its
    /// text.
    /// </summary>
    static void Toggle(Component c) { c.gameObject.SetActive(false); c.gameObject.SetActive(true); }
    static Vector2 Pos(Component c) { return ((RectTransform)c.transform).anchoredPosition; }
    /// <summary>
    /// Comparing 0–255 channel text avoids float equality on Color.
    /// </summary>
    static string Rgb(Color c) { return ((Color32)c).ToString(); }

    // A static label as a scene holds it: made under an inactive object, then enabled.
    static StyleText Label(Language lang)
    {
        L.Instance.SetLanguage(lang);
        var go = new GameObject("L");
        go.SetActive(false);
        var t = go.AddComponent<StyleText>();
        // Set while the object is inactive, so the first enable already sees the key and the
        // static flag.
        t.horizontalOverflow = HorizontalWrapMode.Overflow; t.m_StaticLabel = true; t.m_UniqueKey = "hi";
        go.SetActive(true);
        return t;
    }

    [Fact]
    public void StyleText_StyleColourOutlineSizeAndText()
    {
        Loc(Row("hi", "你好", "Hello"));
        StyleText t = Label(Language.English);
        // The Overflow set before enabling has been replaced, so enabling applies its own wrap
        // settings.
        Assert.True(t.horizontalOverflow == HorizontalWrapMode.Wrap && t.verticalOverflow == VerticalWrapMode.Overflow);
        Assert.Equal("Hello", t.text);
        t.FontColorStyle = StyleText.ColorStyle.正文_橙色; t.UpdateColor();
        Assert.Equal("RGBA(255, 146, 36, 255)", Rgb(t.color));
        Assert.Null(t.GetComponent<Outline>());
        t.FontColorStyle = StyleText.ColorStyle.白底蓝色边框; t.UpdateColor();
        // A second UpdateColor with the same bordered style must still leave one Outline, which
        // Single checks.
        t.UpdateColor();
        Assert.Equal("RGBA(44, 112, 176, 255)", Rgb(t.GetComponents<Outline>().Single().effectColor));
        t.FontColorStyle = StyleText.ColorStyle.白色; t.UpdateColor();
        // A style without a border removes the Outline again.
        Assert.Null(t.GetComponent<Outline>());
        Set(typeof(StyleText), "m_SizeStyle", t, StyleText.SizeStyle.大展示); t.UpdateSize();
        // m_SizeStyle is private, so it was set by reflection before UpdateSize applied it.
        Assert.Equal(48, t.fontSize);
        // The text is reloaded on enable only when the language differs from the last applied one,
        // and always on the first enable.
        t.text = "x";
        Toggle(t);
        Assert.Equal("x", t.text);
        L.Instance.SetLanguage(Language.Chinese);
        Toggle(t);
        Assert.Equal("你好", t.text);
        // A new label made while Chinese is active gets the Chinese text on its first enable.
        Assert.Equal("你好", Label(Language.Chinese).text);
    }

    static UIAnimationCurveObject Curve(float time, AnimationCurve curve)
    {
        var o = ScriptableObject.CreateInstance<UIAnimationCurveObject>();
        // Both fields are private; each tween's duration comes from _time.
        Set(o.GetType(), "_time", o, time); Set(o.GetType(), "_animationCurve", o, curve);
        return o;
    }

    static UITweenAnimation Tween(Transform parent, TT type, Vector2 from, Vector2 to, float time, int group = 0)
    {
        var go = new GameObject("T");
        go.AddComponent<RectTransform>().SetParent(parent, false);
        var a = go.AddComponent<UITweenAnimation>();
        a.TweenType = type; a.From = from; a.To = to; a.Group = group;
        // A linear 0–1 curve makes progress proportional to time: a 0.25 s tween is half way after
        // one 0.125 s frame.
        a.Curve = Curve(time, AnimationCurve.Linear(0, 0, 1, 1));
        return a;
    }

    // Three tweens at once: a delayed reversed scale, an eased size over ReplaceTime, and a move
    // replaced (killed) by a reversed one after a frame.
    [Fact]
    public void Tween_ScaleSizeAndMoveWithDelayReverseEaseAndKill()
    {
        var s = Tween(null, TT.Scale, new Vector2(1, 1), new Vector2(3, 5), 0.5f);
        s.Delay = 0.25f; s.DoTween(true);
        var z = Tween(null, TT.Size, new Vector2(10, 10), new Vector2(30, 50), 9f);
        z.ReplaceTime = 0.5f;
        z.Curve = Curve(9f, new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        z.DoTween();
        var size = (RectTransform)z.transform;
        int first = 0, second = 0;
        var p = Tween(null, TT.AnchoredPosition, Vector2.zero, new Vector2(80, 0), 0.25f);
        p.DoTween(false, () => first++);
        Engine.Step(1);
        // The size runs over ReplaceTime 0.5 s, so t = 0.125/0.5 = 0.25; the flat-tangent curve
        // gives 3·0.25² − 2·0.25³ = 0.15625, so 10 + 20·0.15625 = 13.125 and 10 + 40·0.15625 =
        // 16.25. The move is at 80·0.125/0.25 = 40.
        Assert.True(size.sizeDelta == new Vector2(13.125f, 16.25f) && Pos(p) == new Vector2(40, 0));
        // Replaces the running move: its first callback never fires, and the reversed move starts
        // from 80.
        p.DoTween(true, () => second++);
        Engine.Step(1);
        // After 0.25 s the delay has just ended, so the reversed scale still sits at To; the
        // reversed move is back at 40.
        Assert.True(s.transform.localScale == new Vector3(3, 5, 1) && Pos(p) == new Vector2(40, 0));
        Engine.Step(2);
        // Now 0.25 s into the 0.5 s reversed scale, so half way between (3,5) and (1,1).
        Assert.Equal(new Vector3(2, 3, 1), s.transform.localScale);
        // The size finished at its 0.5 s ReplaceTime, not at the curve's 9 s.
        Assert.True(size.sizeDelta == new Vector2(30, 50) && z.IsComplete && !s.IsComplete);
        Engine.Step(2);
        Assert.True(s.transform.localScale == Vector3.one && Pos(p) == Vector2.zero);
        Assert.Equal(new[] { 0, 1 }, new[] { first, second });
    }

    [Fact]
    public void Controller_PlaysAGroupCallsBackOnceAndResets()
    {
        var ctl = new GameObject("Ctl").AddComponent<UITweenAnimationController>();
        var a = Tween(ctl.transform, TT.AnchoredPosition, Vector2.zero, new Vector2(10, 0), 0.25f, 1);
        var b = Tween(ctl.transform, TT.AnchoredPosition, Vector2.zero, new Vector2(20, 0), 0.5f, 1);
        var c = Tween(ctl.transform, TT.AnchoredPosition, new Vector2(5, 5), new Vector2(9, 9), 0.25f, 2);
        // d is a Scale tween in group 1, so its anchored position stays zero; c is in group 2 and
        // is not played with group 1.
        var d = Tween(ctl.transform, TT.Scale, Vector2.one, new Vector2(2, 3), 0.25f, 1);
        int done = 0;
        ctl.PlayTweenAnimation(1, false, () => done++);
        Engine.Step(3);
        // After 0.375 s the 0.25 s tween a is done but b (0.5 s) is not, and the group callback
        // waits for b.
        Assert.True(a.IsComplete && done == 0);
        Engine.Step(4);
        Assert.True(done == 1 && Pos(c) == Vector2.zero);
        ctl.PlayTweenAnimation(1, false, () => done++);
        // Resetting with true puts every group-1 tween at its To values while the replay was
        // running; the test expects that replay's callback never to fire.
        ctl.ResetPosition(1, true);
        Assert.True(Pos(a) == new Vector2(10, 0) && Pos(b) == new Vector2(20, 0) && Pos(d) == Vector2.zero && d.transform.localScale == new Vector3(2, 3, 1));
        Engine.Step(6);
        Assert.Equal(1, done);
        ctl.GroupId = 2; ctl.Reverse = true;
        // TestPlay is private; with GroupId 2 and Reverse set, it starts c at its To (9,9) and
        // runs it back to From.
        typeof(UITweenAnimationController).GetMethod("TestPlay", Any).Invoke(ctl, null);
        Assert.Equal(new Vector2(9, 9), Pos(c));
        Engine.Step(3);
        Assert.True(c.IsComplete && Pos(c) == new Vector2(5, 5));
    }

    // A 300-wide view over 8 items of 90 + 10 spacing, pooled from the prefab "Cell".
    LoopHorizontalScrollRect Scroll(GridLayoutGroup.Constraint? grid = null)
    {
        Res("Cell.prefab", "Cell RectTransform\n");
        var go = new GameObject("Scroll");
        go.SetActive(false);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
        var content = new GameObject("Content").AddComponent<RectTransform>();
        content.SetParent(go.transform, false);
        if (grid.HasValue)
        {
            var g = content.gameObject.AddComponent<GridLayoutGroup>();
            g.cellSize = new Vector2(30, 140); g.constraint = grid.Value;
        }
        var s = go.AddComponent<LoopHorizontalScrollRect>();
        s.content = content; s.totalCount = 8; s.contentSpacing = 10;
        s.dataSource = Enumerable.Range(0, 8).Select(i => (LoopScrollBaseData)new Data()).ToArray();
        s.prefabSource.prefabName = "Cell";
        go.SetActive(true);
        Engine.Step(1);
        return s;
    }

    /// <summary>
    /// itemTypeStart is the data index of the first shown item.
    /// </summary>
    static int First(LoopScrollRect s) { return (int)typeof(LoopScrollRect).GetField("itemTypeStart", Any).GetValue(s); }

    [Fact]
    public void LoopScroll_FillsFromThePoolAndReturnsPastThreshold()
    {
        var s = Scroll();
        RectTransform content = s.content, view = (RectTransform)s.transform;
        // A 300-wide view at 100 per item shows 3 items at x 0, 100 and 200.
        Assert.Equal(new[] { 3, 200, 300 }, new[] { content.childCount, (int)content.GetChild(2).localPosition.x, (int)content.sizeDelta.x });
        view.sizeDelta = new Vector2(450, 100);
        Engine.Step(1);
        Assert.Equal(5, content.childCount);
        // Scrolling 250 left pushes items 0 and 1 past the start; removing their 200 units moves
        // the content to −250 + 200 = −50 and the first index to 2.
        content.anchoredPosition = new Vector2(-250, 0);
        Engine.Step(1);
        Assert.Equal(new[] { 5, -50, 2, 5 }, new[] { content.childCount, (int)content.anchoredPosition.x, First(s), SGResourceManager.Instance.transform.childCount });
        // Scrolling to 150 brings items 0 and 1 back in front, and their 200 units shift the
        // content to 150 − 200 = −50.
        content.anchoredPosition = new Vector2(150, 0);
        Engine.Step(1);
        Assert.Equal(new[] { 6, -50, 0 }, new[] { content.childCount, (int)content.anchoredPosition.x, First(s) });
        view.sizeDelta = new Vector2(2000, 100);
        Engine.Step(1);
        // A 2000-wide view would fit more than the 8 items totalCount allows.
        Assert.Equal(8, content.childCount);
    }

    [Fact]
    public void LoopScroll_GridSizesByCellWidthAndAnotherConstraintOnlyLogs()
    {
        LoopHorizontalScrollRect s = null;
        // Flexible is not a handled constraint; the test expects a logged error rather than an
        // exception.
        string log = Capture(() => s = Scroll(GridLayoutGroup.Constraint.Flexible));
        Assert.Contains("Error: [LoopHorizontalScrollRect] unsupported GridLayoutGroup constraint", log);
        // With a grid the step is the 30 cell width plus 10 spacing, so the second cell sits at x
        // 40, and all 8 cells are built.
        Assert.Equal(new[] { 8, 40 }, new[] { s.content.childCount, (int)s.content.GetChild(1).localPosition.x });
    }

    static GameObject Child(GameObject parent, string name) { var go = new GameObject(name); go.transform.SetParent(parent.transform, false); return go; }

    [Fact]
    public void UIHelper_HashColoursStringsHierarchyAndFormats()
    {
        // With an odd number of arguments, Hash returns null rather than a partial table.
        Assert.True((int)MMUIHelper.Hash("a", 1, "b", 2)["b"] == 2 && MMUIHelper.Hash("a", 1, "b") == null);
        // 0.5 × 255 = 127.5 comes out as 7f; BuildString concatenates arguments without
        // separators.
        Assert.Equal(new[] { "ff7f00", "0a0bff", "a1True" }, new[] { MMUIHelper.RGB2Hex(new Color(1, 0.5f, 0)), MMUIHelper.RGB2Hex(10, 11, 255), MMUIHelper.BuildString("a", 1, true) });
        GameObject root = new GameObject("root"), a = Child(root, "A"), ax = Child(a, "X"), z = Child(Child(Child(root, "B"), "C"), "Z"), x = Child(root, "X");
        z.AddComponent<Text>();
        // Root's direct child X is returned instead of A/X, even though A comes first, so the
        // shallower match wins.
        Assert.Same(x.transform, MMUIHelper.FindDeepChild(root, "X"));
        Assert.Same(z.transform, MMUIHelper.FindDeepChild(root, "Z"));
        Assert.Same(z.transform, MMUIHelper.GetChild(root, "C/Z"));
        Assert.Same(z.GetComponent<Text>(), MMUIHelper.FindDeepChild<Text>(root, "Z"));
        MMUIHelper.SetLayer(root, "UI");
        int byName = z.layer;
        // By name, "UI" resolves to layer 5; by number, 2 is applied through the whole tree.
        MMUIHelper.SetLayer(root, 2);
        Assert.Equal(new[] { 5, 2 }, new[] { byName, z.layer });
        Transform target = new GameObject("target") { layer = 4 }.transform, at = a.transform;
        target.position = new Vector3(7, 7, 7);
        at.localScale = new Vector3(2, 2, 2);
        MMUIHelper.AddChildToTarget(target, at);
        // The move resets the scale, places the object at the target's world position and gives
        // the target's layer to the whole moved subtree.
        Assert.True(at.parent == target && at.localScale == Vector3.one && at.position == target.position && at.GetChild(0).gameObject.layer == 4);
        MMUIHelper.DestroyAllChildren(root.transform);
        int before = root.transform.childCount;
        Engine.Step(1);
        // Destruction takes effect only after the frame: both children remain until the next step.
        Assert.Equal(new[] { 2, 0 }, new[] { before, root.transform.childCount });
        // 1e7 stays as plain digits, while 12345678 and 2e10 are shortened with two decimals;
        // GetRecoverString(125) gives 2 min 5 s without padding.
        Assert.Equal(new[] { "10000000", "12.35M", "20.00B", "2:5" }, new[] { MMUIHelper.GetSNDisplay(1e7f), MMUIHelper.GetSNDisplay(12345678f), MMUIHelper.GetSNDisplay(2e10f), MMUIHelper.GetRecoverString(125) });
        // Seconds are padded to two digits below an hour; 3725 s is 1 h 2 min 5 s and prints
        // unpadded.
        Assert.Equal(new[] { "0:07", "0:45", "2:05", "2:10", "1:2:5" }, new[] { 7, 45, 125, 130, 3725 }.Select(MMUIHelper.FormatSecDisplay));
    }

    [Fact]
    public void TimeManager_DueNewestFirstAndCancelsEveryEntry()
    {
        var log = new List<string>();
        TimeManager.TimeFunction a = () => log.Add("a"), b = () => log.Add("b"), c = () => log.Add("c");
        TimeManager tm = TimeManager.Instance;
        tm.Initialize();
        tm.Invoke(a, 100); tm.Invoke(b, 100); tm.Invoke(c, 30); tm.Invoke(c, 60);
        tm.OnUpdate(20);
        Assert.Empty(log);
        // Cancelling c removes both of its entries, so neither the 30 nor the 60 fires.
        tm.CancelInvoke(c);
        tm.OnUpdate(80);
        // At 100 both a and b are due, and b, scheduled later, runs first.
        Assert.Equal("ba", string.Concat(log));
        tm.Invoke(a, 10);
        // Elapsed time adds up across calls: after 9 of 10 it is not due, and the next 1 makes it
        // due.
        tm.OnUpdate(9);
        Assert.Equal(2, log.Count);
        tm.OnUpdate(1);
        Assert.Equal("baa", string.Concat(log));
        TimeManager.TimeFunction d = null;
        d = () => { log.Add("d"); tm.CancelInvoke(d); tm.CancelInvoke(a); };
        tm.Invoke(a, 5); tm.Invoke(b, 5); tm.Invoke(d, 5);
        tm.OnUpdate(5);
        // d, the newest, runs first and cancels a during the same update, so only b follows and a
        // never runs.
        Assert.Equal("baadb", string.Concat(log));
    }

    [Fact]
    public void CountDown_CrossingsAndARestartingFinishOnlyThroughOnUpdate()
    {
        var log = new List<string>();
        TimeCountDownEntity e1 = new TimeCountDownEntity(), e2 = new TimeCountDownEntity();
        e1.SetValue(3600.0625f);
        Func<string, Action<int, int, int>> on = k => (h, m, s) => log.Add(k + h + "," + m + "," + s);
        e1.SetOnSecond(on("s")); e1.SetOnMinute(on("m")); e1.SetOnHour(on("h"));
        // The finish handler restarts e2 only while the log holds fewer than 5 lines.
        e2.SetValue(0.1875f); e2.SetOnFinished(() => { log.Add("fin"); if (log.Count < 5) { e2.SetValue(0.25f); e2.Start(); } });
        e1.Start(); e2.Start();
        TimeCountDownManager.Instance.AddToPool(e1); TimeCountDownManager.Instance.AddToPool(e2);
        Engine.Step(1);
        // No pump exists yet, so nothing calls OnUpdate and one frame changes nothing.
        Assert.Equal(3600.0625f, e1.GetValue());
        new GameObject("pump", typeof(Pump));
        Engine.Step(1);
        // One frame takes e1 from 3600.0625 to 3599.9375, crossing a second, minute and hour
        // boundary at once; each handler gets the same arguments.
        Assert.Equal("s0,59,3599 m0,59,3599 h0,59,3599", string.Join(" ", log));
        Engine.Step(4);
        // e2 (0.1875) finishes on the second pumped frame as the 4th line and restarts at 0.25;
        // two frames later it finishes as the 5th and stays stopped. e1 crosses no further whole
        // second.
        Assert.Equal("s0,59,3599 m0,59,3599 h0,59,3599 fin fin", string.Join(" ", log));
        Assert.True(e1.IsActive && !e2.IsActive);
    }

    static IEnumerator Ticks(Action tick)
    {
        while (true)
        {
            tick();
            yield return null;
        }
    }

    [Fact]
    public void CoroutineManager_EndFrameOnceDelayedStrictlyAfterTerminateStops()
    {
        var cm = CoroutineManager.Instance;
        cm.Initialize();
        int end = 0, late = 0, gone = 0, ticks = 0;
        // The inner call is queued from inside an end-of-frame call; the test expects it to run
        // exactly once.
        cm.InvokeEndFrame(() => cm.InvokeEndFrame(() => end++));
        cm.Invoke(() => late++, 0.25f);
        Engine.Step(3);
        Assert.Equal(new[] { 1, 0 }, new[] { end, late });
        Engine.Step(1);
        // The 0.25 s delay has not run after three frames but has after the fourth.
        Assert.Equal(new[] { 1, 1 }, new[] { end, late });
        IEnumerator r = Ticks(() => ticks++);
        cm.StartCoroutine(r);
        Engine.Step(2);
        cm.StopCoroutine(r);
        Engine.Step(2);
        // StartCoroutine runs the iterator to its first yield at once, then once per frame: 1 + 2
        // = 3, and nothing after the stop.
        Assert.Equal(3, ticks);
        Assert.Equal("_CoroutineBehaviour", CoroutineBehaviour.Instance.name);
        cm.InvokeEndFrame(() => gone++); cm.Invoke(() => gone++, 0f);
        // Terminate drops both queued calls, so neither runs; Initialize then makes the manager
        // work again.
        cm.Terminate();
        Engine.Step(3);
        Assert.Equal(0, gone);
        cm.Initialize(); cm.InvokeEndFrame(() => end++);
        Engine.Step(1);
        Assert.Equal(2, end);
    }

    [Fact]
    public void Logger_SilentBeforeInitThenPrefixedPerChannel()
    {
        var lines = new LogLines();
        string console = Capture(() =>
        {
            MMLogger.Log("early");
            MMLogger.Instance.AddListener(lines);
            MMLogger.Instance.Init();
            // The listener is added before and after Init, yet each line reaches it only once.
            MMLogger.Instance.AddListener(lines);
            MMLogger.Log("a");
            MMLogger.LogWarning("b");
            MMLogger.LogServer("c");
            MMLogger.Instance.EnableChannel(MMLogger.LOGCHANNEL.WARNING, false);
            MMLogger.LogWarning("d");
            MMLogger.Instance.DisableAllChannel();
            MMLogger.LogError("e");
        });
        // d is dropped because WARNING is off, and e because all channels are off.
        Assert.Equal(new[] { "[DEFAULT]:a", "[WARNING]:b", "[SERVER]:c" }, lines);
        Assert.True(console.Contains("[DEFAULT]:a") && !console.Contains("early"));
    }

    [Fact]
    public void Localization_TablesFirstKeyWinsMissingKeyAndFormats()
    {
        Res("Lang1.txt", Table(Row("t", "表", "Table"), Row("f", "{0}{1}{2}{3}", "{0}/{1}/{2}/{3}")));
        Res("Lang2.txt", Table(Row("t", "二", "Second")));
        // The duplicate "hi" row is ignored, so the first row's values win.
        Loc(Row("hi", "你好", "Hello"), Row("hi", "重", "Dup"), Row("t", "预", "Pre"));
        L.Instance.SetLanguage(Language.English);
        Assert.Equal(new[] { "Hello", "Pre" }, new[] { L.FormatString("hi"), L.FormatString("t") });
        // Lang1's "t" replaces the pre-text "Pre", while Lang2, loaded later, does not replace
        // Lang1's.
        L.Instance.InitLocalData(new List<string> { "Assets/Contents/Json/Lang1.txt", "Assets/Contents/Json/Lang2.txt" });
        // A missing key comes back as itself, and an unknown key is used as the format string, so
        // "{0}!" with "a" gives "a!".
        Assert.Equal(new[] { "Table", "none", "1/2/3/4", "a!", "1-2", "123" }, new[] { L.FormatString("t"), L.FormatString("none"),
            L.FormatString("f", 1, 2, 3, 4), L.FormatString("{0}!", "a"), L.FormatString("{0}-{1}", 1, 2), L.FormatString("{0}{1}{2}", 1, 2, 3) });
        L.Instance.SetLanguage(Language.Chinese);
        Assert.Equal(new[] { "表", "你好" }, new[] { L.FormatString("t"), L.FormatString("hi") });
    }

    [Fact]
    public void Localization_ChangeLanguageKeptSystemLanguageFallback()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
        Loc(Row("hi", "你好", "Hello"));
        Assert.Equal("你好", L.FormatString("hi"));
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        L.Instance.Initialize();
        // fr-FR has no table column, so the language falls back to English.
        Assert.Equal(Language.English, L.Instance.CurLanguage);
        L.Instance.ChangeLanguage(Language.Chinese);
        Set(typeof(MMSingleton<L>), "_instance", null, null);
        Engine.Reset();
        L.Instance.Initialize();
        // After the singleton and engine are reset, the earlier ChangeLanguage choice is still
        // applied over the fr-FR culture.
        Assert.Equal("你好", L.FormatString("hi"));
    }

    [Fact]
    public void Json_SerializesPrettyAndLists()
    {
        Assert.Equal("{\"X\":1,\"N\":\"a\"}", JsonHelper.Serialize(new Pt { X = 1, N = "a" }));
        string pretty = JsonHelper.Serialize(new Pt { X = 1, N = "a" }, true);
        Assert.True(pretty.Contains("\n") && JsonHelper.Deserialize<Pt>(pretty).N == "a");
        string list = JsonHelper.ClassesToJson(new List<Pt> { new Pt { X = 1 }, new Pt { X = 2 } }, false);
        // The unset string field is written as null; false gives compact output.
        Assert.Equal("[{\"X\":1,\"N\":null},{\"X\":2,\"N\":null}]", list);
        Assert.Equal(2, JsonHelper.LocalJsonToClasses<Pt>(list)[1].X);
    }

    [Fact]
    public void GameSettings_ReadFromStreamingAssetsOnceThenCached()
    {
        string f = m_Root + "/Assets/StreamingAssets/Contents/GameSettings.txt";
        File.WriteAllText(f, "{\"URL_LoginServer\":\"127.0.0.1\",\"URL_LoginServer_Port\":3563}");
        GameSettings g = GameSettings.GetInstance();
        Assert.Equal("127.0.0.1:3563", g.URL_LoginServer + ":" + g.URL_LoginServer_Port);
        File.Delete(f);
        // The file is gone, so only the cached instance can still be returned.
        Assert.Same(g, GameSettings.GetInstance());
    }

    [Fact]
    public void TimeHelper_ConvertsAgainstTheLocalEpoch()
    {
        // The epoch is converted to local time, so the expectations hold in any time zone; "bad"
        // falls back to the epoch.
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), t = epoch.AddSeconds(1000000000);
        Assert.Equal(1000000000L, TimeHelper.DateTimeToUnixTimeStamp(t));
        Assert.Equal("1000000000", TimeHelper.DateTimeToTimeStamp(t));
        Assert.Equal(new[] { t, t, epoch }, new[] { TimeHelper.UnixTimeStampToDateTime(1000000000), TimeHelper.TimeStampToDateTime("1000000000"), TimeHelper.TimeStampToDateTime("bad") });
    }

    [Fact]
    public void Singletons_OnePerProcessPerThreadAndOneHostObject()
    {
        Pt other = null;
        var th = new Thread(() => other = MMThreadSingleton<Pt>.Instance);
        th.Start(); th.Join();
        Assert.Same(MMThreadSingleton<Pt>.Instance, MMThreadSingleton<Pt>.Instance);
        Assert.NotSame(other, MMThreadSingleton<Pt>.Instance);
        // The static isDestory flag is cleared before Instance is first used here.
        Set(typeof(MMMonoSingleton<Solo>), "isDestory", null, false);
        Solo s = Solo.Instance;
        Assert.True(s.name == "_Solo" && s.Inits == 1);
        ResourceLoad placed = new GameObject("rl").AddComponent<ResourceLoad>();
        CoroutineBehaviour host = CoroutineBehaviour.Instance;
        Assert.Same(placed, ResourceLoad.Instance);
        new GameObject("dup", typeof(Solo));
        SceneManager.LoadSceneAsync("Other");
        Engine.Step(2);
        // After the scene load, Solo and the coroutine host survive, "dup" did not replace Solo,
        // and the placed ResourceLoad is destroyed.
        Assert.True(s == Solo.Instance && host == CoroutineBehaviour.Instance && s && host && !placed);
        Assert.Equal("_ResourceLoad", ResourceLoad.Instance.name);
        Object.Destroy(s.gameObject);
        Engine.Step(1);
        // Once the host object is destroyed, Instance returns null instead of building a new one.
        Assert.Null(Solo.Instance);
        Set(typeof(MMMonoSingleton<Solo>), "isDestory", null, false);
        Assert.Same(new GameObject("placed").AddComponent<Solo>(), Solo.Instance);
    }

    [Fact]
    public void CubismMask_ToVector4WithAWrappingIdAndPowerOfTwo()
    {
        // Resets the static id counter, so the first cast gets id 1.
        Set(typeof(CubismMaskTransform), "_uniqueId", null, 0);
        var m = new CubismMaskTransform { Offset = new Vector2(0.25f, 0.5f), Scale = 2f };
        Assert.Equal(new Vector4(0.25f, 0.5f, 2f, 1f), (Vector4)m);
        float[] ids = Enumerable.Range(2, 1025).Select(i => ((Vector4)m).w).ToArray();
        // After id 1, the casts count from 2 up to 1025 and then wrap back to 1.
        Assert.Equal(new[] { 2f, 1025f, 1f }, new[] { ids[0], ids[1023], ids[1024] });
        // The extension class is fetched by name from the Cubism assembly and invoked through
        // reflection.
        MethodInfo pow = typeof(CubismMaskTransform).Assembly.GetType("Live2D.Cubism.Rendering.Masking.IntExtensionMethods").GetMethod("IsPowerOfTwo");
        Assert.Equal(new[] { true, true, false, false }, new[] { 1, 64, 100, 96 }.Select(n => (bool)pow.Invoke(null, new object[] { n })));
    }
}
