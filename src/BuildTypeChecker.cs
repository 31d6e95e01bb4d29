/*
 * Removes its own game object the moment the component becomes enabled.
 */
using UnityEngine;
public class BuildTypeChecker : MonoBehaviour
{
    private void OnEnable()
    {
        Destroy(gameObject);
    }
}
