/*
 * On enable, waits for the cat anchor to become active, plays the win animation, then jumps the
 * live cat onto the anchor and fades its shadow out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LevelCompletedBanner : MonoBehaviour
{
    [SerializeField] private Transform m_realtimeCat;
    [SerializeField] private Transform m_catAnchor;
    [SerializeField] private CatAnimController m_catAnim;
    [SerializeField] private Image m_catShadow;

    void OnEnable()
    {
        StartCoroutine(MoveCatWhenReady());
    }

    IEnumerator MoveCatWhenReady()
    {
        // Skips one frame so that layout and activation settle before the anchor check.
        yield return null;
        yield return new WaitUntil(() => m_catAnchor.gameObject.activeInHierarchy);

        m_catAnim.PlayWin();
        yield return new WaitForSeconds(0.2f);
        
        m_realtimeCat.parent = null; // Detach from menu so that the animation doesn't get distorted
        m_realtimeCat.DOJump(m_catAnchor.transform.position, 5f, 1, 0.6f)
            .SetEase(Ease.Linear);
        m_realtimeCat.DOScale(m_catAnchor.transform.localScale, 0.6f)
            .SetEase(Ease.Linear);
        m_catShadow.DOFade(0f, 0.25f);
    }
    
    private void OnDisable()
    {
        // Zero-duration fade that restores full shadow opacity on disable, so the next showing
        // starts visible.
        m_catShadow.DOFade(1f, 0f);
    }
}
