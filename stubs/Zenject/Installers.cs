// Stand-in for Zenject's installer bases (headless): InstallBindings run by the SceneContext or DiContainer.Install.
using UnityEngine;

namespace Zenject
{
    public abstract class InstallerBase
    {
        internal DiContainer m_Container;

        protected DiContainer Container { get { return m_Container; } }

        public abstract void InstallBindings();
    }

    /// <summary>
    /// The body is empty here, whereas Zenject's Installer&lt;TDerived&gt; also offers a static
    /// Install(DiContainer) method.
    /// </summary>
    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        internal DiContainer m_Container;

        protected DiContainer Container { get { return m_Container; } }

        public abstract void InstallBindings();
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
    {
    }
}
