// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour: components, activation, and the script messages (Awake, OnEnable, Start, OnDisable, OnDestroy ...) found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal bool m_Keep;
        public int layer;
        /// <summary>
        /// This stub accepts any string as a tag and any int as a layer. Unity throws for a tag
        /// that is not defined and reports an error for a layer outside 0 to 31.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Components.Add(new Transform { m_GameObject = this });
            if (!asset)
            {
                Engine.s_Objects.Add(this);
            }
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return !m_IsAsset && !m_Destroyed && m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy); } }
        internal bool ActiveChain { get { return m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.ActiveChain); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was && !activeInHierarchy)
            {
                Deactivate(this);
            }
            else if (!was && activeInHierarchy)
            {
                Activate(this);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        /// <summary>
        /// This stub does not check DisallowMultipleComponent, so adding a second copy of such a
        /// type succeeds. Unity refuses to add it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type == typeof(Transform) || transform.GetType() == type ? transform : SetTransformType(type);
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && GetComponent(req) == null)
                    {
                        AddComponent(req);
                    }
                }
            }
            return AddRaw(type);
        }

        internal Component AddRaw(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !m_IsAsset)
            {
                Engine.s_Behaviours.Add(mb);
                if (activeInHierarchy)
                {
                    mb.Wake();
                }
            }
            return c;
        }

        internal Transform SetTransformType(Type type)
        {
            Transform old = transform;
            if (old.GetType() == type)
            {
                return old;
            }
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            t.m_Children = old.m_Children;
            foreach (Transform child in t.m_Children)
            {
                child.m_Parent = t;
            }
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
            }
            m_Components[0] = t;
            old.m_Destroyed = true;
            return t;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return m_Components.Find(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return m_Components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(this, includeInactive, typeof(T), o => results.Add((T)o));
        }
        static void Collect(GameObject go, bool includeInactive, Type type, Action<object> add)
        {
            if (!includeInactive && !go.ActiveChain)
            {
                return;
            }
            foreach (Component c in go.m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    add(c);
                }
            }
            foreach (Transform child in go.transform.m_Children)
            {
                Collect(child.gameObject, includeInactive, type, add);
            }
        }
        internal void MakeLive()
        {
            m_IsAsset = false;
            Engine.s_Objects.Add(this);
            foreach (Component c in m_Components)
            {
                if (c is MonoBehaviour)
                {
                    Engine.s_Behaviours.Add((MonoBehaviour)c);
                }
            }
            foreach (Transform child in transform.m_Children)
            {
                child.gameObject.MakeLive();
            }
        }

        // Awake (first time) and OnEnable for every behaviour of the now active part of the tree.
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && go.activeInHierarchy)
                {
                    mb.Wake();
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    mb.StopAllCoroutines();
                    mb.Disable();
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        internal void DestroyTree()
        {
            if (activeInHierarchy)
            {
                Deactivate(this);
            }
            transform.Detach();
            Kill(this);
        }

        static void Kill(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                Kill(child.gameObject);
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                c.DestroyComponent();
            }
            go.m_Destroyed = true;
            Engine.s_Objects.Remove(go);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }

        internal virtual void DestroyComponent()
        {
            if (m_Destroyed)
            {
                return;
            }
            if (!(this is Transform))
            {
                m_GameObject.m_Components.Remove(this);
            }
            m_Destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && mb.m_Awoken && m_GameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        mb.Wake();
                    }
                    else
                    {
                        mb.Disable();
                    }
                }
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Live;
        [NonSerialized] internal bool m_Started;

        internal void Wake()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Send(this, "Awake");
            }
            if (enabled && !m_Live && !m_Destroyed && m_GameObject.activeInHierarchy)
            {
                m_Live = true;
                Messages.Send(this, "OnEnable");
            }
        }

        internal void Disable()
        {
            if (m_Live)
            {
                m_Live = false;
                Messages.Send(this, "OnDisable");
            }
        }

        internal override void DestroyComponent()
        {
            if (m_Destroyed)
            {
                return;
            }
            StopAllCoroutines();
            Disable();
            if (m_Awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
            Engine.s_Behaviours.Remove(this);
            base.DestroyComponent();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            Engine.s_Coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopCoroutine(IEnumerator routine) { Engine.s_Coroutines.ForEach(c => { if (c.m_Owner == this && c.m_Routine == routine) c.Stop(); }); }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.Stop(); }
        public void StopAllCoroutines() { Engine.s_Coroutines.ForEach(c => { if (c.m_Owner == this) c.Stop(); }); }
    }

    // Unity's messages: a method of that name on the most derived type or its bases, public or not.
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            string key = type.AssemblyQualifiedName + ":" + name + argc;
            MethodInfo found;
            if (s_Cache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_Cache[key] = found;
            return found;
        }

        internal static bool Has(object target, string name, int argc = 0) { return Find(target.GetType(), name, argc) != null; }

        internal static void Send(object target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args.Length);
            if (m == null)
            {
                return;
            }
            try
            {
                // In this stub, any message that returns an IEnumerator is started as a coroutine,
                // Update and Awake included. Unity does this for messages such as Start but
                // reports an error for an Update that is a coroutine.
                IEnumerator routine = m.Invoke(target, args) as IEnumerator;
                MonoBehaviour mb = target as MonoBehaviour;
                if (routine != null && mb != null)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
