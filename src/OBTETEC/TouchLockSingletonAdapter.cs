/*
 * Holds the TouchLock that Zenject injects into this component and returns it through the
 * read-only TouchLock property.
 */
using UnityEngine;
using Zenject;
using static Utils;

namespace OBTETEC
{
    public class TouchLockSingletonAdapter : MonoBehaviourSingleton<TouchLockSingletonAdapter>
    {
        [Inject]
        TouchLock _touchLock;

        public TouchLock TouchLock
        {
            get
            {
                return _touchLock;
            }
        }
    }
}
