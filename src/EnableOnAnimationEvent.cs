/*
 * Activates a named child of a target transform on request, and deactivates every child of that
 * target when this component is disabled.
 */
using UnityEngine;

public class EnableOnAnimationEvent : MonoBehaviour {

    [SerializeField]
    Transform _target;

    public void Enable(string childName)
    {
        Transform child = _target.Find(childName);

        if(child != null)
        {
            if (child.gameObject.activeInHierarchy == false)
            {
                child.gameObject.SetActive(true);
            }
        }
    }

    private void OnDisable()
    {
        // This resets all children, so the next enable starts with none active.
        foreach (Transform transform in _target)
        {
            transform.gameObject.SetActive(false);
        }
    }
}
