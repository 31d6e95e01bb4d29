/*
 * In Awake, each MonoBehaviour set in the inspector is indexed by its exact runtime type, and the
 * array is then dropped. If two references share a type, the later one wins. A lookup by base type
 * finds nothing. An unknown type returns null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SceneRef : MonoBehaviourSingleton<SceneRef>
{
    [SerializeField]
    MonoBehaviour[] m_references;

    private Dictionary<Type, MonoBehaviour> m_lookupTable = new Dictionary<Type, MonoBehaviour>();

    void Awake()
    {
        foreach (MonoBehaviour mono in m_references) {
            m_lookupTable[mono.GetType()] = mono;
        }
        m_references = null;
    }

    public static MonoBehaviour Get(Type type) {
        MonoBehaviour _mono;
        if (Instance.m_lookupTable.TryGetValue(type, out _mono)) {
            return _mono;
        }
        return null;
    }

    public static T Get<T>() where T : MonoBehaviour {
        return SceneRef.Get(typeof(T)) as T;
    }
}
