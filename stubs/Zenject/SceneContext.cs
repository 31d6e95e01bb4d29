// Stand-in for Zenject's SceneContext and ZenjectBinding (headless): runs the installers, binds scene objects, injects the scene, initializes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        void Awake()
        {
            Container = new DiContainer();
            foreach (var installer in Installers)
            {
                installer.m_Container = Container;
                installer.InstallBindings();
            }
            foreach (var zb in FindObjectsOfType<ZenjectBinding>(true))
            {
                foreach (var c in zb.Components)
                {
                    if (c == null) continue;
                    var t = c.GetType();
                    var types = new List<Type>();
                    if (zb.BindType == ZenjectBinding.BindTypes.Self || zb.BindType == ZenjectBinding.BindTypes.AllInterfacesAndSelf) types.Add(t);
                    if (zb.BindType == ZenjectBinding.BindTypes.BaseType) types.Add(t.BaseType);
                    if (zb.BindType == ZenjectBinding.BindTypes.AllInterfaces || zb.BindType == ZenjectBinding.BindTypes.AllInterfacesAndSelf) types.AddRange(t.GetInterfaces());
                    var b = Container.Add(types, t);
                    b.Instance = c;
                    b.HasInstance = true;
                    b.Id = string.IsNullOrEmpty(zb.Identifier) ? null : zb.Identifier;
                }
            }
            Container.ResolveRoots();
            foreach (var mb in FindObjectsOfType<MonoBehaviour>(true)) Container.Inject(mb);
            Container.ResolveNonLazy();
        }

        void Start()
        {
            foreach (IInitializable i in Container.ResolveAll(typeof(IInitializable), null)) i.Initialize();
        }
    }

    public class ZenjectBinding : MonoBehaviour
    {
        public enum BindTypes { Self, AllInterfaces, AllInterfacesAndSelf, BaseType }

        public Component[] Components = new Component[0];
        public string Identifier = "";
        public BindTypes BindType = BindTypes.Self;
    }
}
