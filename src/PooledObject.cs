using System.Collections.Generic;
using UnityEngine;

// A prefab holds the pool of its instances: Pool is the container they are created under, and
// returned instances wait there inactive until GetPooledInstance hands them out again.
public class PooledObject : MonoBehaviour
{
    [System.NonSerialized]
    public Transform Pool;

    PooledObject m_Prefab;
    List<PooledObject> m_Free;
    bool m_InPool;

    public void SetPoolIfNone(GameObject _Container, int _Capacity)
    {
        if (Pool == null)
        {
            Pool = _Container != null ? _Container.transform : new GameObject(name + " Pool").transform;
            m_Free = new List<PooledObject>(_Capacity);
        }
    }

    public T GetPooledInstance<T>() where T : PooledObject
    {
        SetPoolIfNone(null, 0);
        PooledObject obj = null;
        // Instances destroyed with a parent they were moved under are skipped.
        while (obj == null && m_Free.Count > 0)
        {
            obj = m_Free[m_Free.Count - 1];
            m_Free.RemoveAt(m_Free.Count - 1);
        }
        if (obj == null)
        {
            obj = Instantiate(this, Pool, false);
            obj.m_Prefab = this;
            obj.Pool = Pool;
        }
        obj.m_InPool = false;
        obj.gameObject.SetActive(true);
        return (T)obj;
    }

    // Returning twice is ignored; an object that came from no pool is destroyed.
    public void ReturnToPool()
    {
        if (m_InPool)
        {
            return;
        }
        if (m_Prefab == null)
        {
            Destroy(gameObject);
            return;
        }
        m_InPool = true;
        gameObject.SetActive(false);
        m_Prefab.m_Free.Add(this);
    }
}
