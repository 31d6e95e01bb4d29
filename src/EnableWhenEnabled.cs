/*
 * Keeps another object's active state in step with this component: enabling activates it,
 * disabling deactivates it, unset references skipped.
 */
using UnityEngine;

public class EnableWhenEnabled : MonoBehaviour
{
    [SerializeField]
    private GameObject objectToEnable;

    void OnEnable()
    {
        if (objectToEnable != null)
        {
            objectToEnable.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (objectToEnable != null)
        {
            objectToEnable.SetActive(false);
        }
    }
}
