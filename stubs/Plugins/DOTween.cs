// Stand-in for the DOTween plug-in (DG.Tweening): tweens advanced every frame by a stand-in component; value = from + (to - from) * ease(t).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal object m_Target;
        internal float m_Duration;
        internal float m_Delay;
        internal float m_Elapsed;
        internal AnimationCurve m_Curve;
        internal TweenCallback m_OnComplete;
        internal Action m_Capture;
        internal Action<float> m_Apply;
        internal bool m_Started;
        internal bool IsActive;

        // Returns false once the tween has completed.
        internal bool Advance(float dt)
        {
            m_Elapsed += dt;
            float t = m_Elapsed - m_Delay;
            if (t < 0f)
            {
                return true;
            }
            if (!m_Started)
            {
                m_Capture();
                m_Started = true;
            }
            float n = m_Duration <= 0f ? 1f : Mathf.Clamp01(t / m_Duration);
            // With no curve set, the stub moves linearly, while DOTween's default ease is OutQuad.
            m_Apply(m_Curve != null ? m_Curve.Evaluate(n) : n);
            if (n < 1f)
            {
                return true;
            }
            IsActive = false;
            if (m_OnComplete != null)
            {
                m_OnComplete();
            }
            return false;
        }

        public void Kill()
        {
            IsActive = false;
        }
    }

    public class Tweener : Tween
    {
        public Tweener SetDelay(float delay)
        {
            m_Delay = delay;
            return this;
        }

        public Tweener SetEase(AnimationCurve animCurve)
        {
            m_Curve = animCurve;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            m_OnComplete = action;
            return this;
        }
    }

    // The stand-in's runner: made on its own GameObject at the first tween; Update advances every live tween by Time.deltaTime.
    public class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent s_Instance;
        internal readonly List<Tween> m_Tweens = new List<Tween>();

        internal static DOTweenComponent Get()
        {
            if (s_Instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<DOTweenComponent>();
            }
            return s_Instance;
        }

        internal static int Kill(object target)
        {
            if (s_Instance == null)
            {
                return 0;
            }
            int n = 0;
            foreach (Tween t in s_Instance.m_Tweens)
            {
                if (t.IsActive && ReferenceEquals(t.m_Target, target))
                {
                    t.Kill();
                    n++;
                }
            }
            return n;
        }

        void Update()
        {
            foreach (Tween t in m_Tweens.ToArray())
            {
                // A tween whose target is gone stops with it, as DOTween's safe mode does.
                if (t.IsActive && (t.m_Target as UnityEngine.Object) != null && !t.Advance(Time.deltaTime))
                {
                    t.IsActive = false;
                }
                if (!t.IsActive || (t.m_Target as UnityEngine.Object) == null)
                {
                    m_Tweens.Remove(t);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Start<T>(object target, Func<T> get, Action<T> set, T to, float duration, Func<T, T, float, T> lerp)
        {
            T from = default(T);
            var tw = new Tweener { m_Target = target, m_Duration = duration, IsActive = true };
            tw.m_Capture = () => { from = get(); };
            tw.m_Apply = e => set(lerp(from, to, e));
            DOTweenComponent.Get().m_Tweens.Add(tw);
            return tw;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored here, while DOTween rounds the tweened values to
            // whole numbers when it is true.
            return Start(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, (a, b, e) => a + (b - a) * e);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Start(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, (a, b, e) => a + (b - a) * e);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Start(target, () => target.localScale, v => target.localScale = v, endValue, duration, (a, b, e) => a + (b - a) * e);
        }

        // Kills the tweens of this target without completing them; returns how many were killed.
        public static int DOKill(this Component target)
        {
            return DOTweenComponent.Kill(target);
        }
    }
}
