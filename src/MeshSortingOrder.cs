/*
 * On enable, even in the editor, applies one sorting order and layer to every child skinned mesh
 * renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshSortingOrder : MonoBehaviour {

	[SerializeField] private int sortingOrder;
	[SerializeField] private string sortingLayer;

	void OnEnable()
	{
		foreach (var mesh in GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			mesh.sortingOrder = sortingOrder;
			mesh.sortingLayerName = sortingLayer;
		}
	}

	void Update ()
	{
	}
}
