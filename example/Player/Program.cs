// Host program: puts the components named on the command line on one GameObject, fills their
// serialized object fields the way a scene would, then runs frames and reads commands from stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// DeclaredOnly returns only what each type declares; the loops below walk BaseType themselves,
    /// which also reaches private members of base classes.
    /// </summary>
    const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    /// <summary>
    /// Components named on the command line, in argument order; Call and Set search them in this
    /// order and stop at the first match.
    /// </summary>
    static readonly List<Component> m_Components = new List<Component>();
    static GameObject m_Object;
    static readonly System.Diagnostics.Stopwatch m_Clock = System.Diagnostics.Stopwatch.StartNew();
    /// <summary>
    /// Deadline in m_Clock seconds for the next frame, kept across calls to Frames.
    /// </summary>
    static double m_NextFrame;

    public static int Main(string[] args)
    {
        Type[] types = args.Select(FindType).ToArray();
        // FindType gives null for a name it cannot resolve, so an unknown name or an empty command
        // line prints usage and returns 1.
        if (types.Length == 0 || types.Contains(null))
        {
            Console.Error.WriteLine("usage: Player.exe Component [Component ...] (unknown: " + string.Join(" ", args.Where(a => FindType(a) == null)) + ")");
            return 1;
        }
        Time.captureFramerate = 0;
        // Like a scene: a main camera, and the object's fields filled while it is inactive so
        // that Awake sees them.
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 0f, -10f);
        m_Object = new GameObject(types[0].Name);
        m_Object.SetActive(false);
        foreach (Type t in types)
        {
            // If the object already has a component of the type, that one is listed instead of
            // adding a second.
            m_Components.Add(m_Object.GetComponent(t) ?? m_Object.AddComponent(t));
        }
        var filled = new HashSet<Component>();
        // The list is read again on each pass because Fill can add components; those are filled
        // too. Example: A has a field of type B, so pass one fills A and adds B, and pass two
        // fills B.
        for (Component c; (c = m_Object.GetComponents<Component>().FirstOrDefault(x => !filled.Contains(x))) != null; )
        {
            filled.Add(c);
            Fill(c);
        }
        m_Object.SetActive(true);
        Frames(1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                // A blank line splits to an empty array, which Run ignores; Run returns false only
                // for quit.
                if (!Run(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
                {
                    break;
                }
            }
            catch (Exception e)
            {
                // Methods run through reflection wrap their exceptions in
                // TargetInvocationException, so the inner message is printed; bad or missing words
                // also land here and the loop goes on.
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }
        Engine.Quit();
        // Ends the process even if the project left a foreground thread running.
        Environment.Exit(0);
        return 0;
    }

    static Type FindType(string name)
    {
        Assembly[] asms = { typeof(Object).Assembly, Assembly.Load("Plugins"), Assembly.Load("Assembly-CSharp") };
        // The assemblies are searched in the order listed, and the first concrete Component type
        // whose full or simple name matches wins.
        return asms.SelectMany(a => a.GetTypes()).FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (t.FullName == name || t.Name == name));
    }

    // Null serialized fields of the project's scripts: a camera for Camera, a new instance for a
    // ScriptableObject, a component on the same object for any other component type. GameObject
    // and asset fields stay null, as the scene's own references are unknown here.
    static void Fill(Component c)
    {
        // Stops at the engine's own classes, so only fields declared in project types, base
        // classes included, are filled.
        for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(kFlags))
            {
                bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly;
                // Skips fields that are not engine objects, that already hold a value, or whose
                // type is abstract and cannot be created.
                if (!serialized || !typeof(Object).IsAssignableFrom(f.FieldType) || (f.GetValue(c) as Object) != null || f.FieldType.IsAbstract)
                {
                    continue;
                }
                if (f.FieldType == typeof(Camera))
                {
                    f.SetValue(c, Camera.main);
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(c, ScriptableObject.CreateInstance(f.FieldType));
                }
                else if (typeof(Component).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(c, c.GetComponent(f.FieldType) ?? c.gameObject.AddComponent(f.FieldType));
                }
            }
        }
    }

    static bool Run(string[] w)
    {
        if (w.Length == 0)
        {
            return true;
        }
        switch (w[0])
        {
            case "frames": Frames(int.Parse(w[1])); break;
            // Key names match KeyCode without regard to case, and one frame runs after the press.
            case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Frames(1); break;
            case "click": Engine.Click(Single(w[1]), Single(w[2])); Frames(1); break;
            case "pause": Engine.Pause(true); break;
            case "resume": Engine.Pause(false); break;
            case "quit": return false;
            case "screen": PrintScreen(); break;
            case "call": Call(w[1], w.Skip(2).ToArray()); break;
            // The remaining words are joined with single spaces, so a value may contain spaces but
            // runs of spaces collapse to one.
            case "set": Set(w[1], string.Join(" ", w.Skip(2))); break;
            default: Console.WriteLine("unknown command: " + w[0]); break;
        }
        return true;
    }

    // Frames at most 60 a second, as a player synced to the display runs them.
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step();
            // The deadline moves one sixtieth of a second past the last one, but never earlier
            // than now, so slow frames are not made up later. Example: deadline 1.000 s and Step
            // ends at 1.005 s give a new deadline of 1.0167 s and an 11 ms sleep; if Step ends at
            // 1.030 s, the deadline becomes 1.030 s and there is no sleep.
            m_NextFrame = Math.Max(m_NextFrame + 1.0 / 60, m_Clock.Elapsed.TotalSeconds);
            int wait = (int)((m_NextFrame - m_Clock.Elapsed.TotalSeconds) * 1000);
            if (wait > 0)
            {
                System.Threading.Thread.Sleep(wait);
            }
        }
    }

    static void Call(string name, string[] args)
    {
        foreach (Component c in m_Components)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                // Matches instance or static methods by name and parameter count on every type up
                // to object, engine classes included; among overloads with the same count, the
                // first that GetMethods returns is used.
                MethodInfo m = t.GetMethods(kFlags | BindingFlags.Static).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                if (m != null)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    // Each word is converted to its parameter's type; for a static method the
                    // component argument is ignored.
                    object r = m.Invoke(c, args.Select((a, i) => Parse(a, ps[i].ParameterType)).ToArray());
                    Console.WriteLine(m.ReturnType == typeof(void) ? "called " + name : name + " returned " + r);
                    return;
                }
            }
        }
        Console.WriteLine("no method " + name + " with " + args.Length + " argument(s)");
    }

    static void Set(string name, string value)
    {
        foreach (Component c in m_Components)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, kFlags);
                // A field wins over a property of the same name, and a property without a setter
                // is passed over.
                PropertyInfo p = f == null ? t.GetProperty(name, kFlags) : null;
                if (f != null || (p != null && p.CanWrite))
                {
                    if (f != null) f.SetValue(c, Parse(value, f.FieldType)); else p.SetValue(c, Parse(value, p.PropertyType));
                    Console.WriteLine(name + " = " + value);
                    return;
                }
            }
        }
        Console.WriteLine("no field " + name);
    }

    /// <summary>
    /// Enums parse by name without regard to case, and other non-string types go through
    /// Convert.ChangeType with the invariant culture, so 1.5 is one and a half under any locale.
    /// </summary>
    static object Parse(string s, Type t)
    {
        if (t == typeof(string)) return s;
        if (t.IsEnum) return Enum.Parse(t, s, true);
        return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    static float Single(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static void PrintScreen()
    {
        foreach (GUIRecord r in Engine.LastGUI)
        {
            // A record with rect 10, 20, 300, 50 prints as its kind, then (10,20,300,50), then its
            // text.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1},{2},{3},{4}) {5}", r.Kind, r.Rect.x, r.Rect.y, r.Rect.width, r.Rect.height, r.Text));
        }
        foreach (Text text in Object.FindObjectsOfType<Text>().Where(x => x.isActiveAndEnabled))
        {
            Console.WriteLine("Text " + text.name + ": " + text.text);
        }
    }
}
