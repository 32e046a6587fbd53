// Stand-in for Unity's Input, KeyCode and immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin): input is what Engine injected for the frame; each Label/Button is recorded with its rect.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) { return Engine.s_Keys.Contains(key); }
        /// <summary>
        /// In this stub a key counts as held only during the one frame it was injected for, so
        /// GetKeyDown gives the same answer as GetKey. In Unity, GetKey stays true for as long as
        /// the key is held, and GetKeyDown is true only in the frame it goes down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return Engine.s_Keys.Contains(key); }
        public static bool GetMouseButton(int button) { return Engine.s_Keys.Contains(KeyCode.Mouse0 + button); }
        /// <summary>
        /// As with keys, GetMouseButtonDown here matches GetMouseButton. Engine only ever injects
        /// the left button (Mouse0), so button 1 and above always read false, unlike in Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return Engine.s_Keys.Contains(KeyCode.Mouse0 + button); }
        public static Vector3 mousePosition { get { return Engine.s_MousePosition; } }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        static GUISkin s_Skin = new GUISkin();
        public static GUISkin skin { get { return s_Skin; } set { s_Skin = value ?? new GUISkin(); } }

        internal static void ResetState()
        {
            s_Skin = new GUISkin();
        }

        internal static bool Record(string kind, Rect rect, string text)
        {
            Engine.s_GUI.Add(new GUIRecord { Kind = kind, Rect = rect, Text = text });
            return kind == "Button" && Engine.s_Click.HasValue && rect.Contains(Engine.s_Click.Value);
        }

        public static void Label(Rect position, string text) { Record("Label", position, text); }
        public static bool Button(Rect position, string text) { return Record("Button", position, text); }
    }

    public sealed class GUILayoutOption { }

    // Rows laid out top-down from (0,0); a horizontal group places its controls left to right.
    public static class GUILayout
    {
        const float Spacing = 4f, LineHeight = 20f, CharWidth = 8f;

        class Group
        {
            public bool Horizontal;
            public float X, Y, W, H;
        }

        static readonly Stack<Group> s_Groups = new Stack<Group>();

        internal static void BeginFrame()
        {
            s_Groups.Clear();
        }

        static Group Top
        {
            get
            {
                if (s_Groups.Count == 0)
                {
                    s_Groups.Push(new Group());
                }
                return s_Groups.Peek();
            }
        }

        static void Grow(Group g, float w, float h, float gap)
        {
            if (g.Horizontal)
            {
                g.W += w + gap;
                g.H = Math.Max(g.H, h);
            }
            else
            {
                g.H += h + gap;
                g.W = Math.Max(g.W, w);
            }
        }

        static Rect Place(string text, float pad)
        {
            float w = text.Length * CharWidth + pad, h = LineHeight;
            Group g = Top;
            Rect r = g.Horizontal ? new Rect(g.X + g.W, g.Y, w, h) : new Rect(g.X, g.Y + g.H, w, h);
            Grow(g, w, h, Spacing);
            return r;
        }

        /// <summary>
        /// The layout options are ignored here, and a control's size comes only from its text
        /// length. Unity applies options such as width and height to the control's rect.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Record("Label", Place(text, 0f), text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Record("Button", Place(text, 12f), text); }
        public static void Space(float pixels) { Grow(Top, Top.Horizontal ? pixels : 0f, Top.Horizontal ? 0f : pixels, 0f); }

        static void Begin(bool horizontal)
        {
            Group p = Top;
            s_Groups.Push(new Group { Horizontal = horizontal, X = p.Horizontal ? p.X + p.W : p.X, Y = p.Horizontal ? p.Y : p.Y + p.H });
        }
        static void End()
        {
            Group g = s_Groups.Pop();
            Grow(Top, g.W, g.H, 0f);
        }
        public static void BeginVertical(params GUILayoutOption[] options) { Begin(false); }
        public static void EndVertical() { End(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { Begin(true); }
        public static void EndHorizontal() { End(); }
    }
}
