// Stand-in for Unity's UnityEngine.Object and ScriptableObject: identity, destroyed-is-null, Instantiate (hierarchy copy), Destroy, DontDestroyOnLoad, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        [NonSerialized] internal int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name = "";

        public string name
        {
            get { Component c = this as Component; return c != null ? c.gameObject.name : m_Name; }
            set { Component c = this as Component; if (c != null) c.gameObject.name = value; else m_Name = value; }
        }
        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && IsNull(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static Object Instantiate(Object original) { return Clone(original, null, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component comp = original as Component;
            GameObject src = comp != null ? comp.gameObject : original as GameObject;
            if (src == null)
            {
                // MemberwiseClone copies every field, serialized or not, and reference fields such
                // as lists stay shared with the original. Unity instead builds the copy from
                // serialized data, so the clone gets its own lists and its non-serialized fields
                // start at their defaults.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject go = CloneTree(src, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            go.name = src.name + "(Clone)";
            Transform t = go.transform;
            Vector3 wp = src.transform.position;
            Quaternion wr = src.transform.rotation;
            go.MakeLive();
            if (parent != null)
            {
                t.Attach(parent);
            }
            if (setPose || parent == null || worldStays)
            {
                t.position = setPose ? pos : wp;
                t.rotation = setPose ? rot : wr;
            }
            if (go.activeInHierarchy)
            {
                GameObject.Activate(go);
            }
            return comp != null ? map[comp] : go;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, true);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                Component dst = c is Transform ? go.SetTransformType(c.GetType()) : go.AddRaw(c.GetType());
                map[c] = dst;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                CloneTree(child.gameObject, map).transform.Attach(go.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            List<FieldInfo> fields;
            if (!s_Fields.TryGetValue(src.GetType(), out fields))
            {
                fields = new List<FieldInfo>();
                for (Type t = src.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Engine types keep their whole state; script fields follow Unity's serialization rule.
                        if (!f.IsNotSerialized && (t.Assembly == typeof(Object).Assembly || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly)))
                        {
                            fields.Add(f);
                        }
                    }
                }
                s_Fields[src.GetType()] = fields;
            }
            foreach (FieldInfo f in fields)
            {
                f.SetValue(dst, Remap(f.GetValue(src), map));
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            Object copy;
            if (o != null)
            {
                return map.TryGetValue(o, out copy) ? copy : value;
            }
            Array arr = value as Array;
            if (arr != null)
            {
                arr = (Array)arr.Clone();
                for (int i = 0; i < arr.Length && arr.Rank == 1; i++)
                {
                    arr.SetValue(Remap(arr.GetValue(i), map), i);
                }
                return arr;
            }
            if (value is IList && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value)
                {
                    list.Add(Remap(item, map));
                }
                return list;
            }
            // Any other value, such as an instance of a [Serializable] class, comes back as the
            // same reference, so the original and the clone share it. Unity's serialized copy
            // gives the clone its own instance.
            return value;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                go.DestroyTree();
            }
            else if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted.");
                    return;
                }
                c.DestroyComponent();
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Component c = target as Component;
            GameObject go = c != null ? c.gameObject : target as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject.m_Keep = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
        public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            // Only GameObjects and their components are searched here, so ScriptableObject
            // instances are never returned. Unity's FindObjectsOfType also finds loaded
            // ScriptableObjects.
            foreach (GameObject go in Engine.s_Objects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
