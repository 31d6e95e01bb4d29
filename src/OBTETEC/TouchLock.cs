using System;
using System.Linq;
using UnityEngine;
using static Utils;

namespace OBTETEC
{
    /// <summary>
    /// Runs the touch locks on top of a stacked bool: the touch is locked as long as any lock is held.
    /// </summary>
    public class TouchLock
    {
        /// <summary>
        /// Unlocked by default: IsLocked is false once every pushed lock has been removed.
        /// </summary>
        private Utils.StackedVal<bool> m_touchLock = new Utils.StackedVal<bool>(false);
        bool m_Debug = false;

        public bool IsLocked
        {
            get
            {
                return m_touchLock.Get();
            }
        }

        /// <summary>
        /// The returned token must be passed back to Unlock to release this specific lock.
        /// </summary>
        public object Lock(string description)
        {
            var stackObject = m_touchLock.Push(true, description);
            if (m_Debug)
            {
                DebugPrintLocks();
            }
            return stackObject;
        }

        public void Unlock(object _lock)
        {
            m_touchLock.Remove(_lock);
            if (m_Debug)
            {
                DebugPrintLocks();
            }
        }

        public IDisposable GetDisposableLock(string description)
        {
            // Disposing the handle releases the lock, which suits a using block.
            IDisposable lockHandle = m_touchLock.PushDisposable(true, description);

            if (m_Debug)
            {
                DebugPrintLocks();
                // Wrap the lock object with a custom 'Dispose' behaviour that prints the lock info after unlocking
                lockHandle = new DebugWrapper(lockHandle, DebugPrintLocks);
            }

            return lockHandle;
        }

        public void DebugPrintLocks()
        {
            Debug.Log("Locks: " + string.Join(", ", m_touchLock.GetDescriptions().ToArray()));
        }

        private class DebugWrapper : IDisposable
        {
            IDisposable Inner;
            Action CallOnDispose;
            public DebugWrapper(IDisposable inner, Action callOnDispose)
            {
                Inner = inner;
                CallOnDispose = callOnDispose;
            }
            

            public void Dispose()
            {
                // Unlocks first so the printed list no longer shows the released lock.
                Inner.Dispose();
                CallOnDispose();
            }
        }

    }
}
