// Stand-in for Unity's UnityEngine.Events (UnityAction delegates, UnityEvent with and without an argument): runtime listeners, and for
// UnityEvent the inspector's wiring (AddPersistentListener, stand-in only), which Instantiate copies onto the clone and RemoveAllListeners keeps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_Calls;

        protected List<Delegate> Calls
        {
            get { return m_Calls ?? (m_Calls = new List<Delegate>()); }
        }

        protected void Add(Delegate call)
        {
            Calls.Add(call);
        }

        protected void Remove(Delegate call)
        {
            Calls.RemoveAll(c => c.Equals(call));
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> m_PersistentCalls = new List<UnityAction>();

        public void AddListener(UnityAction call) { Add(call); }

        public void AddPersistentListener(UnityAction call) { m_PersistentCalls.Add(call); }

        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (UnityAction call in m_PersistentCalls.Concat(Calls).ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        /// <summary>
        /// Only runtime listeners run here, because this stub keeps no persistent calls for
        /// UnityEvent&lt;T0&gt;, while Unity also invokes the listeners wired in the inspector.
        /// </summary>
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
