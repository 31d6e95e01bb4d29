/*
 * Returns the object to its pool _lifetime seconds after each enable, two seconds by default.
 */
using UnityEngine;
using System.Collections;

public class PooledLifetime : PooledObject
{
    [SerializeField] private float _lifetime = 2;

    private void OnEnable()
    {
        StartCoroutine(RepoolWhenFinished());
    }

    private IEnumerator RepoolWhenFinished()
    {
        yield return new WaitForSeconds(_lifetime);

        ReturnToPool();
    }
}
