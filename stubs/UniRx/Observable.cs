// Stand-in for UniRx's Observable operators (headless): Unit, disposables and the operators the game calls, timed on the frame loop.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    internal sealed class AnonymousDisposable : IDisposable
    {
        Action m_Dispose;

        public AnonymousDisposable(Action dispose) { m_Dispose = dispose; }

        public void Dispose()
        {
            var d = m_Dispose;
            m_Dispose = null;
            if (d != null) d();
        }
    }

    /// <summary>
    /// Nothing marks this observer as stopped, so OnNext still runs after OnError or OnCompleted,
    /// whereas the observers made by UniRx's Subscribe ignore every call once they have stopped.
    /// </summary>
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> m_Next;
        readonly Action<Exception> m_Error;
        readonly Action m_Completed;

        public AnonymousObserver(Action<T> next, Action<Exception> error, Action completed)
        {
            m_Next = next;
            m_Error = error;
            m_Completed = completed;
        }

        public void OnNext(T value) { m_Next(value); }

        public void OnError(Exception error)
        {
            if (m_Error == null) ExceptionDispatchInfo.Capture(error).Throw();
            m_Error(error);
        }

        public void OnCompleted() { if (m_Completed != null) m_Completed(); }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> m_Subscribe;

        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { m_Subscribe = subscribe; }

        public IDisposable Subscribe(IObserver<T> observer) { return m_Subscribe(observer); }
    }

    internal sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher s_Instance;
        static readonly List<Func<bool>> s_Ticks = new List<Func<bool>>();

        internal static void Each(Func<bool> tick)
        {
            if (s_Instance == null)
            {
                s_Ticks.Clear();
                var go = new GameObject("[UniRx]");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<MainThreadDispatcher>();
            }
            s_Ticks.Add(tick);
        }

        void Update()
        {
            int n = s_Ticks.Count;
            for (int i = 0; i < n; i++)
            {
                bool keep = false;
                try { keep = s_Ticks[i](); }
                catch (Exception e) { Debug.LogException(e); }
                if (!keep) s_Ticks[i] = null;
            }
            s_Ticks.RemoveAll(t => t == null);
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, null, null));
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, onError, null));
        }
    }

    public static class Observable
    {
        internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return new AnonymousObservable<T>(subscribe);
        }

        static IObserver<T> Observer<T>(Action<T> next, Action<Exception> error, Action completed)
        {
            return new AnonymousObserver<T>(next, error, completed);
        }

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources)
        {
            return Create<T>(o =>
            {
                int left = sources.Length;
                var subs = new IDisposable[sources.Length];
                for (int i = 0; i < sources.Length; i++)
                    subs[i] = sources[i].Subscribe(Observer<T>(o.OnNext, o.OnError, () => { if (--left == 0) o.OnCompleted(); }));
                if (sources.Length == 0) o.OnCompleted();
                return new AnonymousDisposable(() => { foreach (var s in subs) s.Dispose(); });
            });
        }

        public static IObservable<Unit> FromEvent(Action<Action> addHandler, Action<Action> removeHandler)
        {
            return Create<Unit>(o =>
            {
                Action h = () => o.OnNext(Unit.Default);
                addHandler(h);
                return new AnonymousDisposable(() => removeHandler(h));
            });
        }

        public static IObservable<long> Interval(TimeSpan period)
        {
            return Create<long>(o =>
            {
                float p = (float)period.TotalSeconds, acc = 0f;
                long n = 0;
                bool live = true;
                MainThreadDispatcher.Each(() =>
                {
                    if (!live) return false;
                    acc += Time.deltaTime;
                    if (acc >= p)
                    {
                        acc -= p;
                        o.OnNext(n++);
                    }
                    return live;
                });
                return new AnonymousDisposable(() => live = false);
            });
        }

        public static IObservable<T> Repeat<T>(IObservable<T> source)
        {
            return Create<T>(o =>
            {
                IDisposable sub = null;
                bool live = true;
                Action run = null;
                run = () => { if (live) sub = source.Subscribe(Observer<T>(o.OnNext, o.OnError, () => run())); };
                run();
                return new AnonymousDisposable(() => { live = false; sub.Dispose(); });
            });
        }

        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector)
        {
            return Create<R>(o => source.Subscribe(Observer<T>(x => o.OnNext(selector(x)), o.OnError, o.OnCompleted)));
        }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
        {
            return Create<T>(o => source.Subscribe(Observer<T>(x => { onNext(x); o.OnNext(x); }, o.OnError, o.OnCompleted)));
        }

        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources)
        {
            return Create<T>(o =>
            {
                IDisposable inner = null;
                bool outerDone = false, innerDone = true;
                var outer = sources.Subscribe(Observer<IObservable<T>>(s =>
                {
                    if (inner != null) inner.Dispose();
                    innerDone = false;
                    inner = s.Subscribe(Observer<T>(o.OnNext, o.OnError, () => { innerDone = true; if (outerDone) o.OnCompleted(); }));
                }, o.OnError, () => { outerDone = true; if (innerDone) o.OnCompleted(); }));
                return new AnonymousDisposable(() => { outer.Dispose(); if (inner != null) inner.Dispose(); });
            });
        }

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other)
        {
            return Create<T>(o =>
            {
                IDisposable src = null, trigger = null;
                bool done = false;
                Action stop = () =>
                {
                    done = true;
                    if (src != null) src.Dispose();
                    if (trigger != null) trigger.Dispose();
                };
                trigger = other.Subscribe(Observer<TOther>(_ => { if (!done) { stop(); o.OnCompleted(); } }, e => { if (!done) { stop(); o.OnError(e); } }, () => { }));
                if (done) trigger.Dispose();
                else src = source.Subscribe(Observer<T>(x => { if (!done) o.OnNext(x); }, e => { if (!done) { stop(); o.OnError(e); } }, () => { if (!done) { stop(); o.OnCompleted(); } }));
                return new AnonymousDisposable(stop);
            });
        }

        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int dueTimeFrameCount)
        {
            return Create<T>(o =>
            {
                T last = default(T);
                int at = -1;
                bool live = true;
                var sub = source.Subscribe(Observer<T>(x =>
                {
                    last = x;
                    if (at < 0)
                    {
                        MainThreadDispatcher.Each(() =>
                        {
                            if (!live) return false;
                            if (Time.frameCount - at < dueTimeFrameCount) return true;
                            at = -1;
                            o.OnNext(last);
                            return false;
                        });
                    }
                    at = Time.frameCount;
                }, o.OnError, o.OnCompleted));
                return new AnonymousDisposable(() => { live = false; sub.Dispose(); });
            });
        }
    }
}
