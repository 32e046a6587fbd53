// Stand-in for Unity's ParticleSystem, Animator, AnimationCurve and Keyframe: values are kept, nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // Stand-in only: the calls made on this system, in order ("Play", "Stop", "Clear").
        [NonSerialized] public readonly List<string> calls = new List<string>();
        public bool isPlaying { get; private set; }
        public void Play() { calls.Add("Play"); isPlaying = true; }
        public void Stop() { calls.Add("Stop"); isPlaying = false; }
        public void Clear() { calls.Add("Clear"); }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        // Stand-in only: every trigger set, in order (a trigger stays set until ResetTrigger, as
        // no state machine consumes it here).
        [NonSerialized] public readonly List<string> triggerHistory = new List<string>();

        T Get<T>(string name) { object v; return m_Params.TryGetValue(name, out v) && v is T ? (T)v : default(T); }
        public void SetInteger(string name, int value) { m_Params[name] = value; }
        public int GetInteger(string name) { return Get<int>(name); }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetTrigger(string name) { m_Params[name] = true; triggerHistory.Add(name); }
        public void ResetTrigger(string name) { m_Params[name] = false; }
        public bool IsTriggerSet(string name) { return Get<bool>(name); }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set { m_Keys = (Keyframe[])value.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        }
        public int length { get { return m_Keys.Length; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }

        // Cubic Hermite between the two keys around t, from their values and tangents; clamped
        // to the first and last key outside the curve. An infinite tangent holds the left value.
        public float Evaluate(float t)
        {
            if (m_Keys.Length == 0) return 0f;
            if (t <= m_Keys[0].time) return m_Keys[0].value;
            int n = m_Keys.Length - 1;
            if (t >= m_Keys[n].time) return m_Keys[n].value;
            int i = 0;
            while (m_Keys[i + 1].time < t) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
