/*
 * Zenject installer that binds the charm services as single instances. Binding every non-abstract
 * Charm subclass lets consumers inject List<Charm>. BindInterfacesAndSelfTo also registers
 * IInitializable, so Zenject calls Initialize on those managers.
 */
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class CharmInstaller : Installer<CharmInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<UnlockCharmFlow>().AsSingle();
            Container.Bind<CharmOneTimeRewardOldUser>().AsSingle();

            Container.BindInterfacesAndSelfTo<CharmSaveManager>().AsSingle();
            Container.Bind<CharmSpritesCache>().AsSingle();
            Container.BindInterfacesAndSelfTo<CharmManager>().AsSingle();
            Container.Bind<Charm>().To(x => x.AllNonAbstractClasses().DerivingFrom<Charm>()).AsSingle();
            Container.Bind<CharmAI>().AsSingle();
            Container.BindInterfacesAndSelfTo<CharmsIngameFTUELauncher>().AsSingle();
        }
    }
}
