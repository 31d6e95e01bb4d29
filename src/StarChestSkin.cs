/*
 * Holds replacement meshes and materials for a chest's top, bottom and lock renderers, plus the
 * booster and charm counts for its loot. ReplaceMesh assigns them to the renderers as shared
 * assets, affecting every user of those renderers' shared data.
 */
using UnityEngine;

public class StarChestSkin : MonoBehaviour
{
    [Header("Mesh slots")]
    [SerializeField]
    SkinnedMeshRenderer _topMeshRenderer;
    [SerializeField]
    SkinnedMeshRenderer _bottomMeshRenderer;
    [SerializeField]
    SkinnedMeshRenderer _lockMeshRenderer;

    [Header("Replacement meshes")]
    [SerializeField]
    Mesh _topMesh;
    [SerializeField]
    Mesh _bottomMesh;
    [SerializeField]
    Mesh _lockMesh;

    [Header("Replacement materials")]
    [SerializeField]
    Material _chestMaterial;
    [SerializeField]
    Material _lockMaterial;

    [Header("Loot")]
    [SerializeField]
    public int BoosterCount = 2;
    [SerializeField]
    public int CharmCount = 1;

    public void ReplaceMesh()
    {
        _topMeshRenderer.sharedMesh = _topMesh;
        _topMeshRenderer.sharedMaterial = _chestMaterial;

        _bottomMeshRenderer.sharedMesh = _bottomMesh;
        _bottomMeshRenderer.sharedMaterial = _chestMaterial;

        _lockMeshRenderer.sharedMesh = _lockMesh;
        // Falls back to the chest material when no lock material is set.
        _lockMeshRenderer.sharedMaterial = _lockMaterial != null ? _lockMaterial : _chestMaterial;
    }
}
