/*
 * Returns the object to its pool after one run of its animation, or at once when no animator is
 * assigned.
 */
using UnityEngine;
using System.Collections;

public class PooledAnimator : PooledObject
{
    [SerializeField] private Animator _animator;

    float animationLength;

    void Awake()
    {
        if (_animator != null)
        {
            // The length is read once, from the state on layer 0 at Awake, so every later enable
            // waits that same time.
            AnimatorStateInfo animationInfo = _animator.GetCurrentAnimatorStateInfo(0);
            animationLength = animationInfo.length;
        }
    }

    private void OnEnable()
    {
        StartCoroutine(RepoolWhenFinished());
    }

    private IEnumerator RepoolWhenFinished()
    {
        if (_animator != null)
        {
            yield return new WaitForSeconds(animationLength);
        }

        ReturnToPool();
    }
}
