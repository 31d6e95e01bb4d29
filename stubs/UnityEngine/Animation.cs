// Stand-in for Unity's Animation, Animator, AnimationClip/Event/State and ParticleSystem: played clips advance with scaled time, send their events by method name and end after their length.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    interface IAnimTick
    {
        bool Tick(float dt);
    }

    class AnimationTicker : MonoBehaviour
    {
        static AnimationTicker s_Ticker;
        static readonly List<IAnimTick> s_Items = new List<IAnimTick>();

        internal static void Add(IAnimTick item)
        {
            if (s_Ticker == null)
            {
                s_Items.Clear();
                var go = new GameObject("[AnimationTicker]");
                DontDestroyOnLoad(go);
                s_Ticker = go.AddComponent<AnimationTicker>();
            }
            if (!s_Items.Contains(item))
            {
                s_Items.Add(item);
            }
        }

        void Update()
        {
            foreach (IAnimTick item in s_Items.ToArray())
            {
                if ((Object)item == null || !item.Tick(Time.deltaTime))
                {
                    s_Items.Remove(item);
                }
            }
        }

        internal static void SendEvents(Component owner, AnimationClip clip, float from, float to, bool end)
        {
            if (clip == null)
            {
                return;
            }
            foreach (AnimationEvent e in clip.events)
            {
                if (e.time >= from && (e.time < to || (end && e.time <= clip.length)))
                {
                    Send(owner.gameObject, e);
                }
            }
        }

        static void Send(GameObject go, AnimationEvent e)
        {
            bool received = false;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        x => x.Name == e.functionName && x.GetParameters().Length <= 1);
                    if (m == null)
                    {
                        continue;
                    }
                    received = true;
                    ParameterInfo[] ps = m.GetParameters();
                    Type pt = ps.Length == 1 ? ps[0].ParameterType : null;
                    object arg = pt == typeof(string) ? e.stringParameter : pt == typeof(int) ? e.intParameter
                        : pt == typeof(float) ? e.floatParameter : (object)e;
                    try
                    {
                        m.Invoke(mb, pt == null ? null : new[] { arg });
                    }
                    catch (TargetInvocationException ex)
                    {
                        Debug.LogException(ex.InnerException);
                    }
                    break;
                }
            }
            if (!received)
            {
                Debug.LogError("'" + go.name + "' AnimationEvent '" + e.functionName + "' has no receiver!");
            }
        }
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        public float length = 1f;
        public AnimationEvent[] events = new AnimationEvent[0];

        public float averageDuration
        {
            get { return length; }
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public int intParameter;
        public float floatParameter;
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        [NonSerialized] public float time;
        [NonSerialized] public bool enabled;

        public float length
        {
            get { return clip.length; }
        }
    }

    public class Animation : Behaviour, IEnumerable, IAnimTick
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();

        public AnimationClip clip;

        public bool isPlaying
        {
            get { return isActiveAndEnabled && m_States.Exists(s => s.enabled); }
        }

        public AnimationState this[string name]
        {
            get { return m_States.Find(s => s.name == name); }
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = this[name];
            return state != null ? state.clip : null;
        }

        public int GetClipCount()
        {
            return m_States.Count;
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null || !isActiveAndEnabled)
            {
                return false;
            }
            foreach (AnimationState s in m_States)
            {
                if (s != state)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
            state.enabled = true;
            AnimationTicker.Add(this);
            return true;
        }

        /// <summary>
        /// The fade length is ignored and the clip switches at once, where Unity blends the two
        /// clips over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_States.GetEnumerator();
        }

        bool IAnimTick.Tick(float dt)
        {
            if (!isActiveAndEnabled)
            {
                Stop();
                return false;
            }
            foreach (AnimationState s in m_States.ToArray())
            {
                if (!s.enabled)
                {
                    continue;
                }
                float from = s.time;
                s.time += dt;
                bool end = s.time >= s.length;
                AnimationTicker.SendEvents(this, s.clip, from, s.time, end);
                if (end)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
            return isPlaying;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_Time;
        internal float m_Length;

        public float length
        {
            get { return m_Length; }
        }

        public float normalizedTime
        {
            get { return m_Length > 0f ? m_Time / m_Length : 1f; }
        }

        public bool IsName(string name)
        {
            return m_Name != null && (name == m_Name || name == "Base Layer." + m_Name);
        }
    }

    public class Animator : Behaviour, IAnimTick
    {
        [NonSerialized] readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        [NonSerialized] string m_State;
        [NonSerialized] AnimationClip m_Clip;
        [NonSerialized] float m_Time;

        public RuntimeAnimatorController runtimeAnimatorController;

        AnimationClip FindClip(string name)
        {
            return runtimeAnimatorController == null ? null
                : Array.Find(runtimeAnimatorController.animationClips, c => c != null && (name == null || c.name == name));
        }

        /// <summary>
        /// A state is matched to a clip whose name equals the state name, with no state graph
        /// behind it as in Unity's controllers.
        /// </summary>
        void Enter(string stateName, float normalizedTime)
        {
            m_State = stateName;
            m_Clip = FindClip(stateName);
            m_Time = normalizedTime * Length;
            AnimationTicker.Add(this);
        }

        float Length
        {
            get { return m_Clip != null ? m_Clip.length : 1f; }
        }

        public void Play(string stateName)
        {
            Enter(stateName, 0f);
        }

        /// <summary>
        /// The layer argument is ignored; all states share one timeline.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            Enter(stateName, normalizedTime);
        }

        /// <summary>
        /// The transition duration is ignored and the new state starts at time zero immediately,
        /// where Unity blends over the given duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            Enter(stateName, 0f);
        }

        /// <summary>
        /// Parameters are only stored: unlike Unity's state machine, setting them never causes a
        /// transition, and a trigger stays as a plain true value.
        /// </summary>
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public void SetTrigger(string name) { m_Params[name] = true; }

        public float GetFloat(string name)
        {
            object v;
            return m_Params.TryGetValue(name, out v) && v is float ? (float)v : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (m_State == null && FindClip(null) != null)
            {
                Enter(FindClip(null).name, 0f);
            }
            return new AnimatorStateInfo { m_Name = m_State, m_Time = m_Time, m_Length = m_State != null ? Length : 0f };
        }

        bool IAnimTick.Tick(float dt)
        {
            if (!isActiveAndEnabled)
            {
                return true;
            }
            float from = m_Time;
            m_Time += dt;
            AnimationTicker.SendEvents(this, m_Clip, from, m_Time, m_Time >= Length);
            return m_Time < Length;
        }
    }

    public class ParticleSystem : Component, IAnimTick
    {
        public struct MinMaxCurve
        {
            public float constantMax;
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxCurve rateOverDistance
            {
                get { return m_System.m_RateOverDistance; }
                set { m_System.m_RateOverDistance = value; }
            }
        }

        MinMaxCurve m_RateOverDistance;
        [NonSerialized] bool m_Playing;

        public float duration = 1f;
        public float time;

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public bool isPlaying
        {
            get { return m_Playing; }
        }

        public void Play()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.m_Playing = true;
                AnimationTicker.Add(ps);
            }
        }

        /// <summary>
        /// Playing ends at once here, so IsAlive turns false right away; Unity's default stop only
        /// halts emission, and IsAlive stays true until the particles already emitted have died.
        /// </summary>
        public void Stop()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.m_Playing = false;
            }
        }

        public bool IsAlive(bool withChildren)
        {
            return withChildren ? Array.Exists(GetComponentsInChildren<ParticleSystem>(true), ps => ps.m_Playing) : m_Playing;
        }

        bool IAnimTick.Tick(float dt)
        {
            if (!m_Playing || !gameObject.activeInHierarchy)
            {
                return m_Playing;
            }
            time += dt;
            // Playback always ends after duration, as if looping were off; a new Unity particle
            // system loops by default.
            if (time >= duration)
            {
                m_Playing = false;
                time = 0f;
            }
            return m_Playing;
        }
    }
}
