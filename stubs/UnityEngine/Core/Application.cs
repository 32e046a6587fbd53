// Stand-in for Unity's Application, RuntimePlatform, SystemLanguage, Screen, SleepTimeout, PlayerPrefs, Random and UnityEngine.SceneManagement (environment: UNITY_PLATFORM, UNITY_DATA_PATH, UNITY_PERSISTENT_PATH, UNITY_SCENE).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
        Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
        Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string Env(string name) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? null : v; }

        /// <summary>
        /// Read from UNITY_PLATFORM by enum name, ignoring case, and LinuxPlayer when it is unset
        /// or does not parse, unlike Unity, which reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                RuntimePlatform p;
                return Env("UNITY_PLATFORM") != null && Enum.TryParse(Env("UNITY_PLATFORM"), true, out p) ? p : RuntimePlatform.LinuxPlayer;
            }
        }
        public static bool isEditor { get { RuntimePlatform p = platform; return p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.OSXEditor || p == RuntimePlatform.LinuxEditor; } }
        /// <summary>
        /// Always true here, unlike Unity, where it is false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static string dataPath { get { return Path.GetFullPath(Env("UNITY_DATA_PATH") ?? "Assets"); } }
        /// <summary>
        /// Appended to dataPath on every platform, unlike Unity, where Android and iOS players use
        /// other locations.
        /// </summary>
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static string persistentDataPath
        {
            get
            {
                string p = Env("UNITY_PERSISTENT_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/unity-standin");
                Directory.CreateDirectory(p);
                return Path.GetFullPath(p);
            }
        }
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentCulture;
                if (c.TwoLetterISOLanguageName == "zh")
                {
                    return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                }
                SystemLanguage l;
                return Enum.TryParse(c.EnglishName.Split(' ')[0], out l) ? l : SystemLanguage.Unknown;
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, unlike Unity, which reports the current resolution.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        /// <summary>
        /// Only stored, so setting it changes nothing, whereas Unity applies it to the device's
        /// screen dimming.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();
        public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
    }

    // Kept as lines "key<TAB>kind<TAB>value" (escaped) in persistentDataPath/PlayerPrefs.txt, written on every change.
    public static class PlayerPrefs
    {
        internal static string s_Path;
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        static Dictionary<string, object> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (path != s_Path)
                {
                    s_Path = path;
                    s_Values.Clear();
                    if (File.Exists(path))
                    {
                        foreach (string[] f in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(f => f.Length == 3))
                        {
                            string v = Uri.UnescapeDataString(f[2]);
                            s_Values[Uri.UnescapeDataString(f[0])] = f[1] == "i" ? int.Parse(v) : f[1] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                        }
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }
        static T Get<T>(string key, T def) { object v; return Values.TryGetValue(key, out v) && v is T ? (T)v : def; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            Dictionary<string, object> values = Values;
            File.WriteAllLines(s_Path, values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t"
                + Uri.EscapeDataString(p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : p.Value.ToString())));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string s_Active;

        public static Scene GetActiveScene()
        {
            string env = Environment.GetEnvironmentVariable("UNITY_SCENE");
            return new Scene { name = s_Active ?? (string.IsNullOrEmpty(env) ? "Main" : env) };
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// Takes effect at once in this stub, while Unity finishes a synchronous load on the next
        /// frame and fails for a scene missing from the build settings, which is never checked
        /// here.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Activate(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return new AsyncOperation().Schedule(() => Activate(sceneName, mode));
        }

        // The new scene becomes active; in Single mode every root not kept by DontDestroyOnLoad goes.
        static void Activate(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.s_Objects.ToArray())
                {
                    if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_Keep)
                    {
                        Object.DestroyImmediate(go);
                    }
                }
                Engine.s_LevelLoadTime = Engine.s_Time;
            }
            s_Active = sceneName;
        }
    }
}
