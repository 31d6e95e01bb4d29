// Stand-in for DOTween's DG.Tweening tweens and sequences (headless): eased values, delay, loops, callbacks, Kill/Complete.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only these eases exist here; DOTween has more, such as the Elastic and Bounce ones.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InExpo, OutExpo, InCirc, InBack, OutBack }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object m_Target;
        internal float m_Duration, m_Delay, m_Pos, m_Overshoot = 1.70158f;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal bool m_Relative, m_Started, m_Complete, m_Killed, m_Paused, m_Nested;
        internal TweenCallback m_OnUpdate, m_OnComplete;

        internal float FullDuration { get { return m_Delay + m_Duration * Math.Max(m_Loops, 1); } }

        internal bool TargetGone
        {
            get { var o = m_Target as UnityEngine.Object; return !ReferenceEquals(o, null) && o == null; }
        }

        internal abstract void Startup();
        internal abstract void Render(int loop, float t, bool silent);
        internal virtual void KillNested() { }

        internal void Goto(float pos, bool silent)
        {
            m_Pos = pos;
            if (pos < m_Delay) return;
            if (!m_Started)
            {
                m_Started = true;
                Startup();
            }
            float t = pos - m_Delay;
            bool done = m_Duration <= 0 || m_Loops >= 0 && t >= m_Duration * Math.Max(m_Loops, 1) - 1e-4f;
            int loop = done ? Math.Max(m_Loops, 1) - 1 : (int)(t / m_Duration);
            float f = done ? 1f : t / m_Duration - loop;
            if (m_LoopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
            Render(m_LoopType == LoopType.Incremental ? loop : 0, Evaluate(f), silent);
            if (m_OnUpdate != null && !silent) m_OnUpdate();
            if (done && !m_Complete && !m_Killed)
            {
                m_Complete = true;
                if (m_OnComplete != null && !silent) m_OnComplete();
                if (m_Complete && !m_Nested) m_Killed = true;
            }
        }

        float Evaluate(float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s = m_Overshoot;
            switch (m_Ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: t -= 1f; return 1f - t * t * t * t;
                case Ease.InExpo: return (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                default: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
            }
        }

        public void Kill(bool complete = false)
        {
            if (m_Killed) return;
            if (complete) Complete();
            m_Killed = true;
            KillNested();
        }

        public void Complete()
        {
            Complete(false);
        }

        public void Complete(bool withCallbacks)
        {
            if (m_Killed || m_Complete || m_Loops < 0) return;
            var s = this as Sequence;
            if (s != null) s.m_Quiet = !withCallbacks;
            try { Goto(FullDuration, false); }
            finally { if (s != null) s.m_Quiet = false; }
        }

        public bool IsActive()
        {
            return !m_Killed;
        }

        public bool IsComplete()
        {
            return m_Complete;
        }

        internal void Rewind()
        {
            // Only a Tweener puts its target back here; a Sequence just resets its own position
            // and leaves its nested tweens where they are, unlike DOTween, whose Sequence rewind
            // also puts its nested tweens back.
            if (m_Started && this is Tweener) Render(0, 0f, true);
            m_Pos = 0f;
            m_Complete = false;
            m_Paused = true;
        }

        public YieldInstruction WaitForCompletion()
        {
            return DOTween.Ensure().StartCoroutine(WaitRoutine());
        }

        IEnumerator WaitRoutine()
        {
            while (!m_Killed && !m_Complete) yield return null;
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom();
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> m_Get;
        readonly DOSetter<T> m_Set;
        readonly Func<T, T, float, T> m_Lerp;
        readonly Func<T, T, T> m_Add;
        T m_Start, m_End;
        bool m_From;

        internal TweenerCore(object target, DOGetter<T> get, DOSetter<T> set, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            m_Target = target;
            m_Get = get;
            m_Set = set;
            m_End = end;
            m_Duration = duration;
            m_Lerp = lerp;
            m_Add = add;
            DOTween.Add(this);
        }

        internal override void Startup()
        {
            if (m_From) return;
            m_Start = m_Get();
            if (m_Relative) m_End = m_Add(m_Start, m_End);
        }

        internal override void Render(int loop, float t, bool silent)
        {
            m_Set(m_Lerp(m_Start, m_End, loop + t));
        }

        internal override void SetFrom()
        {
            T cur = m_Get();
            m_Start = m_Relative ? m_Add(cur, m_End) : m_End;
            m_End = cur;
            m_From = true;
            m_Set(m_Start);
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public float At;
            public Tween Tween;
            public TweenCallback Callback;
        }

        readonly List<Entry> m_Entries = new List<Entry>();
        float m_LastAt, m_Prev = -1f;
        internal bool m_Quiet;

        internal Sequence()
        {
            m_Ease = Ease.Linear;
            DOTween.Add(this);
        }

        public Sequence Append(Tween t) { return Add(m_Duration, t, null); }
        public Sequence Join(Tween t) { return Add(m_LastAt, t, null); }
        public Sequence AppendCallback(TweenCallback callback) { return Add(m_Duration, null, callback); }

        public Sequence AppendInterval(float interval)
        {
            m_LastAt = m_Duration;
            m_Duration += interval;
            return this;
        }

        Sequence Add(float at, Tween t, TweenCallback callback)
        {
            if (t == null && callback == null) return this;
            if (t != null)
            {
                t.m_Nested = true;
                if (t.m_Loops < 0) t.m_Loops = 1;
                m_Duration = Math.Max(m_Duration, at + t.FullDuration);
            }
            m_LastAt = at;
            m_Entries.Add(new Entry { At = at, Tween = t, Callback = callback });
            return this;
        }

        internal override void Startup() { }

        internal override void Render(int loop, float t, bool silent)
        {
            float time = t * m_Duration;
            bool quiet = silent || m_Quiet;
            for (int i = 0; i < m_Entries.Count && !m_Killed; i++)
            {
                var e = m_Entries[i];
                if (e.Tween != null)
                {
                    if ((time >= e.At || e.Tween.m_Started) && !e.Tween.m_Killed && !e.Tween.TargetGone)
                        e.Tween.Goto(Math.Clamp(time - e.At, 0f, e.Tween.FullDuration), quiet);
                }
                else if (e.At <= time && e.At > m_Prev && !quiet)
                {
                    // As in DOTween's safe mode: a failing callback is reported and the sequence goes on.
                    try
                    {
                        e.Callback();
                    }
                    catch (Exception x)
                    {
                        Debug.LogWarning("An error inside a tween callback was taken care of: " + x);
                    }
                }
            }
            m_Prev = time;
        }

        internal override void KillNested()
        {
            foreach (var e in m_Entries)
                if (e.Tween != null) e.Tween.Kill();
        }
    }
}
