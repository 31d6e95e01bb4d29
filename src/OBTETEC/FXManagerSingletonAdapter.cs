using UnityEngine;
using Zenject;

namespace OBTETEC
{
    // Exposes the injected FXManager to code that cannot get it by injection.
    public class FXManagerSingletonAdapter : MonoBehaviourSingleton<FXManagerSingletonAdapter>
    {
        [Inject]
        FXManager _fxManager;

        public FXManager FXManager
        {
            get { return _fxManager; }
        }
    }
}
