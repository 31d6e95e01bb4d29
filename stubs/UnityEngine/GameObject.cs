// Stand-in for Unity's UnityEngine.GameObject (headless engine): components, active state, component queries and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true, m_Asset, m_DontDestroy, m_Dying;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Asset = Engine.s_PrefabDepth > 0;
            if (!m_Asset)
            {
                Engine.s_GameObjects.Add(this);
            }
            Engine.AddComponent(this, typeof(Transform), false);
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Any string is compared directly, while Unity logs an error when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType, true);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(typeof(T), false, true, list);
            return list.ToArray();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return null;
            }
            var list = new List<Component>();
            Collect(type, true, includeInactive, list);
            return list.Count > 0 ? list[0] : null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(typeof(T), true, includeInactive, list);
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                Component c = t.m_GameObject.activeInHierarchy ? t.m_GameObject.GetComponent(typeof(T)) : null;
                if (c != null)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        void Collect<T>(Type type, bool children, bool includeInactive, List<T> into)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    into.Add((T)(object)c);
                }
            }
            if (children)
            {
                foreach (Transform child in m_Transform.m_Children)
                {
                    if (includeInactive || child.m_GameObject.m_ActiveSelf)
                    {
                        child.m_GameObject.Collect(type, true, includeInactive, into);
                    }
                }
            }
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rootOnly = name.StartsWith("/");
            string first = rootOnly ? parts[1] : parts[0];
            foreach (GameObject go in Engine.s_GameObjects)
            {
                if (go.m_Destroyed || go.name != first || !go.activeInHierarchy || (rootOnly && go.m_Transform.m_Parent != null))
                {
                    continue;
                }
                int start = rootOnly ? 2 : 1;
                Transform t = start >= parts.Length ? go.m_Transform : go.m_Transform.Find(string.Join("/", parts, start, parts.Length - start));
                if (t != null && t.m_GameObject.activeInHierarchy)
                {
                    return t.m_GameObject;
                }
            }
            return null;
        }
    }
}
