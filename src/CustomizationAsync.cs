using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Loads the skin texture in the background and puts it on once loaded; a newer request replaces
// a pending one.
public class CustomizationAsync : Customization
{
    ResourceRequest m_Request;
    bool m_IsLocked;

    public override void SetSkin(int _Index, bool _IsLocked, SkinType _Type)
    {
        m_Request = Resources.LoadAsync<Texture2D>(GetPath(_Type) + _Index);
        m_IsLocked = _IsLocked;
    }

    void Update()
    {
        if (m_Request != null && m_Request.isDone)
        {
            Apply(m_Request.asset as Texture, m_IsLocked);
            m_Request = null;
        }
    }

    // The particle effects the skin carries on the model.
    public IEnumerable<GameObject> GetFX()
    {
        return GetComponentsInChildren<ParticleSystem>(true).Select(p => p.gameObject);
    }
}
