/*
 * Registers the game's services with the Zenject container. Most are single shared instances.
 * BindInterfacesAndSelfTo also exposes their interfaces, which is how InboxController's Initialize
 * is called through IInitializable. NonLazy bindings are created at install time; the others are
 * built on first request.
 */
using UnityEngine;
using Zenject;

using OBTETEC.Charms;

namespace OBTETEC
{
  public class GameInstaller : MonoInstaller<GameInstaller>
  {
    public override void InstallBindings()
    {
      // Bind Unity infrastructure
      Container.Bind<AsyncProcessor>().FromNewComponentOnNewGameObject().AsSingle();
      Container.Bind<TouchLock>().AsSingle();
      // UnderTransformGroup places each created GameObject under a "Managers" object, grouping the
      // manager components in the hierarchy.
      Container.Bind<TouchLockSingletonAdapter>().FromNewComponentOnNewGameObject().UnderTransformGroup("Managers").AsSingle().NonLazy();
      Container.Bind<FXManagerSingletonAdapter>().FromNewComponentOnNewGameObject().UnderTransformGroup("Managers").AsSingle().NonLazy();
      Container.Bind<SFXManagerSingletonAdapter>().FromNewComponentOnNewGameObject().UnderTransformGroup("Managers").AsSingle().NonLazy();

      // OBTETEC bindings
      Container.Bind<World>().FromResource("Worlds/mainworld");
      Container.Install<CharmInstaller>();
      Container.Bind<NetworkDataManager>().AsSingle();
      // Anything asking for IDataManager receives the PlayFab implementation; NetworkDataManager
      // is bound separately under its own type.
      Container.Bind<IDataManager>().To<PlayFabDataManager>().AsSingle();
      Container.BindInterfacesAndSelfTo<StarInventory>().AsSingle();
      Container.BindInterfacesAndSelfTo<LootManager>().AsSingle();
      Container.Install<LootInstaller>();
      Container.BindInterfacesAndSelfTo<InboxController>().AsSingle();
      Container.BindInterfacesAndSelfTo<FriendPickerController>().AsSingle();
      // Without NonLazy, the DebugViewer GameObject appears only when something first injects it.
      Container.Bind<DebugViewer>().FromNewComponentOnNewGameObject().UnderTransformGroup("Managers").AsSingle();
      Container.BindInterfacesAndSelfTo<PawBooster>().AsSingle();
      Container.BindInterfacesAndSelfTo<LaserBooster>().AsSingle();
      Container.BindInterfacesAndSelfTo<ScoopBooster>().AsSingle();
      Container.BindInterfacesAndSelfTo<DusterBooster>().AsSingle();
      Container.BindInterfacesAndSelfTo<SwapBooster>().AsSingle();
      Container.BindInterfacesAndSelfTo<BoosterManager>().AsSingle();
      Container.BindInterfacesAndSelfTo<OneShotOfferManager>().AsSingle();
      Container.Bind<WelcomePackageManager>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
    }
  }
}
