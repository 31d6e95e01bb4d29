/*
 * Two generic singleton bases. The first finds its instance lazily on first access with
 * FindObjectsOfType and caches it. It logs an error when several instances exist or, except for
 * MenuManager, when none does. The second takes the first instance to run Awake, keeps it across
 * scene loads and destroys the GameObject of any later one.
 */
using UnityEngine;

public class MonoBehaviourSingleton<T> : MonoBehaviour where T : Component
{
    private static T _instance;
    
    public static T Instance
    {
        get
        {
            // This is Unity's overloaded equality, so a destroyed cached instance also triggers a
            // new search.
            if (_instance == null)
            {
                var objs = FindObjectsOfType(typeof(T)) as T[];
                if (objs.Length > 0)
                    _instance = objs[0];
                if (objs.Length > 1)
                    Debug.LogError("There is more than one " + typeof(T).Name + " in the scene.");
                if (_instance == null && typeof(T).Name != "MenuManager")
                    Debug.LogErrorFormat("There is no instance of {0} in the scene!", typeof(T).Name);
            }
            return _instance;
        }
    }
}

public class MonoBehaviourSingletonPersistent<T> : MonoBehaviour where T : Component
{
    public static T Instance { get; private set; }

    /// <summary>
    /// A subclass that overrides Awake must call this base, or Instance is never set.
    /// </summary>
    public virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = this as T;
            DontDestroyOnLoad(this);
        }
        else
		{
            Destroy(gameObject);
		}
    }
}
