// Stand-in only (no Unity counterpart): the frame loop that Unity's player runs, with input injection, for the host program and tests; plus Unity's Time.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public class GUIRecord
    {
        public string Kind;
        public Rect Rect;
        public string Text;
    }

    public static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        internal static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static bool s_InStep, s_EndPhase;
        internal static int s_Frame;
        internal static float s_Time, s_DeltaTime, s_UnscaledDeltaTime, s_LevelLoadTime, s_TimeScale = 1f;
        internal static double s_LastFrameClock;
        internal static int s_CaptureFramerate;
        static readonly HashSet<KeyCode> s_NextKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static Vector2? s_NextClick;
        internal static Vector2? s_Click;
        internal static Vector3 s_MousePosition;
        internal static List<GUIRecord> s_GUI = new List<GUIRecord>();
        static List<GUIRecord> s_LastGUI = new List<GUIRecord>();

        public static int FrameCount { get; private set; }
        public static List<GUIRecord> LastGUI { get { return s_LastGUI; } }

        public static void PressKey(KeyCode key) { s_NextKeys.Add(key); }
        public static void Click(float x, float y) { s_NextClick = new Vector2(x, y); }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static void Step()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            s_UnscaledDeltaTime = s_CaptureFramerate > 0 ? 1f / s_CaptureFramerate : Math.Min((float)(now - s_LastFrameClock), 1f / 3f);
            s_LastFrameClock = now;
            s_DeltaTime = s_UnscaledDeltaTime * s_TimeScale;
            s_Frame++;
            s_InStep = true;
            s_Keys.Clear();
            s_Keys.UnionWith(s_NextKeys);
            s_NextKeys.Clear();
            s_Click = s_NextClick;
            s_NextClick = null;
            if (s_Click.HasValue)
            {
                s_Keys.Add(KeyCode.Mouse0);
                s_MousePosition = new Vector3(s_Click.Value.x, Screen.height - s_Click.Value.y, 0f);
            }
            try
            {
                ForEachLive(mb => !mb.m_Started, mb => { mb.m_Started = true; Messages.Send(mb, "Start"); });
                ForEachLive(mb => mb.m_Started, mb => Messages.Send(mb, "Update"));
                foreach (AsyncOperation op in s_Operations.ToArray())
                {
                    op.Tick();
                }
                RunCoroutines();
                ForEachLive(mb => mb.m_Started, mb => Messages.Send(mb, "LateUpdate"));
                s_GUI = new List<GUIRecord>();
                ForEachLive(mb => mb.m_Started && Messages.Has(mb, "OnGUI"), mb => { GUILayout.BeginFrame(); Messages.Send(mb, "OnGUI"); });
                s_LastGUI = s_GUI;
                s_EndPhase = true;
                RunCoroutines();
                foreach (KeyValuePair<Object, float> d in s_DestroyQueue.ToArray())
                {
                    if (d.Value <= s_Time)
                    {
                        s_DestroyQueue.Remove(d);
                        Object.DestroyImmediate(d.Key);
                    }
                }
            }
            finally
            {
                s_InStep = s_EndPhase = false;
                s_Coroutines.RemoveAll(c => c.m_Done);
                s_Time += s_DeltaTime;
                s_Keys.Clear();
                s_Click = null;
                FrameCount++;
            }
        }

        static void ForEachLive(Func<MonoBehaviour, bool> when, Action<MonoBehaviour> call)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Live && !mb.m_Destroyed && when(mb))
                {
                    call(mb);
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (!co.m_Done && co.Ready())
                {
                    co.Advance();
                }
            }
        }

        public static void Pause(bool paused) { ForEachLive(mb => true, mb => Messages.Send(mb, "OnApplicationPause", paused)); }
        public static void Quit() { ForEachLive(mb => true, mb => Messages.Send(mb, "OnApplicationQuit")); }

        public static void Reset()
        {
            // OnDestroy may make new objects: a few passes, then whatever is left is dropped.
            for (int pass = 0; pass < 3 && s_Objects.Count > 0; pass++)
            {
                foreach (GameObject go in s_Objects.ToArray())
                {
                    if (!go.m_Destroyed && go.transform.m_Parent == null)
                    {
                        Object.DestroyImmediate(go);
                    }
                }
            }
            s_Objects.ForEach(go => go.m_Destroyed = true);
            s_Behaviours.ForEach(mb => mb.m_Destroyed = true);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            s_Operations.Clear();
            s_Frame = FrameCount = 0;
            s_Time = s_DeltaTime = s_UnscaledDeltaTime = s_LevelLoadTime = 0f;
            s_TimeScale = 1f;
            s_CaptureFramerate = 0;
            s_LastFrameClock = s_Clock.Elapsed.TotalSeconds;
            s_Keys.Clear();
            s_NextKeys.Clear();
            s_Click = s_NextClick = null;
            s_MousePosition = Vector3.zero;
            s_GUI = new List<GUIRecord>();
            s_LastGUI = new List<GUIRecord>();
            GUI.ResetState();
            SceneManagement.SceneManager.s_Active = null;
            Resources.ClearCache();
            AssetBundle.s_Loaded.Clear();
            PlayerPrefs.s_Path = null;
        }
    }

    public static class Time
    {
        public static float deltaTime { get { return Engine.s_DeltaTime; } }
        public static float time { get { return Engine.s_Time; } }
        public static float timeSinceLevelLoad { get { return Engine.s_Time - Engine.s_LevelLoadTime; } }
        public static float realtimeSinceStartup { get { return (float)Engine.s_Clock.Elapsed.TotalSeconds; } }
        /// <summary>
        /// This stub stores any value, negative ones included. Unity rejects a time scale outside
        /// its allowed range, such as a negative one.
        /// </summary>
        public static float timeScale { get { return Engine.s_TimeScale; } set { Engine.s_TimeScale = value; } }
        public static int frameCount { get { return Engine.s_Frame; } }
        public static int captureFramerate { get { return Engine.s_CaptureFramerate; } set { Engine.s_CaptureFramerate = value; } }
    }
}
