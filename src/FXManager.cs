using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Plays effects as pooled objects, one pool per FX under this object. There is no effect art: the
// template of each FX is an inactive object named after it, with the parts callers reach into (a
// trail as first child, and a "Canvas/Text" label), that returns to its pool after its lifetime.
public class FXManager : MonoBehaviour
{
    Dictionary<FX, PooledObject> m_Templates = new Dictionary<FX, PooledObject>();

    public PooledObject Play(FX _Fx, Vector3 _Position)
    {
        PooledObject template = GetTemplate(_Fx);
        PooledObject fx = template.GetPooledInstance<PooledObject>();
        fx.transform.SetParent(fx.Pool, false);
        fx.transform.localRotation = template.transform.localRotation;
        fx.transform.localScale = template.transform.localScale;
        fx.transform.position = _Position;
        return fx;
    }

    public PooledObject PlayAndAttach(FX _Fx, Transform _Parent)
    {
        PooledObject fx = Play(_Fx, _Parent.position);
        fx.transform.SetParent(_Parent, true);
        return fx;
    }

    // The effect stays where it is and ends on its own.
    public void Detach(PooledObject _Fx)
    {
        _Fx.transform.SetParent(_Fx.Pool, true);
    }

    PooledObject GetTemplate(FX _Fx)
    {
        PooledObject template;
        if (!m_Templates.TryGetValue(_Fx, out template) || template == null)
        {
            GameObject go = new GameObject(_Fx.ToString());
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            GameObject trail = new GameObject("Trail");
            trail.AddComponent<TrailRenderer>();
            trail.AddComponent<ParticleSystemRenderer>();
            trail.AddComponent<ParticleSystem>();
            trail.transform.SetParent(go.transform, false);
            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.transform.SetParent(go.transform, false);
            GameObject text = new GameObject("Text");
            text.AddComponent<Text>();
            text.transform.SetParent(canvas.transform, false);
            template = go.AddComponent<PooledLifetime>();
            template.SetPoolIfNone(gameObject, 0);
            m_Templates[_Fx] = template;
        }
        return template;
    }
}
