// Stand-in for the Unity player loop (headless engine, stand-in only API): frames, lifecycle messages, coroutines, destroys, scene loads and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly this long in game time, unlike Unity, where frame length
        /// follows the real clock.
        /// </summary>
        public const float FixedDeltaTime = 1f / 30f;
        public static Action<string> SceneBuilder { get; set; }
        public static Func<string, GameObject> PrefabProvider { get; set; }
        public static string ActiveSceneName { get; set; } = "";
        public static bool QuitRequested { get; private set; }
        public static event Action<string> SceneLoaded;

        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<Component> s_Updatables = new List<Component>(), s_StartQueue = new List<Component>(), s_Pending = new List<Component>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        internal static int s_PrefabDepth;
        static int s_Suspend;
        static string s_PendingScene;

        public static void Frame()
        {
            Input.BeginFrame();
            Time.Advance();
            while (s_StartQueue.Count > 0)
            {
                Component[] queue = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (Component c in queue)
                {
                    c.m_StartQueued = false;
                    if (!c.m_Started && !c.m_Destroyed && IsEnabled(c) && c.m_GameObject.activeInHierarchy)
                    {
                        c.m_Started = true;
                        // Update and LateUpdate run in the order components started, not sorted by
                        // script execution order as in Unity. DefaultExecutionOrder only orders a
                        // batch of pending components as Flush activates them, which in turn
                        // shapes that start order.
                        if (Has(c, "Update") || Has(c, "LateUpdate"))
                        {
                            s_Updatables.Add(c);
                        }
                        // The return value is dropped, so a Start declared as IEnumerator never
                        // runs its body here, whereas Unity runs it as a coroutine.
                        Send(c, "Start");
                    }
                }
            }
            // Only Update and LateUpdate are sent each frame, and FixedUpdate is never called,
            // unlike Unity. A coroutine that yields WaitForFixedUpdate, or any other value not
            // tested below, resumes on the next frame after Update, just as it would after
            // yielding null.
            SendAll("Update");
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                object w = co.m_Wait;
                if (!co.m_Done && co.m_Frame < Time.frameCount && !(w is WaitForEndOfFrame)
                    && (w is WaitForSeconds ? Time.s_Time >= co.m_Until - 1e-6 : w is Coroutine c ? c.m_Finished : !(w is AsyncOperation a) || a.isDone))
                {
                    Step(co);
                }
            }
            SendAll("LateUpdate");
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                // WaitForEndOfFrame resumes right after LateUpdate because nothing is rendered
                // here, where Unity resumes it after rendering.
                if (!co.m_Done && co.m_Wait is WaitForEndOfFrame)
                {
                    Step(co);
                }
            }
            s_Coroutines.RemoveAll(co => co.m_Done);
            EndOfFrame();
        }

        static void SendAll(string message)
        {
            foreach (Component c in s_Updatables.ToArray())
            {
                if (!c.m_Destroyed && IsEnabled(c) && c.m_GameObject.activeInHierarchy)
                {
                    Send(c, message);
                }
            }
        }

        static void EndOfFrame()
        {
            while (s_DestroyQueue.Count > 0 || s_PendingScene != null)
            {
                while (s_DestroyQueue.Count > 0)
                {
                    Object[] queue = s_DestroyQueue.ToArray();
                    s_DestroyQueue.Clear();
                    foreach (Object o in queue)
                    {
                        DestroyNow(o);
                    }
                }
                if (s_PendingScene != null)
                {
                    string scene = s_PendingScene;
                    s_PendingScene = null;
                    foreach (GameObject go in s_GameObjects.ToArray())
                    {
                        if (go.m_Transform.m_Parent == null && !go.m_DontDestroy)
                        {
                            DestroyNow(go);
                        }
                    }
                    ActiveSceneName = scene;
                    BeginSceneLoad();
                    try
                    {
                        SceneBuilder?.Invoke(scene);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    EndSceneLoad();
                    try
                    {
                        SceneLoaded?.Invoke(scene);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            s_Updatables.RemoveAll(c => c.m_Destroyed);
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        public static void RunSeconds(float seconds)
        {
            Run((int)Math.Ceiling(seconds / FixedDeltaTime - 1e-4));
        }

        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_GameObjects.Clear();
            s_DestroyQueue.Clear();
            s_Updatables.Clear();
            s_StartQueue.Clear();
            s_Pending.Clear();
            s_Coroutines.Clear();
            s_Suspend = s_PrefabDepth = 0;
            s_PendingScene = null;
            ActiveSceneName = "";
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            AudioSource.Played.Clear();
            Application.OpenedURLs.Clear();
            lock (Debug.Errors)
            {
                Debug.Errors.Clear();
            }
        }

        public static void BeginSceneLoad()
        {
            s_Suspend++;
        }

        public static void EndSceneLoad()
        {
            s_Suspend--;
            Flush();
        }

        public static void LoadScene(string name)
        {
            s_PendingScene = name;
        }

        public static void BeginPrefab()
        {
            s_PrefabDepth++;
        }

        public static void EndPrefab()
        {
            s_PrefabDepth--;
        }

        public static void ApplicationPause(bool paused)
        {
            SendToLive("OnApplicationPause", paused);
            if (paused)
            {
                PlayerPrefs.Save();
            }
        }

        internal static void Quit()
        {
            SendToLive("OnApplicationQuit");
            PlayerPrefs.Save();
            // This only sets QuitRequested; unlike Unity's Application.Quit, it does not end
            // anything, so frames keep running for as long as the caller keeps calling Frame.
            QuitRequested = true;
        }

        static void SendToLive(string message, params object[] args)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        if (c.m_Awoken && !c.m_Destroyed)
                        {
                            Send(c, message, args);
                        }
                    }
                }
            }
        }

        static void Flush()
        {
            while (s_Suspend == 0 && s_Pending.Count > 0)
            {
                Component[] list = s_Pending.OrderBy(c => c.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0).ToArray();
                s_Pending.Clear();
                foreach (Component c in list)
                {
                    c.m_Pending = false;
                }
                foreach (Component c in list)
                {
                    if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy)
                    {
                        Activate(c);
                    }
                }
            }
        }

        internal static object Create(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        internal static Component AddComponent(GameObject go, Type t, bool require)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                Transform old = go.m_Transform;
                if (old != null && t.IsInstanceOfType(old))
                {
                    return old;
                }
                var nt = (Transform)Create(t);
                nt.m_GameObject = go;
                if (old != null)
                {
                    nt.TakeOver(old);
                    old.m_Destroyed = true;
                    go.m_Components[0] = nt;
                }
                else
                {
                    go.m_Components.Insert(0, nt);
                }
                go.m_Transform = nt;
                return nt;
            }
            if (require)
            {
                foreach (RequireComponent r in t.GetCustomAttributes<RequireComponent>(true))
                {
                    if (!r.m_Type0.IsAbstract && go.GetComponent(r.m_Type0) == null)
                    {
                        AddComponent(go, r.m_Type0, true);
                    }
                }
            }
            var c = (Component)Create(t);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (!go.m_Asset)
            {
                if (s_Suspend > 0)
                {
                    c.m_Pending = true;
                    s_Pending.Add(c);
                }
                else if (go.activeInHierarchy)
                {
                    Activate(c);
                }
            }
            return c;
        }

        static bool IsEnabled(Component c)
        {
            return !(c is Behaviour b) || b.m_IsEnabled;
        }

        static void Activate(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            if (!c.m_OnEnabled && !c.m_Destroyed && IsEnabled(c) && c.m_GameObject.activeInHierarchy)
            {
                c.m_OnEnabled = true;
                Send(c, "OnEnable");
                if (!c.m_Started && !c.m_StartQueued && (Has(c, "Start") || Has(c, "Update") || Has(c, "LateUpdate")))
                {
                    c.m_StartQueued = true;
                    s_StartQueue.Add(c);
                }
            }
        }

        static void Deactivate(Component c)
        {
            if (c.m_OnEnabled)
            {
                c.m_OnEnabled = false;
                Send(c, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Pending || b.m_Destroyed || b.m_GameObject.m_Asset || !b.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (b.m_IsEnabled)
            {
                Activate(b);
            }
            else
            {
                Deactivate(b);
            }
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (now != was && !go.m_Asset)
            {
                SetHierarchyActive(go, now);
            }
        }

        static void SetHierarchyActive(GameObject go, bool on)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Pending || c.m_Destroyed)
                {
                    continue;
                }
                if (on)
                {
                    Activate(c);
                }
                else
                {
                    Deactivate(c);
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb, null);
                    }
                }
                if (go.activeInHierarchy != on)
                {
                    return;
                }
            }
            foreach (Transform t in go.m_Transform.m_Children.ToArray())
            {
                if (t.m_GameObject.m_ActiveSelf)
                {
                    SetHierarchyActive(t.m_GameObject, on);
                }
            }
        }

        static bool Has(Component c, string name)
        {
            return Method(c.GetType(), name) != null;
        }

        static MethodInfo Method(Type type, string name)
        {
            if (!s_Methods.TryGetValue((type, name), out MethodInfo m))
            {
                int args = name == "OnApplicationPause" ? 1 : 0;
                for (Type t = type; m == null && t != typeof(Component); t = t.BaseType)
                {
                    m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethod);
                }
                s_Methods[(type, name)] = m;
            }
            return m;
        }

        static void Send(Component c, string name, params object[] args)
        {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed)
            {
                return;
            }
            if (o is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (o is Component c)
            {
                GameObject owner = c.m_GameObject;
                if (!c.m_Pending)
                {
                    Deactivate(c);
                    if (c.m_Awoken)
                    {
                        Send(c, "OnDestroy");
                    }
                }
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                }
                c.m_Destroyed = true;
                owner.m_Components.Remove(c);
            }
            else
            {
                o.m_Destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Dying)
            {
                return;
            }
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all)
            {
                g.m_Dying = true;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!c.m_Pending)
                    {
                        Deactivate(c);
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!c.m_Pending && c.m_Awoken)
                    {
                        Send(c, "OnDestroy");
                    }
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb, null);
                    }
                }
            }
            go.m_Transform.Attach(null);
            foreach (GameObject g in all)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.m_Transform.m_Children)
            {
                Collect(t.m_GameObject, all);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Owner == owner && (routine == null || co.m_Routine == routine))
                {
                    co.m_Done = true;
                }
            }
        }

        static void Step(Coroutine co)
        {
            co.m_Wait = null;
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        co.m_Done = co.m_Finished = true;
                        foreach (Coroutine w in s_Coroutines.ToArray())
                        {
                            if (!w.m_Done && ReferenceEquals(w.m_Wait, co))
                            {
                                Step(w);
                            }
                        }
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                if (y is Coroutine c && c.m_Finished)
                {
                    continue;
                }
                co.m_Wait = y;
                co.m_Frame = Time.frameCount;
                if (y is WaitForSeconds ws)
                {
                    co.m_Until = Time.s_Time + ws.m_Seconds;
                }
                return;
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null)
            {
                Object copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyInto(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component, Component)>();
            s_Suspend++;
            try
            {
                GameObject root = CloneTree(src, map, pairs);
                root.name = src.name + "(Clone)";
                foreach ((Component from, Component to) in pairs)
                {
                    CopyInto(from, to, map, 0);
                }
                Transform rt = root.m_Transform;
                rt.Attach(parent);
                if (position.HasValue)
                {
                    rt.position = position.Value;
                    rt.rotation = rotation;
                }
                else if (parent == null || worldStays)
                {
                    rt.position = src.m_Transform.position;
                    rt.rotation = src.m_Transform.rotation;
                }
                return (Object)map[original];
            }
            finally
            {
                s_Suspend--;
                Flush();
            }
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, m_ActiveSelf = src.m_ActiveSelf };
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                Component d = AddComponent(go, c.GetType(), false);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform t in src.m_Transform.m_Children)
            {
                CloneTree(t.m_GameObject, map, pairs).m_Transform.Attach(go.m_Transform);
            }
            return go;
        }

        static void CopyInto(object s, object d, Dictionary<object, object> map, int depth)
        {
            for (Type t = s.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (t == typeof(Transform))
                {
                    var a = (Transform)s;
                    var b = (Transform)d;
                    b.m_LocalPosition = a.m_LocalPosition;
                    b.m_LocalRotation = a.m_LocalRotation;
                    b.m_LocalScale = a.m_LocalScale;
                    continue;
                }
                if (t == typeof(Behaviour))
                {
                    ((Behaviour)d).m_IsEnabled = ((Behaviour)s).m_IsEnabled;
                    continue;
                }
                if (t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                {
                    continue;
                }
                if (!s_Fields.TryGetValue(t, out FieldInfo[] fields))
                {
                    bool stub = t.Assembly == typeof(Object).Assembly;
                    s_Fields[t] = fields = Array.FindAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        f => stub ? !NotSerialized(f) : IsSerialized(f));
                }
                foreach (FieldInfo f in fields)
                {
                    f.SetValue(d, CopyValue(f.GetValue(s), map, depth + 1));
                }
            }
        }

        static bool NotSerialized(FieldInfo f)
        {
            return f.IsDefined(typeof(NonSerializedAttribute), false);
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !NotSerialized(f) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType);
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            if (t.IsAbstract || t.IsInterface || t == typeof(object) || typeof(IDictionary).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            return t.Assembly == typeof(Object).Assembly || (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || depth > 10)
            {
                return v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out object m) ? m : o;
            }
            if (v is Delegate del)
            {
                Delegate r = null;
                foreach (Delegate x in del.GetInvocationList())
                {
                    r = Delegate.Combine(r, x.Target is Object t && map.TryGetValue(t, out object n) ? Delegate.CreateDelegate(x.GetType(), n, x.Method) : x);
                }
                return r;
            }
            Type type = v.GetType();
            if (v is Array a)
            {
                Array r = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                }
                return r;
            }
            if (v is IList l)
            {
                var r = (IList)Create(type);
                foreach (object e in l)
                {
                    r.Add(CopyValue(e, map, depth + 1));
                }
                return r;
            }
            if (v is IDictionary dict)
            {
                var r = (IDictionary)Create(type);
                foreach (DictionaryEntry e in dict)
                {
                    r[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                }
                return r;
            }
            object copy = type.IsValueType ? v : Create(type);
            CopyInto(v, copy, map, depth);
            return copy;
        }
    }

    public static class Time
    {
        internal static double s_Time, s_Unscaled;

        public static float time { get { return (float)s_Time; } }
        public static float deltaTime { get; private set; } = Engine.FixedDeltaTime;
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // deltaTime is always the fixed step times timeScale, where Unity measures the real
            // time since the previous frame.
            deltaTime = Engine.FixedDeltaTime * timeScale;
            s_Time += deltaTime;
            // realtimeSinceStartup grows by the fixed step each frame, regardless of timeScale and
            // not by the real clock as in Unity, so it and WaitForSecondsRealtime stay in step
            // with Engine frames.
            s_Unscaled += Engine.FixedDeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_Unscaled = 0;
            frameCount = 0;
            timeScale = 1f;
            deltaTime = Engine.FixedDeltaTime;
        }
    }
}
