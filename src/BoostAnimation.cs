/*
 * Holds a BlockSpace reference, and OnFinished destroys the whole object whatever boost type is
 * passed.
 */
using UnityEngine;
using OBTETEC;
using PRIRATRO;
using DG.Tweening;

public class BoostAnimation : MonoBehaviour
{
    public BlockSpace BlockSpace;

    public void ShowEffect()
    {

    }

    public void OnFinished(BoostType boostType)
    {
        GameObject.Destroy(gameObject);
    }
}
