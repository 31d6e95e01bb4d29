using UnityEngine;
using Zenject;

namespace OBTETEC
{
    // Exposes the injected sound and music managers to code that cannot get them by injection.
    public class SFXManagerSingletonAdapter : MonoBehaviourSingleton<SFXManagerSingletonAdapter>
    {
        [Inject]
        SFXManager _sfxManager;
        [Inject]
        MusicManager _musicManager;

        public SFXManager SFXManager
        {
            get { return _sfxManager; }
        }

        public MusicManager MusicManager
        {
            get { return _musicManager; }
        }
    }
}
