// Stand-in for UniRx's Subject, ReactiveProperty and ReactiveCollection (headless): synchronous notifications on the caller's thread.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public class Subject<T> : IObservable<T>
    {
        readonly List<IObserver<T>> m_Observers = new List<IObserver<T>>();

        /// <summary>
        /// Only OnNext exists here; UniRx's Subject also offers OnCompleted and OnError, which end
        /// the stream for every observer.
        /// </summary>
        public void OnNext(T value)
        {
            foreach (var o in m_Observers.ToArray()) o.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            m_Observers.Add(observer);
            return new AnonymousDisposable(() => m_Observers.Remove(observer));
        }
    }

    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly Subject<T> m_Changed = new Subject<T>();
        T m_Value;

        public T Value
        {
            get { return m_Value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value)) return;
                m_Value = value;
                m_Changed.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(m_Value);
            return m_Changed.Subscribe(observer);
        }
    }

    public struct CollectionAddEvent<T>
    {
        public CollectionAddEvent(int index, T value) { Index = index; Value = value; }
        public int Index { get; }
        public T Value { get; }
    }

    public struct CollectionRemoveEvent<T>
    {
        public CollectionRemoveEvent(int index, T value) { Index = index; Value = value; }
        public int Index { get; }
        public T Value { get; }
    }

    /// <summary>
    /// SetItem is not overridden, so assigning through the indexer notifies no one, whereas UniRx's
    /// ReactiveCollection reports such a change on its replace stream.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T>
    {
        readonly Subject<CollectionAddEvent<T>> m_Add = new Subject<CollectionAddEvent<T>>();
        readonly Subject<CollectionRemoveEvent<T>> m_Remove = new Subject<CollectionRemoveEvent<T>>();
        readonly Subject<Unit> m_Reset = new Subject<Unit>();
        readonly Subject<int> m_Count = new Subject<int>();

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            m_Add.OnNext(new CollectionAddEvent<T>(index, item));
            m_Count.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            m_Remove.OnNext(new CollectionRemoveEvent<T>(index, item));
            m_Count.OnNext(Count);
        }

        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            m_Reset.OnNext(Unit.Default);
            if (before > 0) m_Count.OnNext(Count);
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() { return m_Add; }
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() { return m_Remove; }
        public IObservable<Unit> ObserveReset() { return m_Reset; }
        public IObservable<int> ObserveCountChanged() { return m_Count; }
    }
}
