using UnityEngine;
using UnityEngine.Events;

// Dresses the cat model in a skin: the skin texture at Resources GetPath(type) + index goes on the
// model's skinned meshes, darkened while the skin is locked; listeners hear each change.
public class Customization : MonoBehaviour
{
    [SerializeField] UnityEvent m_OnSkinChanged = new UnityEvent();

    public static string GetPath(SkinType _Type)
    {
        return "ItemSets/" + _Type + "/";
    }

    public virtual void SetSkin(int _Index, bool _IsLocked, SkinType _Type)
    {
        Apply(Resources.Load<Texture2D>(GetPath(_Type) + _Index), _IsLocked);
    }

    public void CopyListener(Customization _Other)
    {
        m_OnSkinChanged = _Other.m_OnSkinChanged;
    }

    protected void Apply(Texture _Skin, bool _IsLocked)
    {
        foreach (SkinnedMeshRenderer mesh in GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            mesh.material.mainTexture = _Skin;
            mesh.material.color = _IsLocked ? Color.black : Color.white;
        }
        m_OnSkinChanged.Invoke();
    }
}
