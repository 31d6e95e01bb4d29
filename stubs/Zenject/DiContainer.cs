// Stand-in for Zenject's DiContainer and binders (headless): bindings, singletons, [Inject] injection of fields, properties, methods and constructors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public object Id;
        public bool Optional;
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }

    public class BindInfo
    {
        internal readonly List<Type> Contracts = new List<Type>();
        internal List<Type> Concretes;
        internal object Id, Instance, Asset;
        internal string Resource, Group;
        internal bool HasInstance, Single, NewGameObject, Eager;

        public BindInfo To<TConcrete>()
        {
            Concretes = new List<Type> { typeof(TConcrete) };
            return this;
        }

        public BindInfo To(Action<ConventionSelectTypesBinder> select)
        {
            var b = new ConventionSelectTypesBinder();
            select(b);
            Concretes = b.m_Filter == null ? new List<Type>() : b.m_Filter.Types();
            return this;
        }

        public BindInfo FromNewComponentOnNewGameObject() { NewGameObject = true; return this; }
        public BindInfo FromResource(string resourcePath) { Resource = resourcePath; return this; }
        public BindInfo UnderTransformGroup(string group) { Group = group; return this; }
        public BindInfo AsSingle() { Single = true; return this; }
        public BindInfo NonLazy() { Eager = true; return this; }
        public BindInfo WithId(object identifier) { Id = identifier; return this; }
    }

    public class ConventionSelectTypesBinder
    {
        internal ConventionFilterTypesBinder m_Filter;

        public ConventionFilterTypesBinder AllNonAbstractClasses()
        {
            return m_Filter = new ConventionFilterTypesBinder(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters);
        }
    }

    public class ConventionFilterTypesBinder
    {
        readonly List<Func<Type, bool>> m_Filters = new List<Func<Type, bool>>();

        internal ConventionFilterTypesBinder(Func<Type, bool> filter)
        {
            m_Filters.Add(filter);
        }

        public ConventionFilterTypesBinder DerivingFrom<T>()
        {
            m_Filters.Add(t => t != typeof(T) && typeof(T).IsAssignableFrom(t));
            return this;
        }

        internal List<Type> Types()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadTypes).Where(t => m_Filters.All(f => f(t))).ToList();
        }

        static IEnumerable<Type> LoadTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        readonly List<BindInfo> m_Bindings = new List<BindInfo>();
        readonly Dictionary<Type, object> m_Singles = new Dictionary<Type, object>();
        readonly Dictionary<string, Transform> m_Groups = new Dictionary<string, Transform>();
        readonly List<object> m_Queue = new List<object>();
        readonly HashSet<object> m_Injected = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public BindInfo Bind<TContract>()
        {
            return Add(new[] { typeof(TContract) }, typeof(TContract));
        }

        public BindInfo BindInterfacesAndSelfTo<T>()
        {
            return Add(typeof(T).GetInterfaces().Append(typeof(T)), typeof(T));
        }

        public BindInfo BindInstance<TContract>(TContract instance)
        {
            var b = Add(new[] { typeof(TContract) }, typeof(TContract));
            b.Instance = instance;
            b.HasInstance = true;
            return b;
        }

        internal BindInfo Add(IEnumerable<Type> contracts, Type concrete)
        {
            var b = new BindInfo { Concretes = new List<Type> { concrete } };
            b.Contracts.AddRange(contracts);
            m_Bindings.Add(b);
            return b;
        }

        public void Install<TInstaller>() where TInstaller : InstallerBase
        {
            var installer = (InstallerBase)Create(typeof(TInstaller), false);
            installer.m_Container = this;
            installer.InstallBindings();
        }

        public void QueueForInject(object instance)
        {
            m_Queue.Add(instance);
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T), null, false, null);
        }

        internal void ResolveRoots()
        {
            foreach (var o in m_Queue.ToArray()) Inject(o);
            m_Queue.Clear();
        }

        internal void ResolveNonLazy()
        {
            foreach (var b in m_Bindings.ToArray())
                if (b.Eager)
                    foreach (var c in b.Concretes) Get(b, c);
        }

        internal object Resolve(Type type, object id, bool optional, Type owner)
        {
            // The first matching binding wins, whereas Zenject throws when more than one binding
            // matches a resolve that expects a single value.
            foreach (var b in m_Bindings)
                if (Equals(b.Id, id) && b.Contracts.Contains(type) && b.Concretes.Count > 0) return Get(b, b.Concretes[0]);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return ResolveAll(type.GetGenericArguments()[0], id);
            if (optional) return null;
            throw new ZenjectException("Unable to resolve '" + type + "'" + (id != null ? " with ID '" + id + "'" : "")
                + (owner != null ? " while building object with type '" + owner + "'" : ""));
        }

        internal IList ResolveAll(Type type, object id)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (var b in m_Bindings.ToArray())
                if (Equals(b.Id, id) && b.Contracts.Contains(type))
                    foreach (var c in b.Concretes) list.Add(Get(b, c));
            return list;
        }

        object Get(BindInfo b, Type c)
        {
            if (b.HasInstance) return b.Instance;
            if (b.Resource != null)
            {
                if (b.Asset == null) b.Asset = Resources.Load(b.Resource, c);
                if (b.Asset == null) throw new ZenjectException("Could not find resource '" + b.Resource + "' of type '" + c + "'");
                return b.Asset;
            }
            object o;
            if (b.Single && m_Singles.TryGetValue(c, out o)) return o;
            if (!b.NewGameObject) return Create(c, b.Single);
            var go = new GameObject(c.Name);
            if (b.Group != null) go.transform.SetParent(GetGroup(b.Group), false);
            go.SetActive(false);
            o = go.AddComponent(c);
            if (b.Single) m_Singles[c] = o;
            Inject(o);
            go.SetActive(true);
            return o;
        }

        Transform GetGroup(string name)
        {
            Transform t;
            if (!m_Groups.TryGetValue(name, out t) || t == null) m_Groups[name] = t = new GameObject(name).transform;
            return t;
        }

        object Create(Type c, bool single)
        {
            var ctors = c.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var ctor = ctors.FirstOrDefault(x => x.IsDefined(typeof(InjectAttribute)))
                ?? ctors.Where(x => x.IsPublic).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            var o = ctor != null ? ctor.Invoke(Args(ctor, c)) : Activator.CreateInstance(c, true);
            if (single) m_Singles[c] = o;
            Inject(o);
            return o;
        }

        object[] Args(MethodBase m, Type owner)
        {
            return m.GetParameters().Select(p =>
            {
                var a = p.GetCustomAttribute<InjectAttribute>();
                return Resolve(p.ParameterType, a != null ? a.Id : null, a != null && a.Optional, owner);
            }).ToArray();
        }

        public void Inject(object instance)
        {
            if (!m_Injected.Add(instance)) return;
            var owner = instance.GetType();
            var types = new List<Type>();
            for (var t = owner; t != null && t != typeof(object); t = t.BaseType) types.Insert(0, t);
            foreach (var t in types)
            {
                foreach (var f in t.GetFields(Members))
                {
                    var a = f.GetCustomAttribute<InjectAttribute>();
                    if (a == null) continue;
                    var v = Resolve(f.FieldType, a.Id, a.Optional, owner);
                    if (v != null) f.SetValue(instance, v);
                }
                foreach (var p in t.GetProperties(Members))
                {
                    var a = p.GetCustomAttribute<InjectAttribute>();
                    if (a == null || !p.CanWrite) continue;
                    var v = Resolve(p.PropertyType, a.Id, a.Optional, owner);
                    if (v != null) p.SetValue(instance, v);
                }
            }
            foreach (var t in types)
                foreach (var m in t.GetMethods(Members))
                    if (m.IsDefined(typeof(InjectAttribute))) m.Invoke(instance, Args(m, owner));
        }
    }
}
