// Stand-in for DOTween's DG.Tweening.DOTween and settings extensions (headless): tweens ticked by a hidden updater each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> s_Tweens = new List<Tween>();
        static DOTweenComponent s_Comp;

        internal static DOTweenComponent Ensure()
        {
            if (s_Comp == null)
            {
                s_Tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Comp = go.AddComponent<DOTweenComponent>();
            }
            return s_Comp;
        }

        internal static void Add(Tween t)
        {
            Ensure();
            s_Tweens.Add(t);
        }

        internal static void Tick(float dt)
        {
            int n = s_Tweens.Count;
            for (int i = 0; i < n && i < s_Tweens.Count; i++)
            {
                var t = s_Tweens[i];
                if (t.m_Killed || t.m_Nested || t.m_Paused) continue;
                if (t.TargetGone)
                {
                    t.Kill();
                    continue;
                }
                try
                {
                    t.Goto(t.m_Pos + dt, false);
                }
                catch (Exception e)
                {
                    t.Kill();
                    Debug.LogException(e);
                }
            }
            s_Tweens.RemoveAll(t => t.m_Killed || t.m_Nested);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new TweenerCore<int>(null, getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t), (a, b) => a + b);
        }

        public static List<Tween> TweensByTarget(object target, bool playingOnly = false)
        {
            if (s_Comp == null) s_Tweens.Clear();
            var r = s_Tweens.FindAll(t => !t.m_Killed && !t.m_Nested && ReferenceEquals(t.m_Target, target) && (!playingOnly || !t.m_Paused));
            return r.Count > 0 ? r : null;
        }

        internal static int ForTarget(object target, Action<Tween> op)
        {
            var list = TweensByTarget(target);
            if (list == null) return 0;
            foreach (var t in list) op(t);
            return list.Count;
        }
    }

    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Tick(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_Ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.m_Ease = ease; t.m_Overshoot = overshoot; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_Delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.m_Loops = loops; t.m_LoopType = loopType; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.m_Relative = isRelative; return t; }
        /// <summary>
        /// The flag is ignored in this stub, whereas in DOTween a recyclable tween is kept for
        /// reuse after being killed instead of being discarded.
        /// </summary>
        public static T SetRecyclable<T>(this T t, bool recyclable = true) where T : Tween { return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_OnComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.m_OnUpdate = action; return t; }
        public static T Play<T>(this T t) where T : Tween { t.m_Paused = false; return t; }
        public static Tweener From(this Tweener t) { t.SetFrom(); return t; }
    }
}
